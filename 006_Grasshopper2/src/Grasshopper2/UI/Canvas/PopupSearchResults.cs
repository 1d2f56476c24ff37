/*
 * Shows search results as a list of rows stacked upward from the bottom edge. When the list is
 * empty it shows a rotating tips banner instead, and when ShowHints is set it shows a notation
 * cheat-sheet. Callers fill the list with the Load methods, move the indicated row with the Select
 * methods or the mouse, and read the choice back through IndicatedObject or IndicatedFunction.
 * Painting records each row's Bounds, which the mouse move and dwell handlers hit-test, and it
 * drives a floating PreviewForm beside the indicated row through UpdatePreview. Once the control
 * unloads or its window closes, a flag stops new previews from opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Rhino.Runtime;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.UI.Canvas
{
    internal sealed class PopupSearchResults : FlexControl
    {
        /// <summary>
        /// Row height, which is also the width of the square icon box at each row's left, because
        /// DrawItems splits every row at this width.
        /// </summary>
        public const int ItemHeight = 26;

        private readonly List<Result> _list = new List<Result>();
        /// <summary>
        /// Index of the highlighted row, counted from the bottom row upward because rows are drawn
        /// bottom to top.
        /// </summary>
        private int _indicated;
        /// <summary>
        /// Reference time for the tips animation; DrawInfo takes the elapsed seconds modulo 6 to
        /// find where it is in the current cycle.
        /// </summary>
        private readonly DateTime _start = DateTime.UtcNow;
        private int _infoIndex;
        /// <summary>
        /// Set during the cross-fade at the end of a tips cycle, so the first frame of the next
        /// cycle advances _infoIndex exactly once.
        /// </summary>
        private bool _switch;
        /// <summary>
        /// Once true, UpdatePreview can still close the preview but never opens or updates one.
        /// </summary>
        private bool _closing;
        private PreviewForm _previewForm;

        private readonly string[] _info = new[]
        {
            "Search by full name, partial name, or name initials.",
            "For example the query 'LNP' will yield 'Line N Points'.",
            "Select adjacent results using the up and down arrow keys.",
            "Hold the '?' key to see a list of special notations.",
            "Hover over results for one second to see more details.",
        };

        /// <summary>
        /// Each tuple holds a solid prefix, a faded suffix drawn right after it, and an italic
        /// label drawn right-aligned; DrawHints skips empty parts.
        /// </summary>
        private readonly (string, string, string)[] _hints = new[]
        {
            ("any number", "", "slider"),
            ("min < max", "", "slider"),
            ("min < val < max", "", "slider"),
            ("a..b", "..#c", "numeric range"),
            ("+/-/*", " argument", "operator"),
            ("\"", "pqr\"", "text input"),
            ("~", "text", "scribble"),
            ("//", " xyz", "single value"),
            ("{a, b", ", … }", "value list"),
            ("(x, y, z)", "", "point"),
            ("[x, y, z]", "", "vector"),
            ("angle deg/rad/°", "", "protractor"),
            ("sin", "/cos/tan/…","trig component"),
            ("colour name", "", "swatch"),
            ("colour code", "", "swatch"),
        };

        public PopupSearchResults()
        {
            MouseLeave += MouseLeaveHandler;
            MouseMove += MouseMoveHandler;
            MouseDwell += MouseDwellHandler;
            // One second, matching the tip that says hovering for one second shows details.
            MouseDwellDelay = TimeSpan.FromMilliseconds(1000);
            var random = new Random();
            // Picks a random starting tip, so successive popups do not always open on the same
            // one.
            _infoIndex = random.Next(_info.Length);

            // Unloading and the parent window closing both set _closing before closing the
            // preview, so a pending paint cannot reopen a preview that outlives the popup.
            UnLoad += (_, __) =>
            {
                _closing = true;
                UpdatePreview(RectangleF.Empty, null);
            };

            Shown += (_, __) =>
            {
                if (ParentWindow != null)
                    ParentWindow.Closing += (c, b) =>
                    {
                        _closing = true;
                        UpdatePreview(RectangleF.Empty, null);
                    };
            };
        }

        public int Count => _list.Count;
        public void Clear()
        {
            // The list is emptied but _indicated is not reset; readers pass it through Clip with
            // the current count before indexing.
            _list.Clear();
            Invalidate();
        }
        /// <summary>
        /// The Load methods only append and do not repaint, so callers invalidate after loading;
        /// mixing kinds in one list is allowed.
        /// </summary>
        public void LoadObjects(params IDocumentObject[] objects)
        {
            foreach (var obj in objects)
                _list.Add(new Result(obj));
        }
        public void LoadProxies(params ObjectProxy[] proxies)
        {
            foreach (var proxy in proxies)
                _list.Add(new Result(proxy));
        }
        public void LoadSnippets(params Snippet[] snippets)
        {
            foreach (var snippet in snippets)
                _list.Add(new Result(snippet));
        }
        public void LoadFunctions(params FunctionProxy[] functions)
        {
            foreach (var function in functions)
                _list.Add(new Result(function));
        }
        public void HidePreview() { UpdatePreview(RectangleF.Empty, null); }
        public void SelectNext()
        {
            // A larger index sits higher on screen, so Next moves the highlight upward. On an
            // empty list this evaluates to -1, which the readers guard against by checking Count
            // first.
            _indicated = Math.Min(_list.Count - 1, _indicated + 1);
            Invalidate();
        }
        public void SelectPrev()
        {
            _indicated = Math.Max(0, _indicated - 1);
            Invalidate();
        }
        public void SelectFirst()
        {
            _indicated = 0;
            Invalidate();
        }
        public void SelectLast()
        {
            _indicated = Math.Max(0, _list.Count - 1);
            Invalidate();
        }
        public bool ShowHints { get; set; }
        /// <summary>
        /// Each line's height is rounded up before multiplying by the hint count, so the result is
        /// never less than the float spacing DrawHints uses. For example, a 19.3-unit line gives 20
        /// × 15 = 300.
        /// </summary>
        public int HintHeight =>
            (int)Math.Ceiling(HintFont.ComputeLineHeight() + HintFont.Leading + 4) * _hints.Length;

        /// <summary>
        /// Returns true for a document object, a proxy or a snippet, checked in that order. A proxy
        /// is turned into a fresh object through Emit(null), so each call emits a new instance.
        /// Function results return false here and are read through IndicatedFunction.
        /// </summary>
        public bool IndicatedObject(out IDocumentObject docObject, out Snippet snippet)
        {
            docObject = null;
            snippet = null;
            if (_list.Count > 0)
            {
                var indication = _list[_indicated.Clip(0, Count - 1)];
                if (indication.Object != null)
                {
                    docObject = indication.Object;
                    return true;
                }
                if (indication.Proxy != null)
                {
                    docObject = indication.Proxy.Emit(null);
                    return true;
                }
                if (indication.Snippet != null)
                {
                    snippet = indication.Snippet;
                    return true;
                }
            }
            return false;
        }
        public bool IndicatedFunction(out FunctionProxy function)
        {
            function = null;
            if (_list.Count > 0)
            {
                var indication = _list[_indicated.Clip(0, Count - 1)];
                function = indication.Function;
            }
            return function != null;
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e) { Invalidate(); }
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // Takes the first row whose stored Bounds contain the cursor and repaints only when
            // the highlight actually changes. Bounds come from the last DrawItems, so nothing
            // matches before the first paint.
            for (int i = 0; i < _list.Count; i++)
            {
                var result = _list[i];
                if (result.Bounds.Contains(e.Location, 0f))
                {
                    if (_indicated != i)
                    {
                        _indicated = i;
                        Invalidate();
                    }
                    break;
                }
            }
        }
        private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
        {
            // No tooltip is shown while the hints sheet covers the rows, because the stored Bounds
            // would refer to rows that are not visible.
            if (!ShowHints)
                foreach (var result in _list)
                {
                    if (result.Bounds.Contains(e.ContentPoint))
                    {
                        if (result.Object != null)
                            Frame.Show(result.Object.Icon, result.Object.Nomen.Name, result.Object.Nomen.Info);
                        else if (result.Proxy != null)
                            Frame.Show(result.Proxy.Icon, result.Proxy.Nomen.Name, result.Proxy.Nomen.Info);
                        else if (result.Function != null)
                            Frame.Show(result.Function.Icon, result.Function.Nomen.Name, result.Function.Nomen.Info);
                        else if (result.Snippet != null)
                        {
                            // Snippets also pass their File to the tooltip as an extra text entry,
                            // in addition to the icon, name and info shown for every kind.
                            var text = new LazyStrings[] { new LazyStrings(result.Snippet.File, null) };
                            Frame.Show(result.Snippet.Icon, result.Snippet.Nomen.Name, result.Snippet.Nomen.Info, text);
                        }
                        break;
                    }
                }
        }

        public float CornerRadius { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With a positive radius, all drawing is clipped to a rounded rectangle covering the
            // whole control; the path is disposed once the clip is reset.
            var clip = CornerRadius > 0 ?
                BorderlessPopup.ContinuousRoundRect(new RectangleF(0, 0, Width, Height), CornerRadius) :
                null;
            if (clip != null)
                e.Graphics.SetClip(clip);

            // The hints sheet takes priority over everything else, and the tips banner only
            // appears when there are no results.
            if (ShowHints)
                DrawHints(e.Graphics);
            else if (_list.Count == 0)
                DrawInfo(e.Graphics);
            else
                DrawItems(e.Graphics);

            if (clip != null)
            {
                e.Graphics.ResetClip();
                clip.Dispose();
            }
        }

        private void DrawItems(Graphics graphics)
        {
            var context = Context.CreateFromGraphics(graphics, SystemColors.Control);
            bool previewShown = false;
            // Starts at the bottom edge and moves up one ItemHeight per result. With Height 130,
            // row 0 is at y 104, row 1 at y 78, and so on.
            var box = new RectangleF(0, Height - ItemHeight, Width, ItemHeight);
            for (int i = 0; i < _list.Count; i++)
            {
                var result = _list[i];
                var font = OsFonts.Menu(null, FontDecoration.None);
                var fill = SystemColors.Control;
                var textColour = SystemColors.ControlText;

                // Alternate rows are darkened or lightened by 5% so adjacent results can be told
                // apart.
                if (i % 2 == 0)
                    fill = fill.Darken(0.05f);
                else
                    fill = fill.Lighten(0.05f);

                if (i == _indicated)
                {
                    // The indicated row is blended 30% toward the highlight colour, drawn bold,
                    // and its preview image is shown beside the row's screen rectangle.
                    fill = fill.MoveTo(SystemColors.Highlight, 0.3f, false);
                    font = OsFonts.Bold(null, FontDecoration.None);
                    UpdatePreview(RectangleToScreen(box), result.Image);
                    previewShown = true;
                }

                graphics.FillRectangle(fill, box);
                box.SplitHorizontal(ItemHeight, out RectangleF iconBox, out RectangleF textBox);

                if (result.Icon != null)
                {
                    iconBox = iconBox.AdjustSides(-2f);
                    var iconContext = new IconContext(context, iconBox, fill);
                    result.Icon.Draw(iconContext);
                }
                if (result.Snippet != null)
                {
                    // Shifts the badge by Width - Right - 2, so it sits 2 units inside the right
                    // border; it is faded 40% toward the row colour so it stays secondary to the
                    // name.
                    var snippetBox = iconBox.Move(Width - iconBox.Right - 2f, 0f);
                    var snippetContext = new IconContext(context, snippetBox, fill);
                    snippetContext = snippetContext.WithFadingFilter(fill, 0.4f);
                    StandardIcons.Snippet().Draw(snippetContext);
                }

                textBox = textBox.AdjustSides(-5f, 0f, 0f, 0f);
                graphics.DrawAnchoredText(font, textColour, result.Name.Name, TextAnchor.CentreLeft, textBox.MiddleLeft);

                // Stores where this row was drawn; the mouse handlers hit-test against this value.
                _list[i].Bounds = box;
                box.Y -= ItemHeight;
            }

            // When _indicated does not match any row, for example -1 after selecting in an empty
            // list, any open preview is closed.
            if (!previewShown)
                UpdatePreview(RectangleF.Empty, null);
        }

        private void DrawInfo(Graphics graphics)
        {
            var foreground = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.8f, true);
            var background = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.1f, true);
            graphics.FillRectangle(background, 0, 0, Width, Height);

            int available = Width - 20;
            // The banner runs a 6-second cycle: for the first 5.5 seconds the tip scrolls, and
            // during the last 0.5 seconds it cross-fades into the next tip.
            double time = (DateTime.UtcNow - _start).TotalSeconds % 6.0;
            if (time <= 5.5 && _switch)
            {
                _switch = false;
                _infoIndex = (_infoIndex + 1) % _info.Length;
            }

            var font = InfoFont;
            string text = _info[_infoIndex];
            var size = font.MeasureString(text);
            if (time <= 5.5)
            {
                // SmootherStep over 0.25 to 0.75 of the scroll phase keeps the text still at both
                // ends. With text 500 wide and available 280, x moves from 10 to -210, so the end
                // of the text lines up with the right margin. Text narrower than the available
                // width moves right instead.
                double factor = Maths.SmootherStep(time / 5.5, 0.25, 0.75);
                double x = 10.0 - factor * (size.Width - available);
                graphics.DrawText(font, foreground, new PointF((float)x, 0.5f * Height - 0.5f * size.Height), text);
            }
            else
            {
                // The outgoing tip stays at its final scroll position and fades out while the next
                // tip fades in at x 10, its starting position for the next cycle.
                _switch = true;
                float fade = (float)((time - 5.5) / 0.5);
                graphics.DrawText(font, foreground.WithA(1f - fade), new PointF(10 + available - size.Width, 0.5f * Height - 0.5f * size.Height), text);

                int next = (_infoIndex + 1) % _info.Length;
                text = _info[next];
                size = font.MeasureString(text);
                graphics.DrawText(font, foreground.WithA(fade), new PointF(10f, 0.5f * Height - 0.5f * size.Height), text);
            }

            // 10-unit gradients at both edges fade the scrolling text into the background.
            var left = new Rectangle(0, 0, 10, Height);
            var right = new Rectangle(Width - 10, 0, 10, Height);
            using (var brush = new LinearGradientBrush(left, background, background.WithA(0f), 0f))
                graphics.FillRectangle(brush, left);
            using (var brush = new LinearGradientBrush(right, background.WithA(0f), background, 0f))
                graphics.FillRectangle(brush, right);

            // Each paint schedules another repaint 10 ms later, so the banner keeps animating for
            // as long as it is drawn.
            new DelayedMethod(() => this.InvalidateSafe(), TimeSpan.FromMilliseconds(10), int.MaxValue, true);
            UpdatePreview(RectangleF.Empty, null);
        }

        private Font InfoFont => StandardFonts.Sans(FontSize.Large, FontStyle.Italic);
        private Font HintFont => StandardFonts.Sans(FontSize.Large, FontStyle.None);
        private Font HintFontItalic => StandardFonts.Sans(FontSize.Large, FontStyle.Italic);

        private void DrawHints(Graphics graphics)
        {
            // Hint lines are drawn from the bottom edge upward, the same way result rows are, so
            // the first tuple is the lowest line.
            graphics.FillRectangle(SystemColors.Control.MoveTo(SystemColors.ControlText, 0.1f, true), 0, 0, Width, Height);

            var font = HintFont;
            var italic = HintFontItalic;
            var colour = SystemColors.ControlText;
            float lineHeight = font.ComputeLineHeight() + font.Leading + 4;

            using (var solid = new SolidBrush(colour))
            using (var faded = new SolidBrush(colour.WithA(0.5f)))
            {
                float y = Height - lineHeight;
                foreach (var (prefix, suffix, label) in _hints)
                {
                    var prefixSize = font.MeasureString(prefix);
                    var labelSize = italic.MeasureString(label);

                    if (!string.IsNullOrEmpty(prefix))
                        graphics.DrawText(font, solid, new PointF(4f, y), prefix);
                    if (!string.IsNullOrEmpty(suffix))
                        graphics.DrawText(font, faded, new PointF(4f + prefixSize.Width, y), suffix);
                    if (!string.IsNullOrEmpty(label))
                        graphics.DrawText(italic, solid, new PointF(Width - labelSize.Width - 4f, y), label);

                    y -= lineHeight;
                }
            }
        }

        public bool FramelessPreviews { get; set; }

        private void UpdatePreview(RectangleF region, Bitmap image)
        {
            // A null image always closes the preview, even while closing; a non-null one creates
            // the form or pushes the new image into the existing form.
            if (image == null)
            {
                _previewForm?.Close();
                _previewForm = null;
                return;
            }
            if (_closing)
                return;

            if (_previewForm == null)
            {
                _previewForm = new PreviewForm(region, image, FramelessPreviews);
                // Clearing the field when the form closes, for example when it is clicked, means
                // the next update creates a fresh form instead of pushing to a closed one.
                _previewForm.Closing += (_, __) => _previewForm = null;
                _previewForm?.Show();
                return;
            }
            _previewForm?.PushObject(region, image);
        }

        /// <summary>
        /// Wraps exactly one of four result kinds; the constructor that was used determines which
        /// property is set, and Name always comes from that source's Nomen.
        /// </summary>
        private sealed class Result
        {
            private Bitmap _image;

            public Result(IDocumentObject obj)
            {
                Object = obj;
                Name = obj.Nomen;
            }
            public Result(ObjectProxy proxy)
            {
                Proxy = proxy;
                Name = proxy.Nomen;
            }
            public Result(Snippet snippet)
            {
                Snippet = snippet;
                Name = snippet.Nomen;
            }
            public Result(FunctionProxy function)
            {
                Function = function;
                Name = function.Nomen;
            }

            public Snippet Snippet { get; }
            public ObjectProxy Proxy { get; }
            public IDocumentObject Object { get; }
            public FunctionProxy Function { get; }
            /// <summary>
            /// Returns the icon of whichever source is set, since the other three are null.
            /// </summary>
            public IIcon Icon => Object?.Icon ?? Proxy?.Icon ?? Snippet?.Icon ?? Function?.Icon;
            public Nomen Name { get; }
            public RectangleF Bounds { get; set; }
            /// <summary>
            /// Built on first access and then cached, so the preview bitmap for a row is produced
            /// only once even though DrawItems asks for it on every paint.
            /// </summary>
            public Bitmap Image
            {
                get
                {
                    if (_image == null)
                    {
                        if (Proxy != null)
                            _image = Proxy.Draw(2, 10, null);

                        else if (Object != null)
                            _image = ObjectProxy.Draw(Object, 2, 10, null);

                        else if (Snippet != null)
                            _image = Snippet.Preview;

                        else if (Function != null)
                            _image = FunctionSearchPopup.DrawPreview(Function);

                        else
                        {
                            // Fallback for a result with none of its sources set: a transparent
                            // 200 by 200 bitmap showing a large question mark.
                            _image = new Bitmap(200, 200, PixelFormat.Format32bppRgba);
                            using (var graphics = new Graphics(_image))
                            {
                                graphics.Clear(Colors.Transparent);
                                var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
                                font = font.Resize(50);
                                graphics.DrawTextInFrame(font, OpenColor.Pink9, "?", new RectangleF(0, 0, _image.Width, _image.Height), TextAlignment.Center);
                            }
                        }
                    }
                    return _image;
                }
            }
        }

        /// <summary>
        /// Floating, non-activating preview window. It stacks images that slide vertically when the
        /// indicated result changes, and animates its own size and position to fit the newest
        /// image.
        /// </summary>
        private sealed class PreviewForm : Form
        {
            private Bitmap[] _images;
            private Animated<float>[] _scrolls;
            private Animated<float> _uxW;
            private Animated<float> _uxH;
            private Animated<float> _uxX;
            private Animated<float> _uxY;
            private readonly bool _frameless;

            public PreviewForm(RectangleF region, Bitmap initial, bool frameless)
            {
                _frameless = frameless;

                // Placeholder bounds; AnimateBounds replaces them before the form is shown.
                Bounds = new Rectangle(50, 50, 100, 60);
                Title = string.Empty;
                Padding = 0;
                Topmost = true;
                AutoSize = true;
                CanFocus = false;
                Minimizable = false;
                Maximizable = false;
                ShowInTaskbar = false;
                ShowActivated = false;
                WindowStyle = WindowStyle.None;
                // In the framed style the darker background shows around the image as a border,
                // because AnimateBounds adds margins only when not frameless.
                this.BackgroundColor = frameless ?
                    SystemColors.Control :
                    SystemColors.Control.MoveTo(SystemColors.ControlText, 0.2f, true);

                _images = new[] { initial };
                // Each image has a scroll value: 0 is centred, 1 is one slot below and -1 is one
                // slot above. The first image starts settled at 0.
                _scrolls = new[] { Animators.Finished(0f, Duration.Fast, Motion.EaseInOut) };

                var container = new FlexControl
                {
                    IntegerOrigin = true,
                    AllowPan = false,
                    AllowZoom = false,
                    AllowDrop = false,
                    ResizeBehaviour = ContentResizeBehaviour.RetainOrigin,
                };
                container.Draw += PaintHandler;
                // Clicking the preview closes it; the owner's Closing handler then drops its
                // reference.
                container.MouseDown += (_, __) => Close();
                Content = container;

                AnimateBounds(region);
                UpdateBounds();
            }

            /// <summary>
            /// Halves the bitmap, then scales it down uniformly to at most 400 wide and 300 high.
            /// For example, 1000 × 400 becomes 500 × 200, then × 0.8 gives 400 × 160.
            /// </summary>
            private static SizeF ImageBounds(Bitmap image)
            {
                float w = image.Width * 0.5f;
                float h = image.Height * 0.5f;
                if (w > 400)
                {
                    float f = 400.0f / w;
                    w *= f;
                    h *= f;
                }
                if (h > 300)
                {
                    float f = 300.0f / h;
                    w *= f;
                    h *= f;
                }
                return new SizeF(w, h);
            }

            private void UpdateBounds()
            {
                if (IsDisposed)
                    return;

                // This timer only seem to work consistently on macOS.
                // PreviewForm.UpdateBounds is called later during Draw on Window and OpenTk.
                if (!HostUtils.RunningOnOSX)
                    return;

                // On macOS the bounds follow the animators; PaintHandler calls this on every
                // paint, so the window resizes frame by frame while it is redrawn.
                float x = _uxX.Evaluate(DateTime.UtcNow);
                float y = _uxY.Evaluate(DateTime.UtcNow);
                float w = _uxW.Evaluate(DateTime.UtcNow);
                float h = _uxH.Evaluate(DateTime.UtcNow);

                // Bounds are only reassigned when the rounded rectangle changes, which avoids a
                // relayout on every frame once the animation settles.
                var b = new RectangleF(x, y, w, h).Round().ToRectangle();
                if (Bounds != b)
                {
                    Bounds = b;
                    UpdateLayout();
                    Invalidate();
                }
            }
            private void AnimateBounds(RectangleF region)
            {
                // The size comes from the newest image plus margins. The form is placed 5 units to
                // the left of the row's screen rectangle and centred on it vertically.
                var innerSize = ImageBounds(_images[0]);
                // On macOS for some reason the layout of the Form seems to work differently than it appears.
                // Adding additional margins doesn't have an impact on the size of FlexControl, but
                // on macOS it seems to be clipped from the inside (while on Windows it's not).
                // To avoid this we disable margins entirely for frameless forms.
                int xMargin = _frameless ? 0 : 10;
                int yMargin = _frameless ? 0 : 5;
                float w = 2 * xMargin + innerSize.Width;
                float h = 2 * yMargin + innerSize.Height;
                float x = region.Left - 5 - w; // we can animate X to open form from the right
                float y = region.MiddleY - h / 2;

                // The first call creates animators that are already finished at the target; later
                // calls feed the new target into the existing animators with +=.
                if (_uxW == null || _uxH == null)
                {
                    _uxW = Animators.Finished(w, Duration.Normal, Motion.EaseInOut);
                    _uxH = Animators.Finished(h, Duration.Normal, Motion.EaseInOut);
                }
                else
                {
                    _uxW += w;
                    _uxH += h;
                }

                if (_uxX == null || _uxY == null)
                {
                    _uxX = Animators.Finished(x, Duration.Normal, Motion.EaseInOut);
                    _uxY = Animators.Finished(y, Duration.Normal, Motion.EaseInOut);
                }
                else
                {
                    _uxX += x;
                    _uxY += y;
                }

                // Outside macOS the form jumps straight to the target rectangle, since
                // UpdateBounds returns early there.
                if (!HostUtils.RunningOnOSX)
                    Bounds = new RectangleF(x, y, w, h).ToRectangle();
            }

            public void PushObject(RectangleF region, Bitmap image)
            {
                // we can get the same Bitmap twice, let's cache it
                if (_images.Length > 0 && _images[0] == image && _scrolls[0].Value1 == 0)
                {
                    _images[0] = image;
                }
                else
                {
                    // A new image is inserted at the front with a scroll running from 1 to 0, so
                    // it slides in from below.
                    _images = _images.Insert(0, image);
                    _scrolls = _scrolls.Insert(0, Animators.Unfinished(1f, 0f, Duration.Fast, Motion.EaseInOut));
                }
                // Every entry after the front one gets -1 added to its scroll, sending it upward;
                // PaintHandler removes it once it reaches -1.
                for (int i = 1; i < _scrolls.Length; i++)
                    _scrolls[i] += -1;
                AnimateBounds(region);
                Invalidate();
            }

            private void PaintHandler(object sender, ControlDrawEventArgs e)
            {
                if (IsDisposed)
                    return;

                var context = e.Graphics.ContentContext;
                float w = e.Control.OuterBounds.Width;
                float h = e.Control.OuterBounds.Height;

                context.Graphics.Clear(BackgroundColor);
                // Oldest images are drawn first so the newest ends up on top. Walking backward
                // keeps the lower indices valid after RemoveAt.
                for (int i = _images.Length - 1; i >= 0; i--)
                {
                    // Once an image's scroll reaches -1 it has fully left the view, so it is
                    // removed instead of drawn.
                    var s = context.Animate(_scrolls[i]);
                    if (s <= -1)
                    {
                        _images = _images.RemoveAt(i);
                        _scrolls = _scrolls.RemoveAt(i);
                    }
                    else
                    {
                        var image = _images[i];
                        var size = ImageBounds(image);
                        var pos = RectangleF.FromCenter(new PointF(w / 2, h / 2), size);
                        // offset image
                        if (s != 0)
                        {
                            float sh = (size.Height / 2);
                            float hh = (h / 2);
                            // The offset is s × (half the window height + half the image height +
                            // 4), which at ±1 places the image just outside the window. With h 170
                            // and an image 160 high, s = 1 moves it down 169.
                            pos = pos.Move(0, s * (hh + sh + 4));
                        }
                        context.Graphics.DrawImage(image, pos);
                    }
                }

                UpdateBounds();
            }
        }
    }
}
