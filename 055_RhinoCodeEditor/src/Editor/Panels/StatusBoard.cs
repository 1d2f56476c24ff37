// System
// Package
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
// Rhino
// Eto
using Eto.Drawing;

namespace RhinoCodeEditor.Editor.Panels
{
    /// <summary>
    /// Draws the centre of the editor's status bar as a small dot that, when the pointer comes
    /// within 16 pixels of the bar's horizontal centre, animates open into a box. The box shows the
    /// host version and architecture plus one icon per language spec, highlighted when a registered
    /// language matches it. Layout is computed lazily on the first Draw after ResetLayout, Fit or
    /// UpdateTheme. A BoardTween drives the half-width of the open box and is retargeted to the
    /// current layout on every draw. Clicking the centre zone runs the screen-capture callback.
    /// </summary>
    internal sealed class StatusBoard : ControlBoardCanvas
    {
        /// <summary>
        /// True only while a tween exists and still has steps, so an idle board with no tween
        /// reports no frames.
        /// </summary>
        public override bool HasFrames => _tween?.HasSteps ?? false;

        /// <summary>
        /// Half-width in pixels of the zone around the horizontal centre that opens the board on
        /// hover and triggers screen capture on click.
        /// </summary>
        private const ushort STATBOARD_TRIGGER_RANGE = 16;

        /// <summary>
        /// Diameter in pixels of the dot drawn while the board is collapsed.
        /// </summary>
        private const ushort STATBOARD_WIDTH_MARKER = 3;

        private const short ICON_SPACING = 2;

        private const int STATUS_ICON_SPACING = 2;

        private readonly StatIconSet _py3Icons = new StatIconSet("editor.stats.py3");

        private readonly StatIconSet _py2Icons = new StatIconSet("editor.stats.py2");

        private readonly StatIconSet _csharpIcons = new StatIconSet("editor.stats.csharp");

        private readonly StatIconSet _gh1Icons = new StatIconSet("editor.stats.gh1");

        private readonly StatIconSet _markdownIcons = new StatIconSet("editor.stats.markdown");

        private readonly StatIconSet _jsonIcons = new StatIconSet("editor.stats.json");

        private readonly StatIconSet _yamlIcons = new StatIconSet("editor.stats.yaml");

        private readonly StatIconSet _iniIcons = new StatIconSet("editor.stats.ini");

        private readonly StatIconSet _textIcons = new StatIconSet("editor.stats.text");

        private readonly StatIconSet _gitdotfileIcons = new StatIconSet("editor.stats.gitdotfile");

        /// <summary>
        /// Text like "8.4.1 (arm64)", built once in the constructor and measured in Layout.
        /// </summary>
        private readonly string _hostInfo = string.Empty;

        /// <summary>
        /// BoardLayout.Empty is a sentinel compared by reference in Draw, and assigning it forces a
        /// fresh Layout on the next draw.
        /// </summary>
        private BoardLayout _boardLayout = BoardLayout.Empty;

        private readonly ControlBoardTray _left;

        private readonly ControlBoardTray _right;

        /// <summary>
        /// Maps each language spec to its icon set; DrawR walks these keys in enumeration order,
        /// placing each icon further left.
        /// </summary>
        private readonly IDictionary<LanguageSpec, StatIconSet> _specs;

        /// <summary>
        /// Invoked from OnMouseUp when the centre zone is clicked.
        /// </summary>
        private readonly Func<Task> _screenCapture;

        private Eto.Drawing.Size _statIconSize = Eto.Drawing.Size.Empty;

        private Eto.Drawing.Size _iconSize = Eto.Drawing.Size.Empty;

        private Eto.Drawing.Color _sbBackground = Eto.Drawing.Colors.Transparent;

        private Eto.Drawing.Color _textColor = Eto.Drawing.Colors.Black;

        private Eto.Drawing.Font _font = SystemFonts.Default();

