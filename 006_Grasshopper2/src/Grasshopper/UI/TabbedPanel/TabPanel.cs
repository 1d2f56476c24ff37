/*
 * Arranges the visible items of one section as a grid of square cells with a fixed number of rows,
 * and draws the panel. LayoutItems must run after Rows or the section changes: CreateItems
 * rebuilds the item list, StackItems gives each item a row, a column and bounds by filling columns
 * top to bottom and left to right with a wider gap between slots, and AdaptBounds sets the panel
 * size. Item bounds are relative to the panel's top-left, so drawing adds the panel offset and hit
 * testing subtracts it. Columns, LeastRelevantColumn and RemoveColumn let a caller drop the
 * lowest-ranked column and lay out the rest again. The display name follows the UI language
 * through a translation callback that raises NameChanged.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Extensions;
using Grasshopper.Localisation;
using Grasshopper.UI.Icon;

using static Grasshopper.UI.TabbedPanel.Layout;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// The order of _items is the layout order; Columns, ColumnCount and DrawSlots all depend on
    /// items running by column from left to right.
    /// </summary>
    public sealed class TabPanel
    {
        #region Private functions

        /// <summary>
        /// Defines the layout of this panel.
        /// </summary>
        private readonly List<TabItem> _items = new List<TabItem>();

        #endregion

        /// <summary>
        /// Constructs a new tab panel.
        /// </summary>
        /// <param name="section">The section contained within this panel.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public TabPanel(CompositionSection section)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Rows = 1;
            DisplayName = section.Name;
            // English is the starting language, so the next line starts a translation only when
            // the UI language is something else; otherwise the section's own name is kept.
            DisplayLanguage = Language.English;
            UpdateLocalisedName(Settings.PrimaryUiLanguage);
        }

        /// <summary>
        /// Internal event called whenever the name is changed.
        /// </summary>
        internal event EventHandler NameChanged;

        #region Public properties

        public CompositionSection Section { get; }

        /// <summary>
        /// The language is recorded before the translation is requested, so repeated calls with the
        /// same language do not request it again; the name and NameChanged are updated in the
        /// callback.
        /// </summary>
        private void UpdateLocalisedName(Language language)
        {
            if (language == DisplayLanguage) return;

            DisplayLanguage = language;

            Translation.TranslateAndAssign(Section.Name, language, n =>
            {
                DisplayName = n;
                NameChanged?.Invoke(this, new EventArgs());
            });
        }

        internal string DisplayName { get; set; }

        private Language DisplayLanguage { get; set; }

        public int Rows { get; set; }

        public RectangleF Bounds { get; set; }

        /// <summary>
        /// The strip of height PanelBar along the bottom of the panel, where the section name is
        /// drawn.
        /// </summary>
        public RectangleF BarBounds =>
            new RectangleF(
                Bounds.Left, Bounds.Bottom - PanelBar,
                Bounds.Width, PanelBar);

        /// <remarks>
        /// Also used for setting the width of the panel, so make sure this is updated properly!
        /// </remarks>
        public void LayoutItems()
        {
            // The order matters, because StackItems lays out the list that CreateItems has just
            // filled.
            CreateItems();
            StackItems();
        }

        #endregion

        #region Private functions and properties

        private void CreateItems()
        {
            _items.Clear();
            // With zero rows no items are built, so StackItems falls back to the name-width size.
            if (Rows == 0) return;

            var obscure = (bool)Settings.ShowObscure;

            // Items are added slot by slot in section order, which lets StackItems find slot
            // changes by comparing each item with the one before it; items ranked Obscure are
            // included only when the ShowObscure setting is on.
            foreach (var slot in Section.Slots)
                foreach (var item in slot.Items)
                    if (item.Visible)
                        if (item.Nomen.Rank != Rank.Obscure || obscure)
                            _items.Add(new TabItem(item));
        }

        private void StackItems()
        {

            // An empty panel is as wide as the section name in the small font plus 10, and as tall
            // as HeightOfPanel gives for the row count.
            if (Rows == 0 || _items.Count == 0)
            {
                var width = StandardFonts.Sans(FontSize.Small, FontStyle.None)
                    .MeasureString(Section.Name)
                    .Width + 10f;
                
                var height = HeightOfPanel(Rows);

                Bounds = new RectangleF(Bounds.Left, Bounds.Top, width, height);

                return;
            }

            
            // The first cell starts one gap in from the panel's top-left corner.
            var x = ItemGap;
            var y = ItemGap;
            var row = 0;
            var col = 0;

            void NextSlot()
            {
                // row 0 means the last cell just wrapped to a new column, so x and col have already
                // moved past that column and only one extra gap is added.
                if (row == 0)
                {
                    x += ItemGap;
                    y = ItemGap;
                }
                else
                {
                    // A partly filled column is closed: x moves past its cells and a slot gap of
                    // two item gaps is added. For example, with Rows 2, item size S and gap G, a
                    // third item of a slot ends up at x = 2G + S, and the first item of the next
                    // slot at x = 4G + 2S in column 2.
                    x += ItemSize;
                    x += ItemGap;
                    x += ItemGap; // slot-gap is two item-gaps
                    y = ItemGap;
                    col++;
                }

                row = 0;
            }

            void NextCell()
            {
                // Moves down one cell, or when the column is full wraps to the top of the next
                // column, one gap to the right.
                row++;
                if (row < Rows)
                {
                    y += ItemSize;
                    y += ItemGap;
                }
                else
                {
                    row = 0;
                    col++;
                    x += ItemSize;
                    x += ItemGap;
                    y = ItemGap;
                    // assert row = 0
                }
            }

            void PlaceItem(TabItem item)
            {
                item.Row = row;
                item.Column = col;
                // The bounds are relative to the panel, not to the control.
                item.Bounds = new RectangleF(x, y, ItemSize, ItemSize);
            }

            var slot = 0;
            // The first item never calls NextSlot, so the grid starts at column 0 whatever slot it
            // belongs to.
            var start = true;
            foreach (var item in _items)
            {
                var itemSlot = item.Content.Nomen.Slot;
                if (start) start = false;
                else if (itemSlot != slot) NextSlot();

                slot = itemSlot;

                PlaceItem(item);
                NextCell();
            }

            AdaptBounds();
        }

        private void AdaptBounds()
        {
            var left = Bounds.Left;
            var top = Bounds.Top;
            var right = 50f;
            var height = HeightOfPanel(Rows);

            // Items only ever move rightward while stacking, so the last item has the rightmost
            // edge; since item bounds are relative to the panel, that edge plus a gap is the panel
            // width.
            if (_items.Count > 0 && Rows > 0)
                right = _items.Last().Bounds.Right + ItemGap;

            Bounds = new RectangleF(left, top, right, height);
        }

        internal IEnumerable<TabItem> Items
        {
            get { for (var i = 0; i < _items.Count; i++) yield return _items[i]; }
        }

        internal IEnumerable<TabItem[]> Columns
        {
            get
            {
                // Groups runs of items with the same Column into arrays; this depends on items
                // being in column order, which StackItems produces.
                if (Rows == 0 || _items.Count == 0) yield break;

                var col = new List<TabItem>(Rows);
                var c = _items[0].Column;

                foreach (var item in _items)
                {
                    if (item.Column == c)
                    {
                        col.Add(item);
                        // ReSharper disable once RedundantJumpStatement
                        continue;
                    }

                    if (col.Count > 0) yield return col.ToArray();
                    col.Clear();
                    col.Add(item);
                    c = item.Column;
                }

                if (col.Count > 0) yield return col.ToArray();
            }
        }

        internal int ColumnCount
        {
            get
            {
                if (Rows == 0) return 0;
                if (_items.Count == 0) return 0;
                // Holds because the last item has the highest column and columns are numbered from
                // 0 without gaps after each restack.
                return _items.Last().Column + 1;
            }
        }

        internal (int Column, int Sum) LeastRelevantColumn
        {
            get
            {
                // Returns (-1, 0) with no rows, and (-1, int.MaxValue) when there are rows but no
                // columns.
                if (Rows == 0) return (-1, 0);

                var toBeRemoved = -1;
                var currentSum = int.MaxValue;

                foreach (var column in Columns)
                {
                    var columnSum = 0;
                    foreach (var item in column) columnSum += (int)item.Content.Nomen.Rank;
                    // Adds up the integer values of the item ranks; because the test uses <=, ties
                    // go to the rightmost column, so sums of 5, 3, 3 select column 2.
                    if (columnSum <= currentSum)
                    {
                        toBeRemoved = column[0].Column;
                        currentSum = columnSum;
                    }
                }

                return (toBeRemoved, currentSum);
            }
        }

        internal bool RemoveColumn(int index)
        {
            var previousCount = _items.Count;
            // Runs backwards so that RemoveAt does not shift items that have not been checked yet.
            for (var i = _items.Count - 1; i >= 0; i--)
                if (_items[i].Column == index)
                    _items.RemoveAt(i);
            var nextCount = _items.Count;
            if (previousCount == nextCount) return false;
            // Restacking renumbers the columns without gaps; the removed items stay out until
            // LayoutItems rebuilds the list.
            StackItems();
            return true;
        }

        internal TabItem ItemAt(PointF point)
        {
            // Converts the point into panel-relative coordinates to match the item bounds.
            point = point.Move(-Bounds.X, -Bounds.Y);
            foreach (var item in _items)
            {
                // Each cell is tested with its rectangle adjusted by 2 on every side, the same
                // rectangle the selection highlight fills; the first match in layout order is
                // returned.
                var adjust = item.Bounds.AdjustSides(2f).Contains(point, 0f);
                if (adjust) return item;
            }

            return null;
        }

        public static Font PanelFont => StandardFonts.Sans(FontSize.Small, FontStyle.None);

        #endregion

        #region On-screen drawing methods

        internal void Draw(Context context, TabItem selectedItem)
        {
            // The slab is drawn first, then the slot dividers, then the icons on top.
            DrawSlab(context);
            DrawSlots(context);
            DrawItems(context, selectedItem);
        }

        private void DrawSlab(Context context)
        {
            var g = context.Graphics;

            using (var shape = Bounds.ToRoundedRectangle(TabRadius))
            {
                g.DrawPath(SystemColors.ControlText, shape);
            }

            using (var bar = Bounds.RoundedBottomPath(new CornerRadii(0, TabRadius, 0, TabRadius), PanelBar))
            {
                g.FillPath(SystemColors.ControlText, bar);
            }

            // Refreshes the localised name on each draw; a new translation is only requested when
            // the language has changed.
            UpdateLocalisedName(Settings.PrimaryUiLanguage);

            using (var brush = new SolidBrush(SystemColors.Control))
            {
                // The name is kept to one line inside the bar and trimmed with an ellipsis when it
                // is too long.
                g.DrawText(PanelFont, brush,
                    BarBounds.AdjustSides(-2f, -1f, -2f, 10f),
                    DisplayName,
                    FormattedTextWrapMode.None,
                    FormattedTextAlignment.Center,
                    FormattedTextTrimming.CharacterEllipsis);
            }
        }

        /// <summary>
        /// Draws a faint vertical divider before each column whose first item belongs to a
        /// different slot than the column before it.
        /// </summary>
        private void DrawSlots(Context context)
        {
            var g = context.Graphics;

            int slot = 0, column = 0;

            using (var pen = new Pen(SystemColors.ControlText.WithA(0.1f), 1f))
            {
                foreach (var item in _items)
                {
                    var itemSlot = item.Content.Nomen.Slot;

                    // Column-0 items reset the tracking and never get a divider.
                    if (item.Column == 0)
                    {
                        column = 0;
                        slot = itemSlot;
                        continue;
                    }


                    // Only the first item of each column is looked at; the rest of the column is
                    // skipped.
                    if (item.Column == column) continue;
                    if (itemSlot != slot)
                    {
                        // Columns from different slots are two gaps apart, so a line one gap left
                        // of the item falls midway between them.
                        var bound = item.Bounds.Left - ItemGap;
                        bound += Bounds.Left;
                        g.DrawLine(pen, bound, Bounds.Top + 2f, bound, Bounds.Bottom - PanelBar - 2f);
                    }

                    slot = itemSlot;
                    column = item.Column;
                }
            }
        }
        
        /// <summary>
        /// Draw the icons.
        /// </summary>
        /// <param name="context">The context on which these icons are drawn.
        /// </param>
        private void DrawItems(Context context, TabItem selectedItem)
        {
            var g = context.Graphics;

            foreach (var item in _items)
            {
                var layout = item.Bounds;
                // Moves the panel-relative cell bounds into the control's coordinates.
                layout = layout.Move(Bounds.X, Bounds.Y);

                var tone = SystemColors.Control;

                if (item == selectedItem)
                {
                    tone = OpenColor.Blue2;
                    var layout2 = layout.AdjustSides(2f);
                    g.FillRectangle(tone, layout2);
                    g.DrawRectangle(OpenColor.Blue8, layout2);
                }

                var icon = item.Content.Icon;
                // An item without an icon shows only its selection highlight, if it is selected.
                if (icon is null) continue;

                var shadow = item.Content.IconDropShadow;
                if (shadow != null)
                {
                    // The shadow is drawn first so the icon covers it; it uses the cell adjusted
                    // by 3 on every side and moved down by 1.
                    context.Graphics.DrawImage(shadow, layout.AdjustSides(3f).Move(0f, 1f));
                }
                
                // Normal icon (not for drop shadow).
                var iconContext = new IconContext(context, layout, tone);
                // The tone is Blue2 for the selected item and Control otherwise.
                icon.Draw(iconContext);
            }
        }

        #endregion
    }
}
