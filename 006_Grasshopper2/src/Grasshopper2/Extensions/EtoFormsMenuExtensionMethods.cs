/*
 * Extension helpers for Eto UI code: they build menu entries and labelled layout rows, derive
 * restyled or resized fonts, map mouse coordinates between a flex control's systems, and get work
 * onto the UI thread. Menu helpers append items with Order 0, so entries appear in the order they
 * were added. The DelayedInvoke overloads use a one-shot thread-pool timer that marshals the
 * action to the Rhino UI thread and then disposes itself. InvalidateSafe and LimitFormToScreen
 * change their behaviour depending on whether they run on the UI thread or the form is already
 * loaded. The file-dialog helpers choose the parent window per platform.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Timers;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using Timer = System.Threading.Timer;

namespace Grasshopper2.Extensions
{
    /// <summary>
    /// Provides extension methods to easily add menu and sub-menu items to an
    /// Eto container menu.
    /// </summary>
    public static class EtoFormsMenuExtensionMethods
    {
        #region Menu extensions

        /// <summary>
        /// Appends a separator only when it would split existing items. An empty menu gets none,
        /// and a menu that already ends with a separator is left alone, so repeated calls never
        /// stack separators.
        /// </summary>
        public static void AddSeparator(this ISubmenu menu)
        {
            if (menu.Items.Count == 0)
                return;

            if (menu.Items.Last() is SeparatorMenuItem)
                return;

            menu.Items.Add(new SeparatorMenuItem
            {
                Order = 0,
            });
        }

        /// <summary>
        /// Uses the command's own MenuText and ToolTip as the label and description.
        /// </summary>
        public static MenuItem AddItem(this ISubmenu menu, Command command)
        {
            return AddItem(menu, command.MenuText, command.ToolTip, command);
        }

        public static MenuItem AddItem(this ISubmenu menu, string text, Command command)
        {
            return AddItem(menu, text, command.ToolTip, command);
        }

        /// <summary>
        /// A null command is replaced by a blank Command, so the item is still built. A
        /// CheckCommand produces a CheckMenuItem bound to its checked state, and any other command
        /// produces a ButtonMenuItem.
        /// </summary>
        public static MenuItem AddItem(this ISubmenu menu, string text, string description, Command command)
        {
            command ??= new	Command();

            MenuItem item = null;
            if (command is CheckCommand checkCommand)
                item = new CheckMenuItem(checkCommand)
                {
                    Text = text,
                    Order = 0
                };
            else
                item = new ButtonMenuItem(command)
                {
                    Text = text,
                    Order = 0
                };

            // Blank or whitespace descriptions leave the tooltip unset rather than showing an
            // empty tip.
            if (!string.IsNullOrWhiteSpace(description))
                item.ToolTip = description;

            menu.Items.Add(item);
            return item;
        }

        public static MenuItem AddLabel(this ISubmenu menu, string text, string description = null)
        {
            return AddLabel(menu.Items, text, description);
        }

        /// <summary>
        /// A disabled button item acts as a non-clickable caption inside the menu.
        /// </summary>
        public static MenuItem AddLabel(this MenuItemCollection menu, string text, string description = null)
        {
            var item = new ButtonMenuItem {
                Text = text,
                Enabled = false,
                Order = 0
            };

            if (!string.IsNullOrWhiteSpace(description))
                item.ToolTip = description;
            
            menu.Add(item);
            return item;
        }

        #endregion


        /// <summary>
        /// Returns the same instance when the size differs by less than 0.001, so callers may get
        /// back their own font rather than a copy. Otherwise a new font is built from the typeface,
        /// then passed through WithStyleOf with the original.
        /// </summary>
        public static Font Resize(this Font font, float newSize)
        {
            if (font is null) throw new ArgumentNullException(nameof(font));
            if (newSize <= 0) throw new ArgumentException("New size must be a positive value.");
            if (Math.Abs(font.Size - newSize) < 0.001)
                return font;
            
            var newFont = new Font(font.Typeface, newSize, font.FontDecoration);
            return newFont.WithStyleOf(font);
        }

        public static Font Italicize(this Font font)
        {
            if (font is null) throw new ArgumentNullException(nameof(font));
            var style = font.FontStyle;
            // A font that is already italic is returned unchanged instead of being rebuilt.
            if (style.HasFlag(FontStyle.Italic))
                return font;

            style |= FontStyle.Italic;
            var newFont = new Font(font.Family, font.Size, style, font.FontDecoration);
            return newFont.WithStyleOf(font);
        }

        public static Font ToggleItalic(this Font font)
        {
            if (font is null) throw new ArgumentNullException(nameof(font));
            var style = font.FontStyle;
            // XOR-style flip: the bit is cleared when present and set when absent, and other style
            // flags are kept.
            if (style.HasFlag(FontStyle.Italic))
                style &= ~FontStyle.Italic;
            else
                style |= FontStyle.Italic;

            var newFont = new Font(font.Family, font.Size, style, font.FontDecoration);
            return newFont.WithStyleOf(font);
        }

        public static Font ToggleBold(this Font font)
        {
            if (font is null) throw new ArgumentNullException(nameof(font));
            var style = font.FontStyle;
            if (style.HasFlag(FontStyle.Bold))
                style &= ~FontStyle.Bold;
            else
                style |= FontStyle.Bold;

            var newFont = new Font(font.Family, font.Size, style, font.FontDecoration);
            return newFont.WithStyleOf(font);
        }

        /// <summary>
        /// Example: a measured height of 14.3 gives 15.015, which times 10 rounds to 150, so the
        /// result is 15.0. Rounding away from zero keeps one decimal place.
        /// </summary>
        public static float ComputeLineHeight(this Font font)
        {
            var size = font.MeasureString("Õj|").Height;
            var hh = 1.05f * size;
            return 0.1f * (float) Math.Round(hh * 10f, MidpointRounding.AwayFromZero);
        }

        public static MouseEventArgs MapToContent(this MouseEventArgs args, IFlexControl control)
        {
            return Map(args, control, CoordinateSystem.Content);
        }

        /// <summary>
        /// The Control system is treated as the native space of the incoming args, so they are
        /// returned as-is. For any other system, new args are built that differ only in the mapped
        /// location.
        /// </summary>
        public static MouseEventArgs Map(this MouseEventArgs args, IFlexControl control, CoordinateSystem system)
        {
            if (system == CoordinateSystem.Control) return args;

            var loc = args.Location;
            loc = control.Map(loc, CoordinateSystem.Control, system);
            return new MouseEventArgs(args.Buttons, args.Modifiers, loc, args.Delta, args.Pressure);
        }

        public static void DelayedInvoke(this Control control, Action action)
        {
            DelayedInvoke(control, TimeSpan.FromMilliseconds(20), action);
        }

        /// <summary>
        /// The timer fires once, because the period is infinite. The null-conditional Dispose
        /// covers a callback that runs before the assignment to timer completes, for example with a
        /// zero delay. The action runs on the UI thread via RhinoApp, not on the timer thread.
        /// </summary>
        public static void DelayedInvoke(this Control control, TimeSpan delay, Action action)
        {
            Timer timer = null;
            timer = new Timer(delegate(object obj)
            {
                RhinoApp.InvokeOnUiThread(action);
                timer?.Dispose();
            }, null, delay, Timeout.InfiniteTimeSpan);
        }

        public static void DelayedInvoke<T>(this Control control, Action<T> action, T value)
        {
            DelayedInvoke(control, TimeSpan.FromMilliseconds(20), action, value);
        }

        public static void DelayedInvoke<T>(this Control control, TimeSpan delay, Action<T> action, T value)
        {
            Timer timer = null;
            timer = new Timer(delegate(object obj)
            {
                RhinoApp.InvokeOnUiThread(action, value);
                timer?.Dispose();
            }, null, delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// On the UI thread, the control is invalidated at once. From any other thread, the
        /// invalidation is queued asynchronously. A null application or control makes the call a
        /// no-op.
        /// </summary>
        public static void InvalidateSafe(this Control control)
        {
            var app = Application.Instance;
            if (app is null || control is null)
                return;

            if (app.IsUIThread)
            {
                control.Invalidate();
                return;
            }

            app.AsyncInvoke(delegate
            {
                // The control may have been disposed between queueing and execution, so the check
                // guards the deferred call.
                if (control.IsDisposed) return;
                control.Invalidate();
            });
        }

        /// <summary>
        /// An already loaded form is corrected immediately. Otherwise the correction waits for the
        /// first Shown, GotFocus or SizeChanged event. Disposed forms are ignored.
        /// </summary>
        public static void LimitFormToScreen(this Form form)
        {
            void LimitForm(object sender, EventArgs e)
            {
                // Limit the dialog to inside its current screen.
                var dialog = sender as Form;
                if (dialog is null)
                    return;
  
                // All three handlers are removed on the first call, so the form is shifted at most
                // once and later user moves or resizes are not undone.
                dialog.Shown -= LimitForm;
                dialog.GotFocus -= LimitForm;
                dialog.SizeChanged -= LimitForm;
                
                var dlgBounds = dialog.Bounds;
                var screenBounds = Screen.FromPoint(dialog.Location).Bounds.ToRectangle();

                // The dialog is already fully contained inside the screen.
                if (screenBounds.Contains(dlgBounds)) return;
  
                // Compute offsets
                var dx = 0;
                // Example: screen X 0 to 1920 and a dialog at X 1800 with width 300 has Right
                // 2100, so dx is -180. The left edge is checked first, so it wins when both edges
                // overflow.
                if (dlgBounds.X < screenBounds.X)
                    dx = screenBounds.X - dlgBounds.X;
                else if (dlgBounds.Right > screenBounds.Right)
                    dx = screenBounds.Right - dlgBounds.Right;
  
                var dy = 0;
                if (dlgBounds.Y < screenBounds.Y)
                    dy = screenBounds.Y - dlgBounds.Y;
                else if (dlgBounds.Bottom > screenBounds.Bottom)
                    dy = screenBounds.Bottom - dlgBounds.Bottom;

                // Apply the new location.
                dialog.Location += new Size(dx, dy);
            }

            if (form.Loaded)
            {
                LimitForm(form, null);
                return;
            }
            
            if (form.IsDisposed) return;
            
            form.Shown += LimitForm;
            form.GotFocus += LimitForm;
            form.SizeChanged += LimitForm;
        }

        /// <summary>
        /// The Highlight colour is used only for a selected cell in a focused grid. Unselected
        /// cells, and selected cells in an unfocused grid, get the Control colour.
        /// </summary>
        public static Color CellBackColor(this CellPaintEventArgs args, TreeGridView grid)
        {
            return args.CellState != CellStates.Selected ? SystemColors.Control :
                grid.HasFocus ? SystemColors.Highlight : SystemColors.Control;
        }

        public static DialogResult Show(this global::Eto.Forms.OpenFileDialog dialog, Window parent = null)
        {
            // On macOS the dialog is shown without a parent. Elsewhere it falls back to
            // Editor.ThisOrRhino when no parent is given.
            return Rhino.Runtime.HostUtils.RunningOnOSX
                ? dialog.ShowDialog(null)
                : dialog.ShowDialog(parent ?? Editor.ThisOrRhino);
        }

        public static DialogResult Show(this SaveFileDialog dialog, Window parent = null)
        {
            return Rhino.Runtime.HostUtils.RunningOnOSX
                ? dialog.ShowDialog(null)
                : dialog.ShowDialog(parent ?? Editor.ThisOrRhino);
        }

        /// <summary>
        /// Adds a control with a label to the left of the control.
        /// </summary>
        public static StackLayoutItem AddWithLabel(this Collection<StackLayoutItem> items,
          string text, string[] labels, Control control, bool expand = false)
        {
            var linker = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = Padding.Empty,
                Spacing = 5
            };

            var label = new Label
            {
                Text = text,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Right
            };

            //If we pass a label array we are trying
            //to standardize the columns across controls
            if (!ArrayEx.IsNullOrEmpty(labels))
            {
                var font = SystemFonts.Label();
                var desired = font.MeasureString(text).Width;

                foreach (var l in labels)
                    desired = Math.Max(desired, font.MeasureString(l).Width);

                label.Width = (int) Math.Ceiling(desired) + 5;
            }

            linker.Items.Add(new StackLayoutItem(label, false));
            // Only the control stretches, so the label keeps its measured or natural width.
            linker.Items.Add(new StackLayoutItem(control, true));

            var item = new StackLayoutItem(linker, expand);
            items.Add(item);
            
            return item;
        }
    }
}