        /// <summary>
        /// Non-null while the board is opening, open or closing; Draw clears it once the step value
        /// reaches zero.
        /// </summary>
        private BoardTween? _tween = null;

        private Eto.Drawing.Icon? _platformIcon = null;

        public StatusBoard(Rhino.Runtime.Code.Platform.Host host, ControlBoardTray left, ControlBoardTray right, Func<Task> screenCapture)
        {
            // Any architecture other than Arm64 is labelled x64.
            var architecture = TargetArchitecture.Arm64 == host.Architecture ? "arm64" : "x64";
            var version = host.Version;
            var major = version.Major;
            var minor = version.Minor;
            var patch = version.Patch;

            _hostInfo = $"{major}.{minor}.{patch} ({architecture})";
            _screenCapture = screenCapture;

            _left = left;
            _right = right;

            // Ten specs are registered here; Grasshopper uses a spec built inline rather than a
            // predefined one.
            _specs = new Dictionary<LanguageSpec, StatIconSet>()
            {
                { LanguageSpec.GitDotFile, _gitdotfileIcons},
                { LanguageSpec.PlainText, _textIcons},
                { LanguageSpec.Ini, _iniIcons},
                { LanguageSpec.Yaml, _yamlIcons},
                { LanguageSpec.JSON, _jsonIcons},
                { LanguageSpec.Markdown, _markdownIcons},
                { new LanguageSpec("*.*.grasshopper", "1"), _gh1Icons},
                { LanguageSpec.CSharp, _csharpIcons},
                { LanguageSpec.Python2, _py2Icons },
                { LanguageSpec.Python3, _py3Icons },
            };
        }

        public override void Fit(Eto.Drawing.Size size)
        {
            // Resizing changes the open space and centring, so the cached layout is dropped after
            // the base fit.
            base.Fit(size);

            ResetLayout();
        }

        /// <summary>
        /// Invalidates the cached layout so Draw recomputes it; StatusPanel calls this whenever the
        /// labels or the registered languages and platforms change.
        /// </summary>
        public void ResetLayout()
        {

            _boardLayout = BoardLayout.Empty;
        }

        public override void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            // dx is the current half-width of the revealed box; with no tween it is 0 and the
            // collapsed dot is drawn.
            float dx = _tween?.NextStep() ?? 0f;
            float wm = bounds.Width / 2f;

            if (BoardLayout.Empty == _boardLayout)
                _boardLayout = Layout(graphics, bounds, padding, border);

            // Retargeting on every frame keeps an in-flight animation aimed at the current
            // layout's half-width if the layout changed mid-animation.
            _tween?.SetTarget(_boardLayout.BoardBox.Width / 2f);

            // The board is drawn only when the symmetric space between the trays is wider than the
            // full board, so nothing centre-drawn overlaps the trays.
            if (GetOpenSpace(padding) > _boardLayout.BoardBox.Width)
            {
                if (dx > 0f)
                {
                    // The fill is centred on wm and 2*dx wide, e.g. width 800 and dx 50 gives x
                    // 350 and width 100.
                    int x = Convert.ToInt16(wm - dx);
                    int y = border.Top;
                    int width = Convert.ToInt16(dx * 2);
                    int height = Convert.ToInt16(bounds.Height - border.Vertical);

                    Eto.Drawing.Rectangle fill = new Eto.Drawing.Rectangle(x, y, width, height);
                    graphics.FillRectangle(_sbBackground, fill);
                    // Clipping to the partially revealed box lets DrawL and DrawR paint at
                    // full-layout positions while only the revealed middle shows.
                    graphics.SetClip(fill);
                    DrawL(graphics);
                    DrawR(graphics);
                    graphics.ResetClip();

                    var left = fill.Left - 1;
                    var bottom = fill.Bottom - 1;

                    graphics.DrawLine(m_borderColor, left, fill.Top, left, bottom);
                    graphics.DrawLine(m_borderColor, fill.Right, fill.Top, fill.Right, bottom);
                }
                else
                {
                    // A step of zero means the closing animation has finished (or nothing opened),
                    // so the tween is discarded and later hovers can start a new one.
                    _tween = null;

                    float width = STATBOARD_WIDTH_MARKER;
                    float height = STATBOARD_WIDTH_MARKER;
                    // The dot spans wm-3 to wm horizontally and is vertically centred in the
                    // control height.
                    float x = wm - width;
                    float y = (m_size.Height - STATBOARD_WIDTH_MARKER) / 2f;

                    Eto.Drawing.RectangleF circle = new Eto.Drawing.RectangleF(x, y, width, height);
                    graphics.FillEllipse(m_borderColor, circle);
                }
            }
            DrawBorders(graphics, bounds, border);
        }

