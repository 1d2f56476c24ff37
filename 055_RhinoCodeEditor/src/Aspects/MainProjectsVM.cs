/*
 * Backs the editor's project panel: it exposes per-item command properties, builds project tree
 * items through the base aspect's factory overrides, and assembles context menus from the command
 * provider held in Commands. Menu requests go first by item kind (the Libraries and Shared group
 * nodes), then by what the item wraps: a path, code, library or resource. The tree collection is
 * rebuilt from the base item list when the library expands and is cleared when it is reduced. Each
 * property setter raises a change notification only when the value really differs. Base-class
 * events are marshalled onto the UI thread through the Eto application instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// View model that supplies its own nested TreeProjectItem as the item type of the generic
  /// projects aspect, so every item it creates can also serve as an Eto tree grid row.
  /// </summary>
  public class MainProjectsVM : ProjectsAspect<MainProjectsVM.TreeProjectItem>, IMainProjects
  {
    public IEditorAspectCard Card { get; protected set; } = new AspectCardVM();
    public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 1336);
    public virtual Uri CardUri { get; }
    public string CardMessage { get; protected set; } = Localization.LocalizeString("Browse project commands and components.", 209);
    /// <summary>
    /// Yields at most one command: FilterCommand, and only when it implements ICommand; otherwise
    /// the sequence is empty.
    /// </summary>
    public virtual IEnumerable<ICommand> CardCommands
    {
      get
      {
        if (null != (FilterCommand as ICommand))
          yield return FilterCommand as ICommand;
      }
    }

    /// <summary>
    /// The getter also depends on HasLibrary, so the dots hide once a library is present, whatever
    /// m_showTips holds. The setter compares only m_showTips, so setting true while a library
    /// exists still raises a notification even though the read value stays false.
    /// </summary>
    public bool ShowPanelTipDots
    {
      get => m_showTips && !HasLibrary;
      set
      {
        if (m_showTips == value)
          return;

        m_showTips = value;
        OnPropertyChanged(nameof(ShowPanelTipDots));
      }
    }
    public bool RenderIcons
    {
      get => m_renderIcons;
      set
      {
        if (m_renderIcons == value)
          return;

        m_renderIcons = value;
        OnPropertyChanged(nameof(RenderIcons));
      }
    }
    protected bool m_renderIcons;


    /// <summary>
    /// Every command property follows the same pattern: assigning the same reference is ignored,
    /// and any other assignment stores the field and notifies bound views.
    /// </summary>
    public IOneCommand<Window, IProjectItem> ModifyOneCommand
    {
      get => m_modifyOneCmd;
      set
      {
        if (m_modifyOneCmd == value)
          return;

        m_modifyOneCmd = value;
        OnPropertyChanged(nameof(ModifyOneCommand));
      }
    }
    protected IOneCommand<Window, IProjectItem> m_modifyOneCmd;

    public IOneCommand<IProjectItem> BrowseOneCommand
    {
      get => m_browseOneCmd;
      set
      {
        if (m_browseOneCmd == value)
          return;

        m_browseOneCmd = value;
        OnPropertyChanged(nameof(BrowseOneCommand));
      }
    }
    protected IOneCommand<IProjectItem> m_browseOneCmd;

    public IOneCommand<IProjectItem> RevealOneCommand
    {
      get => m_revealOneCmd;
      set
      {
        if (m_revealOneCmd == value)
          return;

        m_revealOneCmd = value;
        OnPropertyChanged(nameof(RevealOneCommand));
      }
    }
    protected IOneCommand<IProjectItem> m_revealOneCmd;

    public IOneCommand<IProjectItem> RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (m_removeOneCmd == value)
          return;

        m_removeOneCmd = value;
        OnPropertyChanged(nameof(RemoveOneCommand));
      }
    }
    protected IOneCommand<IProjectItem> m_removeOneCmd;

    public IToggleCommand ToggleRenderIconsCommand
    {
      get => m_renderIconsCmd;
      set
      {
        if (m_renderIconsCmd == value)
          return;

        m_renderIconsCmd = value;
        OnPropertyChanged(nameof(ToggleRenderIconsCommand));
      }
    }
    protected IToggleCommand m_renderIconsCmd;

    /// <summary>
    /// Source of every command placed in the context menus; the menu builders reach it through
    /// null-conditional calls.
    /// </summary>
    public IMainCommands Commands { get; set; } = null;

    /// <summary>
    /// Exposes the UI tree collection to the grid; its contents are filled by OnLibraryExpanded and
    /// cleared by OnLibraryReduced.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;
    protected readonly UI.TreeCollection m_tree = new UI.TreeCollection();


    /// <summary>
    /// Tips start enabled, so the dots show until a library is present or they are turned off.
    /// </summary>
    protected bool m_showTips = true;




    /// <summary>
    /// ShowPanelTipDots is derived from HasLibrary and has no stored value of its own to change, so
    /// the binding re-raises its notification whenever HasLibrary changes. Without it, views would
    /// keep a stale dots state.
    /// </summary>
    public MainProjectsVM()
    {
      Title = GetDefaultTitle();
      Bind(() => OnPropertyChanged(nameof(ShowPanelTipDots)), this, nameof(HasLibrary));
    }


    /// <summary>
    /// Returns false with a null menu when there is no library. Otherwise it builds add commands
    /// for the first path of Current, so Current.GetPaths() must yield at least one path, because
    /// First throws on an empty sequence.
    /// </summary>
    public virtual bool TryGetAddMenu(out IGroupMenu menu)
    {
      menu = null;
      if (!HasLibrary)
        return false;

      var path = Current.GetPaths().First();
      var m = new CommandGroupMenu("editor.projects.menu");
      foreach (var cmd in Commands?.GetProjectsAddCommands(this, path))
        m.Add(new CommandMenu(cmd));

      menu = m;
      return true;
    }
    /// <summary>
    /// The Libraries and Shared group nodes are checked before the item's content, so they always
    /// get their own add menus. After that, the first TryGet that succeeds chooses the overload. An
    /// item matching none of the cases returns false and leaves menu null.
    /// </summary>
    public virtual bool TryGetMenu(IProjectItem item, out IGroupMenu menu)
    {
      menu = null;

      if (item.Kind is ProjectItemKind.Libraries)
      {
        var m = new CommandGroupMenu("editor.projects.libraries.menu");
        foreach (var cmd in Commands?.GetProjectsAddLibraryCommands(this))
          m.Add(new CommandMenu(cmd));

        menu = m;
        return true;
      }
      if (item.Kind is ProjectItemKind.Resources)
      {
        var m = new CommandGroupMenu("editor.projects.resources.menu");
        foreach (var cmd in Commands?.GetProjectsAddSharedCommands(this))
          m.Add(new CommandMenu(cmd));

        menu = m;
        menu = m;
        return true;
      }
      if (item.TryGet(out ProjectPath path))
        return TryGetMenu(item, path, out menu);
      if (item.TryGet(out ProjectCode code))
        return TryGetMenu(item, code, out menu);
      if (item.TryGet(out ILanguageLibrary library))
        return TryGetMenu(item, library, out menu);
      if (item.TryGet(out ProjectResource resource))
        return TryGetMenu(item, resource, out menu);

      return false;
    }

    /// <summary>
    /// Drag support is handed entirely to the UI extension helper, which fills data when the item
    /// can be dragged.
    /// </summary>
    public bool TryGetDrag(IProjectItem item, out DataObject data) => UI.Extensions.TrySetDrag(item, out data);

    /// <summary>
    /// A path node offers the same add commands as the top-level add menu, but aimed at this path
    /// instead of the first project path.
    /// </summary>
    protected virtual bool TryGetMenu(IProjectItem item, ProjectPath path, out IGroupMenu menu)
    {
      var m = new CommandGroupMenu("editor.projects.path.menu");
      foreach (var cmd in Commands?.GetProjectsAddCommands(this, path))
        m.Add(new CommandMenu(cmd));

      menu = m;

      return true;
    }
    /// <summary>
    /// Code items get three groups: open, run, modify, remove and relink; then reordering; then
    /// copy-path and reveal. Each group is split off by a separator.
    /// </summary>
    protected virtual bool TryGetMenu(IProjectItem item, ProjectCode code, out IGroupMenu menu)
    {
      var m = new CommandGroupMenu("editor.projects.code.menu");

      m.AddIfNotNull(Commands?.GetProjectOpenOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRunOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectModifyOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRemoveOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRelinkOneCommand(item), false);

      m.AddSeparator(false);
      m.AddIfNotNull(Commands?.GetProjectMoveUpOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectMoveDownOneCommand(item), false);

      m.AddSeparator(false);
      m.AddIfNotNull(Commands?.GetProjectCopyPathOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRevealOneCommand(item), false);

      menu = m;
      return true;
    }
    /// <summary>
    /// Libraries are browsed rather than opened or run, and they cannot be modified or reordered,
    /// so only the browse, remove and relink group comes before the path group.
    /// </summary>
    protected virtual bool TryGetMenu(IProjectItem item, ILanguageLibrary library, out IGroupMenu menu)
    {
      var m = new CommandGroupMenu("editor.projects.library.menu");

      m.AddIfNotNull(Commands?.GetProjectBrowseOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRemoveOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRelinkOneCommand(item), false);

      m.AddSeparator(false);
      m.AddIfNotNull(Commands?.GetProjectCopyPathOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRevealOneCommand(item), false);

      menu = m;
      return true;
    }
    /// <summary>
    /// Shared resources can be opened but not run or reordered; the rest matches the library menu.
    /// </summary>
    protected virtual bool TryGetMenu(IProjectItem item, ProjectResource resource, out IGroupMenu menu)
    {
      var m = new CommandGroupMenu("editor.projects.resource.menu");

      m.AddIfNotNull(Commands?.GetProjectOpenOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRemoveOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRelinkOneCommand(item), false);

      m.AddSeparator(false);
      m.AddIfNotNull(Commands?.GetProjectCopyPathOneCommand(item), false);
      m.AddIfNotNull(Commands?.GetProjectRevealOneCommand(item), false);

      menu = m;
      return true;
    }

    /// <summary>
    /// Group node for libraries, identified by a localized relative URI, for example "Libraries/"
    /// in English.
    /// </summary>
    protected override TreeProjectItem CreateLibrariesItem()
    {
      var uri = new Uri(Localization.LocalizeString("Libraries/", 221), UriKind.Relative);
      return new TreeProjectItem(ProjectItemKind.Libraries, uri);
    }
    protected override TreeProjectItem CreateResourcesItem()
    {
      var uri = new Uri(Localization.LocalizeString("Shared/", 414), UriKind.Relative);
      return new TreeProjectItem(ProjectItemKind.Resources, uri);
    }
    /// <summary>
    /// Each content factory passes this view model as the owning model, so the item can reach back
    /// to it.
    /// </summary>
    protected override TreeProjectItem CreateItem(ProjectPath path) => new TreeProjectItem(this, path);
    protected override TreeProjectItem CreateItem(ProjectCode code) => new TreeProjectItem(this, code);
    protected override TreeProjectItem CreateItem(ILanguageLibrary library) => new TreeProjectItem(this, library);
    protected override TreeProjectItem CreateItem(ProjectResource resource) => new TreeProjectItem(this, resource);

    /// <summary>
    /// Localized texts that the base aspect uses for its reload, close and error prompts and for
    /// the default title.
    /// </summary>
    protected override string GetReloadProjectQuestion() => Localization.LocalizeString("Project file has changed outside of editor. Do you want to reload project?", 210);
    protected override string GetReloadProjectCaption() => Localization.LocalizeString("Reload Project?", 211);
    protected override string GetReloadWarningMessage() => Localization.LocalizeString("Project reloaded to match file", 212);
    protected override string GetCloseModifiedProjectQuestion() => Localization.LocalizeString("Project is modified. Are you sure you want to close?", 213);
    protected override string GetCloseModifiedProjectCaption() => Localization.LocalizeString("Close Project?", 218);
    protected override string GetProjectErrorMessage() => Localization.LocalizeString("Error Opening Project", 219);
    protected override string GetDefaultTitle() => Localization.LocalizeString("Project", 538);


    /// <summary>
    /// The base handler runs first, then the tree reloads from m_items, so the grid mirrors
    /// whatever the base left in that list.
    /// </summary>
    protected override void OnLibraryExpanded()
    {
      base.OnLibraryExpanded();

      m_tree.Reload(m_items);
    }
    /// <summary>
    /// After the base handling, the grid tree is emptied, so no rows stay on screen once the
    /// library is reduced.
    /// </summary>
    protected override void OnLibraryReduced()
    {
      base.OnLibraryReduced();

      m_tree.Reset();
    }

    /// <summary>
    /// Runs base-class event actions on the UI thread through Eto's Invoke, which waits for the
    /// action to finish.
    /// </summary>
    protected override void InvokeEvent(Action action) => Application.Instance.Invoke(action);


    /// <summary>
    /// The tree collection is released only on an explicit dispose, before the base releases its
    /// own state.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        m_tree.Dispose();

      base.Dispose(disposing);
    }


    /// <summary>
    /// Project item that also acts as an Eto tree grid node: child count, indexer and parent are
    /// read from the base item's child list and parent.
    /// </summary>
    public class TreeProjectItem : ProjectsAspect<TreeProjectItem>.ProjectItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeProjectItem(MainProjectsVM model, ProjectPath path) : base(model, path) { }
      public TreeProjectItem(MainProjectsVM model, ProjectCode code) : base(model, code)
      {
        // Legacy-exposed scripts get a localized suffix in their title, so a script titled "Main"
        // shows as "Main (Legacy)" in English.
        if (ProjectCodeExposure.Legacy == code.Exposure)
          Title = string.Format(Localization.LocalizeString("{0} (Legacy)", 203), Title);
      }
      public TreeProjectItem(MainProjectsVM model, ILanguageLibrary library) : base(model, library) { }
      public TreeProjectItem(MainProjectsVM model, ProjectResource resource) : base(model, resource) { }
      public TreeProjectItem(ProjectItemKind kind, Uri uri) : base(kind, uri) { }

      protected override string GetExpandErrorMessage() => Localization.LocalizeString("Error expanding path", 204);
      protected override string GetReduceErrorMessage() => Localization.LocalizeString("Error collapsing path", 205);
      protected override string GetMissingErrorMessage(ProjectCode code) => Localization.LocalizeString("Script is missing", 220);
      protected override string GetMissingErrorMessage(ILanguageLibrary library) => Localization.LocalizeString("Library path is missing", 206);
      protected override string GetMissingErrorMessage(ProjectResource resource) => Localization.LocalizeString("Shared file is missing", 207);

      /// <summary>
      /// Public mirror of the base IsExpandable flag, so the grid can decide whether to draw an
      /// expander.
      /// </summary>
      public bool Expandable => IsExpandable;

      /// <summary>
      /// Count and the indexer read m_childs directly, so the grid sees exactly the children the
      /// base item currently holds.
      /// </summary>
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      /// <summary>
      /// The Expanded and Parent setters do nothing: the grid can read these through the interface
      /// but cannot change them, so that state stays with the base item.
      /// </summary>
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set { } }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent; set { } }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index];
    }
  }
}
