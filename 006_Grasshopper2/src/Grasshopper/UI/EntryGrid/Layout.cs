/*
 * Splits one row rectangle into fixed-width slots: index and name from the left with an 8-unit
 * gap, meta, pick and icon packed from the right, and the item filling the space between. For
 * example, with a row from x 0 to 400 and widths of 20 for the index, 100 for the name, 16 for the
 * icon and 20 for each button, the slots are index 0–20, name 28–128, meta 380–400, pick 360–380,
 * icon 344–360 and item 141–340. Rebase, WithIcon and WithoutIcon rebuild the layout from the
 * stored widths.
 */
using Eto.Drawing;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    internal readonly struct Layout
    {
        public const int Spacing = 8;
        public Layout(RectangleF bounds, float indexWidth, float nameWidth, float iconWidth, float button1Width,
            float button2Width)
        {
            EntryBounds = bounds;
            IndexBounds = new RectangleF(bounds.X, bounds.Y, indexWidth, bounds.Height);

            NameBounds = new RectangleF(IndexBounds.Right + Spacing, bounds.Y, nameWidth, bounds.Height);

            MetaBounds = new RectangleF(bounds.Right - button2Width, bounds.Y, button2Width, bounds.Height);
            PickBounds = new RectangleF(MetaBounds.Left - button1Width, bounds.Y, button1Width, bounds.Height);
            IconBounds = new RectangleF(PickBounds.Left - iconWidth, bounds.Y, iconWidth, bounds.Height);

            const int nameSpacing = Spacing + 5;
            // The extra 13-unit gap after the name is dropped when the name has zero width, so
            // rows without a name let the item start right after the index gap.
            int spaceNamePlusThin = nameWidth == 0 ? 0 : nameSpacing;
            // The item stops 4 units short of the icon's left edge; with a zero-width icon that is
            // 4 units before the pick slot.
            ItemBounds = RectangleF.FromSides(NameBounds.Right + spaceNamePlusThin, bounds.Y, IconBounds.Left - 4, bounds.Bottom);
        }

        public RectangleF EntryBounds { get; }
        public RectangleF IndexBounds { get; }
        public RectangleF NameBounds { get; }
        public RectangleF ItemBounds { get; }
        public RectangleF IconBounds { get; }
        public RectangleF PickBounds { get; }
        public RectangleF MetaBounds { get; }

        /// <summary>
        /// Moves the whole layout so its top-left corner is at anchor, keeping the row size and
        /// every slot width.
        /// </summary>
        public Layout Rebase(PointF anchor) 
            => new Layout(new RectangleF(anchor, EntryBounds.Size), IndexBounds.Width, NameBounds.Width,
                IconBounds.Width, PickBounds.Width, MetaBounds.Width);

        /// <summary>
        /// Makes the icon slot square by using the row height as its width.
        /// </summary>
        public Layout WithIcon()
            => new Layout(EntryBounds, IndexBounds.Width, NameBounds.Width,
                EntryBounds.Height, PickBounds.Width, MetaBounds.Width);

        public Layout WithoutIcon()
            => new Layout(EntryBounds, IndexBounds.Width, NameBounds.Width,
                0, PickBounds.Width, MetaBounds.Width);

    }
}
