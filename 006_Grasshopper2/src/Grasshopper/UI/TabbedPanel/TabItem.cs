#region Using directives

using System;

using Eto.Drawing;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// Representation of a slot and its contents. A slot is a stack of instances (items).
    /// </summary>
    public sealed class TabItem
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new tab item.
        /// </summary>
        /// <param name="item">The item represented by this tab.</param>
        /// <param name="bounds">The location and size of this tab item.</param>
        public TabItem(CompositionItem item, RectangleF bounds = default)
        {
            // A null item throws, so Content is never null.
            Content = item ?? throw new ArgumentNullException(nameof(item));
            Bounds = bounds;
            
            // -1 in Row and Column means the item has not been placed yet; StackItems assigns real
            // values.
            Row = -1;
            Column = -1;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The component or instance whose representation is this tab.
        /// </summary>
        public CompositionItem Content { get; }

        /// <summary>
        /// The location and size of this tab item.
        /// </summary>
        public RectangleF Bounds { get; set; }
        
        /// <summary>
        /// Zero-based index of the column. Increasing column number increases x-coordinate.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Zero-based index of the row. Increasing row number increases y-coordinate.
        /// </summary>
        public int Row { get; set; }

        #endregion
    }
}
