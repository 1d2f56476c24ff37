/*
 * Draws a horizontal bar of code tabs, with an optional preview tab pinned to the right edge, and
 * turns mouse input on it into editor commands. Editor state updates rebuild the tab list, and
 * each Tab caches a layout that is marked dirty when its code's title or text changes. Each paint
 * runs through Refresh(PaintEventArgs): DrawInfo lays out the tabs and finds the scroll limit,
 * DrawLayout works out where a dragged selected tab would land, and then tabs, the new-tab button,
 * overflow strips and the preview tab are drawn in that order. The mouse handlers share
 * _mousePosition, _captureDrag, _dragAnchor, _dragDeltaX and _offset with the painting code. They
 * request repaints through OnTabBarChanged and raise activate, close, reorder, new and
 * close-preview commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Panels.States;
using RhinoCodeEditor.Editor.Panels.Codes.Menus;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
    partial class CodeTabs : EditorPanel, IOptionsControl, IStatedControl
    {
        /// <summary>
        /// Margin added around the close icon's bounds with Expand, both for the hover icon in
        /// DrawTab and for the close click test in OnMouseDown, so clicks just outside the icon
        /// still count.
        /// </summary>
        static readonly Size s_hitSize = new Size(3, 3);
        /// <summary>
        /// Pixels of horizontal travel, accumulated in _dragDeltaX, that must be exceeded in
        /// absolute value before a drag anchor is set. Moving 25 px after a press starts a drag,
        /// while 15 px leaves the tab in place.
        /// </summary>
        static readonly int s_dragStickiness = 20;

        /// <summary>
        /// Holds the colors, icons and sizes used for painting. Only the fixed paddings and sizes
        /// have values before UpdateTheme has been called, and until then the icons are null.
        /// </summary>
        sealed class CodeTabsGraphics : IThemeable
        {
            // system stuff
            public static readonly int SeparatorWidth = 1;

            readonly string _closeTabIconId;
            Icon _closeTabIconDefault;
            Icon _closeTabIconHover;

            readonly string _newTabIconId;
            Icon _newTabIconDefault;
            Icon _newTabIconHover;

            Theme _theme;

            // tab color states
            public Color TabBackground;
            public Color SelectedTabBackground;
            public Color InactiveTabBackground;
            public Color DraggedTabBackground;

            public Color TextColor;
            public Color InactiveTextColor;
            public Color PreviewTabColor;
            public Color PreviewTabBorderColor;

            // affects all
            public Color FieldColor { get; set; }
            public Color BorderColor { get; set; }
            /// <summary>
            /// Thickness of the bottom border line. The line is drawn at bar height minus this
            /// value, so it stays inside the bar.
            /// </summary>
            public readonly int BorderThickness = 1;

            public readonly int HelpWidth = 50;

            // Offsets visible content within a tab horizontally from the tab bounds
            public readonly Padding TabPadding = new Padding(12, 0, 12, 0);
            // Offsets the tab icon
            public readonly Padding IconPadding = new Padding(0, 0, 8, 0);
            // Offsets the tab title
            public readonly Padding TextPadding = new Padding(0, 0, 8, 0);
            // Offsets the collapse marker
            public readonly Padding MarkerPadding = new Padding(0, 0, 16, 0);
            // Offsets the close tab icon
            public readonly Padding ClosePadding = new Padding(0, 0, 0, 0);

            public readonly int CollapseMarkerSpacing = 6;
            public readonly Size MarkerSize = new Size(6, 6);

            /// <summary>
            /// Height of the coloured strip that DrawPreviewTab fills along the top of the preview
            /// tab.
            /// </summary>
            public readonly int TabMarkerSize = 4;

            public Size IconSize = new Size(20, 20);
            public Size CloseSize = new Size(20, 20);

            public readonly Font TitleFont = SystemFonts.Default();

            public CodeTabsGraphics(
                string closeId,
                string newId)
            {
                _closeTabIconId = closeId;
                _newTabIconId = newId;
            }

            public Icon GetCloseTabIcon(bool hover)
            {
                return hover ? _closeTabIconHover : _closeTabIconDefault;
            }

            public Icon GetNewTabIcon(bool hover)
            {
                return hover ? _newTabIconHover : _newTabIconDefault;
            }

            /// <summary>
            /// Reads the active theme into the fields. An icon field is replaced only when
            /// TryGetIcon succeeds, so a theme that lacks an icon keeps the previous one, or null
            /// if none was ever found. Icon and close sizes both take the theme's compact icon
            /// size.
            /// </summary>
            public void UpdateTheme()
            {
                _theme = ThemeRegistry.ActiveTheme;

                var size = _theme.GetIconSize(RhinoCodeEditor.UI.IconSize.Compact);
                IconSize = size;
                CloseSize = size;

                FieldColor = _theme.FieldColor;
                BorderColor = _theme.BorderColor;

                if (_theme.TryGetIcon(_closeTabIconId, out var icon, IconStyle.Default, RhinoCodeEditor.UI.IconSize.Compact))
                {
                    _closeTabIconDefault = icon;
                }
                if (_theme.TryGetIcon(_closeTabIconId, out icon, IconStyle.Hover, RhinoCodeEditor.UI.IconSize.Compact))
                {
                    _closeTabIconHover = icon;
                }

                if (_theme.TryGetIcon(_newTabIconId, out icon, IconStyle.Default, RhinoCodeEditor.UI.IconSize.Compact))
                {
                    _newTabIconDefault = icon;
                }
                if (_theme.TryGetIcon(_newTabIconId, out icon, IconStyle.Hover, RhinoCodeEditor.UI.IconSize.Compact))
                {
                    _newTabIconHover = icon;
                }

                TabBackground = _theme.TabColor;
                SelectedTabBackground = _theme.ActiveTabColor;
                // Inactive tabs share the theme's normal tab color. The dragged color, which
                // DrawTab uses when at most one tab exists, is the same as the selected color.
                InactiveTabBackground = _theme.TabColor;
                DraggedTabBackground = SelectedTabBackground;

                PreviewTabColor = _theme.PreviewTabColor;
                PreviewTabBorderColor = _theme.PreviewTabBorderColor;

                // Selected tabs use the theme's active text color and all other tabs use its plain
                // text color.
                TextColor = _theme.ActiveTextColor;
                InactiveTextColor = _theme.TextColor;
            }
        }

        partial class Tab : IDisposable
        {
            /// <summary>
            /// Immutable set of rectangles for a tab and its parts, plus the font x-height that
            /// DrawTab uses to place the strike-through line of a deleted file.
            /// </summary>
            public readonly struct TabLayout
            {
                /// <summary>
                /// Has no initializer, so it is the default struct: every rectangle is zero and
                /// XHeight is 0.
                /// </summary>
                public static TabLayout Empty { get; }
                public readonly Rectangle Bounds;
                public readonly Rectangle IconBounds;
                public readonly Rectangle TitleBounds;
                public readonly Rectangle MarkerBounds;
                public readonly Rectangle CloseBounds;
                public readonly float XHeight;
                public TabLayout(Rectangle tab, Rectangle icon, Rectangle title, Rectangle marker, Rectangle close, float xheight)
                {
                    Bounds = tab;
                    IconBounds = icon;
                    TitleBounds = title;
                    MarkerBounds = marker;
                    CloseBounds = close;
                    XHeight = xheight;
                }
                /// <summary>
                /// Returns a copy shifted horizontally by offset, with Y unchanged. For example,
                /// Bounds at X 0 and width 120 with offset -40 becomes X -40 and width 120, and the
                /// other rectangles move by the same amount.
                /// </summary>
                public TabLayout OffsetLayout(int offset)
                {
                    return new TabLayout(
                        new Rectangle(offset + Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height),
                        Rectangle.Offset(IconBounds, offset, 0),
                        Rectangle.Offset(TitleBounds, offset, 0),
                        Rectangle.Offset(MarkerBounds, offset, 0),
                        Rectangle.Offset(CloseBounds, offset, 0),
                        XHeight);
                }
            }

            /// <summary>
            /// Owning bar, used to request a repaint when the code changes.
            /// </summary>
            protected readonly CodeTabs m_tabs;
            protected readonly ICode m_code;

            public Guid Id { get; } = Guid.Empty;
            public LanguageSpec LanguageSpec { get; } = LanguageSpec.Any;

            public bool Locked { get; }
            public bool ReadOnly { get; }

            protected bool m_closable = true;

            /// <summary>
            /// Starts true so that the first LayoutTab or PreComputeLayout call computes a layout.
            /// </summary>
            public bool IsDirty { get; private set; } = true;

            /// <summary>
            /// _layout is the unshifted layout from ComputeLayout. _offsetLayout is that layout
            /// moved to the tab's current draw position; Layout returns it, and hit testing and
            /// drawing both read it.
            /// </summary>
            private TabLayout _layout = TabLayout.Empty;
            private TabLayout _offsetLayout = TabLayout.Empty;

            /// <summary>
            /// Accepts any ICode and subscribes to no change events; PreviewTab uses it, so preview
            /// tabs never relayout on their own.
            /// </summary>
            protected Tab(
                CodeTabs tabs,
                ICode code,
                bool locked, bool readOnly)
            {
                m_tabs = tabs;
                m_code = code;

                Id = m_code.Id;

                Locked = locked;
                ReadOnly = readOnly;

                LanguageSpec = m_code.LanguageSpec;
            }
            /// <summary>
            /// For a Code, subscribes to title and text changes so the tab is re-laid out and
            /// redrawn, and replaces LanguageSpec with the code's language id. Dispose removes both
            /// handlers.
            /// </summary>
            public Tab(
                CodeTabs tabs,
                Code code,
                bool locked, bool readOnly)
                : this(tabs, (ICode)code, locked, readOnly)
            {
                code.TitleSet += OnCodeTitleChanged;
                code.Text.Changed += OnCodeTextChanged;

                LanguageSpec = code.Language.Id;
            }

            public virtual string Title => m_code.Title;
            /// <summary>
            /// For a Code, builds the storage location, or "[Not Saved]" when there is no storage
            /// URI, then a new line and the language name with its version. Other ICode values get
            /// their Uri, if any, then a new line and the language spec.
            /// </summary>
            public virtual string ToolTip
            {
                get
                {
                    var tip = new StringBuilder();
                    if (m_code is Code fileCode)
                    {
                        if (fileCode.Storage?.Uri is Uri uri)
                        {
                            AppendUriTip(tip, uri);
                        }
                        else
                        {
                            tip.Append(Rhino.UI.Localization.LocalizeString("[Not Saved]", 580));
                        }
                        tip.AppendLine();
                        tip.Append(fileCode.Language.Id.GetNameWithVersion());
                    }
                    else
                    {
                        if (m_code.Uri is Uri uri)
                        {
                            AppendUriTip(tip, uri);
                        }
                        tip.AppendLine();
                        tip.Append(m_code.LanguageSpec);
                    }
                    return tip.ToString();
                }
            }
            /// <summary>
            /// True only for a Code whose storage exists and reports the file as deleted. Missing
            /// storage gives false.
            /// </summary>
            public bool ShowDeletedLine => m_code is Code fileCode ? fileCode.Storage?.IsDeleted ?? false : false;
            /// <summary>
            /// Shown only for a Code tab that is writable, both by the tab flag and by its text,
            /// and whose StoredStatus compares below StoredStatus.Old.
            /// </summary>
            public bool ShowMarker => m_code is Code code && !ReadOnly && !code.Text.IsReadOnly && code.StoredStatus < StoredStatus.Old;

            /// <summary>
            /// Recomputes only when dirty, and then resets the offset layout to the unshifted one.
            /// The caller must offset the tab again before using Layout.
            /// </summary>
            public void LayoutTab(int barHeight, CodeTabsGraphics g)
            {
                if (IsDirty)
                {
                    _layout = ComputeLayout(barHeight, g);
                    _offsetLayout = _layout;
                    IsDirty = false;
                }
            }
            /// <summary>
            /// Returns a layout without storing it or clearing IsDirty. When dirty it computes with
            /// a bar height of 0, which FocusTab only uses for horizontal positions and widths.
            /// </summary>
            public TabLayout PreComputeLayout(CodeTabsGraphics g)
            {
                return IsDirty ? ComputeLayout(0, g) : _layout;
            }
            /// <summary>
            /// Always shifts from the unshifted _layout, so calling this on every paint never moves
            /// the tab further each time.
            /// </summary>
            public void OffsetLayout(int offset)
            {
                _offsetLayout = _layout.OffsetLayout(offset);
            }
            public TabLayout Layout => _offsetLayout;

            public virtual Icon GetLanguageIcon(IconStyle style)
            {
                return ThemeRegistry.ActiveTheme.TryGetIcon(LanguageSpec, out var icon, style, IconSize.Compact) ? icon : null;
            }

            /// <summary>
            /// File URIs are shown as a local path and other URIs in full. "[Deleted]" is appended
            /// when the stored file is gone.
            /// </summary>
            void AppendUriTip(StringBuilder tip, Uri uri)
            {
                if (uri.IsFile)
                {
                    tip.Append(uri.ToPath());
                }
                else
                {
                    tip.Append(uri);
                }
                if (ShowDeletedLine)
                {
                    tip.Append(' ');
                    tip.Append(Rhino.UI.Localization.LocalizeString("[Deleted]", 581));
                }
            }

            /// <summary>
            /// Runs on the UI thread through Application.Invoke before marking the tab dirty and
            /// invalidating the bar, so layout and painting stay on that thread.
            /// </summary>
            void OnCodeTitleChanged(Code code, Code.TitleSetEventArgs e)
            {
                Application.Instance.Invoke(() =>
                {
                    IsDirty = true;
                    m_tabs.OnTabBarChanged();
                });
            }
            void OnCodeTextChanged(Code _1, Code.TextChangedArgs _2)
            {
                Application.Instance.Invoke(() =>
                {
                    IsDirty = true;
                    m_tabs.OnTabBarChanged();
                });
            }

            /// <summary>
            /// Only Code tabs subscribed to events, so only they unsubscribe. RemoveTab and
            /// ClearTabs call this for every tab they drop.
            /// </summary>
            public void Dispose()
            {
                if (m_code is Code code)
                {
                    code.TitleSet -= OnCodeTitleChanged;
                    code.Text.Changed -= OnCodeTextChanged;
                }
            }
        }

        /// <summary>
        /// Default draws an unselected tab. Selected fills with the selected color, and
        /// SelectedWithPreview fills the selected tab with the field color while a preview tab is
        /// shown.
        /// </summary>
        enum DrawStyle
        {
            Default,

            Selected,
            SelectedWithPreview,
        }

        /// <summary>
        /// Always unlocked and read-only, and built on the base constructor that subscribes to no
        /// change events.
        /// </summary>
        class PreviewTab : Tab
        {
            public PreviewTab(
                CodeTabs tabs,
                ICode code)
                : base(tabs, code, false, true)
            {
            }
        }

        /// <summary>
        /// Preview of a library entry, with the fixed title "Help", the entry card's help URL as
        /// tooltip (empty when there is none) and the theme's "editor.previewHelp" icon.
        /// </summary>
        sealed class HelpTab : PreviewTab
        {
            public HelpTab(
                CodeTabs tabs,
                EditorLibraryEntry entry)
                : base(tabs, entry)
            {
            }

            public override string Title => "Help";
            public override string ToolTip => (m_code as EditorLibraryEntry)?.Card?.HelpURL?.ToString() ?? string.Empty;

            public override Icon GetLanguageIcon(IconStyle style)
            {
                return ThemeRegistry.ActiveTheme.TryGetIcon("editor.previewHelp", out var icon, style, IconSize.Compact) ? icon : null;
            }
        }

        readonly CodeActivateCommand _codeActivateCmd;
        readonly CodeCloseCommand _codeCloseCmd;
        readonly CodeReorderCommand _codeReorderCmd;
        readonly CodeNewByMenuCommand _codeNewCmd;
        readonly ClosePreviewCommand _previewCloseCmd;

        readonly CodeContextMenu _codeMenu;
        readonly CodeTabsGraphics _gfx;

        /// <summary>
        /// Null when no preview is shown; Preview sets and clears it.
        /// </summary>
        Tab _previewTab;

        /// <summary>
        /// Null while the mouse is outside the bar. OnMouseMove sets it and OnMouseLeave clears it,
        /// and hover, close-icon display and dragging all depend on it.
        /// </summary>
        PointF? _mousePosition;
        /// <summary>
        /// Last mouse X, used to turn absolute positions into per-move deltas.
        /// </summary>
        float _lastMouseX;

        /// <summary>
        /// Set when a press activates a tab, and cleared on mouse up or leave. Only while it is set
        /// does mouse movement count toward a drag.
        /// </summary>
        bool _captureDrag = false;
        const int _scrollSpeed = 32;
        /// <summary>
        /// _offset is the horizontal scroll, at most 0, so tabs shift left. _maxOffset is the most
        /// negative scroll allowed and is recomputed on every paint. OnMouseWheel keeps _offset
        /// within that range.
        /// </summary>
        int _maxOffset = 0;
        int _offset = 0;

        public bool Embedded { get; }
        public bool HasPreviewTab { get => _previewTab is not null; }

        /// <summary>
        /// Snapshot taken at the start of each paint. Building it also lays out every dirty tab and
        /// the preview tab at the bar height.
        /// </summary>
        private readonly ref struct DrawInfo
        {
            public Graphics G { get; }
            public Rectangle Bounds { get; }

            public bool HasTabs { get; }
            public int TabsCount { get; }

            public int Offset { get; }
            public int MaxOffset { get; }

            public bool Dragging { get; }

            public DrawInfo(CodeTabs tabs, PaintEventArgs e)
            {
                var tabsList = tabs._tabs;
                // Compute the tabs layout
                int tabsCount = tabsList.Count;
                // Negated sum of the widths of every tab except the last, so a full scroll still
                // leaves the last tab at the left edge. Widths 100, 120 and 90 give -220. Refresh
                // then subtracts separators and adds the left overflow width.
                int maxOffset = 0;
                int last = tabsCount - 1;
                for (int i = 0; i < tabsCount; ++i)
                {
                    var tab = tabsList[i];
                    tab.LayoutTab(tabs._tabBar.Height, tabs._gfx);
                    if (i < last) { maxOffset -= tab.Layout.Bounds.Width; }
                }
                if (tabs.HasPreviewTab)
                {
                    tabs._previewTab.LayoutTab(tabs._tabBar.Height, tabs._gfx);
                }

                G = e.Graphics;
                Bounds = (Rectangle)e.ClipRectangle;

                HasTabs = tabsCount > 0;
                TabsCount = tabsCount;

                // A positive stored offset is drawn as 0.
                Offset = tabs._offset < 0 ? tabs._offset : 0;
                MaxOffset = maxOffset;

                // Unlike DrawLayout, this does not check _captureDrag: it needs only a mouse
                // inside the bar and a drag anchor that is set.
                Dragging = tabs._mousePosition is not null && !float.IsNaN(tabs._dragAnchor);
            }
        }

        /// <summary>
        /// Works out, for one paint, which tab is selected, where a gap of the selected tab's width
        /// sits among the other tabs, and the index the selected tab would move to on release.
        /// </summary>
        private readonly ref struct DrawLayout
        {
            public Tab SelectedTab { get; }
            public int SelectedTabIndex { get; }

            public int ReorderedTabIndex { get; }

            public int SpacerIndex { get; }
            public int SpacerWidth { get; }

            public bool Dragging { get; }

            public int DragOffset { get; }

            public DrawLayout(CodeTabs tabs, ref DrawInfo di)
            {
                Tab selectedTab = null;

                int selectedTabIndex = -1;

                int reorderedTabIndex = -1;

                int tabIndex = -1;
                int spacerWidth = 0;
                if (di.HasTabs)
                {
                    // When tabs exist, _selectedIndex is taken as a valid index into the list.
                    selectedTab = tabs._tabs[tabs._selectedIndex];

                    selectedTabIndex = tabs._selectedIndex;

                    // By default the spacer sits just after the selected tab's own slot. Refresh
                    // skips the selected tab in the row and adds the spacer before the tab at
                    // SpacerIndex, so the gap stays at the selected tab's original position.
                    tabIndex = tabs._selectedIndex + 1;
                    spacerWidth = selectedTab.Layout.Bounds.Width + CodeTabsGraphics.SeparatorWidth;
                }

                // Given the mouse and offset position, compute the tab reorder/spacer index and position for drawing
                bool dragging = tabs._captureDrag && tabs._mousePosition is not null && !float.IsNaN(tabs._dragAnchor);
                if (dragging)
                {
                    // Walks the tabs from the scroll offset, adding the selected tab's width as
                    // well, so positions match the undragged row.
                    var cx = di.Offset; // center x position
                    for (int i = 0; i < tabs._tabs.Count; ++i)
                    {
                        var tab = tabs._tabs[i];
                        int cw = tab.Layout.Bounds.Width; // center width
                        if (i == tabs._selectedIndex)
                        {
                            cx += cw + CodeTabsGraphics.SeparatorWidth;
                            continue;
                        }
                        int left = di.Bounds.X + cx;
                        int right = di.Bounds.X + cx + cw;
                        // A mouse over another tab i puts the spacer before i when i is left of
                        // the selection and after i when it is right. With the selection at 2, the
                        // mouse over tab 0 gives spacer 0 and target 0, and over tab 4 gives
                        // spacer 5 and target 4.
                        if (tabs._mousePosition.Value.X >= left && tabs._mousePosition.Value.X <= right)
                        {
                            tabIndex = i < tabs._selectedIndex ? i : i + 1;
                            selectedTabIndex = i;
                        }
                        cx += cw + CodeTabsGraphics.SeparatorWidth;
                    }
                }

                SelectedTab = selectedTab;
                // SelectedTabIndex stays the real selection, while the local value becomes
                // ReorderedTabIndex. When no other tab is under the mouse both are equal, so
                // OnMouseUp does not reorder.
                SelectedTabIndex = tabs._selectedIndex;

                ReorderedTabIndex = selectedTabIndex;

                SpacerIndex = tabIndex;
                SpacerWidth = spacerWidth;

                Dragging = dragging;
                // The anchor is how far into the tab it was grabbed, so the tab's left edge
                // follows the cursor. Grabbed 30 px in with the mouse at 250, the tab is drawn at
                // x 220.
                DragOffset = dragging ? (int)(tabs._mousePosition.Value.X - tabs._dragAnchor) : 0;
            }
        }

        private readonly List<Tab> _tabs;
        private readonly Drawable _tabBar;

        /// <summary>
        /// Guid.Empty when the selected index is out of range, including -1 when there are no tabs.
        /// </summary>
        public Guid SelectedCode => _tabs.ElementAtOrDefault(_selectedIndex)?.Id ?? Guid.Empty;

        OptionsScope IOptionsControl.OptionsScope { get; }
        /// <summary>
        /// Options can change compact mode and tab sizes, so the scroll is reset before repainting.
        /// </summary>
        void IOptionsControl.UpdateOptions(RCE rce)
        {
            SetCompactState(rce);
            ResetScroll();
            OnTabBarChanged();
        }

        StateScope IStatedControl.StateScope { get; }
        void IStatedControl.UpdateState(RCE rce)
        {
            var state = rce.ActiveState;

            // At the Hiding state or below, every tab is removed and nothing else is updated.
            if (state.CurrentState <= IState.Flag.Hiding)
            {
                RemoveTabs();
                return;
            }

            // Any code change rebuilds the whole tab list. Without one, only an existing preview
            // tab causes a repaint.
            if (state.CurrentChange.AnyCodeChanges())
            {
                SetCompactState(rce);

                CreateTabs(state.Codes, state.ActiveCode);

                if (state.CurrentChange.ActiveCodeChanged)
                {
                    var code = state.ActiveCode?.Code;
                    if (code is not null)
                    {
                        // A bar width of 0 means the bar is not yet laid out in a window. FocusTab
                        // needs that width to compute the scroll, so the id is stored and focused
                        // on a later code change.
                        if (_tabBar.Width <= 0)
                        {
                            // We are not yet in the window - delay the selection
                            _delayedFocus = code.Id;
                        }
                        else
                        {
                            // In window
                            FocusTab(code.Id);
                            _delayedFocus = Guid.Empty;
                        }
                        return;
                    }
                }

                if (_delayedFocus != Guid.Empty)
                {
                    FocusTab(_delayedFocus);
                    _delayedFocus = Guid.Empty;
                }
            }
            else if (HasPreviewTab)
            {
                OnTabBarChanged();
            }
        }

        /// <summary>
        /// Id of a tab still waiting to be scrolled into view; Guid.Empty means none.
        /// </summary>
        Guid _delayedFocus;

        /// <summary>
        /// Disposes the old tabs and creates one per state code. CreateTab selects each new tab, so
        /// when no state code equals activeCode under == the last tab ends up selected.
        /// </summary>
        public void CreateTabs(IEnumerable<IStateCode> stateCodes, IStateCode activeCode)
        {
            ClearTabs();
            Tab active = null;
            foreach (var sc in stateCodes)
            {
                var tab = CreateTab(sc.Code, sc.Locked, sc.ReadOnly);
                if (sc == activeCode)
                {
                    active = tab;
                }
            }
            if (active is not null)
            {
                _selectedIndex = _tabs.IndexOf(active);
            }
            OnTabBarChanged();
        }
        /// <summary>
        /// Appends the tab, selects it and repaints.
        /// </summary>
        public void CreateTab(IStateCode stateCode)
        {
            CreateTab(stateCode.Code, stateCode.Locked, stateCode.ReadOnly);
            OnTabBarChanged();
        }
        public bool ContainsTab(Guid id)
        {
            return FindCodeTab(id) != null;
        }
        public void RemoveTabs()
        {
            ClearTabs();
            OnTabBarChanged();
        }
        /// <summary>
        /// Removes only the first tab with this id, and repaints only if a tab was removed.
        /// </summary>
        public void RemoveTab(Guid id)
        {
            var tab = _tabs.FirstOrDefault(t => t.Id == id);
            if (tab is not null)
            {
                if (RemoveTab(tab))
                {
                    OnTabBarChanged();
                }
            }
        }
        /// <summary>
        /// Walks the tab positions from the current scroll and shifts _offset just enough to bring
        /// the tab fully into view. With a width of 500, a tab spanning 450 to 600 moves the offset
        /// by -100, and a tab starting at -80 moves it by +80.
        /// </summary>
        public void FocusTab(Guid id)
        {
            int x = _offset;
            int width = _tabBar.Width;
            for (int i = 0; i < _tabs.Count; ++i)
            {
                var tab = _tabs[i];
                // The precomputed layout starts at 0, so it is shifted by the running x to get its
                // on-screen position.
                var layout = tab.PreComputeLayout(_gfx).OffsetLayout(x);

                if (tab.Id == id)
                {
                    int left = layout.Bounds.Left;
                    int right = layout.Bounds.Right;
                    if (right > width)
                    {
                        _offset -= (right - width);
                    }
                    else if (left < 0)
                    {
                        _offset += -left;
                    }
                    OnTabBarChanged();
                    break;
                }

                x += layout.Bounds.Width + CodeTabsGraphics.SeparatorWidth;
            }
        }

        public void Refresh()
        {
            OnTabBarChanged();
        }

        /// <summary>
        /// A library entry becomes a HelpTab, any other non-null code a PreviewTab, and null
        /// removes the preview.
        /// </summary>
        public void Preview(RCE _1, ICode icode)
        {
            if (icode is EditorLibraryEntry entry)
            {
                _previewTab = new HelpTab(this, entry);
            }
            else if (icode is not null)
            {
                _previewTab = new PreviewTab(this, icode);
            }
            else
            {
                _previewTab = null;
            }
            OnTabBarChanged();
        }

        /// <summary>
        /// With compact tabs, hides the bar in embedded mode when at most one code is open and no
        /// preview is shown, and otherwise shows it. Without compact tabs the bar is always shown.
        /// </summary>
        void SetCompactState(RCE rce)
        {
            if (rce.ActiveOptions.CompactTabs)
            {
                if (rce.LaunchOptions.Embedded && rce.ActiveState.Codes.Count() <= 1 && !HasPreviewTab)
                {
                    this.Visible = false;
                }
                else
                {
                    this.Visible = true;
                }
            }
            else
            {
                if (!Visible)
                {
                    this.Visible = true;
                }
            }
        }

        Tab FindCodeTab(Guid id)
        {
            var tab = _tabs.FirstOrDefault(t => t.Id == id);
            return tab is not null ? tab : null;
        }
        /// <summary>
        /// Appends when index is negative and otherwise inserts. In both cases the selection moves
        /// to the new tab, found again with IndexOf after the list changes.
        /// </summary>
        Tab CreateTab(Code code, bool locked, bool readOnly, int index = -1)
        {
            var tab = new Tab(this, code, locked, readOnly);
            if (index < 0)
            {
                _tabs.Add(tab);
            }
            else
            {
                _tabs.Insert(index, tab);
            }
            _selectedIndex = _tabs.IndexOf(tab); // We need to update the index after the insert
            return tab;
        }
        /// <summary>
        /// Returns false if the tab is not in the list. When the removed tab was at or before the
        /// selection, the selection is clamped to the last index, for example 3 tabs with selection
        /// 2 and tab 2 removed gives 1. An empty list gives -1.
        /// </summary>
        bool RemoveTab(Tab tab)
        {
            int index = _tabs.IndexOf(tab);
            if (index < 0)
            {
                return false;
            }
            _tabs.Remove(tab);
            if (_selectedIndex >= index)
            {
                _selectedIndex = Math.Min(_selectedIndex, _tabs.Count - 1);
            }
            tab.Dispose();
            return true;
        }

        void OnContextMenu(object sender, CodeIdEventArgs e)
        {
            _codeMenu.Show();
        }

        /// <summary>
        /// Disposes every tab so its event handlers are removed, then clears the list and the
        /// selection.
        /// </summary>
        void ClearTabs()
        {
            foreach (var tab in _tabs)
            {
                tab.Dispose();
            }
            _tabs.Clear();
            _selectedIndex = -1;
        }

        /// <summary>
        /// Paints the bar. The selected tab is drawn after all the others so that, while dragged,
        /// it lies over its neighbours. The reorder target is saved at the end for OnMouseUp.
        /// </summary>
        public void Refresh(PaintEventArgs e)
        {
            var di = new DrawInfo(this, e);
            var layout = new DrawLayout(this, ref di);

            // Running x of the next tab, starting at the scroll offset and advancing by each width
            // plus a separator.
            int offset = di.Offset;
            _maxOffset = di.MaxOffset;

            float borderY = di.Bounds.Height - _gfx.BorderThickness;

            // start from a clean slate
            di.G.Clear(_gfx.TabBackground);

            // Draw the tab bar border
            di.G.DrawLine(_gfx.BorderColor,
                di.Bounds.BottomLeft.X, borderY,
                di.Bounds.BottomRight.X, borderY);

            // left and right count the unselected tabs clipped at each edge. leftSelected and
            // rightSelected give the selected tab's strip index in that edge's overflow, or -1.
            int left = 0;
            int leftSelected = -1;
            int right = 0;
            int rightSelected = -1;

            // Draw all the tabs
            if (di.HasTabs)
            {
                for (int i = 0; i < _tabs.Count; ++i)
                {
                    var tab = _tabs[i];
                    int left1 = offset;
                    int right1 = offset + tab.Layout.Bounds.Width;
                    if (i == layout.SelectedTabIndex)
                    {
                        // The selected tab is placed at the drag offset while dragging, and
                        // otherwise at its running position. The offset is not advanced here
                        // because the spacer accounts for its width.
                        tab.OffsetLayout(layout.Dragging ? layout.DragOffset : offset);
                        // The selected tab's left strip index is the number of left-clipped tabs
                        // before it. Its right strip index is the number of tabs after it.
                        if (left1 < 0)
                        {
                            leftSelected = left;
                        }
                        else if (right1 > di.Bounds.Width)
                        {
                            rightSelected = _tabs.Count - (i + 1);
                        }
                        continue;
                    }

                    if (i == layout.SpacerIndex)
                    {
                        offset += layout.SpacerWidth;
                    }

                    // Clipping is tested on the position before any spacer is added for this tab.
                    if (left1 < 0)
                    {
                        left++;
                    }
                    else if (right1 > di.Bounds.Width)
                    {
                        right++;
                    }

                    tab.OffsetLayout(offset);
                    DrawTab(ref di, tab);

                    // React to the change after testing the layout
                    _maxOffset -= CodeTabsGraphics.SeparatorWidth;

                    offset += tab.Layout.Bounds.Width + CodeTabsGraphics.SeparatorWidth;
                }

                // Draw the new selected tab if we have one
                var selectedTab = layout.SelectedTab;
                // The selected tab uses the field color when a preview tab exists, and the normal
                // selected color otherwise.
                var drawStyle = HasPreviewTab ? DrawStyle.SelectedWithPreview : DrawStyle.Selected;
                DrawTab(ref di, selectedTab, drawStyle);
            }

            // When the spacer belongs after the last tab, for example when the last tab is
            // selected, the gap is added here so the new-tab button sits after it.
            if (di.TabsCount == layout.SpacerIndex)
            {
                offset += layout.SpacerWidth;
            }

            // The new-tab button is left out when embedded, while dragging, or when there are no
            // tabs.
            if (!Embedded && !di.Dragging && di.TabsCount > 0)
            {
                DrawNew(ref di, offset);
            }

            DrawOverflows(ref di, left, leftSelected, right, rightSelected);

            if (HasPreviewTab)
            {
                var preview = _previewTab;
                preview.OffsetLayout(di.Bounds.Width - preview.Layout.Bounds.Width);
                DrawPreviewTab(ref di, _previewTab);
            }

            // OnMouseUp compares this with the selection to decide whether to reorder.
            _reorderIndex = layout.ReorderedTabIndex;
        }

        /// <summary>
        /// With at most one tab the background uses the dragged color. The close icon appears while
        /// the mouse is anywhere over the tab, but switches to its hover image only inside the
        /// expanded close bounds.
        /// </summary>
        void DrawTab(ref DrawInfo di, Tab tab, DrawStyle style = DrawStyle.Default)
        {
            var layout = tab.Layout;
            var bounds = layout.Bounds;

            bool selected = style != DrawStyle.Default;

            bool close = _mousePosition is not null && layout.Bounds.Contains((Point)_mousePosition.Value);

            // Draw selected tab background
            if (di.TabsCount > 1)
            {
                if (selected)
                {
                    di.G.FillRectangle(style == DrawStyle.Selected ? _gfx.SelectedTabBackground : _gfx.FieldColor, bounds);
                }
                else
                {
                    di.G.FillRectangle(_gfx.InactiveTabBackground, bounds);
                }
            }
            else
            {
                di.G.FillRectangle(_gfx.DraggedTabBackground, bounds);
            }

            // Draw the icon
            bounds = layout.IconBounds;
            // Unselected tabs use the PreviewSide icon style.
            if (tab.GetLanguageIcon(selected ? IconStyle.Default : IconStyle.PreviewSide) is Icon icon)
            {
                di.G.DrawImage(icon, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }

            // Draw the title
            if (!string.IsNullOrEmpty(tab.Title))
            {
                bounds = layout.TitleBounds;
                di.G.DrawText(
                    _gfx.TitleFont, selected ? _gfx.TextColor : _gfx.InactiveTextColor,
                    bounds.X, bounds.Y,
                    tab.Title);
            }

            if (tab.ShowDeletedLine)
            {
                // Draw a line through the tab if the file was deleted
                int middle = bounds.Height - bounds.Y + (int)(layout.XHeight / 2.0f);
                di.G.DrawLine(_gfx.TextColor, new Point(bounds.X, middle), new Point(bounds.X + bounds.Width, middle));
            }
            else if (tab.ShowMarker)
            {
                // Draw the collapse marker
                di.G.FillEllipse(_gfx.TextColor, layout.MarkerBounds);
            }

            // Draw border
            if (!selected)
            {
                bounds = layout.Bounds;
                using (var pen = new Pen(_gfx.BorderColor, _gfx.BorderThickness))
                {
                    di.G.DrawLine(pen,
                        bounds.Left, bounds.Height - _gfx.BorderThickness,
                        bounds.Right, bounds.Height - _gfx.BorderThickness);
                }
            }

            // Draw the close x icon
            if (!di.Dragging && !tab.Locked && close)
            {
                bounds = layout.CloseBounds;
                var expanded = bounds.Expand(s_hitSize);
                bool hover = _mousePosition is not null && expanded.Contains((Point)_mousePosition.Value);
                if (_gfx.GetCloseTabIcon(hover) is Icon closeIcon)
                {
                    di.G.DrawImage(closeIcon, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                }
            }

            // Draw the selected separator on the right and left sides of the tab
            float leftX = layout.Bounds.TopLeft.X - CodeTabsGraphics.SeparatorWidth;
            float rightX = layout.Bounds.TopRight.X;
            di.G.DrawLine(_gfx.BorderColor, leftX, 0, leftX, di.Bounds.Height);
            di.G.DrawLine(_gfx.BorderColor, rightX, 0, rightX, di.Bounds.Height);
        }
        /// <summary>
        /// Draws a square button with sides equal to the bar height at x = at and stores its bounds
        /// for OnMouseDown. The icon is centred using the horizontal inset for both axes.
        /// </summary>
        void DrawNew(ref DrawInfo di, int at)
        {
            _newBounds = new Rectangle(at, 0, _tabBar.Height, _tabBar.Height);

            bool hover = _mousePosition != null && _newBounds.Contains((Point)_mousePosition.Value);
            if (_gfx.GetNewTabIcon(hover) is Icon icon)
            {
                int insetDif = (_newBounds.Width - icon.Width) / 2;
                di.G.DrawImage(icon, _newBounds.X + insetDif, _newBounds.Y + insetDif);
            }

            float xLeft = _newBounds.TopRight.X;
            float yBottom = di.Bounds.Height - _gfx.BorderThickness;
            di.G.DrawLine(_gfx.BorderColor, xLeft, 0, xLeft, yBottom);
        }
        /// <summary>
        /// Each clipped tab gets a 4 px strip: left strips grow from x 0 rightward and right strips
        /// from the right edge leftward. Three left-clipped tabs give a 12 px section with lines at
        /// 4, 8 and 12. The left section width is added to _maxOffset, and both rectangles are
        /// stored so clicks on them are ignored.
        /// </summary>
        void DrawOverflows(ref DrawInfo di, int left, int leftSelected, int right, int rightSelected)
        {
            int sectionWidth = left * 4;
            int x = 0;
            int rx = x;
            int ryb = di.Bounds.Height - _gfx.BorderThickness;
            _maxOffset += sectionWidth;
            _leftOverflow = new Rectangle(x, 0, sectionWidth, ryb);
            di.G.FillRectangle(_gfx.FieldColor, _leftOverflow);
            for (int i = 0; i < left; ++i)
            {
                rx += 4;
                if (leftSelected == i)
                {
                    di.G.FillRectangle(_gfx.SelectedTabBackground, rx - 4 + _gfx.BorderThickness, 0, 4 - _gfx.BorderThickness, ryb);
                }
                di.G.DrawLine(_gfx.BorderColor, rx, 0, rx, ryb);
            }
            // Draw the bottom line for the entire section
            if (rx > x)
            {
                di.G.DrawLine(_gfx.BorderColor, x, ryb, rx, ryb);
            }

            sectionWidth = right * 4;
            x = di.Bounds.Width - sectionWidth;
            rx = di.Bounds.Width;
            ryb = di.Bounds.Height - _gfx.BorderThickness;
            _rightOverflow = new Rectangle(x, 0, sectionWidth, ryb);
            di.G.FillRectangle(_gfx.FieldColor, _rightOverflow);
            for (int i = 0; i < right; ++i)
            {
                rx -= 4;
                if (rightSelected == i)
                {
                    di.G.FillRectangle(_gfx.SelectedTabBackground, rx, 0, 4 - _gfx.BorderThickness, ryb);
                }
                di.G.DrawLine(_gfx.BorderColor, rx, 0, rx, ryb);
            }
            if (rx > x)
            {
                di.G.DrawLine(_gfx.BorderColor, x, ryb, rx, ryb);
            }
        }
        /// <summary>
        /// Draws the preview as a selected tab, fills a strip of TabMarkerSize along its top,
        /// outlines it, and extends the bottom border from the bar's left edge to the tab.
        /// </summary>
        void DrawPreviewTab(ref DrawInfo di, Tab tab)
        {
            DrawTab(ref di, tab, DrawStyle.Selected);
            int borderY = di.Bounds.Height - 1;
            // Draw a background over the normal tab color and draw a highlight
            var markerPlus = new Rectangle(tab.Layout.Bounds.TopLeft, new Point(tab.Layout.Bounds.TopRight.X, tab.Layout.Bounds.TopRight.Y + _gfx.TabMarkerSize));
            di.G.FillRectangle(_gfx.PreviewTabColor, markerPlus);
            di.G.DrawRectangle(_gfx.PreviewTabBorderColor, tab.Layout.Bounds);

            // Bottom left of screen to start of tab
            di.G.DrawLine(_gfx.PreviewTabBorderColor, di.Bounds.Left, borderY, tab.Layout.Bounds.Left, borderY);
        }

        private Rectangle _newBounds;
        private Rectangle _leftOverflow;
        private Rectangle _rightOverflow;

        private int _selectedIndex;

        /// <summary>
        /// _dragAnchor is NaN until travel passes s_dragStickiness, and then holds the grab point's
        /// distance from the tab's left edge. _dragDeltaX is the accumulated travel, and NaN means
        /// it starts again from the next move.
        /// </summary>
        private float _dragAnchor;
        private float _dragDeltaX;
        /// <summary>
        /// Reorder target saved by the last paint, or -1 after OnMouseUp has handled it.
        /// </summary>
        private int _reorderIndex;

        void ResetScroll()
        {
            _offset = _maxOffset = 0;
        }

        /// <summary>
        /// Updates the tooltip and position, then only repaints for hover unless a press captured
        /// the drag. While captured, travel is accumulated, and once it passes the threshold over a
        /// tab the anchor is set relative to that tab's left edge.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var pos = e.Location;

            var tab = FindTabUnderMouse((Point)pos);
            ToolTip = tab?.ToolTip;

            _mousePosition = pos;

            float deltaX = pos.X - _lastMouseX;
            _lastMouseX = pos.X;

            if (!_captureDrag)
            {
                OnTabBarChanged();
                return;
            }

            if (float.IsNaN(_dragDeltaX)) { _dragDeltaX = deltaX; }
            else { _dragDeltaX += deltaX; }

            if (tab is not null)
            {
                Tab t = tab;
                if (Math.Abs(_dragDeltaX) > s_dragStickiness)
                {
                    if (float.IsNaN(_dragAnchor))
                    {
                        _dragAnchor = pos.X - t.Layout.Bounds.X;
                        _dragDeltaX = float.NaN;
                    }
                }
            }

            OnTabBarChanged();
        }
        /// <summary>
        /// Cancels any drag without reordering and clears the hover state.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _captureDrag = false;
            _dragAnchor = float.NaN;
            _dragDeltaX = float.NaN;
            _mousePosition = null;
            OnTabBarChanged();
        }

        /// <summary>
        /// A right click on the selected tab with no preview shown opens the context menu, and on
        /// any other tab activates it. A primary or middle click ignores the overflow strips and
        /// handles the new-tab button. It closes an unlocked tab on a middle click or a hit near
        /// its close icon, and otherwise activates the tab and captures a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var pos = (Point)e.Location;
            var buttons = e.Buttons;
            if (buttons == MouseButtons.Alternate)
            {
                /// Context menu
                var tab = FindTabUnderMouse(pos);
                if (tab != null)
                {
                    if (!HasPreviewTab && SelectedCode == tab.Id)
                    {
                        OnTabContextMenuClick();
                    }
                    else
                    {
                        OnTabActivated(tab.Id);
                    }
                }
                return;
            }

            if (!buttons.HasFlag(MouseButtons.Primary) && !buttons.HasFlag(MouseButtons.Middle))
            {
                /// Bad click
                return;
            }

            if (_leftOverflow.Contains(pos) || _rightOverflow.Contains(pos))
            {
                return;
            }
            if (_newBounds.Contains(pos))
            {
                OnTabAdded();
                return;
            }

            var foundTab = FindTabUnderMouse(pos);
            if (foundTab is not null)
            {
                if (!foundTab.Locked)
                {
                    // Test to see if the mouse cursor click was near the icon)
                    if (buttons.HasFlag(MouseButtons.Middle) || foundTab.Layout.CloseBounds.Expand(s_hitSize).Contains(pos))
                    {
                        OnTabClosed(foundTab.Id);
                        return;
                    }
                }

                OnTabActivated(foundTab.Id);
                _captureDrag = true;
            }
        }

        /// <summary>
        /// Ends the drag. If the last paint found a target different from the selection, the tab is
        /// reordered. If no target was recorded, the bar is only repainted.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _captureDrag = false;
            _dragAnchor = float.NaN;
            _dragDeltaX = float.NaN;
            if (_reorderIndex > -1)
            {
                if (_reorderIndex != _selectedIndex && _selectedIndex > -1)
                {
                    OnTabReordered(_tabs[_selectedIndex].Id, _selectedIndex, _reorderIndex);
                }
                _reorderIndex = -1;
            }
            else
            {
                OnTabBarChanged();
            }
        }

        /// <summary>
        /// The step is the length of half the delta vector, negated if either component is
        /// negative, times 32. A vertical delta of -1 gives 0.5, then -0.5, then -16 px. The result
        /// is clamped between _maxOffset and 0.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            float deltaX = e.Delta.Width;
            float deltaY = e.Delta.Height;

            float dx = deltaX / 2.0f;
            float dy = deltaY / 2.0f;

            double magnitude = Math.Sqrt(Math.Abs(Math.Pow(dx, 2) + Math.Pow(dy, 2)));
            if (deltaX < 0 || deltaY < 0)
            {
                magnitude = -magnitude;
            }

            int offset = (int)(magnitude * _scrollSpeed);
            _offset += offset;
            if (_offset <= _maxOffset) { _offset = _maxOffset; }
            if (_offset > 0) { _offset = 0; }

            OnTabBarChanged();
        }

        void OnTabAdded()
        {
            _codeNewCmd.Execute();
        }

        void OnTabContextMenuClick()
        {
            if (_selectedIndex > -1)
            {
                _codeMenu.Show();
            }
        }

        /// <summary>
        /// The preview tab's id routes to the close-preview command, and any other id to the
        /// close-code command.
        /// </summary>
        void OnTabClosed(Guid id)
        {
            if (HasPreviewTab && id == _previewTab.Id)
            {
                _previewCloseCmd.Execute();
                return;
            }
            _codeCloseCmd.Execute(new CodeIdArgs(id));
        }

        void OnTabActivated(Guid id)
        {
            _codeActivateCmd.Execute(new CodeIdArgs(id));
        }

        /// <summary>
        /// Moves the tab in the local list first, selecting its new slot and repainting, then runs
        /// the reorder command. The tab at beforeIdx must have this id. For example, [A,B,C,D] with
        /// B moved from 1 to 3 becomes [A,C,D] and then [A,C,D,B].
        /// </summary>
        void OnTabReordered(Guid id, int beforeIdx, int afterIdx)
        {
            int index = _tabs.FindIndex(t => t.Id == id);
            if (index == beforeIdx && beforeIdx < _tabs.Count && afterIdx < _tabs.Count)
            {
                var t = _tabs[beforeIdx];
                _tabs.RemoveAt(beforeIdx);
                _tabs.Insert(afterIdx, t);
                _selectedIndex = afterIdx;
                OnTabBarChanged();
                _codeReorderCmd.Execute(new CodeReorderCommand.CodeReorderArgs(id, beforeIdx, afterIdx));
            }
        }

        /// <summary>
        /// Reloads graphics and menu theme values, then repaints so they take effect.
        /// </summary>
        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            _gfx.UpdateTheme();

            _codeMenu.UpdateTheme();

            OnTabBarChanged();
        }

        /// <summary>
        /// Every change path ends here. Invalidation schedules a paint, which reaches Refresh
        /// through OnTabBarPaint.
        /// </summary>
        private void OnTabBarChanged()
        {
            _tabBar.Invalidate();
        }
        private void OnTabBarPaint(object sender, PaintEventArgs e)
        {
            Refresh(e);
        }
        /// <summary>
        /// Uses the shifted layouts from the last paint. Regular tabs are checked first in list
        /// order, then the preview tab.
        /// </summary>
        private Tab FindTabUnderMouse(Point mousePos)
        {
            foreach (var tab in _tabs)
            {
                if (tab.Layout.Bounds.Contains(mousePos))
                {
                    return tab;
                }
            }
            if (HasPreviewTab)
            {
                if (_previewTab.Layout.Bounds.Contains(mousePos))
                {
                    return _previewTab;
                }
            }
            return null;
        }
    }
}