        public override void UpdateTheme()
        {
            base.UpdateTheme();

            var theme = ThemeRegistry.ActiveTheme;
            _textColor = theme.TrayTextColor;
            // Mac gets an explicit font size of 11; other platforms use the default size.
            _font = SystemFonts.Default(RhinoCode.TargetOS == TargetOS.Mac ? 11 : null);
            _sbBackground = theme.TabColor;
            _iconSize = theme.GetIconSize(IconSize.Compact);
            // Stat icons are half the compact icon width at full height, e.g. a 16x16 compact icon
            // gives 8x16.
            _statIconSize = new Eto.Drawing.Size(Convert.ToInt16(_iconSize.Width / 2f), _iconSize.Height);

            foreach (var icons in _specs.Values)
                icons.UpdateTheme(theme, _statIconSize);

            // The platform icon is replaced only when the theme provides one, otherwise the
            // previous icon stays.
            if (theme.TryGetIcon("editor.stats.platform", out var platformIcon, IconStyle.Default, IconSize.Compact))
                _platformIcon = platformIcon;

            ResetLayout();
        }

        protected override void OnMouseMove(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The null check stops repeated mouse moves inside the zone from restarting an opening
            // animation.
            if (IsMarkerHitBox(e.Location) && _tween == null)
                _tween = new BoardTween(0f, _boardLayout.BoardBox.Width / 2f);
        }

        protected override void OnMouseLeave(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // With no tween the board is already collapsed, so there is nothing to close.
            if (_tween == null)
                return;

            // The closing tween runs from the layout half-width down to 0; Draw nulls it when it
            // reaches 0.
            _tween = new BoardTween(_boardLayout.BoardBox.Width / 2f, 0f);
        }

