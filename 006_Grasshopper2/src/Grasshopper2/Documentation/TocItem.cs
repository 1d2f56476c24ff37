/*
 * Models one row of the documentation table of contents as a tree node that lays itself out,
 * hit-tests itself and paints itself with Eto graphics. Subclasses supply children through
 * ChildItems and accept or drop content through Add and Remove, while the base class only walks
 * the tree. Layout must run first: it assigns Bounds top to bottom through expanded branches, and
 * Draw and ItemAt then read those rectangles. During Draw a ref edge value passes from row to row,
 * so each expand column joins the one above it. TocItemEventArgs wraps a non-null item for events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Eto.Forms;

using DocumentationPlatform;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Documentation
{
    abstract class TocItem
    {
        /// <summary>
        /// Row heights in pixels: TopicTopItem uses TallItem, and its groups and topics use
        /// ThinItem.
        /// </summary>
        protected const int ThinItem = 20;
        protected const int TallItem = 28;
        public const int ExpandColumn = 6;
        /// <summary>
        /// Each depth level widens the expand column by IndentStep; see ExpandWidth.
        /// </summary>
        const int IndentStep = 4;
        public const int SelectColumn = 18;
        /// <summary>
        /// Base width of the expand column; DrawBackground also uses it as the gradient's offset
        /// into the select column.
        /// </summary>
        const int SelectTip = 12;
        bool _selected;
        bool _expanded;

        /// <summary>
        /// Each instance gets a fresh Guid, so recreating a row for the same content gives a
        /// different Id.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        readonly IIcon _iconImportant = AbstractIcon.FromName("Important");
        readonly IIcon _iconInteresting = AbstractIcon.FromName("Interesting");

        protected TocItem(int depth, int height, string text, Color colour, IIcon icon)
        {
            // A negative depth marks a leaf: the sign sets Expandable and the magnitude sets the
            // indent, so TopicItem's -2 gives Depth 2, not expandable, selectable. A null text
            // becomes empty, so Sort and drawing need no null checks.
            Depth = Math.Abs(depth);
            Expandable = depth >= 0;
            Icon = icon;
            Text = text ?? string.Empty;
            Height = height;
            Colour = colour;
        }

        /// <summary>
        /// Case-insensitive invariant ordering on Text, used by subclasses when sorting their child
        /// lists; "apple" and "Apple" compare equal.
        /// </summary>
        protected static int Sort(TocItem a, TocItem b)
        {
            return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
        }

        public int Depth { get; }
        public int Height { get; }
        public bool Expandable { get;  }
        /// <summary>
        /// Only leaves can be selected, and every expandable row is a branch.
        /// </summary>
        public bool Selectable => !Expandable;
        public string Text { get; }
        public IIcon Icon { get; }
        public Color Colour { get; }

        /// <summary>
        /// Example: Depth 0 gives 12 pixels and Depth 2 gives 12 + 2*4 = 20, so deeper rows push
        /// their content to the right.
        /// </summary>
        int ExpandWidth => SelectTip + Depth * IndentStep;

        /// <summary>
        /// Set only by Layout, so it is empty until the first Layout call, and children of
        /// collapsed rows keep the values from an earlier layout.
        /// </summary>
        public Rectangle Bounds { get; private set; }
        public Rectangle ExpandBox
        {
            get
            {
                var box = Bounds;
                box.Width = ExpandWidth;
                return box;
            }
        }
        public Rectangle ContentBox => Bounds.AdjustSides(-ExpandWidth, 0, -SelectColumn, 0);
        public Rectangle SelectBox
        {
            get
            {
                var box = Bounds;
                // The rightmost SelectColumn (18) pixels of the row.
                box.X = box.Right - SelectColumn;
                box.Width = SelectColumn;
                return box;
            }
        }

        /// <summary>
        /// The stored flags are kept, but the getters mask them by row kind: setting Selected on a
        /// branch or Expanded on a leaf is remembered yet reads false.
        /// </summary>
        public bool Selected { get => _selected && Selectable; set => _selected = value; }
        public bool Expanded { get => _expanded && Expandable; set => _expanded = value; }

        public Content Content { get; protected set; }

        /// <summary>
        /// Rows with no content report Create.
        /// </summary>
        public ProcessState State => Content?.State ?? ProcessState.Create;

        /// <summary>
        /// Returns all selected items, in order.
        /// </summary>
        public IEnumerable<TocItem> AllSelected
        {
            // Pre-order walk over every descendant, including rows under collapsed branches, since
            // Expanded is not checked.
            get
            {
                if (Selectable && Selected)
                    yield return this;

                foreach (var node in ChildItems)
                foreach (var item in node.AllSelected)
                    yield return item;
            }
        }


        /// <summary>
        /// Returns all items, in order.
        /// </summary>
        public IEnumerable<TocItem> AllItems
        {
            get
            {
                // Pre-order: the row itself first, then each child's subtree, whatever Expanded
                // says.
                yield return this;

                foreach (var node in ChildItems)
                foreach (var item in node.AllItems)
                    yield return item;
            }
        }


        /// <summary>
        /// Depth-first search for the row whose Content matches id. The match is marked Selected,
        /// and every ancestor on the way back is set Expanded so the row shows after the next
        /// Layout. The first match ends the search, null means no row holds the content, and other
        /// selections are left as they are.
        /// </summary>
        public TocItem SelectItem(ContentId id)
        {
            if (id.Matches(Content))
            {
                Selected = true;
                return this;
            }

            foreach (var node in ChildItems)
            {
                var selected = node.SelectItem(id);
                if (selected is not null)
                {
                    Expanded = true;
                    return selected;
                }
            }

            return null;
        }


        /// <summary>
        /// Leaves have no children; branch subclasses override this with their own ordered lists.
        /// </summary>
        protected virtual IEnumerable<TocItem> ChildItems { get { yield break; } }

        public IEnumerable<TocItem> Children => ChildItems;


        /// <summary>
        /// Hit test against the rectangles from the last Layout. Children are searched only under
        /// expanded rows, so the old Bounds kept by collapsed children cannot be hit; returns null
        /// when the point lies on no visible row.
        /// </summary>
        public virtual TocItem ItemAt(PointF point)
        {
            if (Bounds.Contains(point))
                return this;

            if (Expanded)
            {
                foreach (var node in ChildItems)
                {
                    var n = node.ItemAt(point);
                    if (n is not null)
                        return n;
                }
            }

            return null;
        }


        /// <summary>
        /// Stacks rows downward in pre-order, advancing y0 by each Height. Example with y0 = 0: a
        /// TopicTopItem gets 0 to 28 and its first group gets 28 to 48, and y0 ends as the total
        /// height of the visible rows. Collapsed subtrees are skipped.
        /// </summary>
        public virtual void Layout(int x0, int x1, ref int y0)
        {
            Bounds = Rectangle.FromSides(x0, y0, x1, y0 + Height);
            y0 += Height;

            if (Expanded)
            {
                foreach (var child in ChildItems)
                    child.Layout(x0, x1, ref y0);
            }
        }


        /// <summary>
        /// Culls rows by their vertical position against limits: a row below the visible area stops
        /// the walk, and a row above it is not painted but its children are still visited.
        /// incomingEdge carries the right edge of the last drawn expand column on to the next row.
        /// </summary>
        public virtual void Draw(Context context, RectangleF limits, ref int incomingEdge)
        {
            if (Bounds.Top > limits.Bottom)
                return;

            if (Bounds.Bottom > limits.Top)
            {
                DrawBackground(context);
                DrawExpandColumn(context, ref incomingEdge);
                DrawSelectColumn(context);
                DrawContentColumn(context);
            }

            if (Expanded)
            {
                foreach (var node in ChildItems)
                {
                    // Children were laid out in increasing y, so once one starts below limits
                    // every later one does too.
                    if (node.Bounds.Top > limits.Bottom)
                        break;

                    node.Draw(context, limits, ref incomingEdge);
                }
                // Drawn after the children, so the shadow is painted over their backgrounds.
                DrawLeafRunShadow(context, limits);
            }
        }


        // When this item is expanded and all of its children are leaf items (articles/topics),
        // draw a shadow along the top and bottom edges of the run of children,
        // so the items read as a continuous block.
        void DrawLeafRunShadow(Context context, RectangleF limits)
        {
            TocItem firstChild = null;
            TocItem lastChild = null;

            // Any expandable child cancels the shadow; otherwise the loop records the first and
            // last child.
            foreach (var node in ChildItems)
            {
                if (node.Expandable)
                    return;

                if (firstChild is null)
                    firstChild = node;

                lastChild = node;
            }

            if (firstChild is null)
                return;

            // The run spans this row's full width and the children's vertical extent, and it is
            // skipped when it lies wholly outside limits.
            var run = RectangleF.FromSides(Bounds.Left, firstChild.Bounds.Top, Bounds.Right, lastChild.Bounds.Bottom);
            if (run.Top > limits.Bottom || run.Bottom < limits.Top)
                return;

            context.Graphics.DrawInsideShadow(run, ShadowEdge.Top | ShadowEdge.Bottom, ShadowSize.Narrow);
        }

        void DrawBackground(Context context)
        {
            // Fills from the expand column's right edge to the row's right edge; DrawSelectColumn
            // later paints over the select column part.
            var rect = Rectangle.FromSides(ExpandBox.Right, Bounds.Top, Bounds.Right, Bounds.Bottom);
            var contentBox = ContentBox;
            PointF startPt = new (contentBox.Left + contentBox.Width / 2, Bounds.Top);
            PointF endPt = new (SelectBox.Left + SelectTip, Bounds.Top);
            var defaultColor = SystemColors.Control;
            var start = defaultColor.MoveTo(Colour.Darken(0.2f), 0.25f).WithA(1f);
            var end = Selected ? SelectedBackground : defaultColor.MoveTo(Colors.Black, 0.05f).WithA(1f);

            // The plain or selected colour sits at the middle of the content box and the tint of
            // Colour sits SelectTip pixels into the select column. Pad keeps the plain colour left
            // of startPt and the tint beyond endPt.
            using var brush = new LinearGradientBrush(end, start, startPt, endPt) { Wrap = GradientWrapMode.Pad };
            context.Graphics.FillRectangle(brush, rect);
        }

        static Color SelectedBackground
        {
            get
            {
                var back = SystemColors.Control;
                // Averages the RGB channels of the control colour. On a light theme (average above
                // 0.5) the selection is pure white. On a dark one the control colour moves 12%
                // toward white, so an average of 0.2 stays dark but lighter.
                var bright = (back.R + back.G + back.B) / 3f > 0.5f;
                return bright ? Colors.White : back.MoveTo(Colors.White, 0.12f);
            }
        }

        void DrawExpandColumn(Context context, ref int incomingEdge)
        {
            var rect = ExpandBox;
            var start = Colour;
            var end = Colour.Darken(0.2f);
            var border = Colour.Darken(0.5f);

            using (var brush = new LinearGradientBrush(start, end, rect.TopLeft, rect.TopRight))
                context.Graphics.FillRectangle(brush, rect);

            using (var pen = new Pen(border, 1f) { LineCap = PenLineCap.Round })
            {
                // If the previous row's expand column ended at the same x, only the right border
                // is drawn. Otherwise the line starts at that earlier edge along this row's top
                // before turning down, which draws the step between indent levels. Example: a
                // Depth 0 parent ends at x0+12 and its Depth 1 child at x0+16, so a 4-pixel step
                // joins them.
                if (incomingEdge == rect.Right)
                    context.Graphics.DrawLine(pen, rect.TopRight, rect.BottomRight);
                else
                    context.Graphics.DrawLines(pen, new PointF[] { new Point(incomingEdge, rect.Top), rect.TopRight, rect.BottomRight });

                incomingEdge = rect.Right;
            }

            // Leaves get no arrow; the arrow points down-right when the row is expanded.
            if (Expandable)
            {
                var font = StandardFonts.Sans(FontSize.Small, FontStyle.None);
                var symbol = Expanded ? "↘" : "→";
                context.Graphics.DrawTextInFrame(font, start.MoveTo(Colors.White, 0.7f), symbol, rect, TextAlignment.Center);
            }
        }

        void DrawSelectColumn(Context context)
        {
            var rect = SelectBox;
            var start = Colour;
            var end = Colour.Darken(0.2f);
            var border = Colour.Darken(0.5f);

            using var brush = new LinearGradientBrush(end, start, rect.TopLeft, rect.TopRight);
            // A selected leaf shows the curved marker, filled through the closed path and outlined
            // through the open one, so no border runs along its right edge. Other rows get a plain
            // filled strip with a line on its left edge.
            if (Selectable && Selected)
            {
                using var path = MarkerPath(rect, closed: true);
                context.Graphics.FillPath(brush, path);
                using var pen = new Pen(border, 1f) { LineCap = PenLineCap.Round };
                using var path2 = MarkerPath(rect, closed: false);
                context.Graphics.DrawPath(pen, path2);
            }
            else
            {
                context.Graphics.FillRectangle(brush, rect);
                using var pen = new Pen(border, 1f) { LineCap = PenLineCap.Round };
                context.Graphics.DrawLine(pen, rect.TopLeft, rect.BottomLeft);
            }
        }

        /// <summary>
        /// Builds the selection marker from three Bezier segments that bulge rightward from the
        /// box's left edge between its top and bottom corners. With closed set, the path continues
        /// along the right edge to form a fillable shape. All offsets scale with the box height.
        /// </summary>
        static GraphicsPath MarkerPath(RectangleF box, bool closed)
        {
            var left = box.Left;
            var mid = box.Top;
            var bottom = box.Bottom;
            var offset0 = 0.19f * box.Height;
            var offset1 = 0.26521647f * offset0;

            PointF pt0 = new (left + offset0 * 0.29289323f, mid + offset0 * 0.70710677f);
            PointF pt1 = new (left + offset0 * 0.29289323f, bottom - offset0 * 0.70710677f);
            var sharpness = (0.5f * box.Height - offset0 * 0.70710677f) * 1.28f;

            var path = new GraphicsPath();
            path.AddBezier(
                new (left, mid),
                new (left, mid + offset1),
                new (pt0.X - offset1 * 0.70710677f, pt0.Y - offset1 * 0.70710677f),
                pt0);
            path.AddBezier(
                pt0,
                new (pt0.X + sharpness, pt0.Y + sharpness),
                new (pt1.X + sharpness, pt1.Y - sharpness),
                pt1);
            path.AddBezier(
                pt1,
                new (pt1.X - offset1 * 0.70710677f, pt1.Y + offset1 * 0.70710677f),
                new (left, bottom - offset1),
                new (left, bottom));

            if (closed)
            {
                path.LineTo(box.Right, bottom);
                path.LineTo(box.Right, mid);
                path.CloseFigure();
            }

            return path;
        }

        void DrawContentColumn(Context context)
        {
            var rect = ContentBox;

            // `ContentBox` excludes the `SelectBox` column, so draw icons inside it.
            var drawDocIcons = !string.IsNullOrWhiteSpace(Folders.DocumentationAuthoringFolder) && Content is not null;
            if (drawDocIcons)
            {
                var docIcon = StandardIcons.DocumentationState(State);

                // A doc icon is shown for Create content only when its file lies inside the
                // authoring folder.
                if (Content.State == ProcessState.Create && (string.IsNullOrWhiteSpace(Content.FilePath) || !Content.FilePath.StartsWith(Folders.DocumentationAuthoringFolder)))
                    docIcon = null;

                if (docIcon is not null)
                {
                    // Each icon takes a slice off the right of rect, so the state icon sits
                    // rightmost, the note hint sits just left of it, and the text area shrinks by
                    // both.
                    rect.SplitHorizontal(rect.Right - 24, out rect, out var icons);
                    icons = Rectangle.FromCenter(icons.Center, new Size(ThinItem, ThinItem));
                    var iconCx = new IconContext(context, icons, OsColours.WindowBackground);
                    docIcon.Draw(iconCx);
                }

                if (!string.IsNullOrWhiteSpace(Content.Notes))
                {
                    const int NoteWidth = 6;
                    rect.SplitHorizontal(rect.Right - NoteWidth - 2, out rect, out var hint);
                    hint = Rectangle.FromCenter(hint.Center, new Size(NoteWidth, ThinItem));
                    var cx = new IconContext(context, hint, OsColours.WindowBackground);
                    // Notes containing an exclamation mark get the Important icon; any other
                    // non-blank notes get the Interesting one.
                    if (Content.Notes.Contains("!"))
                        _iconImportant.Draw(cx);
                    else
                        _iconInteresting.Draw(cx);
                }
            }

            if (Icon is not null)
            {
                // The row icon takes a square as wide as the row is tall from the left of what
                // remains, and is drawn at 24 pixels.
                rect.SplitHorizontal(rect.Left + rect.Height, out var icon, out rect);
                icon = Rectangle.FromCenter(icon.Center, new Size(24, 24));
                var iconCx = new IconContext(context, icon, OsColours.WindowBackground);
                Icon.Draw(iconCx);
            }

            rect = rect.AdjustSides(-ThinItem / 5, 0, -2, 0);
            var faceStyle = FontStyle.None;
            // Depth 0 rows are bold, other branches italic and leaves plain; leaf text uses the
            // system text colour, while branches use their own Colour.
            if (Depth == 0)
                faceStyle = FontStyle.Bold;
            else if (Expandable)
                faceStyle = FontStyle.Italic;

            var colour = Selectable ? SystemColors.ControlText : Colour;
            context.Graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, faceStyle), colour, Text, rect, TextAlignment.Left);

            // A faint separator is drawn above every row except one whose top is at y 0.
            if (Bounds.Top > 0)
                context.Graphics.DrawLine(SystemColors.ControlText.WithA(0.1f), Bounds.TopLeft, Bounds.TopRight);
        }

        /// <summary>
        /// Leaves accept and remove nothing; null means the call was not handled here.
        /// </summary>
        public virtual TocItem Add(Content content) { return null; }
        public virtual TocItem Remove(ContentId id) { return null; }
    }

    sealed class TocItemEventArgs : EventArgs
    {
        public TocItemEventArgs(TocItem item)
        {
            // Rejects null, so handlers can use Item directly.
            Item = item ?? throw new ArgumentNullException(nameof(item));
        }

        public TocItem Item { get; }
    }
}
