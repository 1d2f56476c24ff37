using System;
using Eto.Drawing;

namespace Grasshopper.UI.Toolbar
{
    /// <summary>
    /// Event arguments passed to a <see cref="BarControl"/>'s tooltip callback.
    /// </summary>
    public sealed class TooltipEventArgs : EventArgs
    {
        /// <summary>
        /// Neither argument is checked, so a null element is passed through as the hovered element.
        /// </summary>
        public TooltipEventArgs(BarControl control, BarElement element)
        {
            // Control and element are fixed at construction; the callback fills in the strings and
            // painter afterwards.
            Control = control;
            Element = element;
        }

        #region Fields
        /// <summary>
        /// The control that is responsible for displaying the tooltip.
        /// </summary>
        public BarControl Control { get; }

        /// <summary>
        /// The element for which the user is hovering.
        /// </summary>
        /// <remarks>May be null.</remarks>
        public BarElement Element { get; }

        /// <summary>
        /// The strings to show as the tooltip text.
        /// </summary>
        /// <remarks>Can only contain one string for <see cref="BarLocation.Left"/> and <see cref="BarLocation.Right"/> bars.</remarks>
        public LazyStrings[] Strings { get; set; }

        /// <summary>
        /// Custom drawing routine that is called after the tooltip background has been drawn.
        /// </summary>
        /// <remarks>May be null!</remarks>
        public Action<Context, Rectangle> Painter { get; set; }
        #endregion
    }
}
