/*
 * Horizontal strip of controls held in a single table row inside a table layout with no padding.
 * Controls, separators and spacers are added or inserted as cells, and a control can be allowed to
 * take spare width. SetStyle switches label rendering and tray visibility from a progress tray
 * style, and FitTextToLabel trims text to the width the other items leave free. UpdateTheme passes
 * the theme change on to every themeable item.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Components;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Controls
{
    internal class ControlBoardTray : BasePanel
    {
        #region Members

        /// <summary>
        /// Padding and spacing start at zero; the Spacing property sets both dimensions to one
        /// value.
        /// </summary>
        protected readonly TableLayout m_trayContainer = new()
        {
            Padding = Padding.Empty,
            Spacing = Size.Empty
        };

        protected readonly TableRow m_tray = new();

        #endregion
        #region Getters/Setters

        public int Spacing
        {
            get => m_trayContainer.Spacing.Width;
            set => m_trayContainer.Spacing = new Size(value, value);
        }

        /// <summary>
        /// Yields each cell's control in row order, including separators and spacer panels.
        /// </summary>
        public IEnumerable<Control> Items => m_tray.Cells.Select(i => i.Control);

        #endregion

        #region Constructors

        public ControlBoardTray()
        {
            // The single row is the only row this container holds, and the container becomes the
            // panel's content.
            m_trayContainer.Rows.Add(m_tray);
            Content = m_trayContainer;
        }

        #endregion
        #region Handle Methods

        /// <summary>
        /// TextOnMessage turns on-message rendering on for every ControlBoardLabel and any other
        /// style turns it off; only Hidden hides the tray.
        /// </summary>
        public void SetStyle(ControlBoardProgressTrayStyle style)
        {
            bool toggle = ControlBoardProgressTrayStyle.TextOnMessage == style;
            foreach (var item in Items.OfType<ControlBoardLabel>())
                item.ToggleOnMessage(toggle);

            Visible = !(ControlBoardProgressTrayStyle.Hidden == style);
        }

        /// <summary>
        /// Call this method right before rendering the <see cref="Items"/> everytime the available <paramref name="width"/> changes.
        /// </summary>
        /// <returns>The final fitted <paramref name="text"/>.</returns>
        public string FitTextToLabel(int width, string text, Label label)
        {
            // Blank text yields an empty string, and only the first line of any other text is
            // kept.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            text = text.FirstLine();


            // Each other item's width plus one spacing is subtracted; e.g. width 500 with other
            // items of 80 and 40 and spacing 4 leaves 500 - 84 - 44 = 372 px for the label.
            int fullWidth = width;
            foreach (var item in Items)
            {
                if (item != label)
                    fullWidth -= item.Width + Spacing;
            }

            return text.FitText(label.Font, fullWidth);
        }

        #endregion
        #region Tray Control Methods

        /// <summary>
        /// fit sets ScaleWidth, so the cell can take the spare horizontal width.
        /// </summary>
        public virtual void AddToTray(Control control, bool fit = false)
        {
            m_tray.Cells.Add(new TableCell(control, false) { ScaleWidth = fit });
        }
        public virtual void InsertToTray(int index, Control control, bool fit = false)
        {
            m_tray.Cells.Insert(index, new TableCell(control, false) { ScaleWidth = fit });
        }

        public virtual Separator AddSeparatorToTray(bool compact = true)
        {
            var separator = new Separator(compact);
            m_tray.Cells.Add(separator);
            return separator;
        }
        public virtual Separator InsertSeparatorToTray(int index, bool compact = true)
        {
            var separator = new Separator(compact);
            m_tray.Cells.Insert(index, separator);
            return separator;
        }

        /// <summary>
        /// A fixed-width empty panel used as a gap.
        /// </summary>
        public void AddSpacerToTray(int width)
        {
            m_tray.Cells.Add(new Panel() { Width = width });
        }

        /// <summary>
        /// Adds each item's width plus one spacing, so the total includes a trailing spacing; e.g.
        /// items of 80 and 40 with spacing 4 give 128.
        /// </summary>
        public int GetItemsWidth()
        {
            int width = 0;
            foreach (var item in Items)
            {
                width += item.Width + Spacing;
            }
            return width;
        }

        public void ClearTray() => m_tray.Cells.Clear();

        #endregion

        /// <summary>
        /// Only items that implement IThemeable are refreshed.
        /// </summary>
        public override void UpdateTheme()
        {
            base.UpdateTheme();
            foreach (var item in Items.OfType<IThemeable>())
                item.UpdateTheme();
        }
    }
}
