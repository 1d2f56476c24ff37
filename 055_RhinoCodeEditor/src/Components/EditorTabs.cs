/*
 * Draws and drives a horizontal strip of editor tabs bound to an IEditor data context: one CodeTab
 * per code item, an optional trailing preview or help tab, a new-tab button, a left overflow
 * marker and a right selector button. Data-context bindings and the codes collection's
 * CollectionChanged event rebuild the tab list, move focus or toggle visibility, and most changes
 * end in Invalidate. OnPaint then lays tabs out left to right from m_offset, clamps the scroll
 * offset, and records the bounds (m_newBounds, m_overflowL, m_selectorR, each tab's offset layout)
 * that the mouse handlers hit-test afterwards, so clicks act on what was last painted. Mouse
 * handlers select, close, open menus, scroll and reorder; during a drag m_dropIndex is computed
 * while painting and applied on mouse up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.Specialized;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public partial class EditorTabs : BaseDrawable
  {
    /// <summary>
    /// Pixel gap between adjacent tabs; OnPaint and FocusTab add it to each tab's width when
    /// advancing the x cursor, so both walks agree on positions.
    /// </summary>
    protected readonly int m_separatorWidth = 1; // border style separator
    /// <summary>
    /// Height of the bottom border; lines are drawn at Height minus this value so they stay inside
    /// the control.
    /// </summary>
    protected readonly int m_borderThickness = 1;
    /// <summary>
    /// Height of the colored strip along a tab's top edge, used for the run-kind indicator and the
    /// preview marker.
    /// </summary>
    protected readonly int m_tabMarkerSize = 2;
    /// <summary>
    /// Rectangles for one tab's parts plus text x-height; immutable, so shifting produces a new
    /// value through OffsetLayout.
    /// </summary>
    protected readonly struct TabLayout
    {
      /// <summary>
      /// Get-only with no initializer, so this is the default struct: every rectangle empty and
      /// XHeight zero.
      /// </summary>
      static public TabLayout Empty { get; }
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
      /// Returns a copy moved horizontally by offset; Y, sizes and XHeight are unchanged. Example:
      /// Bounds.X 10 and offset 100 give Bounds.X 110, and every part rectangle moves by the same
      /// 100.
      /// </summary>
      public TabLayout OffsetLayout(int offset)
      {
        return new TabLayout(
          new Rectangle(offset + Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height), // Bounds
          Rectangle.Offset(IconBounds, offset, 0), // Icon
          Rectangle.Offset(TitleBounds, offset, 0), // Title
          Rectangle.Offset(MarkerBounds, offset, 0), // Marker
          Rectangle.Offset(CloseBounds, offset, 0), // Close
          XHeight
          );
      }
    }
    /// <summary>
    /// Per-paint measuring inputs (font, icon size, strip height) handed to tab layout; as a ref
    /// struct it can only live on the stack for the call that builds it.
    /// </summary>
    protected readonly ref struct TabDrawInfo
    {
      public readonly Font Font;
      public readonly Size IconSize;
      public readonly int Height;

      public TabDrawInfo(Font textFont, Size iconSize, int height)
      {
        Font = textFont;
        IconSize = iconSize;
        Height = height;
      }
    }
    /// <summary>
    /// Selected draws the active background and full-style icon; SelectedNoFocus is passed for the
    /// current code tab while the preview is being viewed, and for the preview tab when it is not.
    /// </summary>
    protected enum TabDrawStyle
    {
      Default,
      Selected,
      SelectedNoFocus,
    }
    protected abstract partial class Tab : IDisposable
    {
      /// <summary>
      /// Base for everything shown as a tab. Id matches the code's id for code and preview tabs and
      /// is what FocusTab, CloseCommand and Move receive; a tab caches its layout and only
      /// re-measures after being marked dirty.
      /// </summary>
      public System.Guid Id { get; }
      public abstract LanguageSpec LanguageSpec { get; }
      /// <summary>
      /// Null means no run-status strip is drawn at the tab's top.
      /// </summary>
      public virtual BuildKind? RunKind { get; }
      public abstract string Title { get; }
      public abstract string ToolTip { get; }

      /// <summary>
      /// Not overridden here, these get-only properties stay false, so preview and help tabs never
      /// show lock, modified or deleted state.
      /// </summary>
      public virtual bool IsLocked { get; }
      public virtual bool IsModified { get; }
      public virtual bool IsExpired { get; }
      public virtual bool IsDeleted { get; }
      public virtual bool IsProjectCode { get; }
      public virtual bool IsTest { get; }

      protected Tab(System.Guid id)
      {
        Id = id;
      }

      /// <summary>
      /// The shifted layout from the last OffsetLayout call, i.e. where the tab was painted; every
      /// hit test reads this.
      /// </summary>
      public TabLayout Layout => m_offsetLayout;

      public abstract bool TryGetIcon(Theme theme, IconStyle style, out Icon icon);

      protected readonly Padding m_textPadding = new Padding(0, 0, 8, 0);
      protected readonly Padding m_markerPadding = new Padding(0, 0, 8, 0);
      protected readonly Size m_markerSize = new Size(6, 6);
      protected readonly Padding m_tabPadding = new Padding(12, 0, 12, 0); // left and right padding between edges
      protected readonly Padding m_iconPadding = new Padding(0, 0, 8, 0); // between icon and text
      protected readonly Padding m_closePadding = new Padding(0, 0, 0, 0); // between close buttons
      /// <summary>
      /// m_layout is the cached unshifted layout and m_offsetLayout its painted position; m_dirty
      /// starts true so the first LayoutTab measures.
      /// </summary>
      protected TabLayout m_layout = TabLayout.Empty;
      protected TabLayout m_offsetLayout = TabLayout.Empty;
      protected bool m_dirty = true;

      /// <summary>
      /// Re-measures only when dirty and then resets the painted position to the unshifted layout,
      /// so callers must follow it with OffsetLayout each paint, as OnPaint does.
      /// </summary>
      public void LayoutTab(TabDrawInfo tdi)
      {
        if (m_dirty)
        {
          m_layout = ReComputeLayout(tdi);
          m_offsetLayout = m_layout;
          m_dirty = false;
        }
      }

      /// <summary>
      /// When dirty this returns a fresh measurement without storing it or clearing the flag,
      /// letting FocusTab measure without touching the cache; the next LayoutTab still re-measures.
      /// </summary>
      public TabLayout ComputeLayout(TabDrawInfo tdi)
      {
        if (m_dirty)
        {
          return ReComputeLayout(tdi);
        }
        return m_layout;
      }

      /// <summary>
      /// The shift is applied to the cached m_layout, not to the previous offset layout, so it is
      /// absolute: calling it twice with 100 leaves X at base+100, not base+200.
      /// </summary>
      public void OffsetLayout(int offset)
      {
        m_offsetLayout = m_layout.OffsetLayout(offset);
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Empty at this level; CodeTab overrides it to drop its event subscription.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      { }
    }
    /// <summary>
    /// Tab for an editable code item. It subscribes to the item's PropertyChanged in its
    /// constructor, so it must be disposed to unsubscribe; ClearTabs does this before the list is
    /// rebuilt.
    /// </summary>
    protected class CodeTab : Tab
    {
      protected readonly ICodeItem m_item;
      protected readonly EditorTabs m_tabs;
      protected string m_tooltip;

      public override LanguageSpec LanguageSpec => m_item.Code.Language.Id;
      public override string Title => m_item.Title;
      public override string ToolTip => m_tooltip;
      public override BuildKind? RunKind => m_item.RunKind;
      public override bool IsLocked => m_item.Locked;
      /// <summary>
      /// Read-only items never show as modified; otherwise any stored status ordered below UpToDate
      /// in the enum counts as modified.
      /// </summary>
      public override bool IsModified => !m_item.ReadOnly && m_item.StoredStatus < StorageStatus.UpToDate;
      /// <summary>
      /// No storage is treated as not expired.
      /// </summary>
      public override bool IsExpired => m_item.Code.Storage?.IsExpired ?? false;
      public override bool IsDeleted => m_item.StoredStatus == StorageStatus.Deleted;
      public override bool IsProjectCode => m_item.IsProjectCode;
      public override bool IsTest => m_item.IsTest;

      /// <summary>
      /// The base id comes from the code, so tab ids line up with the ids vm.Codes uses for
      /// current, move and close.
      /// </summary>
      public CodeTab(EditorTabs tabs, ICodeItem item) : base(item.Code.Id)
      {
        m_tabs = tabs;
        m_item = item;
        m_item.PropertyChanged += OnCodeItemPropertyChanged;
        m_tooltip = GetToolTip();
      }

      /// <summary>
      /// First match wins: language error, then expired storage, then project code, then test, else
      /// the language's own icon. Example: a test item whose storage expired shows the expired
      /// icon, not the test icon.
      /// </summary>
      public override bool TryGetIcon(Theme theme, IconStyle style, out Icon icon)
      {
        if (m_item.Code.Language.Status.IsErrored)
        {
          return theme.TryGetIcon(Icons.TabErrored, out icon, style);
        }
        if (m_item.Code.Storage?.IsExpired ?? false)
        {
          return theme.TryGetIcon(Icons.TabExpired, out icon, style);
        }
        if (m_item.IsProjectCode)
        {
          return theme.TryGetIcon(Icons.Project, out icon, style);
        }
        if (m_item.IsTest)
        {
          return theme.TryGetIcon(Icons.TestCase, out icon, style);
        }
        return theme.TryGetIcon(LanguageSpec, out icon, style);
      }

      /// <summary>
      /// Names are compared as strings, so ICodeEditItem names match events raised by the item. A
      /// match marks the layout dirty (title or icon width may change), rebuilds the tooltip and
      /// repaints the strip; other properties are ignored.
      /// </summary>
      protected void OnCodeItemPropertyChanged(object _1, PropertyChangedEventArgs e)
      {
        switch (e.PropertyName)
        {
          case nameof(ICodeEditItem.Title):
          case nameof(ICodeEditItem.LanguageDescription):
          case nameof(ICodeEditItem.StorageDescription):
          case nameof(ICodeEditItem.RunKind):
          case nameof(ICodeEditItem.Locked):
          case nameof(ICodeEditItem.IsTest): // icon update
          case nameof(ICodeEditItem.IsProjectCode): // icon update
          case nameof(ICodeEditItem.StoredStatus):
            m_dirty = true;
            m_tooltip = GetToolTip();
            m_tabs.Invalidate();
            break;
        }
      }

      /// <summary>
      /// Two-line tooltip: storage description, then language description.
      /// </summary>
      protected string GetToolTip()
      {
        var sb = new StringBuilder();
        sb.AppendLine(m_item.StorageDescription);
        sb.Append(m_item.LanguageDescription);
        return sb.ToString();
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // Without this the item would keep a reference to the tab and keep invalidating the
          // control after the tab is gone.
          m_item.PropertyChanged -= OnCodeItemPropertyChanged;
        }
        base.Dispose(disposing);
      }
    }
    /// <summary>
    /// Tab for a read-only preview of code. It does not listen for changes: Title is read live, but
    /// the tooltip is fixed at construction and the layout is never marked dirty again.
    /// </summary>
    protected class PreviewTab : Tab
    {
      protected readonly ICode m_code;
      protected string m_tooltip = string.Empty;
      public override LanguageSpec LanguageSpec => m_code.LanguageSpec;
      public override string Title => m_code.Title;
      public override string ToolTip => m_tooltip;

      /// <summary>
      /// Tooltip line one is the normalized path for absolute file URIs, otherwise the URI as text,
      /// or empty when there is none; line two is the language label. A null URI therefore yields a
      /// leading newline followed by the label.
      /// </summary>
      public PreviewTab(ICode code, string langLabel) : base(code.Id)
      {
        m_code = code;
        var path = new StringBuilder();
        var uri = m_code.Uri;
        if (uri is not null)
        {
          if (uri.IsAbsoluteUri && uri.IsFile)
          {
            path.Append(uri.ToNormPath());
          }
          else
          {
            path.Append(uri);
          }
        }
        path.AppendLine();
        path.Append(langLabel);
        m_tooltip = path.ToString();
      }

      public override bool TryGetIcon(Theme theme, IconStyle style, out Icon icon)
      {
        return theme.TryGetIcon(m_code.LanguageSpec, out icon, style);
      }
    }
    /// <summary>
    /// A fresh Guid per instance means a help tab never matches any code id, so it cannot be
    /// selected, closed or moved as code.
    /// </summary>
    protected class HelpTab : Tab
    {
      public override LanguageSpec LanguageSpec => LanguageSpec.Any;
      public override string Title { get; }
      public override string ToolTip { get; }

      public HelpTab(EditorLibraryEntry entry, string title) : base(System.Guid.NewGuid())
      {
        Title = title;
        // Missing card or URL yields an empty tooltip.
        ToolTip = entry.Card?.Url?.ToString() ?? string.Empty;
      }

      public override bool TryGetIcon(Theme theme, IconStyle style, out Icon icon)
      {
        return theme.TryGetIcon(Icons.Help, out icon, style);
      }
    }
    /// <summary>
    /// Snapshot of control state taken once per paint and passed by ref to the drawing helpers.
    /// </summary>
    protected readonly ref struct DrawInfo
    {
      public readonly Graphics G;
      public readonly Rectangle Bounds;
      public readonly bool Dragging;
      public readonly int TabsCount;
      public readonly int Offset;
      public readonly int DragOffset;
      public readonly int ButtonSize;

      public DrawInfo(EditorTabs tabs, PaintEventArgs e)
      {
        G = e.Graphics;
        Bounds = (Rectangle)e.ClipRectangle;
        TabsCount = tabs.m_tabs.Count;
        // Only non-positive offsets are used for drawing; a positive m_offset draws as 0 so the
        // first tab never starts right of the left edge.
        Offset = tabs.m_offset < 0 ? tabs.m_offset : 0;
        // A drag is shown only while capture is on, the pointer is over the control, and
        // OnMouseMove has set the anchor after the stickiness threshold.
        Dragging = tabs.m_captureDrag && tabs.m_mousePosition != Point.Empty && !float.IsNaN(tabs.m_dragAnchor);
        // X at which the dragged tab's left edge is drawn: pointer X minus the grab point inside
        // the tab. Example: pointer at 250 with anchor 30 draws the tab from 220.
        DragOffset = Dragging ? Convert.ToInt32(tabs.m_mousePosition.X - tabs.m_dragAnchor) : 0;
        // Buttons use the strip height as width, so they are square.
        ButtonSize = Bounds.Height;
      }
    }

    protected const int REORDER_SLOT_MARKER_THICKNESS = 3;
    /// <summary>
    /// Each hidden tab widens the left overflow marker by this many pixels.
    /// </summary>
    protected const int OVERFLOW_LINE_SPACING = 4;
    /// <summary>
    /// Set by DrawNewButton during paint and hit-tested on mouse down; stays at its last value
    /// while the button is not drawn.
    /// </summary>
    protected Rectangle m_newBounds = Rectangle.Empty;
    protected ICommand m_newCmd;
    protected IOneCommand<Window, System.Guid> m_closeCmd;
    protected readonly List<Tab> m_tabs = new List<Tab>();
    /// <summary>
    /// Editor whose Codes.CollectionChanged is subscribed; compared on data-context change so the
    /// same editor is not subscribed twice.
    /// </summary>
    protected IEditor m_cachedvm;
    /// <summary>
    /// Point.Empty means the pointer is not over the control; every hover test checks this first.
    /// </summary>
    protected Point m_mousePosition = Point.Empty;
    protected float m_lastMouseX;
    protected bool m_isDragDropping;
    /// <summary>
    /// Set by a primary press on a code tab; cleared by CancelDrag and mouse leave.
    /// </summary>
    protected bool m_captureDrag;
    /// <summary>
    /// NaN until the pointer has moved past s_dragStickiness; then the pointer's x inside the tab
    /// under it.
    /// </summary>
    protected float m_dragAnchor = float.NaN;
    /// <summary>
    /// Horizontal movement accumulated since the press, NaN when none yet.
    /// </summary>
    protected float m_dragDeltaX = float.NaN;
    /// <summary>
    /// Insert index computed during paint while dragging; -1 means no drop target.
    /// </summary>
    protected int m_dropIndex = -1;
    protected static readonly int s_dragStickiness = 20;
    protected bool m_compact;
    /// <summary>
    /// Either a PreviewTab or a HelpTab, or null; kept outside m_tabs and drawn separately at the
    /// right.
    /// </summary>
    protected Tab m_previewTab;
    /// <summary>
    /// Width at the previous resize, used to know how much the control grew.
    /// </summary>
    protected int m_lastWidth;
    protected Color m_draggedTabBackground;

    // Scrolling
    protected const int SCROLL_SPEED = 32;
    /// <summary>
    /// Recomputed every paint: true when the tabs plus a button width overrun the space left for
    /// code tabs.
    /// </summary>
    protected bool m_canScroll;
    /// <summary>
    /// Most negative scroll offset allowed, recomputed every paint.
    /// </summary>
    protected int m_minOffset;
    /// <summary>
    /// Horizontal scroll in pixels; 0 shows the first tab at the left, negative values shift tabs
    /// left.
    /// </summary>
    protected int m_offset;
    protected Rectangle m_overflowL = Rectangle.Empty; // pipe UI for left hidden tab count
    protected Rectangle m_selectorR = Rectangle.Empty; // pipe UI for active tabs popup
    /// <summary>
    /// Grows the close-button rectangle by this amount on each side for hover and click tests.
    /// </summary>
    protected static readonly Size s_hitSize = new Size(3, 3);

    /// <summary>
    /// Each read builds a new binding object over the NewCommand property.
    /// </summary>
    public BindableBinding<EditorTabs, ICommand> NewCommandBinding => new BindableBinding<EditorTabs, ICommand>(this, Binding.Property<ICommand>(nameof(NewCommand)));
    /// <summary>
    /// Repaints on change because the new-tab button is drawn only when a command is set.
    /// </summary>
    public ICommand NewCommand
    {
      get => m_newCmd;
      set
      {
        if (m_newCmd == value)
        {
          return;
        }
        m_newCmd = value;
        OnPropertyChanged(nameof(NewCommand));
        this.Invalidate();
      }
    }
    public BindableBinding<EditorTabs, IOneCommand<Window, System.Guid>> CloseCommandBinding => new BindableBinding<EditorTabs, IOneCommand<Window, System.Guid>>(this, Binding.Property<IOneCommand<Window, System.Guid>>(nameof(CloseCommand)));
    /// <summary>
    /// No repaint here since the close command itself is not drawn; it is only run on clicks.
    /// </summary>
    public IOneCommand<Window, System.Guid> CloseCommand
    {
      get => m_closeCmd;
      set
      {
        if (m_closeCmd == value)
        {
          return;
        }
        m_closeCmd = value;
        OnPropertyChanged(nameof(CloseCommand));
      }
    }
    public BindableBinding<EditorTabs, bool> IsDragDroppingBinding => new BindableBinding<EditorTabs, bool>(this, Binding.Property<bool>(nameof(IsDragDropping)));
    /// <summary>
    /// While true the background uses the drop color and paint computes a drop slot.
    /// </summary>
    public bool IsDragDropping
    {
      get => m_isDragDropping;
      set
      {
        if (m_isDragDropping != value)
        {
          m_isDragDropping = value;
          OnPropertyChanged(nameof(IsDragDropping));
          this.Invalidate();
        }
      }
    }

    /// <summary>
    /// Five one-way bindings route model changes into handlers: current code focuses its tab,
    /// preview viewing repaints, preview code and help entry replace the preview tab, and the
    /// compact option toggles visibility.
    /// </summary>
    public EditorTabs()
    {
      this.BindDataContext(
        Binding.Delegate<EditorTabs, ICodeItem>(null, (et, i) => et.OnCurrentCodeChanged(i)),
        Binding.Property<IEditor, ICodeItem>(m => m.Codes.Current),
        DualBindingMode.OneWay);

      this.BindDataContext(
        Binding.Delegate<EditorTabs, bool>(null, (et, _) => et.Invalidate()),
        Binding.Property<IEditor, bool>(m => m.Preview.IsViewing),
        DualBindingMode.OneWay);

      this.BindDataContext(
        Binding.Delegate<EditorTabs, ICode>(null, (et, p) => et.OnPreviewChanged(p)),
        Binding.Property<IEditor, ICode>(m => m.Preview.Code),
        DualBindingMode.OneWay);

      this.BindDataContext(
        Binding.Delegate<EditorTabs, EditorLibraryEntry>(null, (et, e) => et.OnPreviewChanged(e)),
        Binding.Property<IEditor, EditorLibraryEntry>(m => m.Preview.HelpEntry),
        DualBindingMode.OneWay);

      this.BindDataContext(
        Binding.Delegate<EditorTabs, bool>(null, (et, p) => et.OnCompactChanging(p)),
        Binding.Property<IMiniEditor, bool>(m => m.Options.GeneralOptionsAspect.CompactTabs),
        DualBindingMode.OneWay);

      Height = Ruler.HeaderHeight;
      AllowDrop = true;
    }

    /// <summary>
    /// Null when the data context is not an IEditor; handlers bail out in that case.
    /// </summary>
    protected IEditor GetModel() => DataContext as IEditor;
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Dragged tab background is the active tab color at 80% alpha.
      m_draggedTabBackground = Theme.TabActiveColor.WithAlpha(0.8f);
      BackgroundColor = Theme.FieldColor;
    }

    /// <summary>
    /// The same editor returns early, skipping the rebuild and base call; a different editor is
    /// unsubscribed, the new one subscribed, and tabs rebuilt; anything else disposes the tabs and
    /// drops the subscription.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
      // our tabs represent the vm user 'scripts' contents
      if (DataContext is IEditor vm)
      {
        if (vm == m_cachedvm)
        {
          return;
        }
        DropVM();
        CacheVM(vm);
        ResetTabs();
      }
      else
      {
        ClearTabs();
        DropVM();
      }
      base.OnDataContextChanged(e);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      if (GetModel() is not IEditor vm)
      {
        return;
      }

      // Keeps the current tab in view; when the control widened, the growth is passed as dx so an
      // already-visible tab's offset moves right by that amount. Example: width 600 to 700 with
      // m_offset -300 gives -200; paint later clamps it to at most 0.
      if (vm.Codes.TryGetCurrent(out Code code))
      {
        // Shrinking yields a negative dx, passed as 0.
        var dx = Size.Width - m_lastWidth;
        FocusTab(code.Id, dx > 0 ? dx : 0);
      }
      else
      {
        this.Invalidate();
      }
      m_lastWidth = Size.Width;
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);
      if (GetModel() is not IMainEditor vm)
      {
        return;
      }
      // Drag handlers act only for IMainEditor; the editor is told about the drag before the strip
      // starts drawing slots.
      vm.UpdateDragArgs(e);
      OnMouseLocationChanged(e.Location);
      IsDragDropping = true;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);
      if (GetModel() is not IMainEditor _)
      {
        return;
      }
      // Repaint so the slot marker follows the pointer.
      OnMouseLocationChanged(e.Location);
      this.Invalidate();
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);
      if (GetModel() is not IMainEditor _)
      {
        return;
      }
      OnMouseLocationChanged(e.Location);
      IsDragDropping = false;
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);
      if (GetModel() is not IMainEditor vm)
      {
        return;
      }
      // The index was set by the last paint; 0 to Count inclusive, where Count means append after
      // the last tab.
      if (m_dropIndex >= 0 && m_dropIndex <= m_tabs.Count)
      {
        vm.OpenDragArgs(e, m_dropIndex);
      }
      OnMouseLocationChanged(e.Location);
      IsDragDropping = false;
    }

    protected override void OnDragEnd(DragEventArgs e)
    {
      base.OnDragEnd(e);
      if (GetModel() is not IMainEditor _)
      {
        return;
      }
      OnMouseLocationChanged(e.Location);
      IsDragDropping = false;
    }

    /// <summary>
    /// Any add, remove or move rebuilds every tab from the editor.
    /// </summary>
    protected void OnCodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      ResetTabs();
    }

    /// <summary>
    /// A mode change resets scrolling because visibility and available width may change.
    /// </summary>
    protected void OnCompactChanging(bool compact)
    {
      if (m_compact != compact)
      {
        m_compact = compact;
        OnCompactChanged();
        ResetScroll();
        this.Invalidate();
      }
    }

    /// <summary>
    /// In compact mode the strip is hidden when there is at most one code and no preview tab;
    /// outside compact mode it is always shown. Example: compact, one code, no preview means
    /// hidden; adding a preview shows it.
    /// </summary>
    protected void OnCompactChanged()
    {
      if (m_compact)
      {
        int count = GetModel()?.Codes.CodesList.Count ?? 0;
        if (count > 1 || HasPreview())
        {
          Visible = true;
        }
        else
        {
          Visible = false;
        }
      }
      else if (!Visible)
      {
        Visible = true;
      }
    }

    /// <summary>
    /// A non-null preview replaces any existing preview or help tab; null removes it.
    /// </summary>
    protected void OnPreviewChanged(ICode preview)
    {
      if (GetModel() is not IEditor vm)
      {
        return;
      }
      if (preview is not null)
      {
        string langLabel = vm.Languages.GetLanguageName(preview.LanguageSpec);
        m_previewTab = new PreviewTab(preview, langLabel);
      }
      else
      {
        m_previewTab = null;
      }

      OnCompactChanged();
      this.Invalidate();
    }

    protected void OnPreviewChanged(EditorLibraryEntry entry)
    {
      // A null entry leaves the current preview tab untouched.
      if (GetModel() is not IEditor vm || entry is null)
      {
        return;
      }

      // A help tab is made only when the card has a URL other than UriSet.Empty; a null URL makes
      // the condition false and removes the preview tab.
      if (!(entry.Card.Url?.Equals(UriSet.Empty) ?? true))
      {
        m_previewTab = new HelpTab(entry, vm.Help.TabHelpTitle);
      }
      else
      {
        m_previewTab = null;
      }

      OnCompactChanged();
      this.Invalidate();
    }

    protected void OnCurrentCodeChanged(ICodeItem current)
    {
      // Only items backed by Code focus a tab; others are ignored.
      if (current?.Code is Code code)
      {
        FocusTab(code.Id);
      }
    }

    protected void OnTabBarContextMenuClick()
    {
      if (GetModel() is not IEditor vm)
      {
        return;
      }

      // The menu appears only when some code is current; it is rebuilt from the editor's tab
      // context menu on every click.
      if (vm.Codes.CurrentIndex >= 0)
      {
        var rcp = vm.MenuBar.GetTabContextMenu();
        var menu = new EditorMenu();
        menu.DataStoreBinding.Bind(rcp, g => g.Menus, DualBindingMode.OneWay);
        menu.ThemeBinding.Bind(this, m => m.Theme, DualBindingMode.OneWay);
        menu.Show(FindParent<Window>());
      }
    }

    /// <summary>
    /// Builds a fresh drop-down: the optional new command, a separator, one item per code tab with
    /// the current one marked, then the preview entry when there is one.
    /// </summary>
    protected void OnTabBarSelectorClick()
    {
      if (GetModel() is not IEditor vm)
      {
        return;
      }

      // drop the menu to select the active tag and to create a new tag
      var menu = new EditorMenu();

      if (m_newCmd is ICommand cmd)
      {
        var newCommand = new CommandButtonMenu() { Command = cmd };
        newCommand.ThemeBinding.Bind(this, m => m.Theme, DualBindingMode.OneWay);
        menu.Items.Add(newCommand);
      }

      menu.Items.AddSeparator();

      vm.Codes.TryGetCurrent(out Code current);
      // With no current code, Guid.Empty is compared, which no tab id equals here, so no item gets
      // the selected suffix.
      var id = current?.Id ?? System.Guid.Empty;

      foreach (var tab in m_tabs)
      {
        var item = new ButtonMenuItem
        {
          Text = tab.Id == id ? tab.Title + " (" + vm.Codes.TabSelectedText + ")" : tab.Title,
        };
        if (tab.TryGetIcon(Theme, IconStyle.Default, out var icon))
        {
          item.Image = icon;
        }
        // Choosing the current tab hides the preview and scrolls it into view; another tab is made
        // current and the current-code binding then focuses it. Errors are logged rather than
        // thrown from the menu handler.
        item.Click += (s, e) =>
        {
          try
          {
            if (vm.Codes.IsCurrent(tab.Id))
            {
              vm.Preview.IsViewing = false;
              FocusTab(tab.Id);
            }
            else
            {
              vm.Codes.TrySetCurrent(tab.Id);
            }
          }
          catch (Exception ex)
          {
            RhinoCode.Logger?.Error($"Error switching tabs from selector menu| {ex}");
          }
        };
        menu.Items.Add(item);
      }

      if (HasPreview())
      {
        var preview = new ButtonMenuItem
        {
          Text = m_previewTab.Title,
        };
        if (m_previewTab.TryGetIcon(Theme, IconStyle.Default, out var icon))
        {
          preview.Image = icon;
        }
        preview.Click += (s, e) =>
        {
          try
          {
            vm.Preview.IsViewing = true;
          }
          catch (Exception ex)
          {
            RhinoCode.Logger?.Error($"Error switching tabs from selector menu| {ex}");
          }
        };
        menu.Items.AddSeparator();
        menu.Items.Add(preview);
      }

      menu.ThemeBinding.Bind(this, m => m.Theme, DualBindingMode.OneWay);
      menu.Show(FindParent<Window>());
    }

    protected bool HasPreview() => m_previewTab is not null;

    /// <summary>
    /// Disposes the old tabs and builds one CodeTab per item in GetItems order; OnPaint and
    /// OnMouseUp index m_tabs with vm.Codes.CurrentIndex, which relies on this order.
    /// </summary>
    protected void ResetTabs()
    {
      ClearTabs();
      if (GetModel() is not IEditor vm)
      {
        this.Invalidate();
        return;
      }

      if (vm.Codes.HasCodes)
      {
        foreach (var code in vm.Codes.GetItems())
        {
          m_tabs.Add(new CodeTab(this, code));
        }
      }
      else
      {
        // No codes: scrolling returns to the start.
        m_offset = 0;
      }
      this.Invalidate();
    }

    /// <summary>
    /// Walks the tabs from the current offset using ComputeLayout; for the target, a right edge
    /// past the visible right (width minus preview and selector) scrolls left by the overhang, a
    /// left edge under the overflow marker scrolls right, otherwise dx is applied. Example: Width
    /// 800, preview 120, selector 30 gives right 650; a tab spanning 600..700 moves m_offset by
    /// -50.
    /// </summary>
    protected void FocusTab(System.Guid id, int dx = 0)
    {
      if (Theme is null)
      {
        return;
      }

      // Before the control has a width nothing is adjusted and no repaint is requested, since the
      // target check requires drawn.
      var drawn = Width > 0;
      var offset = drawn ? m_offset : 0;
      // Preview and selector widths come from the last paint; they are zero if those were not
      // drawn.
      var widx = m_previewTab?.Layout.Bounds.Width ?? 0;
      var picker = widx + m_selectorR.Width;
      var right = Width - picker; // if tab offset right is > right then the tab is not visible
      var left = m_overflowL.Width; // if tab offset left is < left then the tab is not visible

      var tdi = new TabDrawInfo(Theme.FontPrimary, Ruler.IconCompact, Height);
      foreach (var tab in m_tabs)
      {
        var layout = tab.ComputeLayout(tdi).OffsetLayout(offset);
        if (drawn && tab.Id == id)
        {
          // a negative offset shifts the tabs left and the opposite for positive so the focused tab is visible
          // either right
          if (layout.Bounds.Right > right)
          {
            var diff = layout.Bounds.Right - right;
            m_offset -= diff; // scroll = current tab bounds past the right boundary - toolkit width - right anchor picker
          }
          // or left
          else if (layout.Bounds.Left < left)
          {
            var diff = left - layout.Bounds.Left;
            m_offset += diff; // scroll = current tab bounds - toolkit width - right anchor picker
          }
          // or no scroll is needed
          else
          {
            m_offset += dx;
          }

          this.Invalidate();
          return;

        }
        // Same advance as OnPaint so measured positions match painted ones.
        offset += layout.Bounds.Width + m_separatorWidth;
      }
    }

    protected void ClearTabs()
    {
      // Disposing unsubscribes each CodeTab from its item before the list is emptied.
      foreach (var tab in m_tabs) // dispose of the tts
      {
        tab.Dispose();
      }
      m_tabs.Clear();
    }

    protected void ResetScroll()
    {
      m_offset = 0;
      m_minOffset = 0;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ClearTabs();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Paired with DropVM; OnDataContextChanged always drops before caching.
    /// </summary>
    private void CacheVM(IEditor vm)
    {
      m_cachedvm = vm;
      m_cachedvm.Codes.CollectionChanged += OnCodesCollectionChanged;
    }

    private void DropVM()
    {
      if (m_cachedvm is not null)
      {
        m_cachedvm.Codes.CollectionChanged -= OnCodesCollectionChanged;
        m_cachedvm = null;
      }
    }

    /// <summary>
    /// Paint order: background and bottom border, unselected tabs left to right, the selected tab
    /// on top, the drop slot line, new button, overflow marker, offset clamp, selector, and the
    /// preview tab last at the right. It also recomputes m_minOffset, m_dropIndex and m_canScroll,
    /// which the mouse handlers read.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (GetModel() is not IEditor vm || Theme is null)
      {
        return;
      }

      var tdi = new TabDrawInfo(Theme.FontPrimary, Ruler.IconCompact, Height);
      var di = new DrawInfo(this, e);

      // Starts at three quarters of the width and subtracts each tab's width (less the separator)
      // and the new button, then adds the overflow width. Example: width 800 gives 600; 1000 px of
      // tabs brings it to about -400, so at full scroll the strip ends roughly a quarter of the
      // width short of the right edge.
      m_minOffset = Convert.ToInt32(di.Bounds.Width * .75f);
      // Cleared each frame; only set again if the pointer is over a slot during a drag.
      m_dropIndex = -1;
      m_canScroll = true;
      var thickness = di.Bounds.Height - m_borderThickness; // offset for border line size

      di.G.Clear(m_isDragDropping ? Theme.TrayDropColor : Theme.TabColor); // background
      di.G.DrawLine(Theme.BorderColor, di.Bounds.BottomLeft.X, thickness, di.Bounds.BottomRight.X, thickness);
      
      var hasCodes = vm.Codes.HasCodes;
      var hitSelector = false;
      var hiddenCount = 0;
      var start = di.Offset;

      var hasPreview = HasPreview();
      var m = m_mousePosition.X;
      var o = di.Bounds.Width;
      // o is the right limit for code tabs; the preview tab is laid out first so its width can be
      // taken off.
      if (hasPreview)
      {
        m_previewTab.LayoutTab(tdi);
        o -= m_previewTab.Layout.Bounds.Width;
      }
      if (hasCodes)
      {
        // Hover highlighting stays allowed until the pointer is found over the area right of o.
        var floating = true; // until we know something is beyond the draw bounds

        var current = -1;
        // The selected tab is only positioned in the loop and drawn after it, so it overlaps its
        // neighbours.
        var selected = vm.Codes.CurrentIndex;
        var focused = m_tabs[selected];

        // for each tab
        var tabIndex = 0; // 0, 1, 2 ...
        foreach (var tab in m_tabs)
        {
          tab.LayoutTab(tdi);
          m_minOffset -= tab.Layout.Bounds.Width - m_separatorWidth;

          var same = tabIndex == selected;
          // ox is this tab's right edge plus separator, i.e. where the next tab starts.
          var ox = start + tab.Layout.Bounds.Width + m_separatorWidth;
          var left = start;

          if (!hitSelector)
          {
            // Once a tab's end plus a button width passes o, the selector is needed and o shrinks
            // by one button, only once per paint.
            hitSelector = ox - di.Offset + di.ButtonSize > o;
            o -= hitSelector ? di.ButtonSize : 0;
          }

          // caclulate if mouse position is within draw bounds and not to the left of the hidden tabs
          // if it is then we cannot support hover for the right hand side tabs
          if ((hasPreview || hitSelector) && floating)
          {
            // Hover is turned off when the pointer is right of o, where the preview or selector
            // overlay the tabs.
            floating = m_mousePosition.X < o;
          }
          // and handle no mouse support when dragging
          else if (m_isDragDropping || di.Dragging)
          {
            floating = false;
          }

          // drag and drop handling
          if (m_isDragDropping) // drag over tag
          {
            // External drop: pointer in a tab's left half inserts before it with the marker at its
            // left; anything past the midpoint inserts after it with the marker at ox. Later tabs
            // overwrite earlier matches. Example: tab 100..200 with ox 201 gives width 50, mid
            // 150; x 120 gives tabIndex at 100, x 170 gives tabIndex+1 at 201.
            int width = Convert.ToInt32((ox - left) / 2f);
            var mid = left + width;
            if ((m >= left && m <= mid))
            {
              current = left;
              m_dropIndex = tabIndex;
            }
            else if (m >= mid)
            {
              current = ox;
              m_dropIndex = tabIndex + 1;
            }
          }
          else if(di.Dragging)
          {
            // Reordering: a tab left of the selected one matches only while the pointer is inside
            // it (drop before it); a tab right of it matches once the pointer reaches its left
            // (drop at its index, marker at its right). The last match wins; e.g. selected 2 and
            // pointer over tab 4 gives index 4.
            if (tabIndex < selected && m >= left && m <= ox)
            {
              current = left;
              m_dropIndex = tabIndex;
            }
            else if (tabIndex > selected && m >= left)
            {
              current = ox;
              m_dropIndex = tabIndex;
            }
          }

          if (same)
          {
            // The selected tab is positioned at the drag x or its own slot but drawn later.
            var offset = di.Dragging ? di.DragOffset : left;
            tab.OffsetLayout(offset);
          }
          else
          {
            tab.OffsetLayout(start);
            DrawTab(ref di, tab, TabDrawStyle.Default, floating);
          }

          // A tab starting left of 0 is partly or fully scrolled away and counts toward the
          // overflow marker.
          if (left < 0)
          {
            hiddenCount++;
          }

          start += tab.Layout.Bounds.Width + m_separatorWidth;
          tabIndex++;
        }

        // for the selected tab (the tag the user is focused on) so we can draw it above the others and apply a different highlights
        {
          // While the preview is being viewed the current tab loses its focused look.
          var area = HasPreview() && vm.Preview.IsViewing ? TabDrawStyle.SelectedNoFocus : TabDrawStyle.Selected;
          DrawTab(ref di, focused, area, floating);
        }

        if(di.Dragging || m_isDragDropping)
        {
          if (current >= 0)
          {
            // Vertical line showing where a drop would insert.
            using (var p = new Pen(Theme.TabSlotColor, REORDER_SLOT_MARKER_THICKNESS))
            {
              di.G.DrawLine(p, current, 0, current, Height);
            }
          }
        }

        // hacky im sure it can be done automatically but solid for now
        m_canScroll = start - di.Offset + di.ButtonSize > o;
      }

      // Draw the trailing new tab button
      if(!di.Dragging && hasCodes && m_newCmd is not null)
      {
        // Sits right after the last tab and is hidden while dragging a tab.
        DrawNewButton(ref di, start);
        m_minOffset -= m_newBounds.Width;
      }

      DrawOverflowL(ref di, hiddenCount);
      // Adding the marker width lets the first tab scroll fully out from under the overlay.
      m_minOffset += m_overflowL.Width;

      var offset_old = m_offset;
      // Clamps to the range m_minOffset..0, or 0 when the tabs fit (m_canScroll was set after the
      // tab loop). A change triggers another paint because this frame used the old offset.
      // Example: -500 with a minimum of -400 becomes -400.
      var offset_new = m_canScroll ? Math.Max(m_minOffset, Math.Min(0, offset_old)) : 0;

      if (offset_new != offset_old)
      {
        m_offset = offset_new;
        Invalidate();
      }

      DrawSelectorR(ref di, hitSelector);

      if (hasPreview)
      {
        // The preview tab sits at o, the space left after the selector.
        m_previewTab.OffsetLayout(o);
        DrawPreviewTab(
          ref di,
          m_previewTab,
          vm.Preview.IsViewing,
          vm.Codes.IsSourcingPreview
          );
      }
    }

    /// <summary>
    /// Drawing order: background, icon, title, deleted strike or modified dot, run strip, inactive
    /// underline, close icon on hover, then both divider lines.
    /// </summary>
    protected void DrawTab(ref DrawInfo di, Tab tab, TabDrawStyle style, bool checkHover)
    {
      var tabLayout = tab.Layout;
      var isSelected = TabDrawStyle.Selected == style;
      // Hover counts only when the caller allows it and the pointer is inside the painted bounds.
      var ishover = checkHover && m_mousePosition != Point.Empty && tabLayout.Bounds.Contains(m_mousePosition);

      // background colors
      if (di.TabsCount > 1)
      {
        if (isSelected)
        {
          var col = style == TabDrawStyle.SelectedNoFocus ? Theme.TabActiveNoFocusColor :
            di.Dragging ? m_draggedTabBackground : Theme.TabActiveColor;
          // While dragging, the selected tab uses the translucent drag color.
          di.G.FillRectangle(col, tabLayout.Bounds);
        }
        else
        {
          di.G.FillRectangle(ishover ? Theme.TabHoverColor : Theme.TabColor, tabLayout.Bounds);
        }
      }
      else
      {
        // A lone tab always gets the active color whatever its style.
        di.G.FillRectangle(Theme.TabActiveColor, tabLayout.Bounds);
      }

      // icon
      if (tab.TryGetIcon(Theme, isSelected ? IconStyle.Default : IconStyle.Off, out var icon))
      {
        // Non-selected tabs use the Off icon style.
        var iconBounds = tabLayout.IconBounds;
        di.G.DrawImage(icon, iconBounds.X, iconBounds.Y, iconBounds.Width, iconBounds.Height);
      }

      // title
      if (!string.IsNullOrEmpty(tab.Title))
      {
        var titleBounds = tabLayout.TitleBounds;
        di.G.DrawText(Theme.FontPrimary, isSelected ? Theme.TextActiveColor : Theme.TextColor, titleBounds.X, titleBounds.Y, tab.Title);
      }

      // status marker: modified or marked for deletion
      if (tab.IsDeleted)
      {
        // Deleted takes precedence over modified and is drawn as a strike line across the title's
        // vertical middle.
        var titleBounds = tabLayout.TitleBounds;
        var mid = titleBounds.Top + titleBounds.Height - Convert.ToInt32(titleBounds.Height / 2); // has an unsigned issue hence the manual order of ops
        di.G.DrawLine(Theme.TextActiveColor, new PointF(titleBounds.X, mid), new PointF(titleBounds.Right, mid));
      }
      else if (tab.IsModified)
      {
        // Modified shows a filled dot in the marker area.
        di.G.FillEllipse(Theme.TextActiveColor, tabLayout.MarkerBounds);
      }

      // run status indicator line
      if(tab.RunKind is BuildKind kind)
      {
        // Strip along the tab's top, colored by run kind.
        var tl = tabLayout.Bounds.TopLeft;
        var extra = new Rectangle(tl.X, tl.Y, tabLayout.Bounds.Width, m_tabMarkerSize);
        var clr = Theme.GetMessageColor(kind);
        di.G.FillRectangle(clr, extra);
      }

      // underline inactive tabs
      if(!isSelected)
      {
        // Only non-selected tabs get the bottom border, so the selected tab reads as open to the
        // content below.
        var bounds = tabLayout.Bounds;
        var l = new Point(bounds.Left, bounds.Height - m_borderThickness);
        var r = new Point(bounds.Right, bounds.Height - m_borderThickness);
        using(var pen = new Pen(Theme.BorderColor, m_borderThickness))
        {
          di.G.DrawLine(pen, l, r);
        }
      }

      // close button
      if (!di.Dragging && !tab.IsLocked && ishover)
      {
        // The close icon appears only on hover, not while dragging and not on locked tabs; it
        // switches to hover style when the pointer is within the close rectangle grown by
        // s_hitSize.
        var t = tabLayout.CloseBounds;
        var area = t.Expand(s_hitSize);
        var closeStyle = m_mousePosition != Point.Empty && area.Contains(m_mousePosition) ? IconStyle.Hover : IconStyle.Default;
        if(Theme.TryGetIcon(Icons.TabClose, out var clicon, closeStyle))
        {
          di.G.DrawImage(clicon, t.X, t.Y, t.Width, t.Height);
        }
      }

      // divisor line left
      var dividerL = tabLayout.Bounds.TopLeft.X - m_separatorWidth;
      // Dividers are drawn on both sides, just left of the tab and at its right edge.
      var dividerR = tabLayout.Bounds.TopRight.X;
      di.G.DrawLine(Theme.BorderColor, dividerL, 0, dividerL, di.Bounds.Height); // divider
      di.G.DrawLine(Theme.BorderColor, dividerR, 0, dividerR, di.Bounds.Height);
    }

    /// <summary>
    /// Draws the preview or help tab with the normal routine, then a top strip; while viewing it is
    /// outlined and, unless sourcing, the bottom line runs across the strip except under the tab.
    /// </summary>
    protected void DrawPreviewTab(ref DrawInfo di, Tab tab, bool isPreviewing, bool isSourcing)
    {
      var tabLayout = tab.Layout;
      var ishover = m_mousePosition != Point.Empty && tabLayout.Bounds.Contains(m_mousePosition);
      if (ishover)
      {
        di.G.FillRectangle(Theme.TabColor, tabLayout.Bounds);
      }
      DrawTab(ref di, tab, isPreviewing ? TabDrawStyle.Selected : TabDrawStyle.SelectedNoFocus, true);
      var topright = tab.Layout.Bounds.TopRight;
      var sourcingColor = isPreviewing ? Theme.PreviewColor : Theme.BorderColor;
      // The strip is as tall as m_tabMarkerSize and uses the preview color only while viewing.
      di.G.FillRectangle(sourcingColor, new Rectangle(tab.Layout.Bounds.TopLeft, new Point(topright.X, topright.Y + m_tabMarkerSize)));

      if (isPreviewing)
      {
        di.G.DrawRectangle(sourcingColor, tab.Layout.Bounds);
        if (isSourcing)
        {
          return;
        }
        int y = di.Bounds.Height - 1;
        di.G.DrawLine(sourcingColor, di.Bounds.Left, y, tab.Layout.Bounds.Left, y);
        di.G.DrawLine(sourcingColor, tab.Layout.Bounds.Right, y, di.Bounds.Right, y);
      }
    }

    protected void DrawNewButton(ref DrawInfo di, int at)
    {
      // Square button starting at the x after the last tab.
      m_newBounds = new Rectangle(at, 0, di.ButtonSize, di.Bounds.Height);
      var style = m_mousePosition != Point.Empty && m_newBounds.Contains(m_mousePosition) ? IconStyle.Hover : IconStyle.Default;
      if(Theme.TryGetIcon(m_newCmd, out var icon, style, IconSize.Compact))
      {
        // The horizontal margin is reused vertically. Example: height 30 and a 16 px icon give a
        // margin of 7, so the icon is drawn at x+7, y+7.
        var l = (m_newBounds.Width - icon.Width) / 2; // center
        di.G.DrawImage(icon, m_newBounds.X + l, m_newBounds.Y + l);
      }

      // right hand divider line
      var dividerR = m_newBounds.TopRight.X;
      var h = di.Bounds.Height - m_borderThickness;
      di.G.DrawLine(Theme.BorderColor, dividerR, 0, dividerR, h);
    }

    /// <summary>
    /// With no hidden tabs the marker is empty, so it neither draws nor blocks clicks.
    /// </summary>
    protected void DrawOverflowL(ref DrawInfo di, int count)
    {
      if(count == 0)
      {
        m_overflowL = Rectangle.Empty;
        return;
      }

      var mid = 0;
      // One line per hidden tab. Example: 3 hidden tabs give a 12 px marker with lines at 4 and 8
      // inside the loop and 12 at the edge.
      var area = OVERFLOW_LINE_SPACING * count;
      var h = di.Bounds.Height - m_borderThickness;
      m_overflowL = new Rectangle(0, 0, area, h);

      di.G.FillRectangle(Theme.TabActiveColor, m_overflowL);
      for (var i = 0; i < count - 1; i++)
      {
        mid += OVERFLOW_LINE_SPACING;
        di.G.DrawLine(Theme.BorderColor, mid, 0, mid, h);
      }
      di.G.DrawLine(Theme.BorderColor, area, 0, area, h);
      if (area > 0)
      {
        di.G.DrawLine(Theme.BorderColor, 0, h, area, h);
      }
    }

    /// <summary>
    /// Square button flush with the right edge; empty when not needed so it neither draws nor
    /// intercepts clicks.
    /// </summary>
    protected void DrawSelectorR(ref DrawInfo di, bool hasSelector)
    {
      if(!hasSelector)
      {
        m_selectorR = Rectangle.Empty;
        return;
      }

      var size = di.ButtonSize;
      var x = di.Bounds.Width - size;
      var h = di.Bounds.Height - m_borderThickness;
      m_selectorR = new Rectangle(x, 0, size, h);

      di.G.FillRectangle(Theme.TabActiveColor, m_selectorR);
      {
        var style = m_mousePosition != Point.Empty && m_selectorR.Contains(m_mousePosition) ? IconStyle.Hover : IconStyle.Default;
        if(Theme.TryGetIcon(Icons.TabSelector, out var icon, style))
        {
          // Icon centred in the button; halves are rounded by Convert.ToInt32.
          var l = x + Convert.ToInt32((m_selectorR.Width - icon.Width) / 2f); // center x
          var t = Convert.ToInt32((m_selectorR.Height - icon.Height) / 2f); // center y
          di.G.DrawImage(icon, l, t);
        }
      }

      // left hand divider line
      di.G.DrawLine(Theme.BorderColor, x, 0, x, h);
      if (size > 0)
      {
        di.G.DrawLine(Theme.BorderColor, x, h, x + size, h);
      }
    }

    protected bool TryFindPreviewTabUnder(Point position, out Tab tab)
    {
      tab = null;
      if (HasPreview())
      {
        if (m_previewTab.Layout.Bounds.Contains(position))
        {
          tab = m_previewTab;
          return true;
        }
      }
      return false;
    }

    protected bool TryFindCodeTabUnder(Point position, out Tab tab)
    {
      tab = null;
      foreach (var t in m_tabs)
      {
        if (t.Layout.Bounds.Contains(position))
        {
          tab = t;
          return true;
        }
      }
      return false;
    }

    protected bool TryFindAnyTabUnder(Point position, out Tab tab)
    {
      if (ClickAffectsTabs(position))
      {
        // The preview tab is checked first because it is drawn over the right end of the code
        // tabs.
        return TryFindPreviewTabUnder(position, out tab) || TryFindCodeTabUnder(position, out tab);
      }

      tab = null;
      return false;
    }

    protected bool ClickAffectsTabs(Point position)
    {
      // The overflow marker and selector overlay tabs, so clicks there never resolve to a tab.
      return !(m_overflowL.Contains(position) || m_selectorR.Contains(position));
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      var at = e.Location;
      // Delta against the previous pointer x, taken before OnMouseLocationChanged overwrites it.
      var dx = at.X - m_lastMouseX;

      OnMouseLocationChanged(at);

      if (m_captureDrag)
      {
        // Moving over an overlay ends the drag.
        if (m_overflowL.Contains(m_mousePosition) || m_selectorR.Contains(m_mousePosition))
        {
          CancelDrag();
        }
      }

      // throshold of at least ~20px
      if (m_captureDrag)
      {
        // Movement is summed so a drag starts only after s_dragStickiness pixels in total.
        if (float.IsNaN(m_dragDeltaX))
        {
          m_dragDeltaX = dx;
        }
        else
        {
          m_dragDeltaX += dx;
        }
      }

      if (TryFindAnyTabUnder(m_mousePosition, out var tab))
      {
        // hint view to the user what the dir is and if its a live source
        ToolTip = tab.ToolTip;

        // Once past the threshold, the anchor is the pointer's x inside the tab under it, and the
        // sum resets; DrawInfo then reports a drag.
        if (m_captureDrag && Math.Abs(m_dragDeltaX) > s_dragStickiness && float.IsNaN(m_dragAnchor))
        {
          m_dragAnchor = at.X - tab.Layout.Bounds.X;
          m_dragDeltaX = float.NaN;
        }
      }

      this.Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      // Leaving the control ends any drag and clears hover.
      m_captureDrag = false;
      m_dragAnchor = float.NaN;
      m_dragDeltaX = float.NaN;
      m_mousePosition = Point.Empty;
      this.Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (GetModel() is not IEditor vm)
      {
        return;
      }

      var location = (Point)e.Location;
      var buttons = e.Buttons;

      switch (buttons)
      {
        // context menu on established tab
        case MouseButtons.Alternate:
          {
            // Right-click on a non-current tab only selects it; a second right-click on it opens
            // the context menu. The preview tab never gets a menu.
            if (TryFindAnyTabUnder(location, out var tab)) // get tab under mouse
            {
              if (m_previewTab == tab) // preview has no context menu
              {
                break;
              }

              // if the code in the tab we selected is already editing then
              if(vm.Codes.TryGetCurrent(out ICodeEditItem item) && item.Code.Id == tab.Id)
              {
                OnTabBarContextMenuClick(); // show the context menu
              }
              else
              {
                vm.Codes.TrySetCurrent(tab.Id); // else select the tab and leave it for the next right click to show the menu
              }
            }
            break;
          }
        // close button on any tab
        case MouseButtons.Middle:
          {
            // Middle-click closes: the preview is cleared, a code tab goes through CloseCommand,
            // locked tabs are left open.
            if (TryFindAnyTabUnder(location, out var tab))
            {
              var area = tab.Layout.Bounds;
              if (area.Contains(location))
              {
                if (m_previewTab == tab)
                {
                  vm.Preview.Clear();
                }
                else if(!tab.IsLocked)
                {
                  var args = new CommandArgs<Window, System.Guid>(FindParent<Window>(), tab.Id);
                  CloseCommand?.Execute(args);
                }
              }
            }
            break;
          }
        // tab actions left mouse
        case MouseButtons.Primary:
          {
            // overflow and selector take precedence over the checks for tabs (they ar overlaid)
            if (m_overflowL.Contains(location))
            {
              // Presses on the overflow marker are consumed and do nothing.
              break;
            }
            else if (m_selectorR.Contains(location))
            {
              OnTabBarSelectorClick();
              break;
            }

            if (TryFindPreviewTabUnder(location, out var tab)) // click into preview toolkit if its showing
            {
              // close button?
              var closeArea = tab.Layout.CloseBounds.Expand(s_hitSize);
              // Close area of the preview clears it; elsewhere shows it.
              if (closeArea.Contains(location))
              {
                vm.Preview.Clear();
              }
              else
              {
                vm.Preview.IsViewing = true;
              }
            }
            else if (m_newBounds.Contains(location)) // tab creation
            {
              // Runs only when the press is on the last painted new button.
              NewCommand?.Execute();
            }
            else if (TryFindCodeTabUnder(location, out var tab2)) // code tab - close/select/drag
            {
              // Closing takes priority when the press is on an unlocked tab's close area.
              var closeArea = tab2.Layout.CloseBounds.Expand(s_hitSize);
              if (closeArea.Contains(location) && !tab2.IsLocked)
              {
                var args = new CommandArgs<Window, System.Guid>(FindParent<Window>(), tab2.Id);
                CloseCommand?.Execute(args);
              }
              else if (vm.Codes.IsCurrent(tab2.Id))
              {
                // Pressing the current tab hides the preview, arms drag capture and scrolls it
                // into view.
                vm.Preview.IsViewing = false; // make sure the preview i hidden first
                m_captureDrag = true;
                FocusTab(tab2.Id);
              }
              else
              {
                // Another tab becomes current (the binding then focuses it) and drag capture is
                // armed so it can be dragged straight away.
                vm.Codes.TrySetCurrent(tab2.Id);
                m_captureDrag = true;
              }
            }
            break;
          }
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (GetModel() is not IEditor vm)
      {
        return;
      }

      // Drag state is cleared before the drop is applied.
      CancelDrag();
      if (m_dropIndex > -1)
      {
        var start = vm.Codes.CurrentIndex;
        // Moves the current code to the slot computed by the last paint; dropping on its own index
        // does nothing. Example: current 1 and drop index 3 moves tab 1's code to index 3, and
        // CollectionChanged rebuilds the tabs.
        if (m_dropIndex != start && start > -1)
        {
          vm.Codes.Move(m_tabs[start].Id, m_dropIndex);
        }
        m_dropIndex = -1;
      }

      this.Invalidate();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);
      if (!m_canScroll)
      {
        return;
      }

      // positive dy = scroll right (offset goes negative) and negative dy = scroll left (offset goes positive)
      m_offset += e.Delta.GetWheelOffset(SCROLL_SPEED, true);

      // Keeps the offset between m_minOffset (fully scrolled right) and 0 (first tab at the left).
      if (m_offset <= m_minOffset)
      {
        m_offset = m_minOffset; // minimum left stop once fully right
      }
      else if (m_offset > 0)
      {
        m_offset = 0; // maximum right stop as drawing at left anchor
      }
      this.Invalidate();
    }

    protected void OnMouseLocationChanged(PointF position)
    {
      var at = position;
      // Stored as an integer point for hit tests; the float x feeds the next move's delta.
      m_mousePosition = (Point)at;
      m_lastMouseX = at.X;
    }

    /// <summary>
    /// Returns all drag fields to their idle values; m_dropIndex is left for OnMouseUp to consume.
    /// </summary>
    protected void CancelDrag()
    {
      m_captureDrag = false;
      m_dragAnchor = float.NaN;
      m_dragDeltaX = float.NaN;
    }

  }
}
