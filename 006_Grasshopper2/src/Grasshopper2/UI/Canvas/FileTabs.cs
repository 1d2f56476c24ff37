/*
 * Draws one notebook-style tab per document stack along the bottom of the canvas and handles
 * hovering over and clicking them. The tabs come from the editor's DocumentBag and are kept in
 * step through its Changed event, while each tab reads its stack's head only when asked. Draw runs
 * Layout first, and the hit-testing methods use the boxes from the most recent Draw. The mouse
 * methods return whether a repaint is needed.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;


namespace Grasshopper2.UI.Canvas
{
    internal sealed class FileTabs
    {
        readonly List<Tab> _tabs = new List<Tab>();

        public FileTabs(Canvas canvas)
        {
            Canvas = canvas;
            // If there is no editor instance, or its documents are not a DocumentBag, the list
            // stays empty and no change events are subscribed.
            if (Editor.Instance?.Documents is DocumentBag bag)
            {
                foreach (var x in bag.All)
                    _tabs.Add(new Tab(x));
                bag.Changed += DocumentsChangedHandler;
            }
        }

        public Canvas Canvas { get; }

        void DocumentsChangedHandler(object sender, DocumentBagEventArgs e)
        {
            switch (e.Type)
            {
                case DocumentBagEventType.Added:
                    _tabs.Add(new Tab(e.Stack));
                    break;

                case DocumentBagEventType.Removed:
                    for (int i = 0; i < _tabs.Count; i++)
                    {
                        if (_tabs[i].Stack == e.Stack)
                        {
                            // Only the first tab for the stack is removed, and returning leaves
                            // the loop at once.
                            _tabs.RemoveAt(i);
                            return;
                        }
                    }
                    break;

                case DocumentBagEventType.Restored:
                    // A restore rebuilds every tab, so any hover animation state is lost.
                    _tabs.Clear();
                    if (Editor.Instance?.Documents is DocumentBag bag2)
                    {
                        foreach (var x in bag2.All)
                            _tabs.Add(new Tab(x));
                    }
                    break;

                // Tab.Doc reads Stack.Head on demand, so these events change nothing stored here.
                case DocumentBagEventType.Pushed:
                case DocumentBagEventType.Popped:
                case DocumentBagEventType.Floated:
                case DocumentBagEventType.Sunk:
                    break;
            }
        }

        public bool RespondToMouseMove(PointF point)
        {
            bool redraw = false;
            foreach (var tab in _tabs)
            {
                // Hovering tests an AdjustSides copy of the box, not the plain Box that clicks
                // use. Value1 is checked before setting a new target, so a redraw is asked for
                // only when a tab's target actually changes.
                if (tab.Box.AdjustSides(0, 20, 0, 0).Contains(point))
                {
                    if (tab.Pop.Value1 != 1f)
                    {
                        tab.Pop += 1;
                        redraw = true;
                    }
                }
                else if (tab.Pop.Value1 != 0f)
                {
                    tab.Pop += 0;
                    redraw = true;
                }
            }
            return redraw;
        }

        public bool RespondToMouseLeave()
        {
            bool redraw = false;
            foreach (var tab in _tabs)
            {
                if (tab.Pop.Value1 != 0f)
                {
                    tab.Pop += 0;
                    redraw = true;
                }
            }
            return redraw;
        }

        public bool RespondToMouseDown(PointF point)
        {
            foreach (var tab in _tabs)
            {
                if (tab.Box.Contains(point))
                {
                    // Clicking the tab already on the canvas still counts as handled but switches
                    // nothing.
                    if (tab.Stack.Head != Canvas.Document)
                    {
                        // The outgoing document's thumbnail is refreshed from the canvas before
                        // the clicked stack's head is pushed; DocumentPanel paints this thumbnail.
                        Canvas.Document.File.Thumbnail = Canvas.DrawToBitmap();
                        Editor.Instance.Documents.Push(tab.Stack.Head, null);
                    }
                    return true;
                }
            }
            return false;
        }

        public DocumentStack TabAt(PointF point)
        {
            foreach (var tab in _tabs)
            {
                if (tab.Box.Contains(point))
                    return tab.Stack;
            }
            return null;
        }

        public void PopulateMenu(ContextMenu menu, PointF location)
        {
            // Items are offered only when there are at least two tabs, the same condition under
            // which Draw shows them, and only when the click lands on a tab.
            if (_tabs.Count > 1)
            {
                foreach (var tab in _tabs)
                {
                    if (tab.Box.Contains(location))
                    {
                        menu.AddItem(Cmd.CreateCheck("Canvas File Tabs", "Show all loaded files as tabs along the bottom of the canvas.", true,
                                   (_, __) => { }));
                        // The first check is created ticked with an empty handler; choosing this
                        // one sets MultiFileUi to 1.
                        menu.AddItem(Cmd.CreateCheck("Status Bar File", "Access all loaded files from the left side of the status bar.", false,
                                     (_, __) => Settings.MultiFileUi.Value = 1));
                    }
                }
            }
        }


        #region Styling and Layout

        void Layout(Font font)
        {
            if (_tabs.Count is 0)
                return;
            if (_tabs.Count is 1)
            {
                _tabs[0].Box = new RectangleF(-100, -100, 1, 1);
                return;
            }

            // Initial naive layout.
            float x = 0;
            // The first pass puts every tab side by side from x = 0, with bottoms flush with the
            // canvas bottom and each box its text width plus 10. Texts 90 and 140 wide give boxes
            // 100 and 150 wide, ending at x = 250.
            float y = Canvas.Height;
            float h = font.LineHeight + 1;
            for (int i = 0; i < _tabs.Count; i++)
            {
                float w = font.MeasureString(_tabs[i].Doc.File.DisplayText).Width;
                w += 10;
                _tabs[i].Box = new RectangleF(x, y - h, w, h);
                x += w;
            }

            // Clamp width if too big.
            float overage = x - Canvas.Width;
            if (overage > 0)
            {
                // Up to 16 passes share out the overage. Each pass divides what remains by quorum
                // and takes that much from every tab wider than 20, never going below 20, while
                // tabs already at 20 lower quorum. On a canvas 200 wide, the boxes above give
                // overage 50, quorum 2 and decrement 25, so the widths become 75 and 125.
                int quorum = _tabs.Count;
                for (int attempt = 0; attempt < 16; attempt++)
                {
                    float decrement = overage / quorum;
                    for (int i = 0; i < _tabs.Count; i++)
                    {
                        if (overage <= 0 || quorum <= 0)
                            break;
                        var box1 = _tabs[i].Box;
                        if (box1.Width > 20)
                        {
                            var box2 = new RectangleF(box1.X, box1.Y, Math.Max(box1.Width - decrement, 20), box1.Height);
                            _tabs[i].Box = box2;
                            overage -= box1.Width - box2.Width;
                        }
                        else
                            quorum--;
                    }
                }

                // Shrinking leaves each box at its first-pass X, so the boxes are repacked edge to
                // edge from 0. If every tab reached 20 and overage remains, the row still runs
                // past the right edge.
                x = 0;
                for (int i = 0; i < _tabs.Count; i++)
                {
                    var box1 = _tabs[i].Box;
                    var box2 = new RectangleF(x, box1.Y, box1.Width, box1.Height);
                    _tabs[i].Box = box2;
                    x += box2.Width;
                }
            }
        }

        sealed class Tab
        {
            /// <summary>
            /// A Pop target of 1 means raised by hover and 0 means lowered; it starts settled at 0.
            /// </summary>
            public Animated<float> Pop = Animators.Finished(0f, Duration.Fast, Motion.EaseOut);

            public Tab(DocumentStack stack)
            {
                Stack = stack;
                // Hit tests before the first Draw see this 100 by 20 box at the origin.
                Box = new RectangleF(0, 0, 100, 20);
            }

            public RectangleF Box { get; set; }

            public DocumentStack Stack { get; }

            public Document Doc => Stack.Head;

            /// <summary>
            /// Builds the tab outline from sides that lean inward from the bottom corners (2 out)
            /// to the top (1 in), joined by rounded top corners and a straight top edge.
            /// verticalOffset moves the shape down without changing Box.
            /// </summary>
            public GraphicsPath Path(float verticalOffset = 0)
            {
                var box = Box.Move(0, verticalOffset);
                var lineLeft = new LineF(box.Left - 2, box.Bottom, box.Left + 1, box.Top);
                var lineRight = new LineF(box.Right + 2, box.Bottom, box.Right - 1, box.Top);
                // The slant sets where the corner arcs begin. For a box 15 high, (-3, 15) unitized
                // is about (-0.20, 0.98); adding 1 to Width and multiplying by 6 gives about (4.8,
                // 5.9).
                var slant = new SizeF(-3, box.Height);
                slant = slant.Unitize();
                slant.Width += 1;
                slant *= 6;
                var arcLeft = new PointF(box.Left + slant.Width + 2, box.Top + slant.Height);
                var arcRight = new PointF(box.Right - slant.Width - 2, arcLeft.Y);

                var path = new GraphicsPath();
                path.AddLines(lineRight.ClosestPoint(arcRight, true), lineRight.Start, lineLeft.Start, lineLeft.ClosestPoint(arcLeft, true));
                path.AddArc(path.CurrentPoint, new PointF(arcLeft.X, box.Top), new SizeF(lineLeft.TangentX, lineLeft.TangentY));
                path.AddLine(path.CurrentPoint, new PointF(arcRight.X, box.Top));
                path.AddArc(path.CurrentPoint, lineRight.ClosestPoint(arcRight, true), new SizeF(1, 0));
                path.CloseFigure();

                return path;
            }
        }

        public void Draw(Context context, Skin skin)
        {
            // With one tab or none, nothing is drawn and Layout is not run.
            if (_tabs.Count <= 1)
                return;
            Font font = OsFonts.Label();
            Layout(font);
            var graphics = context.Graphics;
            var current = Canvas.Document;
            Tab currentTab = null;

            // Draw unselected tabs.
            var shade = skin.Shades[ShadeKind.Hidden];
            foreach (var tab in _tabs)
            {
                // The tab whose head is the canvas document is kept aside and drawn last, on top
                // of the others. If several match, the last one wins; if none matches, no tab is
                // drawn as selected.
                if (current == tab.Doc)
                    currentTab = tab;
                else
                {
                    // Slightly animate hidden notebook pop-out.
                    int delta = (int)Math.Round(tab.Box.Height / 3f);
                    float offset = context.Animate(tab.Pop);
                    // Unselected tabs drop by delta (a third of the height, rounded) times one
                    // minus Pop, partly past the bottom edge. A height of 15 gives delta 5, so the
                    // offset is 5 at rest, 2.5 halfway and 0 when fully raised.
                    offset = delta - (delta * offset);                 
                    var box1 = tab.Box.Move(0, offset);

                    // Draw notebook.
                    using var path = tab.Path(offset);
                    graphics.FillPath(shade.Apex, path);
                    graphics.DrawPath(shade.Edge, path);

                    // Draw text.
                    var text = tab.Doc.File.DisplayText;
                    graphics.DrawTextInFrame(font, shade.Text.WithA(0.6f), text, box1, global::Eto.Forms.TextAlignment.Center);
                }
            }

            // Draw selected draw last on top so it's in the foreground.
            if (currentTab is not null)
            {
                shade = skin.Shades[ShadeKind.Normal];
                var box1 = currentTab.Box;
                using var path = currentTab.Path();
                graphics.FillPath(shade.Apex, path);
                graphics.DrawPath(shade.Edge, path);

                string text = currentTab.Doc.File.DisplayText;
                // The selected tab uses the Normal shade, full-opacity text and no offset.
                graphics.DrawTextInFrame(font, shade.Text, text, box1.AdjustSides(-5, 0), global::Eto.Forms.TextAlignment.Center);
            }
        }

        #endregion
    }
}
