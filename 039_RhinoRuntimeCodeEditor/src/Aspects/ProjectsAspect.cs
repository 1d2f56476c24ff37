/*
 * Keeps one open project (the base library, exposed as Current) and mirrors its inputs, libraries
 * and references into the Code items of an attached codes list. Open(Uri) builds storage and a
 * project, may wait for its languages to be ready, and hands it to Open(IProject). That method
 * adopts it, removes the previous project's settings from every code, applies the new ones and
 * touches it in recents. Subscriptions on the project, its libraries, resources and storage keep
 * StoredStatus, the title and each code's settings current. Storage changes feed
 * CheckExpiredPolicy, which reloads or prompts by SyncPolicy, while the nested ProjectItem builds
 * tree nodes with Libraries and Resources groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Exposes a <see cref="AspectBase{T}"/> for manipulation of <see cref="IProject"/> instances.
/// </summary>
public abstract class ProjectsAspect<TItem> : LibraryAspect<IProject, IProjectFilterAspect, TItem, IProjectItem, IProjectShelf, ProjectPath, ProjectCode>, IProjectsAspect
  where TItem : ProjectsAspect<TItem>.ProjectItem
{
  protected ILanguagesAspect m_languages;
  protected IPromptsAspect m_prompts;
  protected IRecentsAspect m_recents;
  protected ICodesList m_codes;
  /// <summary>
  /// Gates the expiry check queued from OnProjectStorageChanged; a new check is queued only while
  /// its CanInvoke is true.
  /// </summary>
  protected readonly EasyDebouncer m_expDebouncer = new(250);
  /// <summary>
  /// Only the explicit flag; the Enabled getter also turns true for other conditions.
  /// </summary>
  protected bool m_enabled;
  /// <summary>
  /// True while CheckExpiredPolicy awaits the reload prompt, so another run returns at once instead
  /// of raising a second prompt.
  /// </summary>
  protected bool m_prompting;
  /// <summary>
  /// When false, or when there is no prompts aspect, expired storage is reloaded without asking.
  /// </summary>
  protected bool m_promptExpiredStorage;
  /// <summary>
  /// SourcePrevails makes CheckExpiredPolicy skip reloading; every storage load or store sets it
  /// back to StoragePrevails.
  /// </summary>
  protected ProjectStorageSyncPolicy m_syncPolicy;
  protected MessageStack m_messages = new();
  /// <summary>
  /// Stays NonExistent until an opened or changed project supplies its own status.
  /// </summary>
  protected StorageStatus m_storedstatus = StorageStatus.NonExistent;
  protected Commands.ICommand m_openErrorsCmd;
  protected Commands.ICommand m_projectEditCmd;
  protected Commands.ICommand m_projectSaveCmd;
  protected Commands.ICommand m_addOneCmd;
  protected Commands.ICommand m_openSelectedCmd;
  protected Commands.IToggleCommand m_filterItemsCmd;
  protected Commands.ICommand m_clearFilterCmd;
  protected Commands.ICommand m_clearSearchCmd;

  #region visible properties

  /// <summary>
  /// Gets or sets a property for accessing <see cref="ILanguagesAspect"/> instance.
  /// </summary>
  public ILanguagesAspect Languages
  {
    get => m_languages;
    set
    {
      if (m_languages == value)
        return;
      m_languages = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Gets or sets a property for accessing <see cref="IPromptsAspect"/>.
  /// </summary>
  public IPromptsAspect Prompts
  {
    get => m_prompts;
    set
    {
      if (m_prompts == value)
        return;
      m_prompts = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Gets or sets a property for accessing <see cref="IRecentsAspect"/> instance.
  /// </summary>
  public IRecentsAspect Recents
  {
    get => m_recents;
    set
    {
      if (m_recents == value)
        return;
      m_recents = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Codes whose settings follow the open project; GetCodesList reads the items through
  /// IListAspect&lt;Code&gt;, and a null list yields no codes.
  /// </summary>
  public ICodesList Codes
  {
    get => m_codes;
    set
    {
      if (m_codes == value)
        return;

      // The handler is unhooked from the old list before the swap and hooked to the new one after
      // it, so a list never holds it twice; both calls ignore null.
      EndCodes(m_codes);
      m_codes = value;
      BeginCodes(m_codes);
      OnPropertyChanged();
    }
  }

  // IAspectWithTitle
  public IProject Current => m_library;

  // IProjectAspect
  public bool PromptExpiredStorage
  {
    get => m_promptExpiredStorage;
    set
    {
      if (m_promptExpiredStorage == value)
        return;
      m_promptExpiredStorage = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public StorageStatus StoredStatus
  {
    get => m_storedstatus;
    // Changes go through OnStoredStatusChanged, which subclasses may override, rather than raising
    // the notification directly.
    protected set
    {
      if (m_storedstatus == value)
        return;
      m_storedstatus = value;
      OnStoredStatusChanged();
    }
  }

  // IProjectAspect
  public ProjectStorageSyncPolicy SyncPolicy
  {
    get => m_syncPolicy;
    set
    {
      if (m_syncPolicy == value)
        return;
      m_syncPolicy = value;
      OnPropertyChanged();
      // OnSyncPolicyChanged runs after the notification.
      OnSyncPolicyChanged();
    }
  }

  // IProjectsAspect
  public IProjectFilterAspect FiltersAspect => m_filters;

  // IProjectsAspect
  public Commands.ICommand OpenErrorsCommand
  {
    get => m_openErrorsCmd;
    set
    {
      if (m_openErrorsCmd == value)
        return;
      m_openErrorsCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand EditCommand
  {
    get => m_projectEditCmd;
    set
    {
      if (m_projectEditCmd == value)
        return;
      m_projectEditCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand SaveCommand
  {
    get => m_projectSaveCmd;
    set
    {
      if (m_projectSaveCmd == value)
        return;
      m_projectSaveCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand AddCodeCommand
  {
    get => m_addOneCmd;
    set
    {
      if (m_addOneCmd == value)
        return;
      m_addOneCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand OpenSelectedCommand
  {
    get => m_openSelectedCmd;
    set
    {
      if (m_openSelectedCmd == value)
        return;
      m_openSelectedCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.IToggleCommand FilterCommand
  {
    get => m_filterItemsCmd;
    set
    {
      if (m_filterItemsCmd == value)
        return;
      m_filterItemsCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand ClearFilterCommand
  {
    get => m_clearFilterCmd;
    set
    {
      if (m_clearFilterCmd == value)
        return;
      m_clearFilterCmd = value;
      OnPropertyChanged();
    }
  }

  // IProjectsAspect
  public Commands.ICommand ClearSearchCommand
  {
    get => m_clearSearchCmd;
    set
    {
      if (m_clearSearchCmd == value)
        return;
      m_clearSearchCmd = value;
      OnPropertyChanged();
    }
  }

  // ILibraryAspect
  public bool Enabled
  {
    // True when the flag is set or when any listed condition holds; for example, a project on
    // read-only storage reports true even with the flag false.
    get => m_enabled || !HasLibrary || HasErrors || IsLibraryChanging || IsReadOnlyProject();
    set
    {
      if (m_enabled == value)
        return;
      m_enabled = value;
      OnPropertyChanged();
    }
  }

  // ILibraryAspect
  public MessageStack Messages
  {
    get => m_messages;
    set
    {
      if (m_messages == value)
        return;
      // Null is replaced by an empty stack, so later Push calls always have a target.
      m_messages = value ?? new();
      OnPropertyChanged();
    }
  }

  #endregion

  protected ProjectsAspect()
  {
    this.m_dropEmptyPaths = false;
    // Current and Enabled are derived values, so these bindings re-raise their notifications
    // whenever HasLibrary, HasErrors or IsLibraryChanging changes.
    Bind(() => OnPropertyChanged(nameof(Current)), this, nameof(HasLibrary));
    Bind(() => OnPropertyChanged(nameof(Enabled)), this, nameof(HasLibrary));
    Bind(() => OnPropertyChanged(nameof(Enabled)), this, nameof(HasErrors));
    Bind(() => OnPropertyChanged(nameof(Enabled)), this, nameof(IsLibraryChanging));
  }

  #region IProjectsAspect

  /// <summary>
  /// Filtering offers the same languages as adding.
  /// </summary>
  public virtual IEnumerable<LanguageRegistryEntry> GetFilterLanguages()
  {
    return GetAddLanguages();
  }
  
  /// <summary>
  /// Languages registered as executable and having any kind of editor.
  /// </summary>
  public virtual IEnumerable<LanguageRegistryEntry> GetAddLanguages() =>
    RhinoCode.Languages.QueryRegisteredExecutableWithAnyEditor();

  /// <summary>
  /// Narrower than GetAddLanguages: only executable languages with a text editor.
  /// </summary>
  public virtual IEnumerable<LanguageRegistryEntry> GetAddLibraryLanguages() =>
    RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor();

  // IProjectsAspect
  public Task<bool> TryOpen(Uri uri) =>
    TryOpen(uri, false);

  // IProjectsAspect
  public Task<bool> Open(Uri uri) =>
    Open(uri, false);

  // IProjectsAspect
  public async Task<bool> Open(IProject project)
  {
    try
    {
      // Captured before AdoptLibrary replaces Current, so the old project's settings can still be
      // removed from the codes.
      var prev = Current;

      var done = await AdoptLibrary(project);

      if (done)
      {
        // Order: strip the old project from every code, run the closed hook, apply the new project
        // to every code, then run the opened hook, which copies its StoredStatus.
        TryUnSetProject(prev);
        OnProjectClosed();
        TrySetProject(project);
        OnProjectOpened(project);
        
        // touch project
        m_recents?.Projects.Touched(project);
      }

      // Errors reflect only whether adoption succeeded; the code updates above do not affect it.
      HasErrors = !done;
      return done;
    }
    catch (Exception error)
    {
      RhinoCode.Logger.Error($"Error opening project | {error}");

      HasErrors = true;
      return false; // exception; cannot be opened.
    }
  }

  // IProjectsAspect
  /// <summary>
  /// Removes the item's code, library or resource from the current project and stores the
  /// project; false when there is no project, the item holds none of these, or removing fails.
  /// </summary>
  public Task<bool> TryRemove(IProjectItem item)
  {
    var project = Current;
    if (project is null || item is null)
      return Task.FromResult(false);

    try
    {
      // Checked in this order and the first kind the item holds wins; an item with none of them
      // returns false without storing.
      if (item.TryGet(out ProjectCode code))
        project.Remove(code.Id);
      else if (item.TryGet(out ILanguageLibrary library))
        project.Libraries.Remove(library);
      else if (item.TryGet(out ProjectResource resource))
        project.Resources.Remove(resource);
      else
        return Task.FromResult(false);

      // The result of storing the changed project becomes the result.
      return Task.FromResult(project.TryStore());
    }
    catch (Exception error)
    {
      RhinoCode.Logger.Error($"Error removing project item | {error}");
      return Task.FromResult(false);
    }
  }

  // IProjectsAspect
  public async Task<bool> Close()
  {
    try
    {
      var prev = Current;

      // Only an expired storage with a prompts aspect asks first; any answer but Yes leaves the
      // project open and returns false.
      if (prev?.Storage?.IsExpired == true && m_prompts != null)
      {
        var response = await m_prompts
          .PromptQuestionAsync(GetCloseModifiedProjectQuestion(),
            GetCloseModifiedProjectCaption(), false, true);
        if (response != QuestionResponse.Yes)
          return false; // cancel
      }

      // prev was captured before dropping, so its settings can still be removed from the codes
      // afterwards.
      var done = await DropLibrary();

      if (done)
      {
        TryUnSetProject(prev);
        OnProjectClosed();
      }

      HasErrors = !done;
      return done;
    }
    catch (Exception error)
    {
      RhinoCode.Logger.Error($"Error dropping project | {error}");

      HasErrors = true;
      return false; // exception; cannot be closed.
    }
  }

  #endregion

  #region LibraryAspect

  /// <summary>
  /// Project items come from codes, paths, libraries and resources through the other constructors,
  /// so the uri overload always throws.
  /// </summary>
  protected sealed override TItem CreateItem(Uri uri) =>
    throw new NotSupportedException();

  protected abstract TItem CreateLibrariesItem();

  protected abstract TItem CreateResourcesItem();

  protected abstract TItem CreateItem(ILanguageLibrary library);

  protected abstract TItem CreateItem(ProjectResource resource);

  protected override IProjectFilterAspect CreateFilterAspect() => new ProjectFilterAspect(this);

  protected override IExpandStates<TItem> GetExpandStates(bool keepExpanded)
  {
    // Without kept state, LevelOneExpanded opens only parentless expandable items.
    if (!keepExpanded)
    {
      // initial root expanded; but not recursively.
      return LevelOneExpanded.Expanded();
    }

    return base.GetExpandStates(keepExpanded);
  }

  protected override void BeginLibraryEvents(IProject project)
  {
    base.BeginLibraryEvents(project);
    
    // After the base runs, a null project has nothing more to hook.
    if(project == null) return;
    
    project.Changed += OnProjectChanged;
    project.LibrariesSet += OnProjectLibrariesSet;
    project.ResourcesSet += OnProjectResourcesSet;
    project.StorageSet += OnProjectStorageSet;
    SubscribeProjectLibraries(project.Libraries);
    SubscribeProjectResources(project.Resources);
    // Storage is hooked only when present; a storage assigned later is picked up by
    // OnProjectStorageSet.
    if (project.HasStorage)
      SubscribeProjectStorage(project.Storage);
  }

  protected override void EndLibraryEvents(IProject project)
  {
    base.EndLibraryEvents(project);
    
    // Mirrors BeginLibraryEvents so each handler added there is removed here.
    if(project == null) return;

    project.Changed -= OnProjectChanged;
    project.LibrariesSet -= OnProjectLibrariesSet;
    project.ResourcesSet -= OnProjectResourcesSet;
    project.StorageSet -= OnProjectStorageSet;
    UnsubscribeProjectLibraries(project.Libraries);
    UnsubscribeProjectResources(project.Resources);
    if (project.HasStorage)
      UnsubscribeProjectStorage(project.Storage);
  }

  protected override void OnLibraryExpanded()
  {
    base.OnLibraryExpanded();
    // The title follows the project name while expanded and returns to the default when reduced.
    SetTitle();
  }

  protected override void OnLibraryReduced()
  {
    base.OnLibraryReduced();
    Title = GetDefaultTitle();
  }

  #endregion

  #region abstracted methods

  protected virtual void OnProjectOpened(IProject project)
  {
    StoredStatus = project.StoredStatus;
  }

  protected virtual void OnProjectClosed() {}

  protected virtual void OnReadyOnlyChanged()
  {
    OnPropertyChanged(nameof(Enabled));
  }

  protected virtual void OnStoredStatusChanged()
  {
    OnPropertyChanged(nameof(StoredStatus));
  }

  protected virtual void OnSyncPolicyChanged() {}

  protected virtual void OnProjectChanged(ILibrary library)
  {
    var project = Current;
    
    // Status is updated at once; the code updates are passed to InvokeEvent.
    StoredStatus = project.StoredStatus;

    InvokeEvent(() => {
      TryUpdateCodeProjects(project);
    });
  }

  protected virtual void OnProjectLibrariesSet(IProject project, ProjectLibrariesSetEventArgs args)
  {
    var prev = args.Previous;
    if (prev != null)
    {
      // The replaced collection is unhooked so its Changed events stop reaching this aspect.
      UnsubscribeProjectLibraries(prev);
    }

    SubscribeProjectLibraries(project.Libraries);

    InvokeEvent(() => {
      // Removes the previous collection's libraries from each project code, then applies the
      // current ones.
      RefreshCodeLibraries(project, args.Previous);
    });
  }

  protected virtual void OnProjectResourcesSet(IProject project, ProjectResourcesSetEventArgs args)
  {
    var prev = args.Previous;
    if (prev != null)
    {
      UnsubscribeProjectResources(prev);
    }

    SubscribeProjectResources(project.Resources);

    InvokeEvent(() => {
      RefreshCodeReferences(project, args.Previous);
    });
  }

  protected virtual void OnProjectLibrariesChanged(ProjectLibraries _1, ProjectLibrariesChangedEventArgs args)
  {
    var project = Current;
    
    StoredStatus = project.StoredStatus;

    InvokeEvent(() => {
      // Runs once per change per code, for every code in the list without the ContainsCode check
      // used by RefreshCodeLibraries; two changes and three codes make six calls. Remove strips
      // every library the project lists from the code; Add replaces the code's libraries with the
      // project's.
      foreach (var change in args.Changes)
      foreach (Code code in GetCodesList())
      {
        switch (change.Kind)
        {
          case ChangeKind.Remove:
            TryUnSetCodeLibraries(project.Libraries, code);
            break;
          case ChangeKind.Add:
            TrySetCodeLibraries(project, code);
            break;
          default:
            break;
        }
      }
    });
  }

  protected virtual void OnProjectResourcesChanged(ProjectResources _1,
    ProjectResourcesChangedEventArgs args)
  {
    var project = Current;
    
    StoredStatus = project.StoredStatus;

    InvokeEvent(() => {
      // Same pattern as libraries: each change against each code, Remove removing the project's
      // compile references and Add setting them.
      foreach (var change in args.Changes)
      foreach (Code code in GetCodesList())
      {
        switch (change.Kind)
        {
          case ChangeKind.Remove:
            TryUnSetCodeReferences(project.Resources, code);
            break;
          case ChangeKind.Add:
            TrySetCodeReferences(project, code);
            break;
          default:
            break;
        }
      }
    });
  }

  protected virtual void OnProjectStorageSet(IProject project, StorageSetEventArgs args)
  {
    var prev = args.Previous;
    if (prev != null)
    {
      // The old storage is unhooked before the new one is hooked, so events come from one storage
      // only.
      UnsubscribeProjectStorage(prev);
    }

    if (project.HasStorage)
      SubscribeProjectStorage(project.Storage);

    StoredStatus = Current.StoredStatus;
    // A different storage may differ in read-only state, which feeds Enabled.
    OnReadyOnlyChanged();
  }

  protected virtual void OnProjectStorageLoadOrStore(IStorage storage)
  {
    InvokeEvent(() => {
      StoredStatus = Current.StoredStatus;
      // A load or store syncs project and storage, so the policy goes back to StoragePrevails and
      // later expirations are checked again.
      SyncPolicy = ProjectStorageSyncPolicy.StoragePrevails;
      SetTitle();
    });
  }

  protected virtual void OnProjectStorageChanged(IStorage storage, StorageChangedEventArgs args)
  {
    InvokeEvent(() => {
      StoredStatus = Current.StoredStatus;
      SetTitle();
      switch (args.Kind)
      {
        case StorageChangeKind.Renamed:/* this storage has been renamed */
          // Only a rename re-raises Enabled; other kinds only refresh status and title above.
          OnReadyOnlyChanged();
          break;
        case StorageChangeKind.Create:/* a new child storage has been created */
          break;
        case StorageChangeKind.Removed:/* the child storage has been deleted */
          break;
        case StorageChangeKind.Move:/* the child storage has been moved to other folder */
          break;
        case StorageChangeKind.Rebase:/* the child storage has been moved from other folder */
          break;
      }

      // check this project is expired and we should prompt
      if (m_expDebouncer.CanInvoke)
      {
        // The expiry check is queued through the debouncer rather than awaited in this handler.
        m_expDebouncer.Invoke(async () =>
        {
          await CheckExpiredPolicy();
        });
      }
    });
  }

  #endregion

  #region CodesList

  protected virtual void BeginCodes(ICodesList codes)
  {
    if (codes != null)
    {
      codes.CollectionChanged += OnCodesListCollectionChanged;
    }
  }

  protected virtual void EndCodes(ICodesList codes)
  {
    if (codes != null)
    {
      codes.CollectionChanged -= OnCodesListCollectionChanged;
    }
  }

  protected virtual void OnProjectReloaded()
  {
    // Pushed under m_msgId before an automatic reload.
    Messages.Push(new Message(m_msgId, GetReloadWarningMessage(), MessageKind.Warning));
  }
  
  #endregion

  #region opening and closing project

  /// <summary>
  /// Open(IProject) catches its own failures; this wrapper also catches failures while building
  /// storage or project, logging them and pushing an error message.
  /// </summary>
  protected async Task<bool> TryOpen(Uri uri, bool duringRead)
  {
    try
    {
      return await Open(uri, duringRead);
    }
    catch (Exception error)
    {
      RhinoCode.Logger.Error($"Error opening project | {error}");
      Messages.Push(new Message(m_msgId, GetProjectErrorMessage(), MessageKind.Error));
      HasErrors = true;
      return false; // exception; cannot be opened.
    }
  }

  protected async Task<bool> Open(Uri uri, bool duringRead)
  {
    // Storage and project are created before the language check, so the project can report which
    // languages it needs.
    var storage = RhinoCode.StorageSites.CreateStorage(uri);
    var project = RhinoCode.ProjectServers.CreateProject(storage);

    if (m_languages != null)
    {
      if (duringRead)
      {
        // While reading saved state, the project's language specs are resolved to ids and their
        // readiness is watched; a false result means the project is not opened.
        var langs = m_languages.GetResolvedLanguageIds(project.QueryLanguageSpecs()).Select(id => (LanguageSpec)id).ToArray();
        if (await m_languages.WatchLanguageReadyAsync(langs))
        {
          await Open(project);
          return true;
        }
        
        return false; // too late.
      }

      // Otherwise the call waits until the project's languages are ready; when no languages aspect
      // is set, the project opens without waiting.
      if (await m_languages.WaitLanguageReadyAsync(project))
      {
        // The result of Open(IProject) is not passed on; a failure there shows only through
        // HasErrors.
        await Open(project);
        return true;
      }
      
      return false;
    }

    await Open(project);
    return true;
  }

  protected void SubscribeProjectLibraries(ProjectLibraries libraries)
  {
    libraries.Changed += OnProjectLibrariesChanged;
    // Events are filtered to after-change, so handlers see the collection with the change already
    // applied.
    libraries.EventsFilter = LibraryEventFilter.AfterChange;
    libraries.Events = true;
  }

  protected void SubscribeProjectResources(ProjectResources resources)
  {
    resources.Changed += OnProjectResourcesChanged;
  }

  protected void SubscribeProjectStorage(IStorage storage)
  {
    storage.Loaded += OnProjectStorageLoadOrStore;
    storage.Stored += OnProjectStorageLoadOrStore;
    storage.Changed += OnProjectStorageChanged;
    storage.Events = true;
  }

  protected void UnsubscribeProjectLibraries(ProjectLibraries libraries)
  {
    libraries.Changed -= OnProjectLibrariesChanged;
    // Events are switched off along with unhooking the handler.
    libraries.Events = false;
  }

  protected void UnsubscribeProjectResources(ProjectResources resources)
  {
    resources.Changed -= OnProjectResourcesChanged;
  }

  protected void UnsubscribeProjectStorage(IStorage storage)
  {
    storage.Changed -= OnProjectStorageChanged;
    storage.Loaded -= OnProjectStorageLoadOrStore;
    storage.Stored -= OnProjectStorageLoadOrStore;
    // Events are switched off after all three handlers are removed.
    storage.Events = false;
  }

  #endregion

  #region utils

  protected bool IsReadOnlyProject()
  {
    // HasLibrary is checked first so Current is never read when no project is open.
    return HasLibrary && Current.HasStorage && Current.Storage.IsReadOnly;
  }

  protected void SetTitle()
  {
    // Falls back to the default title when there is no project or its name is null.
    Title = Current?.Identity.Name ?? GetDefaultTitle();
  }

  protected abstract string GetReloadProjectQuestion();

  protected abstract string GetReloadProjectCaption();

  protected abstract string GetCloseModifiedProjectQuestion();

  protected abstract string GetCloseModifiedProjectCaption();

  protected abstract string GetReloadWarningMessage();

  protected abstract string GetProjectErrorMessage();

  protected abstract string GetDefaultTitle();

  #endregion

  #region IListAspect support

  protected void OnCodesListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    // Added codes receive the project settings, removed codes lose them and replaced codes get
    // both; other actions are ignored.
    switch (e.Action)
    {
      case NotifyCollectionChangedAction.Add:
        SetProject(e.NewItems);
        break;
      case NotifyCollectionChangedAction.Remove:
        UnSetProject(e.OldItems);
        break;
      case NotifyCollectionChangedAction.Replace:
        UnSetProject(e.OldItems);
        SetProject(e.NewItems);
        break;
    }
  }

  protected void SetProject(IEnumerable items)
  {
    if (items != null)
    {
      var project = Current;
      if (project != null)
      {
        // Items that are not Code are skipped, and nothing happens when no project is open.
        foreach (var code in items.OfType<Code>())
        {
          TrySetProject(project, code);
        }
      }
    }
  }

  protected void UnSetProject(IEnumerable items)
  {
    if (items != null)
    {
      var project = Current;
      if (project != null)
      {
        foreach (var code in items.OfType<Code>())
        {
          TryUnSetProject(project, code);
        }
      }
    }
  }

  protected void TryUpdateCodeProjects(IProject project)
  {
    if (project == null)
      return;
    
    foreach (var code in GetCodesList())
    {
      TryUpdateProject(project, code);
    }
  }

  protected void TrySetProject(IProject project)
  {
    if (project == null)
      return;
    
    foreach (var code in GetCodesList())
    {
      TrySetProject(project, code);
    }
  }

  protected void TryUnSetProject(IProject project)
  {
    if (project == null)
      return;

    foreach (var code in GetCodesList())
    {
      TryUnSetProject(project, code);
    }
  }

  protected bool TryUpdateProject(IProject project, Code code)
  {
    // Short-circuit or: unset runs only when set returned false, that is when the code is neither
    // in the project nor in one of its libraries.
    return TrySetProject(project, code) || TryUnSetProject(project, code);
  }

  protected bool TrySetProject(IProject project, Code code)
  {
    // The single bar makes all three setters run even after one returns true, and starting from
    // true makes the result true for every project code.
    bool done = true;

    // note: remaining libraries that are check on the project will not be migrate to the code, instead
    // text references will be set from the project libraries.

    if (project.ContainsCode(code))
    {
      return done
             | TrySetCodeParams(project, code)
             | TrySetCodeLibraries(project, code)
             | TrySetCodeReferences(project, code);
    }

    // A code that sits in a project library rather than in the project gets text references to its
    // sibling codes instead.
    if (project.Libraries.TryFindLibrary(code, out var library))
    {
      return TrySetCodeTextReferences(code, library);
    }

    return false; // not found.
  }

  protected bool TryUnSetProject(IProject project, Code code)
  {
    // Same shape as TrySetProject: all three removals run and a project code always yields true.
    bool done = true;

    if (project.ContainsCode(code))
    {
      return done
             | TryUnSetCodeParams(code)
             | TryUnSetCodeLibraries(project.Libraries, code)
             | TryUnSetCodeReferences(project.Resources, code);
    }

    if (project.Libraries.TryFindLibrary(code, out var library))
    {
      return TryUnSetCodeTextReferences(code);
    }

    return false; // not found.
  }

  protected bool TrySetCodeParams(IProject project, Code code)
  {
    // Inputs come from the project's server for the code's language id.
    code.Inputs.Set(project.Server.GetArguments(code.Language.Id));
    return true;
  }

  protected bool TrySetCodeLibraries(IProject project, Code code)
  {
    // Set replaces the code's libraries with the project's.
    code.Libraries.Set(project.Libraries);
    return true;
  }

  protected bool TrySetCodeReferences(IProject project, Code code)
  {
    code.References.Set(project.Resources.GetCompileReferences());
    return true;
  }

  protected bool TrySetCodeTextReferences(Code code, ILanguageLibrary library)
  {
    // For a library holding a.py, b.py and c.py, code b.py gets a and c: its own uri maps to null
    // and OfType drops it, while non-SourceCode entries are wrapped.
    code.Text.References.Set(
      library
        .GetCodes()
        .Select(c =>
        {
          if (c.Uri == code.Uri)
            return null; // self code; not compatible. ignore.
          return c is SourceCode source ? source : new SourceCode(c);
        })
        .OfType<SourceCode>() // ignore null loads
    );
    return true; // just pretend.
  }

  protected bool TryUnSetCodeParams(Code code)
  {
    // Inputs return to the arguments from the global project servers for the language.
    code.Inputs.Set(RhinoCode.ProjectServers.GetArguments(code.Language.Id));
    return true;
  }

  protected bool TryUnSetCodeLibraries(ProjectLibraries libraries, Code code)
  {
    foreach (var library in libraries)
    {
      // Only the given collection's libraries are removed, so libraries added to the code from
      // elsewhere stay.
      code.Libraries.Remove(library);
    }

    return true;
  }

  protected bool TryUnSetCodeReferences(ProjectResources resources, Code code)
  {
    // Only that collection's compile references are removed.
    foreach (var reference in resources.GetCompileReferences())
    {
      code.References.Remove(reference);
    }

    return true;
  }

  protected bool TryUnSetCodeTextReferences(Code code)
  {
    // Clears every text reference, not only those set from the library.
    code.Text.References.Clear();
    return true;
  }

  protected void RefreshCodeLibraries(IProject project, ProjectLibraries previous = default)
  {
    foreach (var code in GetCodesList())
    {
      // Only codes belonging to the project are refreshed; the previous collection's entries are
      // removed first so stale ones do not remain.
      if (project.ContainsCode(code))
      {
        if (previous != null)
        {
          TryUnSetCodeLibraries(previous, code);
        }

        TrySetCodeLibraries(project, code);
      }
    }
  }

  protected void RefreshCodeReferences(IProject project, ProjectResources previous = default)
  {
    foreach (var code in GetCodesList())
    {
      // Same refresh for compile references, removing the previous collection's first.
      if (project.ContainsCode(code))
      {
        if (previous != null)
        {
          TryUnSetCodeReferences(previous, code);
        }

        TrySetCodeReferences(project, code);
      }
    }
  }

  #endregion

  #region change policies

  protected IEnumerable<Code> GetCodesList()
  {
    var listAspect = (IListAspect<Code>)m_codes;
    // A null codes list gives an empty sequence, so callers can loop without checks.
    return listAspect?.GetItems() ?? Enumerable.Empty<Code>();
  }

  protected async Task CheckExpiredPolicy()
  {
    // Returns while a prompt is open or no project is loaded.
    if (m_prompting || m_library == null)
      return; // nothing to do.

    // Acts only on storage that exists, is expired and is not deleted.
    if (m_library.HasStorage && m_library.Storage.IsExpired && !m_library.Storage.IsDeleted)
    {
      if (ProjectStorageSyncPolicy.SourcePrevails == SyncPolicy)
        return; // don't reload or ask; cuz in "codes" policy.

      // Without prompting, a warning is pushed and the project reloads straight away.
      if (!m_promptExpiredStorage || m_prompts == null)
      {
        OnProjectReloaded();
        m_library.TryLoad();
      }
      else
      {
        // Set before awaiting so runs queued during the prompt return early.
        m_prompting = true;
        var response = await m_prompts.PromptQuestionAsync(GetReloadProjectQuestion(),
          GetReloadProjectCaption(), true, false);
        if (response == QuestionResponse.Yes)
        {
          m_library.TryLoad();
        }
        else
        {
          // Declining switches to SourcePrevails, so later expirations are ignored until a load or
          // store resets the policy.
          SyncPolicy = ProjectStorageSyncPolicy.SourcePrevails;
        }

        m_prompting = false;
      }
    }
  }

  #endregion reload

  #region ISerializable

  public override void Read(IReader reader)
  {
    base.Read(reader);
    if (reader.TryReadUri("uri", out var uri))
    {
      // Not awaited, so Read returns before the project opens; the true flag makes Open watch, not
      // wait for, language readiness.
      TryOpen(uri, true); // async; ignore
    }
  }
  
  public override void Write(IWriter writer)
  {
    base.Write(writer);
    // The uri is written only for a project with storage; Read looks for the same "uri" key.
    if (HasLibrary && Current.HasStorage)
    {
      writer.WriteUri("uri", Current.Storage.Uri);
    }
  }

  #endregion

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Setting each to null runs its setter, so Codes = null unhooks the collection handler
      // through EndCodes.
      Languages = null;
      Prompts = null;
      Recents = null;
      Codes = null;
      
    }
    base.Dispose(disposing);
  }

  #region sub-types

  /// <summary>
  /// A tree node for a project path, code, library or resource; linked nodes whose target storage
  /// is missing become unexpandable, unlinked and carry an error message.
  /// </summary>
  public abstract new class ProjectItem : LibraryAspect<IProject, IProjectFilterAspect, TItem, IProjectItem, IProjectShelf, ProjectPath, ProjectCode>.LibraryItem, IProjectItem
  {
    /// <summary>
    /// Set only by the library constructor and read back by TryGet.
    /// </summary>
    protected readonly ILanguageLibrary m_library;
    /// <summary>
    /// Set only by the resource constructor and read back by TryGet.
    /// </summary>
    protected readonly ProjectResource m_resource;

    public ProjectItemKind Kind { get; }

    /// <summary>
    /// Relies on the enum order: every kind from Libraries onward counts as a group.
    /// </summary>
    public bool IsGroup => Kind >= ProjectItemKind.Libraries;

    /// <summary>
    /// Starts true; constructors set it false for paths and for links whose target does not exist.
    /// </summary>
    public bool IsLinked { get; protected set; } = true;

    #region unlinked cases

    protected ProjectItem(ProjectsAspect<TItem> model, ProjectPath path)
      : base(model, path)
    {
      // Paths are never linked.
      Kind = ProjectItemKind.Path;
      IsLinked = false; // always unlinked.
    }

    #endregion path case

    #region linked cases

    protected ProjectItem(ProjectsAspect<TItem> model, ProjectCode code)
      : base(model, code)
    {
      Kind = ProjectItemKind.Code;
      // A missing code file leaves the node unexpandable, unlinked, with an error message and no
      // children.
      if (!RhinoCode.StorageSites.TryExists(code.Uri))
      {
        IsExpandable = false; // cannot expand broken ones.
        IsLinked = false; // linked code is missing.
        Message = new Message(m_msgId, GetMissingErrorMessage(code), MessageKind.Error);
        DropChildren();
      }
    }

    protected ProjectItem(ProjectsAspect<TItem> model, ILanguageLibrary library)
      : base(model)
    {
      m_library = library;
      Kind = ProjectItemKind.Library;
      // The title comes from the library base name before checking whether the base exists.
      Title = library.Base.GetName();
      if (!RhinoCode.StorageSites.TryExists(library.Base))
      {
        IsExpandable = false; // cannot expand broken ones.
        IsLinked = false; // linked library is missing.
        Message = new Message(m_msgId, GetMissingErrorMessage(library), MessageKind.Error);
        DropChildren();
      }
    }

    protected ProjectItem(ProjectsAspect<TItem> model, ProjectResource resource)
      : base(model)
    {
      m_resource = resource;
      Kind = ProjectItemKind.Resource;
      // The title is copied from the resource when the node is built.
      Title = resource.Title; // cache.
      if (!RhinoCode.StorageSites.TryExists(resource.Uri))
      {
        IsExpandable = false; // cannot expand broken ones.
        IsLinked = false; // linked resource is missing.
        Message = new Message(m_msgId, GetMissingErrorMessage(resource), MessageKind.Error);
        DropChildren();
      }
    }

    #endregion linked cases

    protected ProjectItem(ProjectItemKind kind, Uri uri)
      : base(uri)
    {
      // Sets only the kind; IsLinked keeps its default of true.
      this.Kind = kind;
    }

    protected abstract string GetMissingErrorMessage(ProjectCode code);

    protected abstract string GetMissingErrorMessage(ILanguageLibrary library);

    protected abstract string GetMissingErrorMessage(ProjectResource resource);

    public bool TryGet(out ILanguageLibrary library)
    {
      library = m_library;
      return library != null;
    }

    public bool TryGet(out ProjectResource resource)
    {
      resource = m_resource;
      return resource != null;
    }

    public override Task<bool> TryExpandItem(CancellationToken token, ILibraryFilter filter)
    {
      // Nodes with a message, such as missing links, and generic nodes report success without
      // expanding.
      if (HasMessage || m_generic)
      {
        return Task.FromResult(true);
      }

      return base.TryExpandItem(token, filter);
    }

    public override Task TryReduce()
    {
      if (m_generic)
      {
        // Generic nodes report success without reducing.
        return Task.FromResult(true);
      }

      return base.TryReduce();
    }

    protected override bool TryTraverse(LibraryAspect<IProject, IProjectFilterAspect, TItem, IProjectItem> model, ILibraryPath path, ILibraryFilter filter)
    {
      var traverse = base.TryTraverse(model, path, filter);

      // After a successful traversal of the root, the Libraries and Resources groups are added
      // below it.
      if (traverse && path.IsRoot)
      {
        return TryExpandProject();
      }

      return traverse;
    }

    protected bool TryExpandProject()
    {
      if (!TryGetModel<ProjectsAspect<TItem>>(out var model))
        return false;

      var hasSearchTerm = model.FiltersAspect.HasSearchTerm;
      // While a search term is active the Libraries group is left out.
      if (!hasSearchTerm)
      {
        // load libraries group
        try
        {
          var librariesGroupItem = model.CreateLibrariesItem();
          foreach (var library in model.Current.Libraries)
          {
            librariesGroupItem.AdoptChild(model.CreateItem(library));
          }
          m_childs.Add(librariesGroupItem);
          // The group is marked expanded after being added, but its children are not.
          librariesGroupItem.Expanded = true; // auto-expand; as if it was expanded; but not recursively.
        }
        catch (Exception error)
        {
          RhinoCode.Logger.Error($"Error expanding project libraries | {error}");
          return false; // exception; cannot be expanded. failing.
        }
      }

      // load resources group
      try
      {
        var resourcesGroupItem = model.CreateResourcesItem();
        foreach (var resource in model.Current.Resources)
        {
          // Equivalent to no search term or the resource passing the filter; with a term, five
          // resources of which two pass give a group of two.
          if ((hasSearchTerm && model.FiltersAspect.Passes(resource)) || !hasSearchTerm)
          {
            resourcesGroupItem.AdoptChild(model.CreateItem(resource));
          }
        }

        // With a term the group is added only when a resource matched; without one it is always
        // added, even when empty.
        if ((hasSearchTerm && resourcesGroupItem.Children.Any()) || !hasSearchTerm)
          m_childs.Add(resourcesGroupItem);
        
        // The group is marked expanded even when it was not added.
        resourcesGroupItem.Expanded = true; // auto-expand; as if it was expanded; but not recursively.
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error($"Error expanding project resources | {error}");
        return false; // exception; cannot be expanded. failing.
      }

      return true;
    }
  }

  /// <summary>
  /// Provides an <see cref="IExpandStates{TItem}"/> implementation with same as expand or not value.
  /// </summary>
  protected class LevelOneExpanded : IExpandStates<TItem>
  {
    /// <summary>
    /// Gets an instance of <see cref="LevelOneExpanded"/> class.
    /// </summary>
    /// <returns>A new <see cref="LevelOneExpanded"/> instance.</returns>
    public static LevelOneExpanded Expanded() => new();

    /// <summary>
    /// Gets a context states with <see cref="Boolean"/> as the expanded value.
    /// </summary>
    /// <returns>The key type expanded or not value.</returns>
    public bool TryGetExpanded(TItem item, out bool expanded)
    {
      // Always reports a value: only parentless expandable items are expanded, so only the roots
      // open.
      expanded = item.Parent == null && item.IsExpandable; // expand root items.
      return true;
    }
  }

  #endregion
}
