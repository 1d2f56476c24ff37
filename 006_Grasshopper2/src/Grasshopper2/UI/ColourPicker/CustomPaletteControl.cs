/*
 * Wraps a palette in a control sized at 32 pixels per cell, which raises EntrySelected when a
 * click lands on a cell. It also offers a borderless, topmost popup window that passes the chosen
 * colour to a callback. The popup keeps the callback in the control's Tag; selecting an entry
 * invokes the callback and then closes the hosting form, and the form also closes when it loses
 * focus.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.ColourPicker
{
    public sealed class CustomPaletteEntryClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Both control and entry are required, and null for either throws ArgumentNullException.
        /// </summary>
        public CustomPaletteEntryClickedEventArgs(CustomPaletteControl control, CustomPaletteEntry entry)
        {
            Control = control ?? throw new ArgumentNullException(nameof(control));
            Entry = entry ?? throw new ArgumentNullException(nameof(entry));
        }

        public CustomPaletteControl Control { get; }

        public CustomPaletteEntry Entry { get; }
    }

    public sealed class CustomPaletteControl : FlexControl
    {
        /// <summary>
        /// A null palette is replaced with the default 5x5 palette, and the control's size follows
        /// the palette, so 5 columns and 5 rows give 160 by 160.
        /// </summary>
        public CustomPaletteControl(CustomPalette palette = null)
        {
            if (palette == null)
                palette = new CustomPalette(CustomPalette.DefaultSize, CustomPalette.DefaultSize, CustomPalette.DefaultEntries);

            Palette = palette;
            Size = new global::Eto.Drawing.Size(palette.Columns * 32, palette.Rows * 32);

            Draw += OnDraw;
            MouseDown += OnMouseDown;
        }

        CustomPalette Palette { get; }

        public event EventHandler<CustomPaletteEntryClickedEventArgs> EntrySelected;

        /// <summary>
        /// A click that misses every cell finds no entry and raises nothing.
        /// </summary>
        void OnMouseDown(object sender, global::Eto.Forms.MouseEventArgs e)
        {
            var entry = Palette.EntryAt(e.Location);
            if (entry != null)
                EntrySelected?.Invoke(this, new CustomPaletteEntryClickedEventArgs(this, entry));
        }

        void OnDraw(object sender, ControlDrawEventArgs e)
        {
            e.Graphics.Control.Clear(BackgroundColor);
            Palette.Draw(e.Graphics.ControlContext, InnerBounds.AdjustSides(1, 1, 0, 0));
        }

        public static void PopupPalette(Action<global::Eto.Drawing.Color> callback)
        {
            PopupPalette(new CustomPalette(CustomPalette.DefaultSize, CustomPalette.DefaultSize, CustomPalette.DefaultEntries), callback);
        }

        /// <summary>
        /// The form takes the control's size and is placed so that its centre sits at the current
        /// mouse position.
        /// </summary>
        public static void PopupPalette(CustomPalette palette, Action<global::Eto.Drawing.Color> callback)
        {
            var cpc = new CustomPaletteControl(palette)
            {
                BackgroundColor = global::Eto.Drawing.SystemColors.Control,
                Tag = callback
            };
            cpc.EntrySelected += PaletteOnEntrySelected;

            var f = new global::Eto.Forms.Form
            {
                Topmost = true,
                Content = cpc,
                Resizable = false,
                ShowActivated = true,
                ShowInTaskbar = false,
                ClientSize = cpc.Size,
                WindowStyle = global::Eto.Forms.WindowStyle.None,
                Location = global::Eto.Forms.Mouse.Position.Move(cpc.Width * -0.5f, cpc.Height * -0.5f).ToPoint()
            };
            f.LostFocus += PopupOnLostFocus;
            f.Show();
        }

        /// <summary>
        /// Closing on focus loss dismisses the popup when the user clicks elsewhere, and any
        /// exception from Close is swallowed.
        /// </summary>
        static void PopupOnLostFocus(object sender, EventArgs eventArgs)
        {
            var f = sender as global::Eto.Forms.Form;
            try
            {
                f?.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The callback is read back from Tag and given the entry's colour before the enclosing
        /// form is found and closed.
        /// </summary>
        static void PaletteOnEntrySelected(object sender, CustomPaletteEntryClickedEventArgs e)
        {
            var cpc = e.Control;
            (cpc.Tag as Action<global::Eto.Drawing.Color>)?.Invoke(e.Entry.Colour);
            try
            {
                cpc.FindParent<global::Eto.Forms.Form>(null)?.Close();
            }
            catch
            {
            }
        }
    }
}
