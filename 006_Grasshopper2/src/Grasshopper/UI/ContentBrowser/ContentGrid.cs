/*
 * Shows a ContentSet as a grid of icon tiles with captions, grouped under one heading per chapter,
 * and supports mouse and keyboard selection. The constructor wraps each Content in an Item and
 * groups the Items by chapter, and a change in the set rebuilds these groups. Filtering, resizing
 * and icon-size changes only mark the layout dirty and repaint. The next draw then runs Layout,
 * which gives every visible Item a frame and rebuilds the heading lines. Hit-testing, hover and
 * drawing all read those frames, and selection lives on the Items and is reported through
 * SelectionChanged and SelectionAccepted.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ContentBrowser
{
    public sealed class ContentGrid : FlexControl
    {
        /// <summary>
        /// Pixel rectangles of one tile, set by Layout: the whole tile (used for hit-testing, the
        /// hover outline and the highlight), the icon square at its top, and the caption area below
        /// the icon.
        /// </summary>
        private readonly struct ItemFrame
        {
            public ItemFrame(Rectangle outline, Rectangle icon, Rectangle text)
            {
                this.Outline = outline;
                this.Icon = icon;
                this.Text = text;
            }
            public Rectangle Icon { get; }
            public Rectangle Text { get; }
            public Rectangle Outline { get; }
        }
        /// <summary>
        /// Per-tile state around one Content: whether the filters show it, whether it is selected,
        /// its current frame, the hover-outline animation, and caption text that is sized once when
        /// the Item is made.
        /// </summary>
        private sealed class Item
        {
            public Item(Content content, (int Min, int Max) textWidth)
            {
                this.Visible = true;
                this.Content = content;
                // Hover strength starts at 0, so no outline is drawn until MouseMoveHandler
                // changes it.
                UxEdge = Animators.Finished<float>(0f, Duration.Fast, Motion.Linear);
                var font = SystemFonts.Label();
                Text0 = ResolveText0(content.Nomen.Name, font, textWidth);
                // This is the measured width of the laid-out caption, not its MaximumWidth limit.
                // TextSize and DrawItem use it to size the tiles and centre the caption.
                TextWidth = Text0.Measure().Width;
                // This must run after TextWidth is set, because ResolveText1 reads it.
                Text1 = ResolveText1(content.Nomen.Name, font);
            }
            /// <summary>
            /// Picks the caption layout in three steps. A name no wider than min, or no wider than
            /// max and without a space, stays on one line at its own width. Otherwise Break tries
            /// to split it at a space or hyphen; if that gives exactly two parts and the wider part
            /// fits within max, the two parts are stacked at that width. In any other case the
            /// whole string wraps by character at max width, is capped at two lines and is trimmed
            /// with an ellipsis. Example with (36, 60): a 50-wide name without spaces stays on one
            /// line.
            /// </summary>
            private FormattedText ResolveText0(string text, Font font, (int Min, int Max) textWidth)
            {
                var size = font.MeasureString(text);
                if (size.Width <= textWidth.Min || (size.Width <= textWidth.Max && !text.Contains(" ")))
                {
                    return new FormattedText
                    {
                        Font = font,
                        Text = text,
                        MaximumWidth = (int)Math.Ceiling(size.Width),
                        MaximumHeight = 1 * font.LineHeight,
                        Alignment = FormattedTextAlignment.Center,
                        Wrap = FormattedTextWrapMode.Character,
                        Trimming = FormattedTextTrimming.CharacterEllipsis,
                    };
                }
                var broken = text.Break(font, 2, new[] { ' ', '-' }, new[] { '#' });
                if (broken.Length == 2)
                {
                    var sizeA = font.MeasureString(broken[0]);
                    var sizeB = font.MeasureString(broken[1]);
                    var width = Math.Max(sizeA.Width, sizeB.Width);
                    if (width <= textWidth.Max)
                    {
                        return new FormattedText
                        {
                            Font = font,
                            Text = broken[0] + System.Environment.NewLine + broken[1],
                            MaximumWidth = (int)Math.Ceiling(width),
                            MaximumHeight = 2 * font.LineHeight,
                            Alignment = FormattedTextAlignment.Center,
                            Wrap = FormattedTextWrapMode.Character,
                            Trimming = FormattedTextTrimming.CharacterEllipsis,
                        };
                    }
                }
                return new FormattedText
                {
                    Font = font,
                    Text = text,
                    MaximumWidth = textWidth.Max,
                    MaximumHeight = 2 * font.LineHeight,
                    Alignment = FormattedTextAlignment.Center,
                    Wrap = FormattedTextWrapMode.Character,
                    Trimming = FormattedTextTrimming.CharacterEllipsis,
                };
            }
            /// <summary>
            /// Same caption at the Text0 width, but with no height cap, so it can grow to as many
            /// lines as the name needs.
            /// </summary>
            private FormattedText ResolveText1(string text, Font font)
            {
                return new FormattedText
                {
                    Font = font,
                    Text = text,
                    MaximumWidth = this.TextWidth,
                    MaximumHeight = float.PositiveInfinity,
                    Alignment = FormattedTextAlignment.Center,
                    Wrap = FormattedTextWrapMode.Character,
                    Trimming = FormattedTextTrimming.CharacterEllipsis,
                };
            }
            public Content Content { get; }
            public bool Visible { get; set; }
            public bool Selected { get; set; }
            public ItemFrame Frame { get; set; }
            public float TextWidth { get; }
            public FormattedText Text0 { get; }
            public FormattedText Text1 { get; }
            public Animated<float> UxEdge { get; set; }
        }
        /// <summary>
        /// Cast to int, this is the icon side in pixels. It also drives the caption width limits,
        /// the tile height and the icon rectangle.
        /// </summary>
        public ContentGridIconSize IconSize { get; set; } = ContentGridIconSize.Large;
        /// <summary>
        /// One inner array per chapter, in order of first appearance in the set. The whole array is
        /// replaced whenever the set raises ItemsChanged.
        /// </summary>
        private Item[][] _items;
        /// <summary>
        /// Set by InvalidateLayout and cleared by Layout. It starts true so that the first draw
        /// lays out the tiles.
        /// </summary>
        private bool _layoutDirty = true;
        /// <summary>
        /// TilePadding is the gap between the tile edge, the icon and the caption, TileSpacing is
        /// the gap between tiles and rows, and GroupHeight is the height of each chapter heading
        /// row.
        /// </summary>
        private const int TilePadding = 2;
        private const int TileSpacing = 4;
        private const int GroupHeight = 20;
        public ContentGrid(ContentSet content, bool multiSelect)
        {
            this.AllowPan = false;
            this.AllowZoom = false;
            this.AllowDrop = false;
            this.MultiSelect = multiSelect;
            // A null content throws ArgumentNullException before any handler is attached.
            this.Items = content ?? throw new ArgumentNullException(nameof(content));
            this.OrganiseItems(this.Items, out _items);
            this.Draw += this.DrawHandler;
            this.KeyDown += this.KeyDownHandler;
            this.MouseDown += this.MouseDownHandler;
            this.MouseHover += this.HoverHandler;
            this.MouseMove += this.MouseMoveHandler;
            this.MouseLeave += this.MouseLeaveHandler;
            this.MouseDoubleClick += this.MouseDoubleClickHandler;
            base.BackgroundColor = SystemColors.WindowBackground;
            // A rebuild creates new Items, each visible and unselected, so the filter, selection
            // and hover state start over until UpdateVisibleItems runs again.
            content.ItemsChanged += delegate { this.OrganiseItems(content, out _items); this.InvalidateLayout(); };
            this.SizeChanged += delegate { this.InvalidateLayout(); };
        }
        /// <summary>
        /// Groups items by chapter, keeping chapters in order of first appearance and items in set
        /// order within each chapter. Because each chapter's items end up adjacent, Layout sees
        /// every chapter as one run and draws a single heading for it. Example: set order A1, B1,
        /// A2 yields [[A1, A2], [B1]]. The chapter lookup is a linear IndexOf.
        /// </summary>
        private void OrganiseItems(ContentSet content, out Item[][] items)
        {
            var order = new List<string>();
            var items0 = new List<Item[]>();
            foreach (var c in content.Items)
            {
                var index = order.IndexOf(c.Nomen.Chapter);
                if (index < 0)
                {
                    order.Add(c.Nomen.Chapter);
                    // Caption width limits are fixed here from the current IconSize; a later
                    // IconSize change only re-runs Layout and keeps these captions.
                    items0.Add(new[] { new Item(c, (TextMinWidth, TextMaxWidth)) });
                }
                else
                {
                    items0[index] = items0[index].Append(new Item(c, (TextMinWidth, TextMaxWidth)));
                }
            }
            items = items0.ToArray();
        }
        public ContentSet Items { get; }
        /// <summary>
        /// An item stays visible only if its chapter is in categories and its section is in
        /// filters, so an empty set hides everything. Hidden items keep their Selected flag, but
        /// SelectedItems, hit-testing and drawing leave them out.
        /// </summary>
        internal void UpdateVisibleItems(HashSet<string> categories, HashSet<string> filters)
        {
            bool IsVisible(Nomen nomen)
            {
                return categories.Contains(nomen.Chapter) && filters.Contains(nomen.Section);
            }
            foreach (var item in this.AllItems)
            {
                item.Visible = IsVisible(item.Content.Nomen);
            }
            this.InvalidateLayout();
        }
        /// <summary>
        /// Raised after clicks or Escape change the selection. The args carry null when the
        /// selection was cleared.
        /// </summary>
        public event EventHandler<ContentGridSelectionArgs> SelectionChanged;
        /// <summary>
        /// Raised by Enter or a double-click, and only when the selection is not empty.
        /// </summary>
        public event EventHandler<ContentGridSelectionArgs> SelectionAccepted;
        /// <summary>
        /// Walks the chapter groups in order, hidden items included, so items come out grouped by
        /// chapter.
        /// </summary>
        private IEnumerable<Item> AllItems
        {
            get
            {
                foreach (var a in _items)
                {
                    foreach (var b in a)
                    {
                        yield return b;
                    }
                }
            }
        }
        private IEnumerable<Item> VisibleItems
        {
            get
            {
                foreach (var item in this.AllItems)
                {
                    if (item.Visible)
                    {
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Contents of the selected items that are also visible, in grid order. It returns an empty
        /// array when none are selected.
        /// </summary>
        public Content[] SelectedItems
        {
            get
            {
                var selected = new List<Content>();
                foreach (var item in this.VisibleItems)
                {
                    if (item.Selected)
                    {
                        selected.Add(item.Content);
                    }
                }
                return selected.ToArray();
            }
        }
        public bool MultiSelect { get; }
        /// <summary>
        /// Searches the visible items' frames from the last Layout in order and returns the first
        /// tile containing the point. It returns null over gaps and headings.
        /// </summary>
        private Item ItemAt(PointF point)
        {
            foreach (var item in this.VisibleItems)
            {
                if (item.Frame.Outline.Contains(point))
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Enter accepts the selection only when it is non-empty. Escape clears selection on all
        /// items, including hidden ones.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Keys.Enter:
                    var selected = this.SelectedItems;
                    if (selected.Length > 0)
                    {
                        this.SelectionAccepted?.Invoke(this, new ContentGridSelectionArgs(selected));
                    }
                    e.Handled = true;
                    return;
                case Keys.Escape:
                    // Counted before clearing and from visible items only, so SelectionChanged
                    // fires only when a visible item was deselected.
                    int n = this.SelectedItems.Length;
                    foreach (var needle in this.AllItems)
                    {
                        needle.Selected = false;
                    }
                    if (n > 0)
                    {
                        this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(null));
                    }
                    this.Invalidate();
                    e.Handled = true;
                    return;
            }
        }
        private void HoverHandler(object sender, MouseHoverEventArgs e)
        {
            var needle = this.ItemAt(e.ControlPoint);
            if (needle != null)
            {
                // Shows the tooltip with the icon, name and info of the tile under the pointer.
                // Nothing is shown over empty space.
                Grasshopper.UI.Tooltip.Frame.Show(needle.Content.Icon, needle.Content.Nomen.Name, needle.Content.Nomen.Info, false, false);
            }
        }
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            // Compares the button flags exactly, so a press with several buttons down does
            // nothing.
            switch (e.Buttons)
            {
                case MouseButtons.Primary:
                    this.MouseDownHandlerPrimary(e);
                    return;
                case MouseButtons.Alternate:
                    this.MouseDownHandlerAlternate(e);
                    return;
            }
        }
        /// <summary>
        /// A click on empty space clears the visible selection and raises SelectionChanged with
        /// null only if something was deselected. A click on a tile acts by the SelectionMode
        /// derived from the event. The early returns leave the selection unchanged and skip both
        /// the event and the repaint.
        /// </summary>
        private void MouseDownHandlerPrimary(MouseEventArgs e)
        {
            var needle = this.ItemAt(e.Location);
            if (needle == null)
            {
                var selectedItemCount = 0;
                foreach (var item in this.VisibleItems)
                {
                    if (item.Selected)
                    {
                        item.Selected = false;
                        selectedItemCount++;
                    }
                }
                if (selectedItemCount > 0)
                {
                    this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(null));
                }
            }
            else
            {
                switch (e.SelectionMode())
                {
                    // An already selected tile keeps the whole current selection, for example a
                    // multi-selection. Otherwise this tile becomes the only selection.
                    case SelectionMode.Promote:
                        if (needle.Selected)
                        {
                            return;
                        }
                        foreach (var item in this.VisibleItems)
                        {
                            // Only visible items are reset. Hidden items keep their flags, which
                            // SelectedItems ignores.
                            item.Selected = item == needle;
                        }
                        this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(this.SelectedItems));
                        break;
                    // A selected tile is deselected. An unselected tile is added when MultiSelect
                    // is on, or becomes the only selection when it is off.
                    case SelectionMode.Inverse:
                        if (needle.Selected)
                        {
                            needle.Selected = false;
                        }
                        else if (this.MultiSelect)
                        {
                            needle.Selected = !needle.Selected;
                        }
                        else
                        {
                            foreach (var item in this.VisibleItems)
                            {
                                item.Selected = item == needle;
                            }
                        }
                        this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(this.SelectedItems));
                        break;
                    // Adds the tile when MultiSelect is on and replaces the selection when it is
                    // off. It does nothing if the tile is already selected.
                    case SelectionMode.Include:
                        if (needle.Selected)
                        {
                            return;
                        }
                        if (this.MultiSelect)
                        {
                            needle.Selected = true;
                        }
                        else
                        {
                            foreach (var item in this.VisibleItems)
                            {
                                item.Selected = item == needle;
                            }
                        }
                        this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(this.SelectedItems));
                        break;
                    // Only removes the tile, so a click on an unselected tile changes nothing.
                    case SelectionMode.Exclude:
                        if (!needle.Selected)
                        {
                            return;
                        }
                        needle.Selected = false;
                        this.SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(this.SelectedItems));
                        break;
                }
            }
            Invalidate();
        }
        private void MouseDownHandlerAlternate(MouseEventArgs e)
        {
            // Each radio item shows whether it matches the current IconSize. Choosing one sets
            // IconSize and marks the layout dirty.
            var menu = new ContextMenu();
            menu.AddItem(Cmd.CreateRadio("Small Icons", "Display content items using small icons.", this.IconSize == ContentGridIconSize.Small, delegate { this.IconSize = ContentGridIconSize.Small; InvalidateLayout(); }));
            menu.AddItem(Cmd.CreateRadio("Medium Icons", "Display content items using medium icons.", this.IconSize == ContentGridIconSize.Medium, delegate { this.IconSize = ContentGridIconSize.Medium; InvalidateLayout(); }));
            menu.AddItem(Cmd.CreateRadio("Large Icons", "Display content items using large icons.", this.IconSize == ContentGridIconSize.Large, delegate { this.IconSize = ContentGridIconSize.Large; InvalidateLayout(); }));
            menu.Show();
        }
        /// <summary>
        /// Accepts the current selection wherever the click landed, and raises nothing when the
        /// selection is empty.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            var selected = this.SelectedItems;
            if (selected.Length == 0)
            {
                return;
            }
            this.SelectionAccepted?.Invoke(this, new ContentGridSelectionArgs(selected));
        }
        /// <summary>
        /// Gives 1f to the tile under the pointer and 0f to every other visible tile through
        /// Animated's += operator. DrawItem turns the animated result into the alpha of the hover
        /// outline.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            foreach (var item in this.VisibleItems)
            {
                if (item.Frame.Outline.Contains(e.Location))
                {
                    item.UxEdge += 1f;
                }
                else
                {
                    item.UxEdge += 0f;
                }
            }
            this.Invalidate();
        }
        /// <summary>
        /// Gives 0f to every visible tile so that their hover outlines fade out.
        /// </summary>
        private void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            foreach (var item in this.VisibleItems)
            {
                item.UxEdge += 0f;
            }
            this.Invalidate();
        }
        /// <summary>
        /// The caption maximum is twice the icon side, but never less than 60, and the minimum is
        /// the icon side plus 12. Example: an icon side of 24 gives (36, 60) and 48 gives (60, 96).
        /// </summary>
        private int TextMaxWidth => Math.Max(60, 2 * (int)IconSize);
        private int TextMinWidth => 12 + (int)IconSize;
        /// <summary>
        /// Only flags the layout; the layout work happens inside the next draw.
        /// </summary>
        private void InvalidateLayout()
        {
            this._layoutDirty = true;
            this.Invalidate();
        }
        /// <summary>
        /// Heading rows from the last Layout, in top-to-bottom order. Each holds a full-width line
        /// through the middle of its row and the upper-cased chapter name.
        /// </summary>
        private readonly List<(LineF Line, string Text)> _lines = new();
        /// <summary>
        /// Flows the visible tiles left to right, wrapping to a new row when a tile would cross the
        /// right edge, and opens a new row plus heading whenever the chapter changes. All tiles
        /// share one size, taken from the widest and tallest caption. Example: a 60×30 caption and
        /// an icon side of 24 give 64×60 tiles. In a 200-wide control these sit at x 0, 68 and 136,
        /// and the fourth tile wraps because 204 + 64 &gt; 200.
        /// </summary>
        private void Layout()
        {
            if (!this._layoutDirty)
            {
                return;
            }
            this._layoutDirty = false;
            var textSize = TextSize();
            var itemSize = new Size(textSize.Width + 2 * TilePadding, textSize.Height + 3 * TilePadding + (int)this.IconSize);
            var x = 0;
            var y = 0;
            this._lines.Clear();
            // Starting from an empty string makes the first item open a heading, unless its own
            // chapter is empty.
            var chapter = string.Empty;
            foreach (var item in this.VisibleItems)
            {
                if (chapter != item.Content.Nomen.Chapter)
                {
                    chapter = item.Content.Nomen.Chapter;
                    // A chapter that starts mid-row first closes that row. At x = 0 the heading
                    // goes straight below the last row.
                    if (x > 0)
                    {
                        y += itemSize.Height + TileSpacing;
                        x = 0;
                    }
                    // The heading line sits at y + 10, half of GroupHeight, and spans the current
                    // control width.
                    this._lines.Add((new LineF(0, y + 1 * GroupHeight / 2, this.Width, y + 1 * GroupHeight / 2), chapter.ToUpper()));
                    y += GroupHeight;
                }
                // The x > 0 test keeps at least one tile per row, so a tile wider than the control
                // is still placed and simply overflows.
                if (x > 0 && x + itemSize.Width > this.Width)
                {
                    x = 0;
                    y += itemSize.Height + TileSpacing;
                }
                var container = new Rectangle(new Point(x, y), itemSize);
                // The icon square is centred horizontally, TilePadding below the top of the tile.
                // The caption takes the rest of the tile inside the padding.
                var icon = Rectangle.FromCenter(new Point(container.MiddleX, container.Y + TilePadding + (int)this.IconSize / 2), new Size((int)this.IconSize, (int)this.IconSize));
                var captn = Rectangle.FromSides(container.X + TilePadding, icon.Bottom + TilePadding, container.Right - TilePadding, container.Bottom - TilePadding);
                item.Frame = new ItemFrame(container, icon, captn);
                x = container.Right + TileSpacing;
            }
            // Closes the last row. With no visible items, Height becomes the icon side plus 10.
            y += itemSize.Height + TileSpacing;
            // Height is assigned only when the value differs.
            if (this.Height != y)
            {
                this.Height = y;
            }
        }
        /// <summary>
        /// Takes the largest measured caption width and the largest Text0 height limit (one or two
        /// line heights) over the visible items, rounded up. It returns 0×0 when nothing is
        /// visible.
        /// </summary>
        private Size TextSize()
        {
            float maxWidth = 0;
            float maxHeight = 0;
            foreach (var item in this.VisibleItems)
            {
                maxWidth = Math.Max(maxWidth, item.TextWidth);
                maxHeight = Math.Max(maxHeight, item.Text0.MaximumHeight);
            }
            return new Size((int)Math.Ceiling(maxWidth), (int)Math.Ceiling(maxHeight));
        }
        /// <summary>
        /// Ensures the Scroll handler is attached to the parent Scrollable only once, on the first
        /// draw that finds one.
        /// </summary>
        private bool _scrollEventHandled;
        private void ScrollHandler(object sender, ScrollEventArgs e) { Invalidate(); }
        /// <summary>
        /// Runs Layout first so that the frames match the current state. The viewport starts as the
        /// control's own rectangle; inside a Scrollable it narrows to the scroll position plus the
        /// client size, so off-screen headings and tiles are skipped. An exception while reading
        /// these values is swallowed and the full rectangle is kept.
        /// </summary>
        private void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            this.Layout();
            var viewport = new Rectangle(0, 0, Width, Height);
            if (Parent is Scrollable scrollable)
            {
                if (!this._scrollEventHandled)
                {
                    this._scrollEventHandled = true;
                    scrollable.Scroll += ScrollHandler;
                }
                try
                {
                    viewport = new Rectangle(scrollable.ScrollPosition, scrollable.ClientSize);
                }
                catch
                {
                }
            }
            DrawLines(e.Graphics.ContentContext, viewport);
            foreach (var item in this.VisibleItems)
            {
                var edge = e.Graphics.ContentContext.Animate(item.UxEdge);
                DrawItem(e.Graphics.ContentContext, item, edge, viewport);
            }
            // Draws the shadow along the left edge at x = -1, from bottom to top, 30 wide, in
            // black at 10% alpha.
            e.Graphics.Content.DrawEdgeShadow(new LineF(-1f, Height, -1f, 0f), 30, Colors.Black.WithA(0.1f));
        }
        /// <summary>
        /// Skips headings more than 10 pixels above the limits and stops at the first one more than
        /// 10 below, which relies on _lines being ordered top to bottom. Each line is split around
        /// the centred text, with 5 pixels of margin at both ends and beside the text. Example: a
        /// line from 0 to 200 with 40-wide text gives the segments 5–75 and 125–195.
        /// </summary>
        private void DrawLines(Context context, Rectangle limits)
        {
            var lineColor = SystemColors.WindowBackground.MoveTo(SystemColors.ControlText, 0.6f, true);
            var lineFont = SystemFonts.Label();
            foreach (var (line, text) in this._lines)
            {
                if (line.Y0 < limits.Top - 10)
                {
                    continue;
                }
                if (line.Y0 > limits.Bottom + 10)
                {
                    break;
                }
                var textSize = lineFont.MeasureString(text);
                var a = line.X0 + 5;
                var b = (line.X0 + line.X1) / 2 - textSize.Width / 2 - 5;
                var c = (line.X0 + line.X1) / 2 + textSize.Width / 2 + 5;
                var d = line.X1 - 5;
                context.Graphics.DrawLine(lineColor, a, line.Y0, b, line.Y0);
                context.Graphics.DrawLine(lineColor, c, line.Y0, d, line.Y0);
                context.Graphics.DrawText(lineFont, lineColor, line.PointAt(0.5f).Move(-textSize.Width / 2, -textSize.Height / 2), text);
            }
        }
        /// <summary>
        /// Skips tiles outside the limits. A selected tile gets a filled rounded highlight and
        /// highlight-coloured text, and the icon is drawn against the tile's back colour. A
        /// positive edge adds a rounded outline in the text colour with edge as its alpha.
        /// </summary>
        private void DrawItem(Context context, Item item, float edge, Rectangle limits)
        {
            if (!item.Frame.Outline.Intersects(limits))
            {
                return;
            }
            var backColor = SystemColors.WindowBackground;
            var foreColor = SystemColors.WindowBackground.MoveTo(SystemColors.ControlText, 0.6f, true);
            if (item.Selected)
            {
                backColor = SystemColors.Highlight;
                foreColor = SystemColors.HighlightText;
                using var path = item.Frame.Outline.ToRoundedRectangle(2);
                context.Graphics.FillPath(backColor, path);
            }
            var iconContext = new IconContext(context, item.Frame.Icon, backColor);
            item.Content.Icon.Draw(iconContext);
            // Text0 is reused on every draw, so its brush is set each time to follow the selection
            // colour.
            item.Text0.ForegroundBrush = new SolidBrush(foreColor);
            // Centres the measured caption width rather than the caption rectangle; narrower
            // captions get equal space on both sides.
            var t = new PointF(item.Frame.Text.MiddleX - item.TextWidth / 2, item.Frame.Text.Y);
            context.Graphics.DrawText(item.Text0, t);
            if (edge > 0f)
            {
                using var path = item.Frame.Outline.ToRoundedRectangle(2);
                context.Graphics.DrawPath(foreColor.WithA(edge), path);
            }
        }
    }
}
