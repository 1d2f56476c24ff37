/*
 * Lays out a 26×26 icon panel beside an optional control in a horizontal stack, with the icon
 * placed before or after the control. The panel paints itself: it clears to the control background
 * colour and draws the icon, if there is one, in a 24×24 square centred in the panel.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

namespace Eto.Forms
{
    public sealed class ControlWithIcon : StackLayout
    {
        public ControlWithIcon(IIcon? icon, Control? control, bool leadingIcon = true)
        {
            Icon = icon;
            Control = control;

            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Spacing = 5;
            Padding = 0;

            IconPanel = new Drawable
            {
                Width = 26,
                Height = 26
            };
            IconPanel.Paint += IconPanelPaintHandler;

            // Without a control, the icon panel is the only item and gets the expand flag, so it
            // takes all the space.
            if (control == null)
            {
                Items.Add(new StackLayoutItem(IconPanel, true));
                return;
            }

            var leadingItem = new StackLayoutItem(IconPanel);
            // Only the control expands, so extra width goes to it and the icon keeps its fixed 26
            // pixels.
            var trailingItem = new StackLayoutItem(control, true);

            if (leadingIcon)
            {
                Items.Add(leadingItem);
                Items.Add(trailingItem);
            }
            else
            {
                Items.Add(trailingItem);
                Items.Add(leadingItem);
            }
        }

        public IIcon? Icon { get; }
        private Drawable IconPanel { get; }
        public Control? Control { get; }

        private void IconPanelPaintHandler(object? sender, PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.Control);
            if (Icon != null)
            {
                var bds = new RectangleF(0, 0, IconPanel.Width, IconPanel.Height);
                bds = RectangleF.FromCenter(bds.Center.ToPoint(), new SizeF(24, 24));
                var ctx = new IconContext(Context.CreateFromGraphics(e.Graphics, SystemColors.Control), bds, SystemColors.Control);
                Icon.Draw(ctx);
            }
        }
    }
}
