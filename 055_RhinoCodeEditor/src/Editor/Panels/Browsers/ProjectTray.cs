/*
 * Shows the active project of the current editor tab as a tree and keeps that tree in step with
 * project, option and theme changes. When UpdateState sees a new active project, it turns off
 * events on the old project, turns them on for the new one and hands it to the base class as the
 * library. RefreshAsync then builds a fresh ProjectRootItem: project paths and codes come first,
 * and a "Libraries" group and a "Shared" resources group are appended after them. Library nodes
 * expand through ExpandLibraryAsync. The mouse handlers share _grabbedItem and _grabbedPosition so
 * that dragging a code item starts a link drag of its URI, and context menus are chosen by the
 * type of the clicked node.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Extensions;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Metadata;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.UI;

#pragma warning disable CA1822
namespace RhinoCodeEditor.Editor.Panels.Browsers;

sealed class ProjectTray : BaseBrowserPanelWithLibrary, IOptionsControl, IStatedControl
{
  /// <summary>
  /// Editor context; its ActiveCommands are passed to the explorer menus for library nodes and
  /// library codes.
  /// </summary>
  private readonly RCE _rce;

  private readonly ProjectSaveCommand _saveCmd;
  private readonly ProjectOpenItemCommand _openItemCmd;
  private readonly ProjectAddItemCommand _addItemCmd;
  private readonly ProjectEditItemCommand _editItemCmd;
  private readonly ProjectRemoveItemCommand _removeItemCmd;
  private readonly ProjectAddLibraryCommand _addLibCmd;
  private readonly ProjectAddResourceCommand _addResCmd;
  private readonly ProjectRunItemCommand _runItemCmd;

  /// <summary>
  /// Cell renderer for the tree rows; UpdateStyle gives it a fresh ItemTheme so the error icon is
  /// read from the current theme again.
  /// </summary>
  private readonly ItemCell _dataCell;

  /// <summary>
  /// Distance in pixels the pointer must travel from the press point before a drag of a code item
  /// begins.
  /// </summary>
  private const int GRAB_OFFSET = 6;

  /// <summary>
  /// Code item under the primary-button press, kept until mouse up or until a drag starts.
  /// </summary>
  private ProjectCodeItem? _grabbedItem;
  /// <summary>
  /// Where that press happened, used to measure drag distance; null means no drag is pending.
  /// </summary>
  private PointF? _grabbedPosition;

  public bool HasSelectedLibrary => SelectedLibrary is not null;
  public bool HasSelectedLibraryCode => SelectedLibraryCode is not null;
  public bool HasSelectedResource => SelectedResource is not null;

  /// <summary>
  /// Resolves the library either from a selected library or library-path node, or from the parent
  /// of a selected library code; any other selection yields null.
  /// </summary>
  public ILanguageLibrary? SelectedLibrary
  {
    get
    {
      if (m_treeControl.SelectedItem is ProjectLibBase plbi) {
        return plbi.Library;
      }
      if (m_treeControl.SelectedItem is ProjectLibraryCodeItem libitem) {
        if (libitem.Parent is ProjectLibBase pbase) {
          return pbase.Library;
        }
      }
      return null;
    }
  }
  /// <summary>
  /// Non-null only when a library code node is selected and that node carries a code.
  /// </summary>
  public ICode? SelectedLibraryCode
  {
    get
    {
      if (m_treeControl.SelectedItem is ProjectLibraryCodeItem libitem) {
        if (libitem.Code is { } code) {
          return code;
        }
      }
      return null;
    }
  }
  public ProjectResource? SelectedResource
  {
    get
    {
      if (m_treeControl.SelectedItem is ProjectResourceItem resitem) {
        return resitem.Resource;
      }
      return null;
    }
  }

  private readonly ModifiedDot _modifiedDot;

  /// <summary>
  /// Re-runs the base library-change handling with the library already set, which rebuilds the tree
  /// for the same project.
  /// </summary>
  public void RefreshProject() => OnLibraryChanged(m_library);

  StateScope IStatedControl.StateScope => StateScope.Model;
  /// <summary>
  /// Runs on model state changes. When the active project changed, the old project is dropped and
  /// the current tab's project is adopted; if no editor tab or project is found, the panel is
  /// disabled and its library reset. The header and tree update happens in every case.
  /// </summary>
  void IStatedControl.UpdateState(RCE rce)
  {
    if (rce.ActiveState.CurrentChange.ActiveProjectChanged) {
      // Turns off events on the previously shown project before switching, so only the displayed
      // project raises them.
      _ = DropProject(m_library);
      var adopted = false;
      if (rce.GetModel() is IMainEditor tab) {
        if (tab.Projects.Current?.Project is { } project) {
          if (AdoptProject(project)) {
            Enabled = true;
            // Fire-and-forget: the state update does not wait for the tree to be rebuilt.
            _ = SetLibraryAsync(project);
            adopted = true;
          }
        }
      }
      if (!adopted) {
        Enabled = false;
        ResetLibrary();
      }
    }

    OnProjectChanged(rce);
  }
  /// <summary>
  /// Refreshes the tree and recomputes the modified marker from the current project's stored
  /// status.
  /// </summary>
  public void OnProjectChanged(RCE rce)
  {
    OnLibraryChanged(m_library);

    var isModified = false;
    if (rce.GetModel() is IMainEditor tab) {
      var current = tab.Projects.Current;
      if (current is not null) {
        // Relies on the ordering of ProjectStatus: any stored status ordered below Loaded counts
        // as modified and shows the dot.
        isModified = current.StoredStatus < ProjectStatus.Loaded;
      }
    }
    UpdateHeader(isModified);
  }

  OptionsScope IOptionsControl.OptionsScope => OptionsScope.Browsers;
  /// <summary>
  /// Applies new browser filters and then rebuilds the tree without awaiting it, so the new filters
  /// shape the rebuilt nodes.
  /// </summary>
  void IOptionsControl.UpdateOptions(RCE rce)
  {
    UpdateFilters(rce.ActiveOptions.BrowserFilters);
    _ = RefreshAsync();
  }

  public override void UpdateStyle(RCE rce)
  {
    base.UpdateStyle(rce);
    _dataCell.ItemTheme = new();
  }

  /// <summary>
  /// Rebuilds the whole tree for the current project and returns the expansion result; for a
  /// non-project library the tree is simply cleared and Ok is returned.
  /// </summary>
  protected override async Task<Result> RefreshAsync()
  {
    var res = Result.Ok;
    if (m_library is IProject project) {
      // The tree is disabled during the rebuild and re-enabled afterwards whether or not expansion
      // succeeded.
      m_treeControl.Enabled = false;
      BeginRefresh();
      // Expand states are captured from the old root before it is replaced, so nodes the user had
      // open are reopened on the new root.
      var expandStates = m_root?.GetExpandStates();
      m_root = new ProjectRootItem(project);
      if (TryGetLibraryFilter(out var filter)) {
        res = await ExpandProjectAsync(m_root, filter);
        if (res.Success) {
          await SetExpandStatesAsync(expandStates, m_root, filter);
          // The data store is swapped only after a successful expansion; on failure the new root
          // is never shown.
          m_treeControl.DataStore = m_root;
        }
      } else {
        res = await ExpandProjectAsync(m_root);
        if (res.Success) {
          await SetExpandStatesAsync(expandStates, m_root);
          m_treeControl.DataStore = m_root;
        }
      }
      EndRefresh();
      m_treeControl.Enabled = true;
    } else {
      ClearTree();
    }
    return res;
  }

  /// <summary>
  /// Expands the root through ExpandItemAsync, then appends the library and resource groups, so
  /// these two groups follow the paths and codes. Any exception is logged and returned as a failed
  /// Result instead of being thrown.
  /// </summary>
  private async Task<Result> ExpandProjectAsync(LibraryPathItem item)
  {
    try {
      var r = await ExpandItemAsync(item);
      if (r.Failure) {
        return r;
      }
      ExpandProjectItemAsync(item);
      return Result.Ok;

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project item: {item} | {ex}");
      return Result.Fail(ex.Message, ex);
    }
  }

  /// <summary>
  /// Same as the unfiltered overload, except the root is expanded with the given filter; the
  /// library and resource groups are added without it.
  /// </summary>
  private async Task<Result> ExpandProjectAsync(LibraryPathItem item, ILibraryFilter filter)
  {
    try {
      var r = await ExpandItemAsync(item, filter);
      if (r.Failure) {
        return r;
      }
      ExpandProjectItemAsync(item);
      return Result.Ok;

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project item: {item} | {ex}");
      return Result.Fail(ex.Message, ex);
    }
  }

  /// <summary>
  /// Builds one "Libraries" group holding a node per project library and one "Shared" group holding
  /// a node per resource, then adds both under the given item. Despite the name this runs
  /// synchronously.
  /// </summary>
  private void ExpandProjectItemAsync(LibraryPathItem item)
  {
    var project = (IProject)m_library;

    // Add libraries

    var libsItem = new ProjectLibrariesItem();
    foreach (var library in project.Libraries) {
      _ = libsItem.Children.Add(new ProjectLibraryItem(library));
    }

    // Add resources

    var resourcesItem = new ProjectResourcesItem();
    foreach (var resource in project.Resources) {
      _ = resourcesItem.Children.Add(new ProjectResourceItem(resource));
    }

    _ = item.Children.Add(libsItem);
    _ = item.Children.Add(resourcesItem);
  }

  /// <summary>
  /// Handles library nodes here and passes every other node to the base. A library item whose base
  /// location is missing fails without expanding, and a node is marked Expanded only when expansion
  /// succeeded.
  /// </summary>
  protected override async Task<Result> ExpandItemAsync(ITreeGridItem treeitem)
  {
    if (treeitem is ProjectLibBase plitem) {
      if (plitem is ProjectLibraryItem pli && pli.IsErrored) {
        return Result.Fail("Error expanding missing project library");
      }
      BeginRefresh();
      var res = await ExpandLibraryAsync(plitem);
      EndRefresh();
      if (res.Success) {
        plitem.Expanded = true;
      }
      return res;
    }
    return await base.ExpandItemAsync(treeitem);
  }

  protected override async Task<Result> ExpandItemAsync(ITreeGridItem treeitem, ILibraryFilter filter)
  {
    if (treeitem is ProjectLibBase plitem) {
      if (plitem is ProjectLibraryItem pli && pli.IsErrored) {
        return Result.Fail("Error expanding missing project library");
      }
      BeginRefresh();
      var res = await ExpandLibraryAsync(plitem, filter);
      EndRefresh();
      if (res.Success) {
        plitem.Expanded = true;
      }
      return res;
    }
    return await base.ExpandItemAsync(treeitem, filter);
  }

  /// <summary>
  /// Clears the item's children and fills them from the project shelf at the item's path: sub paths
  /// first, then codes, each passed through the browser filters.
  /// </summary>
  protected override async Task<Result> ExpandPathItemAsync(LibraryPathItem item)
  {
    var res = Result.Ok;
    _ = item.Children.Clear();
    try {
      // Traverse project shelf
      var project = (IProject)m_library;
      // Cast fails if the library is not a project; the exception is caught below and becomes a
      // failed Result.
      var shelf = project.Traverse(item.Path);

      // Add sub paths
      foreach (var path in FilterPaths(shelf.GetPaths()).Cast<ProjectPath>()) {
        var pi = new ProjectPathItem(path);
        // Only sub paths directly under the root are expanded at once; below the root, sub paths
        // are added unexpanded.
        if (item.Path.IsRoot) {
          _ = await ExpandItemAsync(pi);
        }
        _ = item.Children.Add(pi);
      }

      // Add codes
      foreach (var code in FilterCodes(shelf.GetCodes()).Cast<ProjectCode>()) {
        _ = item.Children.Add(new ProjectCodeItem(code));
      }

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");
      res = Result.Fail(ex.Message, ex);
    }
    return res;
  }

  /// <summary>
  /// Filtered twin of the method above: the shelf is traversed with the filter, and root sub paths
  /// are expanded with the same filter.
  /// </summary>
  protected override async Task<Result> ExpandPathItemAsync(LibraryPathItem item, ILibraryFilter filter)
  {
    var res = Result.Ok;
    _ = item.Children.Clear();
    try {
      // Traverse project shelf
      var project = (IProject)m_library;
      var shelf = project.Traverse(item.Path, filter);

      // Add sub paths
      foreach (var path in FilterPaths(shelf.GetPaths()).Cast<ProjectPath>()) {
        var pi = new ProjectPathItem(path);
        if (item.Path.IsRoot) {
          _ = await ExpandItemAsync(pi, filter);
        }
        _ = item.Children.Add(pi);
      }

      // Add codes
      foreach (var code in FilterCodes(shelf.GetCodes()).Cast<ProjectCode>()) {
        _ = item.Children.Add(new ProjectCodeItem(code));
      }

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");
      res = Result.Fail(ex.Message, ex);
    }
    return res;
  }

  /// <summary>
  /// Loads a library path and lists its contents under the node. A fast library that has not yet
  /// expanded this path is expanded first, with the panel disabled until the load finishes; the
  /// finally block re-enables the panel even if the load throws.
  /// </summary>
  private async Task<Result> ExpandLibraryAsync(ProjectLibBase item)
  {
    var res = Result.Ok;
    _ = item.Children.Clear();
    try {
      var library = item.Library;
      if (library is IFastLibrary fastLib) {
        if (!fastLib.IsExpanded(item.Path)) {
          // code and path checks are expensive on large libraries like grasshopper
          // when the filters trigger their loading.  Given this is a type refresh
          // its better responsiveness if the user waits a bit for load at the front
          // than trying to hide the load time behind the refresh.
          Enabled = false;
          try {
            await fastLib.Expand(item.Path);
          } finally {
            Enabled = true;
          }
        }
      }

      // Traverse project library path
      var shelf = library.Traverse(item.Path);

      // Despite its name this call is synchronous; it only adds child nodes from the shelf.
      ExpandLibraryShelfAsync(item, library, shelf);

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");
      res = Result.Fail(ex.Message, ex);
    }
    return res;
  }

  /// <summary>
  /// Filtered expansion of a library node. For a fast library the filtered expansion runs on a
  /// worker thread with the panel disabled.
  /// </summary>
  private async Task<Result> ExpandLibraryAsync(ProjectLibBase item, ILibraryFilter filter)
  {
    var res = Result.Ok;
    _ = item.Children.Clear();
    try {
      var haveUsedFilter = false;
      if (item.Library is IFastLibrary fastLib) {
        // code and path checks are expensive on large libraries like grasshopper
        // when the filters trigger their loading.  Given this is a type refresh
        // its better responsiveness if the user waits a bit for load at the front
        // than trying to hide the load time behind the refresh.
        Enabled = false;
        try {
          await Task.Run(() =>
          {
            fastLib.Expand(item.Path, filter);
            haveUsedFilter = true;
          });
        } finally {
          Enabled = true;
        }
      }

      // When the fast library was already expanded with the filter, the shelf is traversed without
      // it; otherwise the filter is applied while traversing.
      var shelf = haveUsedFilter
        ? item.Library.Traverse(item.Path)
        : item.Library.Traverse(item.Path, filter)
      ;
      ExpandLibraryShelfAsync(item, item.Library, shelf);

    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error refreshing project library item: {item} | {ex}");
      res = Result.Fail(ex.Message, ex);
    }
    return res;
  }

  /// <summary>
  /// Adds a library-path node for each path that passes FilterPaths, then a library-code node for
  /// each code that passes FilterLibraryCodes.
  /// </summary>
  private void ExpandLibraryShelfAsync(ProjectLibBase item, ILanguageLibrary library, ILibraryShelf shelf)
  {
    // Add sub paths
    foreach (var path in FilterPaths(shelf.GetPaths())) {
      var pi = new ProjectLibraryPathItem(library, path);
      _ = item.Children.Add(pi);
    }

    // Add codes
    foreach (var code in FilterLibraryCodes(shelf.GetCodes())) {
      var ci = new ProjectLibraryCodeItem(code);
      _ = item.Children.Add(ci);
    }
  }

  /// <summary>
  /// Reports that no library filter exists, so callers such as RefreshAsync take their unfiltered
  /// branch.
  /// </summary>
  protected override bool TryGetLibraryFilter(out ILibraryFilter? filter) { filter = null; return false; }

  #region Event Handling

  /// <summary>
  /// Opens the context menu that matches the type of the clicked node. Each menu is given the
  /// commands it needs, and library paths and library codes are opened in the explorer menu.
  /// </summary>
  protected override void OnItemContextMenu(BrowserTreeItem item)
  {
    base.OnItemContextMenu(item);

    var project = (IProject)m_library;
    switch (item) {
      case ProjectPathItem ppi: {
        // A read-only collection path gets only an "Open" entry, and only when a storage entry can
        // be created from its URI; an editable path gets the add-script menu.
        if (ppi.Path.IsReadOnlyCollection) {
          if (StorageEntry.TryCreate(((LibraryPath)ppi.Path).Uri, out var entry)) {
            new ProjectPathMenu(_openItemCmd, entry).Show();
          }
        } else {
          new ProjectMenu(project, ppi.Path, _addItemCmd).Show();
        }
      } break;
      case ProjectCodeItem pci: {
        new ProjectCodeMenu(_openItemCmd, _runItemCmd, pci.Code).Show();
      } break;

      case ProjectLibrariesItem _: {
        new ProjectMenu(project, _addLibCmd).Show();
      } break;

      case ProjectLibraryItem _:
      case ProjectLibraryPathItem _: {
        if (item is ProjectLibraryPathItem plpi) {
          if (TryGetStoredLibrary(plpi.Library, out var storedlib)) {
            ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, storedlib, plpi.Path);
          } else {
            ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, plpi.Library, plpi.Path);
          }
        }
      } break;

      case ProjectLibraryCodeItem plci: {
        // The null-forgiving cast assumes a library code always sits under a library node. The
        // library's first path is the fallback, replaced by the parent's own path when the parent
        // is a library path node.
        var library = ((ProjectLibBase)plci.Parent!).Library;
        var path = library.GetPaths().First();
        if (plci.Parent is ProjectLibraryPathItem ppi) {
          path = ppi.Path;
        }
        // The stored, mutable form of the library is preferred when a storage site provides one;
        // otherwise the library itself is used.
        if (TryGetStoredLibrary(library, out var storedlib)) {
          ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, storedlib, path, plci.Code);
        } else {
          ExplorerTray.ShowExploreMenu(_rce.ActiveCommands, library, path, plci.Code);
        }
      } break;

      case ProjectResourcesItem _: {
        new ProjectMenu(project, _addResCmd).Show();
      } break;
    }
  }

  // Filters a group of paths and returns only those which have special significance.
  private IEnumerable<ILibraryPath> FilterPaths(IEnumerable<ILibraryPath> paths)
  {
    // Shared by every call of the selector; each path overwrites it before reading it.
    BrowserFilterAction action;

    // The first filter that returns Include or Exclude decides for a path, other actions pass to
    // the next filter, and a path no filter decides on is kept. Excluded paths become null and
    // OfType drops them. The sequence is lazy and is evaluated when enumerated.
    return paths
      .Select(p =>
      {
        // Include
        foreach (var filter in m_filters) {
          action = filter.InspectPath(p);
          switch (action) {
            case BrowserFilterAction.Include: return p;
            case BrowserFilterAction.Exclude: return null;
          }
        }
        return p;
      })
      .OfType<ILibraryPath>()
      .OrderBy(p => p, new LibraryPathSorterByUriEndpoint())
      ;
  }

  // Filters a group of codes and returns only those which have special significance
  private IEnumerable<ICode> FilterCodes(IEnumerable<ICode> codes)
  {
    BrowserFilterAction action;

    // Same first-decisive-filter rule as FilterPaths, then codes are sorted by title.
    return codes
      .Select(c =>
      {
        // Include
        foreach (var filter in m_filters) {
          action = filter.InspectCode(c);
          switch (action) {
            case BrowserFilterAction.Include: return c;
            case BrowserFilterAction.Exclude: return null;
          }
        }
        return c;
      })
      .OfType<ICode>()
      .OrderBy(c => c.Title)
      ;
  }
  /// <summary>
  /// Like FilterCodes, except that a code whose language spec is Any is dropped unless a filter
  /// explicitly included it first.
  /// </summary>
  private IEnumerable<ICode> FilterLibraryCodes(IEnumerable<ICode> codes)
  {
    BrowserFilterAction action;

    return codes
      .Select(c =>
      {
        // Include
        foreach (var filter in m_filters) {
          action = filter.InspectCode(c);
          switch (action) {
            case BrowserFilterAction.Include: return c;
            case BrowserFilterAction.Exclude: return null;
          }
        }
        if (c.LanguageSpec == LanguageSpec.Any) {
          return null;
        }
        return c;
      })
      .OfType<ICode>()
      .OrderBy(c => c.Title)
      ;
  }

  /// <summary>
  /// A double click runs the open-item command, which works from its own view of the selection.
  /// </summary>
  private void OnTreeDoubleClick(object? sender, MouseEventArgs e)
  {
    _openItemCmd.Execute();
  }

  #endregion

  #region UI/UX

  /// <summary>
  /// The title falls back to the localized "Project" text and becomes the project name when a
  /// library is set. Passing null keeps the dot as it is, and with no library the dot is hidden.
  /// </summary>
  private void UpdateHeader(bool? isModified = null)
  {
    var title = Localization.LocalizeString("Project", 386);
    if (HasLibrary) {
      title = ((IProject)m_library).Identity.Name;
      if (isModified.HasValue) {
        _modifiedDot.Visible = isModified.Value;
      }
    } else {
      _modifiedDot.Visible = false;
    }
    Title = title;
  }

  /// <summary>
  /// Returns false for a null or relative URI, which means existence is unknown; ProjectLibraryItem
  /// and ProjectResourceItem then mark nothing as missing. URIs with the base scheme always count
  /// as existing; any other URI is checked through the storage sites.
  /// </summary>
  private static bool TryUriExists(Uri? uri, out bool exists)
  {
    exists = false;
    if (uri is null || !uri.IsAbsoluteUri) {
      return false;
    }
    if (uri.Scheme == RhinoCode.Base.Scheme) {
      exists = true;
      return true;
    }
    exists = RhinoCode.StorageSites.Exists(uri);
    return true;
  }

  /// <summary>
  /// Only the first storage site that claims the library's base URI is asked, and it must return a
  /// mutable stored library for the lookup to succeed.
  /// </summary>
  private static bool TryGetStoredLibrary(ILanguageLibrary library, out IStorageSiteMutableLibrary? storedLib)
  {
    storedLib = null;

    // When possible, update the root node of the Browser (to the physical / stored library).

    if (RhinoCode.StorageSites.OfUri(library.Base).FirstOrDefault() is { } storageSite) {
      if (storageSite.QueryFast(library.Base, library.LanguageSpec) is IStorageSiteMutableLibrary storedlib) {
        storedLib = storedlib;
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Every press first clears any pending drag; a new drag is armed only for a primary-button press
  /// on a project code row.
  /// </summary>
  void OnMouseDownOnTree(object? sender, MouseEventArgs args)
  {
    // Drag start check

    _grabbedPosition = null;
    _grabbedItem = null;
    if (args.Buttons == MouseButtons.Primary) {
      var hit = m_treeControl.GetCellAt(args.Location);
      if (hit.Item is ProjectCodeItem pci) {
        _grabbedPosition = args.Location;
        _grabbedItem = pci;
      }
    }
  }

  void OnMouseUpOnTree(object? sender, MouseEventArgs e)
  {
    _grabbedPosition = null;
    _grabbedItem = null;
  }

  /// <summary>
  /// Updates the tooltip, then starts a drag if one is pending and the pointer has moved far
  /// enough.
  /// </summary>
  void OnMouseMoveOnTree(object? sender, MouseEventArgs args)
  {
    base.OnMouseMove(args);

    // Casting a null library gives null without throwing, so the null check below catches a panel
    // with no project.
    var project = (IProject)m_library;
    if (project is null) {
      _grabbedPosition = null;
      _grabbedItem = null;

      ClearTooltip();
      return;
    }

    // A relative item URI is resolved against the library base. When the pointer is not over an
    // item with a URI, the tooltip falls back to the project's storage location.
    if (m_treeControl.GetCellAt(args.Location).Item is BrowserTreeItem bti && bti.Uri is not null) {
      if (bti.Uri.IsAbsoluteUri) {
        SetTooltip(bti.Uri);
      } else {
        SetTooltip(new Uri(m_library.Base, bti.Uri));
      }
    } else if (project.HasStorage) {
      SetTooltip(project.Storage.Uri);
    } else {
      ClearTooltip();
    }

    // Example: a press at (10,10) and a move to (14,14) gives a distance of about 5.66, so no drag
    // starts; a move to (15,14) gives about 6.40 and the drag begins.
    if (_grabbedPosition is null || _grabbedPosition.Value.Distance(args.Location) < GRAB_OFFSET) {
      return;
    }

    if (_grabbedItem!.Code.Uri is { } uri) {
      // The payload carries the code URI plus the open command's ID as text, offered as a link
      // drag.
      var data = new DataObject {
        Uris = [uri],
        Text = _openItemCmd.ID
      };
      _ = m_treeControl.DoDragDrop(data, DragEffects.Link);
    }

    // Cleared after the attempt, so each press starts at most one drag, even when the code has no
    // URI.
    _grabbedPosition = null;
    _grabbedItem = null;
  }

  #endregion

  /// <summary>
  /// Turns on events for the project; a null project is reported as not adopted.
  /// </summary>
  private static bool AdoptProject(ILibrary project)
  {
    if (project is null) {
      return false;
    }
    project.Events = true;
    return true;
  }
  /// <summary>
  /// Turns off events for the project; for null it still reports success so callers need no special
  /// case.
  /// </summary>
  private static bool DropProject(ILibrary project)
  {
    if (project is null) {
      return true;  // Caller wants to assume Result = true
    }
    project.Events = false;
    return true;
  }

  /// <summary>
  /// Detaches the four tree mouse handlers before the base class disposes.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing) {
      m_treeControl.MouseDoubleClick -= OnTreeDoubleClick;
      m_treeControl.MouseDown -= OnMouseDownOnTree;
      m_treeControl.MouseUp -= OnMouseUpOnTree;
      m_treeControl.MouseMove -= OnMouseMoveOnTree;
    }
    base.Dispose(disposing);
  }

  #region Classes

  /// <summary>
  /// Context menu for a project, with one constructor per use: adding scripts under a path, adding
  /// libraries, or adding shared resources.
  /// </summary>
  private sealed class ProjectMenu : CommandContextMenu
  {
    private readonly IProject _project;
    private readonly ICommandWithArgs<ProjectAddItemCommandArgs>? _addCmd;

    public ProjectMenu(IProject project, ProjectPath path, ICommandWithArgs<ProjectAddItemCommandArgs> addCmd)
    {
      _project = project;
      _addCmd = addCmd;

      BuildAddScriptMenus(path);
      UpdateTheme();
    }
    public ProjectMenu(IProject project, ICommandWithArgs<ProjectAddLibraryCommandArgs> addCmd)
    {
      _project = project;

      // One menu item per registered executable language that has a text editor; each item adds a
      // library of that language to the project.
      foreach (var identity in RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor().Select(e => e.Id)) {
        var item = new CommandMenuItem(string.Empty) {
          Text = string.Format(Localization.LocalizeString("Add {0} Library", 590), identity.GetNameWithMajor()),
        };
        item.Click += (s, e) => addCmd.Execute(new(project, identity));
        if (ThemeRegistry.ActiveTheme.TryGetIcon(identity, out var icon, IconStyle.Default, IconSize.Compact)) {
          item.Image = icon;
        }
        Items.Add(item);
      }
    }
    public ProjectMenu(IProject project, ICommandWithArgs<ProjectAddResourceCommandArgs> addCmd)
    {
      _project = project;

      var item = new CommandMenuItem(addCmd.IconId) {
        Text = Localization.LocalizeString("Add Shared Resource(s)", 692),
        ToolTip = Localization.LocalizeString("Add shared resource(s) to this project", 693),
      };
      item.Click += (s, e) => addCmd.Execute(new(project));
      Items.Add(item);
      UpdateTheme();
    }

    /// <summary>
    /// Adds a separator, then a language submenu limited to languages whose spec fits the path and
    /// that can execute. The chosen language is sent to the add-item command along with the path.
    /// </summary>
    private void BuildAddScriptMenus(ProjectPath? path)
    {
      Items.Add(new SeparatorMenuItem());
      BuildLanguageMenu(this, RhinoCode.Languages
        .QueryRegisteredExecutableWithAnyEditor()
        .WherePasses(path!.LanguageSpec)
        .WhereExecuteCapable()
        .Select(e => e.Id),
        identity => _addCmd!.Execute(new(_project, path, identity)),
        Localization.LocalizeString("Add {0} Script(s)", 694)
      );
    }
  }

  /// <summary>
  /// Menu with a single entry that opens the given storage entry.
  /// </summary>
  private sealed class ProjectPathMenu : CommandContextMenu
  {
    private readonly ICommandWithArgs<CodeOpenArgs> _openCmd;
    private readonly StorageEntry _entry;

    public ProjectPathMenu(ICommandWithArgs<CodeOpenArgs> openCmd, StorageEntry entry)
    {
      _openCmd = openCmd;
      _entry = entry;

      var open = new ButtonMenuItem {
        Text = string.Format(Localization.LocalizeString("Open {0}", 695), entry.Title),
      };
      open.Click += (s, e) => _openCmd.Execute(new(_entry));
      Items.Add(open);
    }
  }

  /// <summary>
  /// Menu for a project code with two entries, open and run; the run entry passes only the code's
  /// ID.
  /// </summary>
  private sealed class ProjectCodeMenu : CommandContextMenu
  {
    private readonly ICommandWithArgs<CodeOpenArgs> _openCmd;
    private readonly ICommandWithArgs<CodeIdArgs> _runCmd;
    private readonly ICode _code;

    public ProjectCodeMenu(ICommandWithArgs<CodeOpenArgs> openCmd, ICommandWithArgs<CodeIdArgs> runCodeCmd, ICode code)
    {
      _openCmd = openCmd;
      _runCmd = runCodeCmd;
      _code = code;

      var open = new ButtonMenuItem {
        Text = Localization.LocalizeString("Open Script", 724),
      };
      open.Click += (s, e) => _openCmd.Execute(new(_code));

      var run = new ButtonMenuItem {
        Text = Localization.LocalizeString("Run Script", 725),
      };
      run.Click += (s, e) => _runCmd.Execute(new(_code.Id));

      Items.Add(open);
      Items.Add(run);
    }
  }

  /// <summary>
  /// 6-by-6 dot, drawn in the theme's active text color, that shows unsaved project changes in the
  /// header.
  /// </summary>
  private sealed class ModifiedDot : BaseDrawable
  {
    private Color _color;

    private readonly Size _size = new(6, 6);

    public ModifiedDot()
    {
      Size = _size;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      _color = Theme.ActiveTextColor;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Centers the 6-by-6 ellipse inside the area being painted.
      var bounds = e.ClipRectangle.AtCenter(_size);
      e.Graphics.FillEllipse(_color, new RectangleF(bounds, _size));
    }
  }

  /// <summary>
  /// Row theme that also holds the error icon; MissingIcon stays null when the active theme has no
  /// such icon.
  /// </summary>
  private sealed class ItemTheme : LibraryItemTheme
  {
    public readonly Icon? MissingIcon;
    public ItemTheme()
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.controls.error", out var miss, IconStyle.Default, IconSize.Compact)) {
        MissingIcon = miss!;
      }
    }
  }

  private sealed class ItemDrawable() : LibraryItemDrawable<BrowserTreeItem, ItemTheme>
  {
    protected override void OnPaint(PaintEventArgs e)
    {
      var g = e.Graphics;
      var bounds = Size;

      // An errored row with an error icon gets its message as tooltip and the icon at the right
      // edge. Example: bounds 200x20, icon 16x16, padding 4: x = 180, y = (20 - 16) / 2 = 2, and
      // the label is drawn in width 176. An odd height difference rounds down through integer
      // division.
      if (Item is IProjectItem gdi && gdi.IsErrored) {
        if (m_theme.MissingIcon is { } sz) {
          ToolTip = gdi.Message;
          var x = bounds.Width - sz.Size.Width - Theme.LayoutPadding;
          var y = Convert.ToInt32((bounds.Height - sz.Size.Height) / 2);
          DrawItem(e, new Size(x - Theme.LayoutPadding, bounds.Height));

          g.DrawImage(sz!, new RectangleF(x, y, sz.Size.Width, sz.Size.Height));
          return;
        }
      }
      // Rows that are not errored, or that have no error icon, are drawn across the full width
      // with no tooltip.
      ToolTip = string.Empty;
      DrawItem(e, bounds);
    }
  }

  private sealed class ItemCell() : LibraryItemCell<ItemDrawable, BrowserTreeItem, ItemTheme>
  {
    protected override ItemDrawable CreateDrawable() => new();
  }

  /// <summary>
  /// Error state shared by the project rows: whether the item is broken and the message shown as
  /// its tooltip.
  /// </summary>
  private interface IProjectItem
  {
    bool IsErrored { get; }
    string Message { get; }
  }

  private sealed class ProjectPathItem : LibraryPathItem<ProjectPath>, IProjectItem
  {
    public bool IsLibraryPath { get; }
    public bool IsErrored { get; }
    public string Message { get; } = string.Empty;

    /// <summary>
    /// Created collapsed, with icon and title as its row values.
    /// </summary>
    public ProjectPathItem(ProjectPath path)
      : base(path, false)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon(path, out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];

      // When diagnosis succeeds the children are cleared even if the diagnosis is empty; IsErrored
      // is set only when it has content.
      if (path.TryDiagnose(out var diagnosis)) {
        IsErrored = diagnosis.Length > 0;
        Message = diagnosis.ToString();
        Children.Clear();
      }
    }
  }

  private sealed class ProjectRootItem(IProject project) : LibraryRootItem(project)
  { };

  private sealed class ProjectCodeItem : LibraryScriptItem<ProjectCode>, IProjectItem
  {
    public bool IsErrored { get; }
    public string Message { get; } = string.Empty;

    public ProjectCodeItem(ProjectCode code)
      : base(code)
    {
      // The Legacy suffix is added before SetValues so the row shows the suffixed title.
      if (ProjectCodeExposure.Legacy == Code.Exposure) {
        Title = string.Format(Localization.LocalizeString("{0} (Legacy)", 524), Title);
      }
      SetValues();
      if (code.TryDiagnose(out var diagnosis)) {
        IsErrored = diagnosis.Length > 0;
        Message = diagnosis.ToString();
      }
    }

    private void SetValues()
    {
      // File-exposed codes use the default icon style; every other exposure uses the extended
      // style.
      var style = Code.Exposure == ProjectCodeExposure.File ? IconStyle.Default : IconStyle.Extended;
      if (ThemeRegistry.ActiveTheme.TryGetIcon(Code, out var img, style, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];
    }
  }

  /// <summary>
  /// Common base for library and library-path nodes, holding the language library a node belongs
  /// to.
  /// </summary>
  private abstract class ProjectLibBase : LibraryPathItem<ILibraryPath>
  {
    public ILanguageLibrary Library { get; }

    public ProjectLibBase(ILanguageLibrary library, ILibraryPath path, bool expanded = false)
      : base(path, expanded)
    {
      Library = library;
    }

    /// <summary>
    /// Adds a library-name check to base equality, so otherwise equal nodes from libraries with
    /// different names compare unequal.
    /// </summary>
    public override bool Equals(ILibraryExpandable other)
    {
      var r = base.Equals(other);
      if (other is ProjectLibBase plb) {
        r &= Library.Name == plb.Library.Name;
      }
      return r;
    }
  }

  private sealed class ProjectLibrariesItem : LibraryUriItem
  {
    /// <summary>
    /// Group node keyed by a relative "Libraries/" URI and created expanded.
    /// </summary>
    public ProjectLibrariesItem()
      : base(new(Localization.LocalizeString("Libraries/", 525), UriKind.Relative), true)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.libs", out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];
    }
  }

  private sealed class ProjectLibraryItem : ProjectLibBase, IProjectItem
  {
    public bool IsErrored { get; }
    public string Message { get; } = string.Empty;

    /// <summary>
    /// Rooted at the library's first path, so a library with no paths throws here. A base location
    /// reported missing marks the node as errored and clears its children, and ExpandItemAsync then
    /// refuses to expand it.
    /// </summary>
    public ProjectLibraryItem(ILanguageLibrary library)
      : base(library, library.GetPaths().First(), false)
    {
      Title = library.Base.GetEndpointTitle();
      if (ThemeRegistry.ActiveTheme.TryGetIcon(library.LanguageSpec, out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image, Title];

      if (TryUriExists(library.Base, out var exists) && !exists) {
        IsErrored = true;
        Message = Localization.LocalizeString("Library path is missing", 552);
        Children.Clear();
      }
    }
  }

  private sealed class ProjectLibraryPathItem : ProjectLibBase
  {
    public ProjectLibraryPathItem(ILanguageLibrary library, ILibraryPath path, bool expanded = false)
      : base(library, path, expanded)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon(path, out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];
    }
  }

  /// <summary>
  /// Code node inside a library; its icon is chosen by the code's language spec.
  /// </summary>
  private sealed class ProjectLibraryCodeItem : LibraryScriptItem
  {
    public ProjectLibraryCodeItem(ICode code)
      : base(code)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon(code.LanguageSpec, out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];
    }
  }

  private sealed class ProjectResourcesItem : LibraryUriItem
  {
    /// <summary>
    /// Group node keyed by a relative "Shared/" URI and created expanded.
    /// </summary>
    public ProjectResourcesItem()
      : base(new(Localization.LocalizeString("Shared/", 526), UriKind.Relative), true)
    {
      if (ThemeRegistry.ActiveTheme.TryGetIcon("editor.browsers.folder.data", out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      }
      Values = [Image!, Title];
    }
  }

  private sealed class ProjectResourceItem : BrowserTreeItem, IProjectItem
  {
    public ProjectResource Resource { get; }
    public bool IsErrored { get; }
    public string Message { get; } = string.Empty;

    public ProjectResourceItem(ProjectResource resource)
    {
      Resource = resource;
      Uri = resource.Uri;

      // Tries an icon for the resource's URI first, then the generic file icon; when both fail the
      // image stays unset.
      if (ThemeRegistry.ActiveTheme.TryGetIcon(Uri!, out var img, IconStyle.Default, IconSize.Compact)) {
        Image = img;
      } else if (ThemeRegistry.ActiveTheme.TryGetIcon("files.any", out var fimg, IconStyle.Default, IconSize.Compact)) {
        Image = fimg;
      }
      Title = resource.Title;
      Values = [Image, Title];

      // A resource whose URI is reported missing is marked errored with a localized message and
      // its children are cleared.
      if (TryUriExists(resource.Uri, out var exists) && !exists) {
        IsErrored = true;
        Message = Localization.LocalizeString("Shared item is missing", 553);
        Children.Clear();
      }
    }
  }
  #endregion
}
