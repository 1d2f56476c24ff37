/*
 * Base for plugin grid rows: each row paints its own type and state cells, supplies a string for
 * search matching, and supplies an isolated form for the search list. PaintGradientLine draws a
 * 4-pixel stripe at the cell's right edge, coloured by the kind of the row's top-level ancestor
 * and shifted by depth. For example, a child one level under a loaded plugin uses teal shade 6 − 2
 * = 4.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using System.IO;

namespace Grasshopper.Framework
{
    internal abstract class PluginStoreAbstractItem : TreeGridItem
    {
        public abstract void PaintTypeCell(CellPaintEventArgs e, Color background);

        public abstract void PaintStateCell(CellPaintEventArgs e, Color background);

        public abstract string AsString();

        public abstract PluginStoreAbstractItem AsIsolated();

        protected void PaintGradientLine(CellPaintEventArgs e)
        {
            if (e.Item is not ITreeGridItem baseItem)
                return;
            var depth = 0;
            var parent = baseItem;
            // Walks up to the root, counting one level per parent; a top-level row keeps a depth
            // of 0.
            while (parent.Parent is not null)
            {
                parent = parent.Parent;
                depth++;
            }
            var color = Colors.White;
            if (parent is PluginStoreLoadedItem)
                color = OpenColor.Create(OpenColor.Family.Teal, 6 - 2 * depth);
            else if (parent is PluginStoreFailedItem)
                color = OpenColor.Create(OpenColor.Family.Red, 8 - 3 * depth);
            else if (parent is PluginStoreScopedItem)
                color = OpenColor.Create(OpenColor.Family.Gray, 6 - 2 * depth);
            else if (parent is PluginStoreArithmeticItem)
                color = OpenColor.Create(OpenColor.Family.Yellow, 9 - 3 * depth);
            // Roots of any other kind keep white. The stripe is drawn one pixel beyond the top and
            // bottom of the clip rectangle.
            var rect = e.ClipRectangle;
            e.Graphics.FillRectangle(color, rect.Right - 4, rect.Y - 1, 4, rect.Height + 2);
        }
    }
}
