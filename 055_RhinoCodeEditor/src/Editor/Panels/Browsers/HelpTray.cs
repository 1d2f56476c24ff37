/*
 * Shows a help browser as a tree of editor libraries and lets the user search and filter inside
 * them. RefreshAsync rebuilds the root from Python 2 libraries and from each registered platform's
 * libraries, loading them on background threads. Expanding a path item asks its EditorLibrary to
 * expand under a filter, which comes from the parent item's last filter or from the search box
 * criteria. UpdateState must run SetCriteriaOptions before anything calls TryGetCriteria, because
 * TryGetCriteria dereferences _criteriaOptions. Rows draw an icon, a title and a version, and a
 * context menu can open the help URL or switch the filter on or off.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Color = Eto.Drawing.Color;
using Convert = System.Convert;
using Exception = System.Exception;
using StackLayout = Eto.Forms.StackLayout;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal sealed class HelpTray : BaseBrowserPanelWithLibrary, IStatedControl
{
  #region Nested Classes

  /// <summary>
  /// Holds values read from the active theme at construction; UpdateStyle creates a new instance so
  /// rows pick up theme changes.
  /// </summary>
  private sealed class ItemTheme : LibraryItemTheme
  {
    public readonly IconSet FilterIcon = new("editor.controls.filter", IconSize.Compact);
    public readonly Size FilterIconSize = Size.Empty;

    public readonly Color VersionTextColor = Colors.Black;

    public ItemTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;

      FilterIcon.UpdateTheme();
      FilterIconSize = theme.GetIconSize(IconSize.Compact);

      VersionTextColor = theme.TextColor;
    }
  }

  /// <summary>
  /// Draws one tree row and tracks whether the pointer is over the filter button; a mouse-up while
  /// hovering passes the bound item to the action given by the cell.
  /// </summary>
  private sealed class ItemDrawable : LibraryItemDrawable<BrowserTreeItem, ItemTheme>
  {
    /// <summary>
    /// A library whose version equals this default-constructed Version is drawn without a version
    /// label.
    /// </summary>
    private static readonly Version s_emptyVer = new();
    private readonly Action<BrowserTreeItem> _action;

    private RectangleF _filterButtonRect = RectangleF.Empty;
    private bool _filterButtonHover;
    private bool _hasFilter;


    public ItemDrawable(Action<BrowserTreeItem> action)
    {
      _action = action;
    }


    /// <summary>
    /// Clears the hover and button state before the base binds the new item, so state from the
    /// previous item does not carry over.
    /// </summary>
    protected override void OnItemSet()
    {
      _filterButtonRect = RectangleF.Empty;
      _filterButtonHover = false;
      _hasFilter = false;

      base.OnItemSet();
    }

    /// <summary>
    /// Hover is tracked only for selected or filtered rows, and Invalidate repaints the row so the
    /// hover state shows.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (IsSelected || _hasFilter)
      {
        _filterButtonHover = _filterButtonRect.Contains(e.Location);

        if (_filterButtonHover is true)
        {
          ToolTip = s_toggleSearchFilterTooltip;
        }

        Invalidate();
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      _filterButtonHover = false;
      ToolTip = null;
      Invalidate();
    }

    /// <summary>
    /// Marks the press as handled when it lands on the filter button, so the press is consumed
    /// here.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (IsSelected || _hasFilter)
      {
        if (_filterButtonHover)
        {
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Checks no selection state here: the hover flag can only have been set by OnMouseMove, which
    /// already required a selected or filtered row.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (_filterButtonHover is true)
      {
        _action(Item);
      }
    }

    private void DrawLibraryPathItem(PaintEventArgs e, Size maxSize, HelpTreePathItem helpLibItem)
    {
      if (helpLibItem is HelpTreeLibraryItem librarytItem)
      {
        DrawLibraryItem(e, maxSize, librarytItem);
      }
      else
      {
        DrawItem(e, maxSize);
      }
    }

    /// <summary>
    /// Lays out from left to right by advancing start, and stops as soon as start reaches the
    /// width. Example: spacing 4, a 16 px icon and width 100 put the icon at x=4 and the title at
    /// x=24.
    /// </summary>
    private void DrawLibraryItem(PaintEventArgs e, Size maxSize, HelpTreeLibraryItem helpLibItem)
    {
      var gfx = e.Graphics;

      var start = Theme.LayoutSpacing;
      if (start >= maxSize.Width)
      {
        return;
      }

      // Measure image
      if (helpLibItem.Values[0] is Image iconImage)
      {
        // Centers the image vertically, e.g. row height 24 and image height 16 give y=4.
        var y = Convert.ToInt32((maxSize.Height - iconImage.Height) / 2f);
        gfx.DrawImage(iconImage, start, y);
        start += iconImage.Width;
      }

      start += Theme.LayoutSpacing;
      if (start >= maxSize.Width)
      {
        return;
      }

      // Measure title
      var title = helpLibItem.Values[1] as string;
      var font = SystemFonts.Default();
      var titleSize = (Size)gfx.MeasureString(font, title);
      var yy = Convert.ToInt32((maxSize.Height - titleSize.Height) / 2f);

      // FitText trims the drawn title to the remaining width, but start advances by the full
      // measured width, so a long title makes the next bound check end the layout.
      gfx.DrawText(font, IsSelected ? ItemTheme.AccentActiveTextBrush : ItemTheme.ActiveTextBrush, start, yy,
        title.FitText(font, maxSize.Width - start, 3));
      start += titleSize.Width;

      start += Theme.LayoutSpacing;
      if (start >= maxSize.Width)
      {
        return;
      }

      // Measure version
      var ver = helpLibItem.Library.Version;

      if (ver == s_emptyVer)
      {
        return;
      }

      // Only major and minor are shown, e.g. 8.4.x becomes "v8.4".
      var title2 = $"v{ver.Major}.{ver.Minor}";

      var font2 = SystemFonts.Default();
      var title2Size = (Size)gfx.MeasureString(font2, title2);

      // The version label is drawn only if it fits whole.
      if (start + title2Size.Width > maxSize.Width)
      {
        return;
      }

      var yyy = Convert.ToInt32((maxSize.Height - title2Size.Height) / 2);
      gfx.DrawText(font2, m_theme.VersionTextColor, start, yyy, title2);
    }
  }

  /// <summary>
  /// Hands the same action to every drawable it creates, so each row's filter button reports back
  /// to the tray.
  /// </summary>
  private sealed class ItemCell : LibraryItemCell<ItemDrawable, BrowserTreeItem, ItemTheme>
  {
    private readonly Action<BrowserTreeItem> _action;

    public ItemCell(Action<BrowserTreeItem> action)
    {
      _action = action;
    }

    protected override ItemDrawable CreateDrawable()
    {
      return new ItemDrawable(_action);
    }
  }


  /// <summary>
  /// <inheritdoc cref="LibraryPathItem{TPath}"/><br/>
  /// Used by <see cref="HelpTray"/> as an <see cref="Editor.Library"/> path tree item.
  /// </summary>
  /// <remarks>
  /// If an item can be expanded by a <see cref="Editor.Library"/>, then it is here
  /// where it's handled in <see cref="HelpTray"/>.
  /// </remarks>
  /// <param name="library"><see cref="Editor.Library"/></param>
  /// <param name="path">The <see cref="LibraryPath"/> this <see cref="TreeGridItem"/> represents.</param>
  private class HelpTreePathItem : LibraryPathItem<EditorLibraryPath>
  {
    /// <summary>
    /// Serializes Expand calls for this item, because each expansion runs on a thread-pool task and
    /// two can overlap.
    /// </summary>
    private readonly object _expandLock = new();

    public HelpTreePathItem(EditorLibrary library, EditorLibraryPath path) : base(path, false)
    {
      Library = library;
      Title = path.Title;

      // Values feeds the columns that ItemDrawable draws, so it is built after the icon lookup.
      if (ThemeRegistry.ActiveTheme.TryGetIcon(path, out var icon, IconStyle.Default, IconSize.Compact))
      {
        Image = icon;
      }

      Values = [Image, Title];
    }

    public EditorLibrary Library { get; }

    /// <summary>
    /// The filter used in the last expansion, where Any means unfiltered. The context menu and
    /// FilterToggledAsync read it to pick the toggle direction, and child items inherit it through
    /// TryGetFilter.
    /// </summary>
    public EditorLibraryFilter LastFilter { get; private set; } = EditorLibraryFilter.Any;

    /// <summary>
    /// Resets the item only if the library has not expanded this path yet, which leaves loaded
    /// children in place.
    /// </summary>
    public void ShowExpandMessage()
    {
      if (!Library.IsExpanded(Path))
      {
        Reset();
      }
    }

    public void ShowExpandMessage(EditorLibraryFilter filter)
    {
      Reset(Localization.LocalizeString("Searching", 760));
    }

    /// <summary>
    /// <inheritdoc cref="ExpandItemAsync(ITreeGridItem, ILibraryFilter)"/>
    /// </summary>
    public async Task ExpandAsync(EditorLibraryFilter filter)
    {
      // Copies the library and path into locals for the background lambda.
      var el = Library;
      var elp = Path;

      // Recorded before expanding, so the context menu and child items see the new filter even
      // while the expansion is still running.
      LastFilter = filter;

      await Task.Run(() =>
      {
        lock (_expandLock)
        {
          el.Expand(elp, filter);
        }
      });

      // Sub-paths are added before entries. Children are replaced only when some were found; an
      // empty filtered result shows a "No matches found" message, and an empty unfiltered result
      // leaves the item as it was.
      var children = new List<BrowserTreeItem>();

      foreach (var libPath in elp.Paths)
      {
        children.Add(new HelpTreePathItem(el, libPath));
      }

      foreach (var item in elp.Entries)
      {
        children.Add(new HelpTreeEntryItem(el, item));
      }

      if (children.Any())
      {
        Children.Clear();
        Children.AddRange(children);
      }
      else if (filter != EditorLibraryFilter.Any)
      {
        Reset(Localization.LocalizeString("No matches found", 761));
      }
    }

    /// <summary>
    /// Forgets the filter as well as the children, so the next expansion starts from the parent or
    /// search filter.
    /// </summary>
    public void Reduce()
    {
      Reset();
      LastFilter = EditorLibraryFilter.Any;
      Library.Reduce(Path);
    }
  }

  /// <summary>
  /// <inheritdoc cref="BaseBrowserPanelWithLibrary.LibraryPathItem{TPath}"/><br/>
  /// Used by <see cref="HelpTray"/> as an <see cref="Editor.Library"/> root-path tree item.
  /// </summary>
  /// <param name="library">The <see cref="EditorLibrary"/> this <see cref="TreeGridItem"/> represents.</param>
  private class HelpTreeLibraryItem : HelpTreePathItem
  {
    /// <summary>
    /// Root item for a library, built on the library's first path (First throws if the library has
    /// no paths). It replaces the base title and icon with the library's own and rebuilds Values to
    /// match.
    /// </summary>
    public HelpTreeLibraryItem(EditorLibrary library) : base(library, library.Paths.First())
    {
      Title = library.Name;

      if (ThemeRegistry.ActiveTheme.TryGetIcon(new EditorLibraryEntry(library), out var icon, IconStyle.Default,
            IconSize.Compact))
      {
        Image = icon;
      }

      Values = [Image, Title];
    }

    /// <summary>
    /// Same as above but with a caller-given title, used to show the rhinoscript library as
    /// "rhinoscriptsyntax".
    /// </summary>
    public HelpTreeLibraryItem(string title, EditorLibrary library) : base(library, library.Paths.First())
    {
      Title = title;

      if (ThemeRegistry.ActiveTheme.TryGetIcon(new EditorLibraryEntry(library), out var icon, IconStyle.Default,
            IconSize.Compact))
      {
        Image = icon;
      }

      Values = [Image, Title];
    }
  }

  /// <summary>
  /// <inheritdoc cref="BaseBrowserPanelWithLibrary.LibraryScriptItem{TCode}"/><br/>
  /// Used by <see cref="HelpTray"/> as an <see cref="Editor.Library"/> entry tree item.
  /// </summary>
  /// <param name="library"><see cref="Editor.Library"/></param>
  /// <param name="entry">The <see cref="EditorLibraryEntry"/> this <see cref="TreeGridItem"/> represents.</param>
  private class HelpTreeEntryItem : LibraryScriptItem<EditorLibraryEntry>
  {
    public HelpTreeEntryItem(EditorLibrary library, EditorLibraryEntry entry) : base(entry)
    {
      Library = library;

      if (ThemeRegistry.ActiveTheme.TryGetIcon(entry, out var icon, IconStyle.Default, IconSize.Compact))
      {
        Image = icon;
      }

      Values = [Image, Title];
    }

    public EditorLibrary Library { get; }
  }

  private sealed class HelpMenu : ContextMenu
  {
    private readonly HelpTray _helpTray;
    private readonly BrowserTreeItem _treeItem;
    private readonly Uri? _uri;

    /// <summary>
    /// Builds the "Open Help In Browser" item, which is enabled only when the card has a help URI;
    /// the URI chosen depends on the theme's appearance.
    /// </summary>
    private HelpMenu(HelpTray tray, BrowserTreeItem item, EditorLibraryCard? card)
    {
      _helpTray = tray;
      _treeItem = item;

      var uriSet = card?.HelpURL;
      if (uriSet?.HasUri is true)
      {
        _uri = uriSet.GetUri(ThemeRegistry.ActiveTheme.Appearance);
      }

      // Open help in web-browser
      var url = new ButtonMenuItem { Text = s_openInBrowserMenuText, Enabled = false };

      var valid = _uri is not null;
      if (valid)
      {
        url.Enabled = valid;
        url.ToolTip = valid ? _uri!.ToString() : null;
        url.Click += OnOpenUrl;
      }

      Items.Add(url);
    }

    /// <summary>
    /// Inserts the filter toggle at index 0 so it comes first; its text and tooltip follow whether
    /// the item is currently filtered.
    /// </summary>
    public HelpMenu(HelpTray tray, HelpTreePathItem pathItem) : this(tray, pathItem, pathItem.Path.Card)
    {
      var filtering = pathItem.LastFilter != EditorLibraryFilter.Any;

      var toggleSearchFilter = new ButtonMenuItem
      {
        Text = filtering ? s_disableSearchFilterTooltip : s_enableSearchFilterTooltip,
        ToolTip = filtering ? s_disableChildSearchFilterTooltip : s_enableChildSearchFilterTooltip
      };
      toggleSearchFilter.Click += OnToggleSearchFilter;

      Items.Insert(0, toggleSearchFilter);
    }

    public HelpMenu(HelpTray tray, HelpTreeEntryItem entryItem) : this(tray, entryItem, entryItem.Code.Card)
    {
    }

    private void OnToggleSearchFilter(object? sender, EventArgs e)
    {
      _helpTray.FilterToggledAsync(_treeItem);
    }

    /// <summary>
    /// A failure to open the URL is logged, not thrown.
    /// </summary>
    private void OnOpenUrl(object? sender, EventArgs e)
    {
      try
      {
        Utilities.OpenUrl(_uri!.ToString());
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening url: {_uri} | {ex}");
      }
    }
  }

  #endregion


  private static readonly string s_toggleSearchFilterTooltip = Localization.LocalizeString("Toggle Filter", 755);
  private static readonly string s_enableSearchFilterTooltip = Localization.LocalizeString("Enable Filter", 756);
  private static readonly string s_disableSearchFilterTooltip = Localization.LocalizeString("Disable Filter", 758);
  private static readonly string s_enableChildSearchFilterTooltip = Localization.LocalizeString("Filter all child items using active filter", 757);
  private static readonly string s_disableChildSearchFilterTooltip = Localization.LocalizeString("Show all available child items. No filtering", 619);
  private static readonly string s_openInBrowserMenuText = Localization.LocalizeString("Open Help In Browser", 620);

  private readonly ItemCell _dataCell;

  /// <summary>
  /// Stops a second RefreshAsync from starting while one is running; UpdateStyle checks it too.
  /// </summary>
  private bool _refreshing;
  /// <summary>
  /// Set by ToggleLegacyLibraries, which flips it and rebuilds the tree; RefreshAsync skips legacy
  /// libraries unless it is set.
  /// </summary>
  private bool _hasLegacyLibs;

  public bool HasLegacyLibraries => _hasLegacyLibs;

  public event HelpTrayTermChangedHandler? SearchCriteriaChanged;


  public HelpTray()
  {
    _dataCell = new ItemCell(FilterToggled);
  }

  /// <summary>
  /// Parent of all library items; it is cleared and refilled on each refresh, then set as the
  /// tree's DataStore.
  /// </summary>
  private readonly BrowserTreeItem _root = new("RhinoCode Help", UI.Theme.GetIconPath(IconKey.BrowserRoot));
  private readonly SearchBox _searchBox = new();
  private readonly ControlBoard _searchTextTray = new();
  /// <summary>
  /// Base criteria with the search term removed; TryGetCriteria adds the current search box text to
  /// it.
  /// </summary>
  private HelpTrayCriteria? _criteriaOptions;

  public void FocusSearchBox() => _searchBox.Focus();
  
  public void ShowError()
  {
    _searchBox.SearchTermStatus = Result.Fail(string.Empty);
  }

  public Task ToggleLegacyLibraries()
  {
    _hasLegacyLibs = !_hasLegacyLibs;
    return RefreshAsync();
  }

  /// <summary>
  /// HelpTreeLibraryItem matches the first case because it derives from HelpTreePathItem.
  /// </summary>
  public EditorLibrary? GetSelectedLibrary()
  {
    return m_treeControl.SelectedItem switch
    {
      HelpTreePathItem pathItem => pathItem.Library,
      HelpTreeEntryItem entryItem => entryItem.Library,
      _ => null
    };
  }

  public EditorLibraryCard? GetSelectedCard()
  {
    return m_treeControl.SelectedItem switch
    {
      HelpTreePathItem pathItem => pathItem.Path.Card,
      HelpTreeEntryItem entryItem => entryItem.Code.Card,
      _ => null
    };
  }


  #region State and Theme

  StateScope IStatedControl.StateScope { get; } = BuildStateWatch().Watch();

  /// <summary>
  /// Sets the criteria options and the search text before Search, because Search builds its filter
  /// from both.
  /// </summary>
  public void UpdateState(RCE rce)
  {
    var change = rce.ActiveState;

    if (change.CurrentChange.HelpSearchCriteriaChanged)
    {
      SetCriteriaOptions(change.ActiveHelpSearchCriteria);
      SetInputBoxContents(change.ActiveHelpSearchCriteria);
      Search();
    }
  }

  /// <summary>
  /// The tree is rebuilt so icons follow the new theme, but only once the panel has been shown and
  /// when no refresh is already running.
  /// </summary>
  public override void UpdateStyle(RCE rce)
  {
    base.UpdateStyle(rce);

    _dataCell.ItemTheme = new ItemTheme();
    _searchTextTray.UpdateTheme();

    MatchTrayColors();

    if (!m_hasBeenShown || _refreshing)
    {
      return;
    }

    RefreshAsync();
  }

  #endregion

  #region Eto Control Events

  protected override void OnShown(EventArgs e)
  {
    base.OnShown(e);
    MatchTrayColors();
  }
  /// <summary>
  /// Gives the right tray the same background as the search field for its enabled state.
  /// </summary>
  private void MatchTrayColors()
  {
    var searchRO = _searchBox.Enabled;
    var theme = ThemeRegistry.ActiveTheme;
    _searchTextTray.RightTray.BackgroundColor = searchRO ? theme.ActiveEntryFieldColor : theme.EntryFieldColor;
  }

  #endregion

  /// <summary>
  /// Returns Ok at once if a refresh is running. Python 2 libraries are added first, then each
  /// platform's libraries are loaded off the UI thread. A failing platform is logged and the loop
  /// moves on, and legacy libraries are skipped unless HasLegacyLibraries is set.
  /// </summary>
  protected override async Task<Result> RefreshAsync()
  {
    if (_refreshing)
    {
      return Result.Ok;
    }

    m_treeControl.Enabled = false;
    _refreshing = true; // Lock refreshing event

    BeginRefresh();

    _root.Children.Clear();

    await RefreshPythonLibrariesAsync();

    foreach (var platform in RhinoCode.Platforms)
    {
      try
      {
        // Load platform in background thread
        var libraries = await Task.Run(() => platform.GetEditorLibraries().ToArray());

        foreach (var lib in libraries)
        {
          if (!lib.IsLegacy || HasLegacyLibraries)
          {
            _root.Children.Add(new HelpTreeLibraryItem(lib));
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error creating platform {platform.Id} help | {e}");
      }
    }

    m_treeControl.DataStore = _root;

    EndRefresh();

    _refreshing = false; // Unlock refreshing event
    m_treeControl.Enabled = true;

    return Result.Ok;
  }

  /// <summary>
  /// If Python 2 is ready, adds up to four libraries in a fixed order. If it exists but is not
  /// ready, waits for its status to change; if it is absent, waits for languages to load. Both
  /// handlers call RefreshAsync later.
  /// </summary>
  private async Task RefreshPythonLibrariesAsync()
  {
    var python2 = RhinoCode.Languages.QueryLatest(LanguageSpec.Python2);

    if (python2 is not null)
    {
      if (python2.Status.IsReady)
      {
        // An exception here skips the remaining Python libraries, but those already added stay.
        try
        {
          var pyLib = await Task.Run(python2.Support.GetLibrary);
          if (pyLib is not null)
          {
            _root.Children.Add(new HelpTreeLibraryItem(pyLib));
          }

          var rsLib = await Task.Run(() => python2.Support.GetLibrary("rhinoscript"));
          if (rsLib is not null)
          {
            _root.Children.Add(new HelpTreeLibraryItem("rhinoscriptsyntax", rsLib));
          }

          var scLib = await Task.Run(() => python2.Support.GetLibrary("scriptcontext"));
          if (scLib is not null)
          {
            _root.Children.Add(new HelpTreeLibraryItem(scLib));
          }

          var rcLib = await Task.Run(() => python2.Support.GetLibrary("rhinocompat"));
          if (rcLib is not null)
          {
            _root.Children.Add(new HelpTreeLibraryItem(rcLib));
          }
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error creating python 2 help | {e}");
        }
      }
      else
      {
        python2.Status.StatusChanged += OnPython2StatusChanged;
      }
    }
    else
    {
      RhinoCode.Languages.AwaitingLoaded += OnAwaitingLanguageLoaded;
    }
  }

  /// <summary>
  /// For path items, useParentAnyFilter true makes a child inherit its parent's last filter even
  /// when it is Any, while root-level items use the search criteria.
  /// </summary>
  protected override async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, ILibraryFilter? filter)
  {
    if (treeitem is HelpTreePathItem pathItem)
    {
      if (TryGetFilter(pathItem, true, out var eFilter))
      {
        await ExpandItemAsync(pathItem, eFilter!);
      }
    }

    return await base.ExpandItemAsync(treeitem, filter);
  }

  private Task<Result> ExpandItemAsync(HelpTreePathItem pathItem)
  {
    pathItem.ShowExpandMessage();
    return ExpandPathItemAsync(pathItem, EditorLibraryFilter.Any);
  }

  private Task<Result> ExpandItemAsync(HelpTreePathItem pathItem, EditorLibraryFilter filter)
  {
    pathItem.ShowExpandMessage(filter);
    return ExpandPathItemAsync(pathItem, filter);
  }

  /// <summary>
  /// Brackets the expansion in BeginRefresh and EndRefresh and returns Ok once ExpandAsync
  /// completes.
  /// </summary>
  private async Task<Result> ExpandPathItemAsync(HelpTreePathItem pathItem, EditorLibraryFilter filter)
  {
    BeginRefresh();

    await pathItem.ExpandAsync(filter);

    EndRefresh();
    return Result.Ok;
  }

  /// <summary>
  /// Returns Ok without doing any work; path items are expanded through the HelpTreePathItem
  /// overloads above.
  /// </summary>
  protected override Task<Result> ExpandPathItemAsync(LibraryPathItem item)
  {
    return Task.FromResult(Result.Ok);
  }

  protected override Task<Result> ExpandPathItemAsync(LibraryPathItem item, ILibraryFilter filter)
  {
    return Task.FromResult(Result.Ok);
  }

  protected override Task<Result> ReduceItemAsync(ITreeGridItem? treeitem)
  {
    if (treeitem is HelpTreePathItem pathItem)
    {
      pathItem.Reduce();
    }

    return base.ReduceItemAsync(treeitem);
  }

  /// <summary>
  /// Always returns true: invalid criteria fall back to the unfiltered Any filter.
  /// </summary>
  protected override bool TryGetLibraryFilter(out ILibraryFilter filter)
  {
    if (TryGetCriteria(out var criteria))
    {
      filter = criteria.ToEditorLibraryFilter();
    }
    else
    {
      filter = EditorLibraryFilter.Any;
    }

    return true;
  }

  /// <summary>
  /// Only path and entry items get a menu.
  /// </summary>
  protected override void OnItemContextMenu(BrowserTreeItem item)
  {
    base.OnItemContextMenu(item);

    switch (item)
    {
      default:
        return;
      case HelpTreePathItem pathItem:
        var m1 = new HelpMenu(this, pathItem);
        m1.Show();
        return;
      case HelpTreeEntryItem entryItem:
        var m2 = new HelpMenu(this, entryItem);
        m2.Show();
        return;
    }
  }

  /// <summary>
  /// Re-expands only the top-level items that are expanded, using the current filter, and reloads
  /// each one that succeeds. prevExpanded is a lazy query, so it is evaluated when each loop runs.
  /// </summary>
  private async Task Search()
  {
    var prevExpanded = from pi in _root.Children.OfType<HelpTreePathItem>()
      where pi.Expanded
      select pi;

    if (TryGetLibraryFilter(out var filter))
    {
      var eFilter = (EditorLibraryFilter)filter;

      foreach (var pathItem in prevExpanded)
      {
        if ((await ExpandItemAsync(pathItem, eFilter)).Success)
        {
          m_treeControl.ReloadItem(pathItem);
        }
      }
    }
    else
    {
      foreach (var pathItem in prevExpanded)
      {
        if ((await ExpandItemAsync(pathItem)).Success)
        {
          m_treeControl.ReloadItem(pathItem);
        }
      }
    }
  }

  /// <summary>
  /// Toggles the filter. An unfiltered item takes its parent's non-Any filter, or the search
  /// criteria if the parent is unfiltered; a filtered item goes back to Any. Example: LastFilter
  /// Any, parent Any and valid search text give the search filter.
  /// </summary>
  private async Task FilterToggledAsync(BrowserTreeItem item)
  {
    if (item is not HelpTreePathItem pitem)
    {
      return;
    }

    var filter = pitem.LastFilter == EditorLibraryFilter.Any && TryGetFilter(pitem, false, out var f)
      ? f!
      : EditorLibraryFilter.Any;

    if ((await ExpandItemAsync(pitem, filter)).Success)
    {
      m_treeControl.ReloadItem(pitem);
    }
  }

  /// <summary>
  /// Runs on every keystroke and only marks the search box status as valid or invalid.
  /// </summary>
  private void OnSearchTermChangedVerify(object? sender, EventArgs e)
  {
    _searchBox.SearchTermStatus = TryGetCriteria(out _) ? Result.Ok : Result.Fail(string.Empty);
  }

  /// <summary>
  /// Raises SearchCriteriaChanged only when the text gives valid criteria; an exception from a
  /// handler is logged.
  /// </summary>
  private void OnSearchTermChanged(object? sender, EventArgs e)
  {
    try
    {
      if (TryGetCriteria(out var criteria))
      {
        SearchCriteriaChanged?.Invoke(criteria);
      }
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error updating help search criteria | {ex}");
    }
  }

  /// <summary>
  /// Detaches the handler and turns off AllowTextChanged while setting the text, so this change
  /// does not raise SearchCriteriaChanged again.
  /// </summary>
  private void SetInputBoxContents(HelpTrayCriteria criteria)
  {
    _searchBox.TextChanged -= OnSearchTermChanged;

    _searchBox.AllowTextChanged = false;
    _searchBox.SearchTermStatus = Result.Ok;
    _searchBox.Text = criteria.SearchTerm;
    _searchBox.AllowTextChanged = true;

    _searchBox.TextChanged += OnSearchTermChanged;
  }

  /// <summary>
  /// Keeps the previous options when TryWithNoSearch fails.
  /// </summary>
  private void SetCriteriaOptions(HelpTrayCriteria criteria)
  {
    if (criteria.TryWithNoSearch(out var noSearch))
    {
      _criteriaOptions = noSearch;
    }
  }

  /// <summary>
  /// With a parent path item, returns the parent's last filter. With useParentAnyFilter false and a
  /// parent at Any, uses the search criteria instead and fails if they are invalid. A root-level
  /// item uses the search criteria or fails.
  /// </summary>
  private bool TryGetFilter(HelpTreePathItem path, bool useParentAnyFilter, out EditorLibraryFilter? filter)
  {
    filter = null;

    if (path.Parent is HelpTreePathItem parent)
    {
      filter = parent.LastFilter;

      if (!useParentAnyFilter && EditorLibraryFilter.Any == filter)
      {
        if (TryGetCriteria(out var criteria))
        {
          filter = criteria.ToEditorLibraryFilter();
          return true;
        }
        else
        {
          return false;
        }
      }

      return true;
    }
    else
    {
      if (TryGetCriteria(out var criteria))
      {
        filter = criteria.ToEditorLibraryFilter();
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Requires _criteriaOptions to have been set by SetCriteriaOptions.
  /// </summary>
  private bool TryGetCriteria(out HelpTrayCriteria criteria)
  {
    return _criteriaOptions!.TryWithSearch(_searchBox.Text, out criteria);
  }

  /// <summary>
  /// Adapts the async toggle to the Action the item cell expects, without awaiting it.
  /// </summary>
  private void FilterToggled(BrowserTreeItem item)
  {
    FilterToggledAsync(item);
  }

  /// <summary>
  /// Once Python 2 loads and is ready, unsubscribes and queues a refresh on the UI thread;
  /// otherwise waits for its status to change.
  /// </summary>
  private void OnAwaitingLanguageLoaded(ILanguage awaiting)
  {
    if (LanguageSpec.Python2.Matches(awaiting.Id))
    {
      var python = awaiting;

      if (python.Status.IsReady)
      {
        RhinoCode.Languages.AwaitingLoaded -= OnAwaitingLanguageLoaded;
        Application.Instance.AsyncInvoke(async () => await RefreshAsync());
      }
      else
      {
        python.Status.StatusChanged += OnPython2StatusChanged;
      }
    }
  }

  /// <summary>
  /// Unsubscribes after the first ready status, so this path triggers a single refresh.
  /// </summary>
  private void OnPython2StatusChanged(ILanguage python2, ProgressChangedEventArgs args)
  {
    if (python2.Status.IsReady)
    {
      python2.Status.StatusChanged -= OnPython2StatusChanged;
      Application.Instance.AsyncInvoke(async () => await RefreshAsync());
    }
  }

  /// <summary>
  /// Platforms added before the first show are picked up by the first refresh, so only refreshes
  /// once the panel has been shown.
  /// </summary>
  private void OnPlatformRegistered(IPlatform item)
  {
    if (m_hasBeenShown)
    {
      RefreshAsync();
    }
  }

  #region Dispose

  /// <summary>
  /// Detaches from the RhinoCode language and platform events so they stop calling into a disposed
  /// panel.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      _searchBox.TextChangedNoDelay -= OnSearchTermChangedVerify;
      _searchBox.TextChanged -= OnSearchTermChanged;
      RhinoCode.Languages.AwaitingLoaded -= OnAwaitingLanguageLoaded;
      RhinoCode.Platforms.Registered -= OnPlatformRegistered;
    }

    base.Dispose(disposing);
  }

  #endregion
}
