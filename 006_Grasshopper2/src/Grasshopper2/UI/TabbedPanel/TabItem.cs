/*
 * Pairs a required composition item with its bounds and a grid cell; Row and Column start at -1,
 * which lies outside any zero-based cell index.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Animation;
using Grasshopper2.Localisation;

namespace Grasshopper2.UI.TabbedPanel
{
    public sealed class TabItem
    {
        public TabItem(CompositionItem item, RectangleF bounds = default)
        {
            Content = item ?? throw new System.ArgumentNullException(nameof(item));
            Bounds = bounds;
            Row = -1;
            Column = -1;
        }
        public CompositionItem Content { get; }
        public RectangleF Bounds { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
    }
}