        protected override async void OnMouseUp(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (IsMarkerHitBox(e.Location))
            {
                try
                {
                    // Exceptions from the capture callback are swallowed, since an async void
                    // handler has no caller to receive them.
                    await _screenCapture.Invoke();
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the width left in the middle when the wider of the two trays is mirrored on both
        /// sides, e.g. width 800 with left 200 and right 150 gives 800 - 2*200 = 400.
        /// </summary>
        private int GetOpenSpace(Eto.Drawing.Padding padding)
        {
            var l = padding.Left + _left.Width + _left.Spacing;
            var r = _right.Spacing + _right.Width + padding.Right;
            return m_size.Width - Math.Max(l, r) * 2;
        }

        /// <summary>
        /// Sizes and centres the board; the host text is dropped if the full board does not fit.
        /// Example with 16-wide compact icons (iconWidth 4), 10 boxes, 1 platform and 60-wide text:
        /// ls=62, ps=8, hs=68, width=136+16+36=188; if that exceeds open space, hs becomes 26 and
        /// width 140.
        /// </summary>
        private BoardLayout Layout(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF bounds, Eto.Drawing.Padding padding, Eto.Drawing.Padding border)
        {
            var openSpace = GetOpenSpace(padding);
            var iconWidth = Convert.ToInt16(_statIconSize.Width / 2f);

            Eto.Drawing.Size hiSize = (Eto.Drawing.Size)graphics.MeasureString(_font, _hostInfo);

            // Reserves room for whichever is larger, the fixed spec list or the registered
            // languages.
            int boxCount = Math.Max(_specs.Values.Count, RhinoCode.Languages.Count);
            // At least one platform slot is reserved even when none is registered.
            int pcount = Math.Max(1, RhinoCode.Platforms.Count);

            int ls = boxCount * iconWidth + (boxCount + 1) * ICON_SPACING;
            int ps = pcount * iconWidth + (pcount + 1) * ICON_SPACING;
            int hs = ps + hiSize.Width;

            // Doubling the wider side keeps the board symmetric about the centre.
            int mx = Math.Max(hs, ls) * 2;
            int width = mx + _iconSize.Width + ((_iconSize.Width + ICON_SPACING) * 2);

            if (width > openSpace)
            {
                hs -= (hiSize.Width - ICON_SPACING);
                hs += _iconSize.Width;
                width = hs + ls + _iconSize.Width + ((_iconSize.Width + ICON_SPACING) * 2);
                // An empty HostInfoSize tells DrawL to skip the host text.
                hiSize = Eto.Drawing.Size.Empty;
            }

            var x = Convert.ToInt16((bounds.Width - width) / 2f);
            var y = border.Top;
            var height = Convert.ToInt16(bounds.Height - border.Vertical);


            var box = new Eto.Drawing.Rectangle(x, y, width, (int)height);
            // Vertical inset that centres stat icons in the box; the horizontal inset reuses the
            // same value.
            var yp = Convert.ToInt16(Math.Floor(((box.Height - _statIconSize.Height) / 2f)));
            var xp = yp;
            return new BoardLayout(box, hiSize, xp, yp);
        }

        /// <summary>
        /// Only the X coordinate is tested, with exclusive bounds, e.g. width 800 accepts 384 &lt;
        /// x &lt; 416.
        /// </summary>
        private bool IsMarkerHitBox(Eto.Drawing.PointF point)
        {
            var wm = m_size.Width / 2f;
            var l = wm - STATBOARD_TRIGGER_RANGE;
            var r = wm + STATBOARD_TRIGGER_RANGE;
            var x = point.X;
            return x > l && x < r;
        }

        private void DrawL(Eto.Drawing.Graphics graphics)
        {
            int x = _boardLayout.BoardBox.Left + _boardLayout.XPadding;
            int y = _boardLayout.BoardBox.Top + _boardLayout.YPadding;

            // The slot advances for each platform even when no platform icon is loaded, keeping
            // the text position stable.
            foreach (var plaform in RhinoCode.Platforms)
            {
                if (_platformIcon != null)
                    graphics.DrawImage(_platformIcon, x, y);

                x += _iconSize.Width + STATUS_ICON_SPACING;
            }

            if (_boardLayout.HostInfoSize == Eto.Drawing.Size.Empty)
                return;

            // The host text starts 2 pixels after the last platform slot and is vertically centred
            // in the box.
            x += 2;
            y = Convert.ToInt16((_boardLayout.BoardBox.Height - _boardLayout.HostInfoSize.Height) / 2f) + _boardLayout.BoardBox.Top;

            graphics.DrawText(_font, _textColor, x, y, _hostInfo);
        }

        private void DrawR(Eto.Drawing.Graphics graphics)
        {
            // Icons are placed right to left starting inside the right padding.
            int x = _boardLayout.BoardBox.Right - _boardLayout.XPadding - _statIconSize.Width;
            int y = _boardLayout.BoardBox.Top + _boardLayout.YPadding;

            foreach (var spec in _specs.Keys)
            {
                var set = _specs[spec];
                // A spec shows highlighted when any registered language passes it; otherwise the
                // default icon is used, and the slot is consumed even if neither icon exists.
                var active = RhinoCode.Languages.WherePasses(spec).Any();
                if (active && set.TryGetIcon(IconStyle.Highlighted, out var highlighted))
                {
                    graphics.DrawImage(highlighted, x, y);
                }
                else if (set.TryGetIcon(IconStyle.Default, out var basic))
                {
                    graphics.DrawImage(basic, x, y);
                }
                x -= _statIconSize.Width + STATUS_ICON_SPACING;
            }
        }

        private sealed class StatIconSet : IconSet
        {
            public StatIconSet(string iconId) : base(iconId, IconSize.Compact) { }

            /// <summary>
            /// Loads all five style variants at the stat icon size; a variant the theme lacks keeps
            /// its previous icon.
            /// </summary>
            public void UpdateTheme(Theme theme, Eto.Drawing.Size statIconSize)
            {
                if (theme.TryGetIcon(IconId, statIconSize, out var ico, IconStyle.Default, Size))
                    m_icon = ico;
                if (theme.TryGetIcon(IconId, statIconSize, out ico, IconStyle.Hover, Size))
                    m_iconHover = ico;
                if (theme.TryGetIcon(IconId, statIconSize, out ico, IconStyle.Highlighted, Size))
                    m_iconHigh = ico;
                if (theme.TryGetIcon(IconId, statIconSize, out ico, IconStyle.Highlighted | IconStyle.Hover, Size))
                    m_iconHighHover = ico;
                if (theme.TryGetIcon(IconId, statIconSize, out ico, IconStyle.Disabled, Size))
                    m_iconDis = ico;
            }
        }

        private sealed class BoardLayout
        {
            /// <summary>
            /// Shared sentinel instance; Draw tests for it by reference to decide whether to
            /// recompute.
            /// </summary>
            public static BoardLayout Empty { get; } = new BoardLayout(Eto.Drawing.Rectangle.Empty, Eto.Drawing.Size.Empty, 0, 0);

            /// <summary>
            /// Whole board rectangle, already centred in the control bounds.
            /// </summary>
            public Eto.Drawing.Rectangle BoardBox;

            /// <summary>
            /// Measured size of the host text, or Empty when the text was dropped for lack of
            /// space.
            /// </summary>
            public Eto.Drawing.Size HostInfoSize;

            public short XPadding;

            public short YPadding;

            public BoardLayout(Eto.Drawing.Rectangle box, Eto.Drawing.Size hiSize, short xpad, short ypad)
            {
                BoardBox = box;
                HostInfoSize = hiSize;
                XPadding = xpad;
                YPadding = ypad;
            }
        }

        private sealed class BoardTween : Tween1F_Once<float, BoardTweenFunction>
        {
            private const ushort ANIM_MSECS = 100;

            /// <summary>
            /// Every board animation lasts 100 ms.
            /// </summary>
            public BoardTween(float from, float to) : base(new BoardTweenFunction(ANIM_MSECS, from, to)) { }

            public void SetTarget(float target)
            {
                m_func.SetTarget(target);
            }
        }

        /// <summary>
        /// Linear interpolation from m_min to m_max over m_duration; an opening tween has min &lt;
        /// max and a closing tween has min &gt; max.
        /// </summary>
        private sealed class BoardTweenFunction : TweenFunction<float>
        {
            private float _slope;

            public BoardTweenFunction(ulong duration, float min, float max) : base(duration, min, max)
            {
                _slope = (m_max - m_min) / (float)m_duration;
            }

            /// <summary>
            /// Delta is clamped so the value stops at m_max, e.g. 0 to 100 over 100 ms gives 40 at
            /// 40 ms and 100 at any delta past 100.
            /// </summary>
            public override float Compute(ulong delta)
            {
                delta = delta > m_duration ? m_duration : delta;

                return (_slope * (float)delta) + m_min;
            }

            /// <summary>
            /// Moves the larger endpoint: the end of an opening tween or the start of a closing
            /// one; equal endpoints are left unchanged. The slope is recomputed in every case.
            /// </summary>
            public void SetTarget(float value)
            {
                if (m_max > m_min)
                    m_max = value;

                else if (m_max < m_min)
                    m_min = value;

                _slope = (m_max - m_min) / (float)m_duration;
            }
        }
    }
}
