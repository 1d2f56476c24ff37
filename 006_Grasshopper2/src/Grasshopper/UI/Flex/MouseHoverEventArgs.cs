using System;
using Eto.Drawing;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// Represents the arguments of a mouse over event.
    /// </summary>
    public class MouseHoverEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="MouseHoverEventArgs"/> class.
        /// </summary>
        /// <param name="control">The control the mouse is over.</param>
        /// <param name="controlPoint">The mouse position relative the control.</param>
        /// <param name="contentPoint">The mouse position relative to the control content.</param>
        public MouseHoverEventArgs(FlexControl control, PointF controlPoint, PointF contentPoint)
        {
            // Points are value types with no check; only the control is required.
            if (control is null) throw new ArgumentNullException(nameof(control));

            Control = control;
            ControlPoint = controlPoint;
            // Stored as given; nothing here checks that it matches the control point under the
            // current zoom.
            ContentPoint = contentPoint;
        }

        /// <summary>
        /// Gets the control the mouse is over.
        /// </summary>
        public FlexControl Control { get; }

        /// <summary>
        /// Gets the original control coordinate position.
        /// </summary>
        public PointF ControlPoint { get; }

        /// <summary>
        /// Gets the original content coordinate position. Contents need not be visible.
        /// </summary>
        public PointF ContentPoint { get; }
    }
}
