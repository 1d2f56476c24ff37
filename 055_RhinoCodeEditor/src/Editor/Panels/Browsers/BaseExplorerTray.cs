/*
 * Shows a library's folders and code entries as a tree. Each entry is filtered by the browser
 * filters, the editor's language, and an optional search box. Exploring a directory or library
 * stops events on the old library and enables them on the new one. It then shows the tree, and
 * RefreshAsync rebuilds the root, expands it and restores the earlier expanded folders. Expanding
 * a folder traverses its shelf and adds filtered folders first, then filtered codes, each code
 * loading its source in the background to choose its icon. The three mouse handlers share the
 * grabbed item and position, so a press on a code entry followed by enough movement starts one
 * drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  /// <summary>
  /// The five generic command types supply the header buttons, and the open command also runs on
  /// double-click and tags drag data. The change-directory command is optional.
  /// </summary>
  internal abstract class BaseExplorerTray<TChange, TOpen, TAdd, TRename, TRemove> : BaseBrowserPanelWithLibrary, IOptionsControl, IStatedControl
    where TChange : BaseCommand
    where TOpen : BaseCommand
    where TAdd : BaseCommand
    where TRename : BaseCommand
    where TRemove : BaseCommand
  {
    /// <summary>
    /// Minimum pointer travel, in the tree's coordinate units, before a press on a code entry
    /// becomes a drag. Shorter moves still act as an ordinary click.
    /// </summary>
    const int GRAB_OFFSET = 6;
    protected readonly TChange m_changeDirCommand;
    protected readonly TOpen m_openItemCommand;
    protected readonly TAdd m_addItemCmd;
    protected readonly TRename m_renameItemCommand;
    protected readonly TRemove m_removeItemCommand;

    /// <summary>
    /// The header shows tray 1 or tray 2 depending on IsReadOnly. The full tray holds add, rename
    /// and remove, while the read-only tray holds only the change-directory button, if there is
    /// one.
    /// </summary>
    protected readonly ControlBoardTray m_fullTray;
    protected readonly ControlBoardTray m_readOnlyTray;

    protected bool m_showSearch;

    protected readonly LibraryCell m_dataCell;
    protected readonly Control m_emptyTray;
    protected LibraryEventFilter? m_eventFilter;
    /// <summary>
    /// Set by a primary press on a code entry, and cleared on release or after one drag attempt.
    /// </summary>
    ExplorerCodeItem _grabbedItem;
    PointF? _grabbedPosition;

    /// <summary>
    /// Whitespace-only text counts as no search term.
    /// </summary>
    public bool HasSearchTerm => !string.IsNullOrWhiteSpace(m_searchBox.Text);

    public bool IsStorageSiteMutableLibrary => m_library is IStorageSiteMutableLibrary;

    protected BaseExplorerTray(
      RCE rce,
      string header,
      TOpen openItemCmd, TAdd addItemCmd, TRename renameItemCmd, TRemove removeItemCmd,
      TChange changeDirCommand = default,
      bool showSearch = false)
    {
      m_showSearch = showSearch;
      m_changeDirCommand = changeDirCommand;

      m_addItemCmd = addItemCmd;
      m_renameItemCommand = renameItemCmd;
      m_removeItemCommand = removeItemCmd;
      m_openItemCommand = openItemCmd;

      m_fullTray = m_header.CreateRightTray();
      m_readOnlyTray = m_header.CreateRightTray();

      // Each tray gets its own button instance, because a control can have only one parent.
      if (m_changeDirCommand is not null)
      {
        m_fullTray.AddToTray(m_changeDirCommand.CreateButton(true), false);
        m_readOnlyTray.AddToTray(m_changeDirCommand.CreateButton(true), false);
      }

      m_fullTray.AddToTray(m_addItemCmd.CreateButton(true), false);
      m_fullTray.AddToTray(m_renameItemCommand.CreateButton(true), false);
      m_fullTray.AddToTray(m_removeItemCommand.CreateButton(true), false);

      // Without showSearch the search box is never placed in the layout, though its TextChanged
      // handler is still attached below.
      if (m_showSearch)
      {
        Padding padding = new Padding(0, 0, Theme.LayoutPadding, 0);
        m_searchTextTray.LeftTrayScaleWidth = true;
        m_searchTextTray.LeftTray.AddToTray(m_searchBox, true);
        m_searchTextTray.RightTray.Padding = padding;
        m_searchTextTray.RightTray.AddToTray(rce.ActiveCommands.Find<ExplorerClearSearchCommand>().CreateButton(true), false);
      }

      m_treeControl.MouseDoubleClick += OnTreeDoubleClick;
      m_treeControl.MouseDown += OnMouseDownOnTree;
      m_treeControl.MouseUp += OnMouseUpOnTree;
      m_treeControl.MouseMove += OnMouseMoveOnTree;

      // CreateCell is virtual and runs inside this constructor, so an override runs before the
      // derived class's constructor body. It must not depend on fields that body sets.
      m_dataCell = CreateCell();

      m_treeControl.Columns.Add(new GridColumn()
      {
        DataCell = m_dataCell,
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true,
      });


      // By default this is null, so until a library is set the container shows nothing unless a
      // subclass supplies a placeholder.
      m_emptyTray = CreateEmptyTray();

      // Starts in the no-library state; SetLibraryAsync switches to the tree.
      SwapContents(false);
      ShowExpanded = false;

      m_searchBox.TextChanged += OnSearchTermChanged;

      Title = header;

      OnLibrarySet();
    }


    protected virtual BaseBrowserPanelWithLibrary.LibraryCell CreateCell()
    {
      return new ExplorerItemCell();
    }

    protected virtual Control CreateEmptyTray() => default;

    /// <summary>
    /// With the tree and search both enabled, the search row is stacked above the tree in a fresh
    /// layout on every call. Otherwise the container holds either the tree alone or the empty
    /// placeholder.
    /// </summary>
    void SwapContents(bool showTree)
    {
      if (showTree && m_showSearch)
      {
        m_container.Content = new TableLayout()
        {
          Rows =
          {
            m_searchTextTray,
            m_treeControl,
          },
        };
      }
      else
      {
        m_container.Content = showTree ? m_treeControl : m_emptyTray;
      }
    }

    public void FocusSearchBox() { m_searchBox.Focus(); }

    /// <summary>
    /// Filters are reread first so that the refresh applies them. The refresh task is started but
    /// not awaited.
    /// </summary>
    public virtual void UpdateOptions(RCE rce)
    {
      UpdateFilters(rce.ActiveOptions.BrowserFilters);

      RefreshAsync();
    }

    /// <summary>
    /// The panel stays enabled only in the four listed states; any other state disables it and,
    /// through SetInputBoxStates, the search box.
    /// </summary>
    public virtual void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var change = state.CurrentChange;
      var s = state.CurrentState;

      switch (s)
      {
        case EditorState.CodeClosed:
        case EditorState.CodeOpen:
        case EditorState.CodeFinished:
        case EditorState.CodeChanged:
          Enabled = true;
          break;
        default:
          Enabled = false;
          break;
      }

      SetInputBoxStates();

      // Updates the language used by FilterCodes, and refreshes only when a library is present.
      if (change.LanguageSpecChanged)
      {
        m_langSpecFilter = state.LanguageSpec;
        if (HasLibrary)
        {
          RefreshAsync();
        }
      }
    }

    /// <summary>
    /// Starts as Any and is replaced each time the editor reports a language change.
    /// </summary>
    protected LanguageSpec m_langSpecFilter = LanguageSpec.Any;
    /// <summary>
    /// Holds the search options without a term; TryGetCriteria adds the current box text to them.
    /// </summary>
    protected LibraryAspectSearchCriteria m_criteriaOptions = LibraryAspectSearchCriteria.None;

    protected abstract ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec);

    /// <summary>
    /// Takes the codes the library returns from GetCodes, keeps only Template instances, then runs
    /// them through FilterCodes (browser filters, language check, sort by title). It yields nothing
    /// when no library is set.
    /// </summary>
    public virtual IEnumerable<Template> QueryTemplates()
    {
      var allCodes = (m_library?.GetCodes()??Enumerable.Empty<ICode>()).OfType<Template>()
        ?? Enumerable.Empty<Template>();

      var filteredCodes = FilterCodes(allCodes)
        .OfType<Template>();

      return filteredCodes;
    }

    /// <summary>
    /// Disables the tree before the base refresh, so the search box is disabled too while items are
    /// rebuilt.
    /// </summary>
    protected override void BeginRefresh()
    {
      m_treeControl.Enabled = false;
      SetInputBoxStates();

      base.BeginRefresh();
    }

    /// <summary>
    /// The base runs first; the tree and search box are re-enabled afterwards.
    /// </summary>
    protected override void EndRefresh()
    {

      base.EndRefresh();

      m_treeControl.Enabled = true;
      SetInputBoxStates();

    }

    protected override bool TryGetLibraryFilter(out ILibraryFilter filter)
    {
      filter = default;

      // Criteria equal to Any would not narrow anything, so no filter is produced and the
      // unfiltered traversal is used.
      if (TryGetCriteria(out var criteria) && criteria != LibraryAspectSearchCriteria.Any)
      {
        filter = new SearchCriteriaLibraryFilter(criteria);
        return true;
      }

      return false;
    }

    protected override async Task<Result> RefreshAsync()
    {
      var res = Result.Ok;
      if (m_library is not null)
      {
        m_treeControl.Enabled = false;

        BeginRefresh();

        // Expand states are captured from the old root before it is replaced, so folders the user
        // had open stay open after the refresh.
        var expandStates = m_root?.GetExpandStates();
        m_root = new ExplorerRootItem(m_library);

        if (TryGetLibraryFilter(out var filter))
        {
          // The tree's DataStore is assigned only when expansion succeeds; on failure the tree
          // keeps displaying its previous data store.
          res = await ExpandItemAsync(m_root, filter);
          if(res.Success)
          {
            await SetExpandStatesAsync(expandStates, m_root, filter);
            m_treeControl.DataStore = m_root;
          }
        }
        else
        {
          res = await ExpandItemAsync(m_root);
          if (res.Success)
          {
            await SetExpandStatesAsync(expandStates, m_root);
            m_treeControl.DataStore = m_root;
          }
        }

        EndRefresh();

        m_treeControl.Enabled = true;
      }
      else
      {
        ClearTree();
      }

      return res;
    }

    /// <summary>
    /// Exceptions thrown by Traverse are logged and returned as a failed Result instead of
    /// propagating. Faults after ExpandShelfAsync's first await surface through the returned task
    /// instead.
    /// </summary>
    protected override Task<Result> ExpandPathItemAsync(LibraryPathItem item)
    {
      try
      {
        var shelf = m_library.Traverse(item.Path);
        return ExpandShelfAsync(item, shelf);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error refreshing library item: {item} | {ex}");
        return Task.FromResult(Result.Fail(ex.Message, ex));
      }
    }

    protected override Task<Result> ExpandPathItemAsync(LibraryPathItem item, ILibraryFilter filter)
    {
      try
      {
        var shelf = m_library.Traverse(item.Path, filter);
        return ExpandShelfAsync(item, shelf);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error refreshing library item: {item} | {ex}");
        return Task.FromResult(Result.Fail(ex.Message, ex));
      }
    }

    /// <summary>
    /// Replaces the item's children: folders first, ordered by URI endpoint, then codes, ordered by
    /// title. Each code's language load is awaited one after another, so the time grows with the
    /// number of codes in the folder.
    /// </summary>
    private async Task<Result> ExpandShelfAsync(LibraryPathItem item, ILibraryShelf shelf)
    {
      item.Children.Clear();
      foreach (var path in FilterPaths(shelf.GetPaths()))
      {
        var sourceItem = new ExplorerPathItem(m_library, path);
        item.Children.Add(sourceItem);
      }

      foreach (var code in FilterCodes(shelf.GetCodes()))
      {
        var codeItem = new ExplorerCodeItem(code);
        await codeItem.UpdateLanguageSpecAsync();
        item.Children.Add(codeItem);
      }

      return Result.Ok;
    }

    protected override void OnLibrarySet()
    {
      base.OnLibrarySet();
      m_header.SetRightTray(IsReadOnly ? 2 : 1);
    }


    /// <summary>
    /// Consults filters in order, and the first Exclude or Include decides. If every filter returns
    /// Default, the path is kept. For example, [Default, Exclude, Include] excludes it. Excluded
    /// paths become default and are dropped by OfType when that default is null.
    /// </summary>
    protected virtual IEnumerable<TPath> FilterPaths<TPath>(IEnumerable<TPath> paths) where TPath : ILibraryPath
    {
      //apply filters to paths.
      var filteredPaths = paths.Select(p =>
      {
        foreach (var filter in m_filters)
        {
          var action = filter.InspectPath(p);

          switch (action)
          {
            case BrowserFilterAction.Exclude:
              return default;
            case BrowserFilterAction.Include:
              return p;
            case BrowserFilterAction.Default:
            default:
              break;
          }
        }

        return p;
      });
      //return sorted.
      return filteredPaths.OfType<TPath>().OrderBy(p => p, new LibraryPathSorterByUriEndpoint());
    }

    /// <summary>
    /// Uses the same first-decisive-filter rule as FilterPaths. An explicit Include skips the
    /// language check below.
    /// </summary>
    protected virtual IEnumerable<TCode> FilterCodes<TCode>(IEnumerable<TCode> codes) where TCode : ICode
    {
      //apply filters to code.
      var filteredCodes = codes.Select(c =>
      {
        foreach (var filter in m_filters)
        {
          var action = filter.InspectCode(c);

          switch (action)
          {
            case BrowserFilterAction.Exclude:
              return default;
            case BrowserFilterAction.Include:
              return c;
            case BrowserFilterAction.Default:
            default:
              break;
          }
        }


        // A code with no specific language is kept only when it has a URI and a project server
        // handles that URI.
        if (c.LanguageSpec == LanguageSpec.Any)
        {
          var uri = c.Uri;
          if (uri is null) return default;

          if (RhinoCode.ProjectServers.HasServerFor(uri))
          {
            return c;
          }

          return default;
        }

        // Any other code must match the language taken from the editor state.
        if (m_langSpecFilter.Matches(c.LanguageSpec))
        {
          return c;
        }

        return default;
      });

      // returns sorted.
      return filteredCodes.OfType<TCode>().OrderBy(c => c.Title);
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);

      // A new item theme is created on every style update, so cells pick up the active theme.
      m_dataCell.ItemTheme = new ExplorerItemTheme();
      m_searchTextTray.UpdateTheme();

      MatchTrayColors();
    }

    /// <summary>
    /// Gives the search row's right tray the same entry-field colour as the box, active or
    /// inactive, so the two read as one field.
    /// </summary>
    void MatchTrayColors()
    {
      var enabled = m_searchBox.Enabled;
      var theme = ThemeRegistry.ActiveTheme;

      m_searchTextTray.RightTray.BackgroundColor =
        enabled ? theme.ActiveEntryFieldColor : theme.EntryFieldColor;
    }

    void OnMouseDownOnTree(object sender, MouseEventArgs args)
    {
      _grabbedPosition = default;
      _grabbedItem = null;

      // Only a primary press on a code entry arms a drag; presses on folders or empty space leave
      // it cleared.
      if (args.Buttons == MouseButtons.Primary)
      {
        var item = m_treeControl.GetCellAt(args.Location).Item;
        if (item is ExplorerCodeItem ci)
        {
          _grabbedPosition = args.Location;
          _grabbedItem = ci;
        }
      }
    }

    void OnMouseUpOnTree(object sender, MouseEventArgs e)
    {
      _grabbedPosition = default;
      _grabbedItem = null;
    }

    void OnMouseMoveOnTree(object sender, MouseEventArgs args)
    {
      base.OnMouseMove(args);
      // Relative item URIs are resolved against the library base, so the tooltip always shows an
      // absolute location.
      if (m_treeControl.GetCellAt(args.Location).Item is BrowserTreeItem bti)
      {
        if (bti.Uri is not null)
        {
          if (bti.Uri.IsAbsoluteUri)
          {
            SetTooltip(bti.Uri);
          }
          else
          {
            SetTooltip(new Uri(m_library.Base, bti.Uri));
          }
        }
      }
      // For example, a press at (10,10) followed by a move to (13,14) is a distance of 5, below 6,
      // so there is no drag. A move to (14,15) is about 6.4, so a drag starts.
      if (_grabbedPosition is null || _grabbedPosition.Value.Distance(args.Location) < GRAB_OFFSET)
      {
        return;
      }
      var uri = _grabbedItem.Code.Uri;

      if (uri is not null)
      {
        // The drag carries the code's URI, with the open command's ID in the text slot.
        var data = new DataObject
        {
          Uris = [uri],
          Text = m_openItemCommand.ID,
        };

        m_treeControl.DoDragDrop(data, DragEffects.Move);
      }


      // Cleared whether or not a drag started, so one press produces at most one drag.
      _grabbedPosition = default;
      _grabbedItem = null;
    }

    /// <summary>
    /// Returns false when this library is already shown. Otherwise events move from the old library
    /// to the new one, and the selection and header tray are updated.
    /// </summary>
    public async Task<bool> ExploreAsync(ILibrary library = default)
    {
      if (HasLibrary && m_library == library) return false;

      DropLibrary(m_library);

      AdoptLibrary(library);

      await SetLibraryAsync(library);

      OnSelectionChanged();

      UpdateHeaderTray();

      return true;
    }

    protected async Task<bool> ExploreAsync(RCE rce, Uri directory)
    {
      #region BrowserTray

      // A null directory clears the panel back to its empty state and counts as a change.
      if (directory is null)
      {
        DropLibrary(m_library);
        ResetLibrary();

        OnSelectionChanged();

        UpdateHeaderTray();
        return true;
      }

      // Comparison uses the directory form of the URI, so re-exploring the current base does
      // nothing and returns false.
      if (HasLibrary && m_library.Base.Equals(directory.ToDirectoryUri())) return false;

      bool result = false;
      var site = RhinoCode.StorageSites.OfUri(directory).FirstOrDefault();
      // When no storage site claims the URI or the directory is missing, the current library stays
      // untouched and false is returned.
      if (site is not null && site.Exists(directory))
      {
        try
        {
          DropLibrary(m_library);

          var library = CreateLibrary(site, directory, LanguageSpec.Any);

          AdoptLibrary(library);

          await SetLibraryAsync(library);

          OnSelectionChanged();

          UpdateHeaderTray();

          result = true;
        }
        catch (Exception e)
        {
          // By this point the previous library's events may already be off.
          RhinoCode.Logger.Error($"Error listing templates directory entries | {e}");
          rce.NotifyError("Error exploring directory");
          return false;
        }
      }

      return result;

      #endregion
    }

    protected virtual void AdoptLibrary(ILibrary library)
    {
      if (library is null) return;

      // The event filter is assigned before events are enabled, so the first events are already
      // filtered.
      if (m_eventFilter is not null) library.EventsFilter = (LibraryEventFilter)m_eventFilter;
      library.Events = true;
    }

    protected virtual void DropLibrary(ILibrary library)
    {
      if (library is null) return;

      library.Events = false;
    }

    /// <summary>
    /// The tree is shown before the base sets the library, so the view is in place when items
    /// arrive.
    /// </summary>
    protected override Task SetLibraryAsync(ILibrary library)
    {
      SwapContents(true);
      return base.SetLibraryAsync(library);
    }

    protected override void ResetLibrary()
    {
      SwapContents(false);
      base.ResetLibrary();
    }

    protected void UpdateHeaderTray()
    {
      m_header.SetRightTray(IsReadOnly ? 2 : 1);
    }

    public event ExplorerTrayTermChangedHandler SearchCriteriaChanged;

    /// <summary>
    /// Raises SearchCriteriaChanged only when the current text can be combined into criteria.
    /// </summary>
    protected void OnSearchTermChanged(object sender, EventArgs e)
    {
      if (TryGetCriteria(out var criteria))
      {
        SearchCriteriaChanged?.Invoke(criteria);
      }
    }


    protected void SetInputBoxStates()
    {
      // Search is usable only while a library is loaded, the panel is enabled and the tree is not
      // refreshing.
      m_searchBox.Enabled = HasLibrary && Enabled && m_treeControl.Enabled;

      MatchTrayColors();
    }

    /// <summary>
    /// The handler is detached and text changes are blocked while the text is set in code. This
    /// stops a programmatic update from echoing back as SearchCriteriaChanged. They are restored in
    /// reverse order.
    /// </summary>
    protected void SetInputBoxContents(LibraryAspectSearchCriteria criteria)
    {
      m_searchBox.TextChanged -= OnSearchTermChanged;
      m_searchBox.AllowTextChanged = false;
      m_searchBox.SearchTermStatus = Result.Ok;
      m_searchBox.Text = criteria.SearchTerm;
      m_searchBox.AllowTextChanged = true;
      m_searchBox.TextChanged += OnSearchTermChanged;
    }

    protected void SetCriteriaOptions(LibraryAspectSearchCriteria criteria)
    {
      // If the options cannot be stripped of their term, the previous options are kept.
      if (criteria.TryWithNoSearchTerm(out var opts))
      {
        m_criteriaOptions = opts;
      }
    }

    protected bool TryGetCriteria(out LibraryAspectSearchCriteria criteria)
    {
      return m_criteriaOptions.TryWithSearchTerm(m_searchBox.Text, out criteria);
    }

    protected void OnTreeDoubleClick(object sender, MouseEventArgs e)
    {
      // Runs the open command wherever the double-click lands; the command decides what, if
      // anything, to open.
      m_openItemCommand.Execute();
    }


    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      UpdateHeaderTray();
      MatchTrayColors();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaches every handler the constructor attached.
        m_searchBox.TextChanged -= OnSearchTermChanged;
        m_treeControl.MouseDoubleClick -= OnTreeDoubleClick;
        m_treeControl.MouseDown -= OnMouseDownOnTree;
        m_treeControl.MouseUp -= OnMouseUpOnTree;
        m_treeControl.MouseMove -= OnMouseMoveOnTree;
      }

      base.Dispose(disposing);
    }


    public virtual StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ExplorerSearchCriteriaChanged | StateScope.LanguageSpecChanged;

    public virtual OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;

    /// <summary>
    /// Field initializers run before any constructor body, so both controls exist when the
    /// constructor lays out the search row.
    /// </summary>
    protected readonly SearchBox m_searchBox = new(500) { ShowBorder = false, PlaceholderText = Localization.LocalizeString("Filter", 754) };
    protected readonly ControlBoard m_searchTextTray = new ControlBoard() { BorderTop = 0, BorderBottom = 1, PaddingBottom = 1, DisplayPointerCursor = false, Height = Theme.HeaderHeight };

    protected class ExplorerItemTheme : LibraryItemTheme
    {
    }


    protected class ExplorerItemDrawable : LibraryItemDrawable<BrowserTreeItem, ExplorerItemTheme>
    {
    }


    protected class ExplorerItemCell : LibraryItemCell<ExplorerItemDrawable, BrowserTreeItem, ExplorerItemTheme>
    {
      protected override ExplorerItemDrawable CreateDrawable() => new ExplorerItemDrawable();
    }


    protected sealed class ExplorerRootItem : LibraryRootItem
    {
      public ExplorerRootItem(ILibrary library) : base(library)
      {
      }
    }

    protected sealed class ExplorerPathItem : LibraryPathItem
    {
      /// <summary>
      /// A folder that is a file-system directory containing a .git subfolder gets the Git icon, if
      /// the theme has one. Otherwise the theme's icon for the path is used. If neither exists, the
      /// image set by the base is kept.
      /// </summary>
      public ExplorerPathItem(ILibrary library, ILibraryPath path) : base(path)
      {
        if (IsGitRepo(library, path) && ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.git", out var icon))
        {
          Image = icon;
        }
        else if (ThemeRegistry.ActiveTheme.TryGetIcon(path, out var folderIcon))
        {
          Image = folderIcon;
        }

        // The cell reads the image at index 0 and the title at index 1.
        Values = new object[] { Image, Title };
      }

      static bool IsGitRepo(ILibrary library, ILibraryPath path)
      {
        var uri = path.ToAbsolute(library);
        return uri.IsFile && System.IO.Directory.Exists(System.IO.Path.Combine(uri.ToPath(), ".git"));
      }
    }

    protected sealed class ExplorerCodeItem : LibraryScriptItem
    {
      /// <summary>
      /// Starts with the generic script icon; UpdateLanguageSpecAsync can refine it later.
      /// </summary>
      public ExplorerCodeItem(ICode code) : base(code)
      {
        Image = GetScriptImage();
        Values = new object[] { Image, Title };
      }

      public async Task UpdateLanguageSpecAsync()
      {
        // Only storage entries are refined. Index 0 of Values is replaced in place so the cell
        // shows the new icon.
        if (Code is StorageEntry entry)
        {
          // This is an expensive loading operation, so we do it in the background to keep the UI responsive
          var source = await Task.Run(() => new SourceCode(entry.Uri));
          Image = GetScriptImage(source);
          Values[0] = Image;
        }
      }
    }


  }


  /// <summary>
  /// The constructor rejects successful results, so every instance carries a failure.
  /// </summary>
  internal sealed class ExpandErrorArgs : EventArgs
  {
    public Result Result { get; }

    public ExpandErrorArgs(Result result)
    {
      if (result.Success) throw new ArgumentException("result must be a failure");
      Result = result;
    }
  }

}
