/*
 * Wraps a control in a horizontal stack with either a check box or an icon on its left, and the
 * hosted control expands to fill the rest. In check box mode, the control's EnabledChanged event
 * always updates the box. When enableToggle is true, ticking the box also enables or disables the
 * control. In icon mode, a 26-pixel-wide drawable paints the icon and shows the tooltip.
 */
using System;
using Eto.Drawing;
using Grasshopper2.UI.Icon;

namespace Eto.Forms
{
    public sealed class EnabledControl<T> : StackLayout
        where T : Control
    {
        public EnabledControl(T control, bool enableToggle, string tooltip)
        {
            Padding = 0;
            Spacing = 0;
            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

            HostedControl = control ?? throw new ArgumentNullException(nameof(control));
            // The box starts in the control's current enabled state; with enableToggle false it is
            // disabled and only displays that state.
            HostedCheck = new CheckBox
            {
                Text = string.Empty,
                ToolTip = tooltip,
                Enabled = enableToggle,
                Checked = control.Enabled
            };

            if (enableToggle)
                HostedCheck.CheckedChanged += CheckChangedHandler;
            control.EnabledChanged += EnabledChangedHandler;

            Items.Add(new StackLayoutItem(HostedCheck));
            Items.Add(new StackLayoutItem(HostedControl, true));
        }

        public EnabledControl(T control, IIcon icon, string tooltip)
        {
            Padding = 0;
            Spacing = 0;
            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

            HostedControl = control ?? throw new ArgumentNullException(nameof(control));
            HostedIcon = new Drawable
            {
                ToolTip = tooltip,
                Width = 26
            };

            HostedIcon.Paint += (_, e) =>
            {
                e.Graphics.Clear(SystemColors.Control);
                if (icon == null)
                    return;

                var ctx = Context.CreateFromGraphics(e.Graphics, SystemColors.Control);
                // The icon square is centred on the drawable's current size, which is read again
                // on every paint.
                var bds = RectangleF.FromCenter(new PointF(HostedIcon.Width / 2, HostedIcon.Height / 2), new SizeF(24, 24));
                var ictx = new IconContext(ctx, bds, SystemColors.Control);
                icon.Draw(ictx);
            };

            Items.Add(new StackLayoutItem(HostedIcon));
            Items.Add(new StackLayoutItem(HostedControl, true));
        }

        public bool IsEnabled => HostedControl.Enabled;
        public T HostedControl { get; }
        private CheckBox HostedCheck { get; }
        private Drawable HostedIcon { get; }

        private void CheckChangedHandler(object? sender, EventArgs e)
        {
            if (HostedCheck.Enabled)
            {
                // An indeterminate (null) check value leaves the control's Enabled state
                // unchanged.
                if (HostedCheck.Checked.HasValue)
                    HostedControl.Enabled = HostedCheck.Checked.Value;
            }
        }

        private void EnabledChangedHandler(object? sender, EventArgs e)
        {
            HostedCheck.Checked = HostedControl.Enabled;
        }
    }
}
