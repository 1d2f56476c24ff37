/*
 * Lays out a hosted control in a horizontal row after either a check box or a painted icon, with
 * the hosted control stretched to fill the rest. With the check-box constructor, the box mirrors
 * the control's Enabled state both ways: toggling the box sets Enabled, and EnabledChanged writes
 * the state back to the box. With the icon constructor, HostedCheck is left null and the icon is
 * drawn in a 26-pixel-wide Drawable.
 */
using System;

using Eto.Forms;
using Eto.Drawing;

using Grasshopper2.UI.Icon;

namespace Grasshopper2.Eto.Forms
{
    /// <summary>
    /// Represents a control that may be individually disabled.
    /// </summary>
    /// <typeparam name="T">The type of <see cref="Control"/> to host.</typeparam>
    public sealed class EnabledControl<T> : StackLayout where T : Control
    {
        public EnabledControl(T control, bool enableToggle, string? tooltip)
        {
            if (control is null) { throw new ArgumentNullException(nameof(control)); }

            HostedControl = control;
            // The box starts checked when the control is enabled. When enableToggle is false, the
            // box is disabled, so it only shows the state and cannot change it.
            HostedCheck = new CheckBox { Text = string.Empty, ToolTip = tooltip, Enabled = enableToggle, Checked = control.Enabled };
            if (enableToggle)
            {
                HostedCheck.CheckedChanged += CheckChangedHandler;
            }

            // This is subscribed regardless of enableToggle, so the box also follows Enabled
            // changes made elsewhere.
            control.EnabledChanged += EnabledChangedHandler;

            // This will be the standard presentation for the control, in all cases.
            Padding = 0;
            Spacing = 0;
            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Items.Add(new StackLayoutItem(HostedCheck));
            // The true argument makes the hosted control expand while the box keeps its natural
            // width.
            Items.Add(new StackLayoutItem(HostedControl, true));
        }

        public EnabledControl(T control, IIcon? icon, string? tooltip)
        {
            if (control is null) { throw new ArgumentNullException(nameof(control)); }

            HostedControl = control;
            HostedIcon = new Drawable() { ToolTip = tooltip, Width = 26 };
            HostedIcon.Paint += IconPaintHandler;

            // This will be the standard presentation for the control, in all cases.
            Padding = 0;
            Spacing = 0;
            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Items.Add(new StackLayoutItem(HostedIcon));
            Items.Add(new StackLayoutItem(HostedControl, true));
            
            return;

            void IconPaintHandler(object? _, PaintEventArgs e)
            {
                // The background is cleared before the null check, so a missing icon leaves a
                // blank square.
                e.Graphics.Clear(SystemColors.Control);

                if (icon is null) { return; }

                var dc = Drawing.Context.CreateFromGraphics(e.Graphics, SystemColors.Control);
                // A 24x24 box centred in the drawable, leaving one pixel on each side of the
                // 26-pixel width.
                var box = RectangleF.FromCenter(new PointF(HostedIcon.Width / 2, HostedIcon.Height / 2), new SizeF(24, 24));
                var context = new IconContext(dc, box, SystemColors.Control);

                icon.Draw(context);
            }
        }

        public bool IsEnabled => HostedControl.Enabled;
        public T HostedControl { get; }
        CheckBox HostedCheck { get; }
        Drawable HostedIcon { get; }

        void CheckChangedHandler(object? sender, EventArgs e)
        {
            // Changes are ignored while the box is disabled.
            if (!HostedCheck.Enabled) { return; }
            // Checked is nullable. A null state leaves the hosted control's Enabled value as it
            // was.
            if (HostedCheck.Checked is not null)
            {
                HostedControl.Enabled = HostedCheck.Checked.Value;
            }
        }

        void EnabledChangedHandler(object? sender, EventArgs e)
        {
            HostedCheck.Checked = HostedControl.Enabled;
        }
    }
}
