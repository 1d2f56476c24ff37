// Stand-in for the host scripting core (Rhino.Runtime.Code): Project<...>, the base of a kind of project: its codes
// (all in the project's root folder), identity, settings, libraries and resources, attached to the storage (file) it
// is read from and written to; what a project writes to its file, and how it builds packages, is the derived class's.
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Projects;

public abstract class Project<TCode, TPath, TIdentity, TSettings, TLibraries, TResources> : IProject, ISerializable
  where TCode : ProjectCode
  where TPath : ProjectPath
  where TIdentity : ProjectIdentity
  where TSettings : ProjectSettings
  where TLibraries : ProjectLibraries, new()
  where TResources : ProjectResources, new()
{
  protected List<TCode> m_codes = new List<TCode>();
  TLibraries m_libraries = new TLibraries();
  TResources m_resources = new TResources();

  protected Project() { }

  protected Project(Guid id) { Id = id; }

  protected Project(Guid id, IEnumerable<TCode> codes) : this(id) { m_codes.AddRange(codes); }

  public Guid Id { get; set; } = Guid.NewGuid();
  public abstract TIdentity Identity { get; protected set; }
  public abstract TSettings Settings { get; protected set; }

  public TLibraries Libraries
  {
    get => m_libraries;
    set
    {
      var previous = m_libraries;
      m_libraries = value ?? new TLibraries();
      LibrariesSet?.Invoke(this, new ProjectLibrariesSetEventArgs(previous));
    }
  }

  public TResources Resources
  {
    get => m_resources;
    set
    {
      var previous = m_resources;
      m_resources = value ?? new TResources();
      ResourcesSet?.Invoke(this, new ProjectResourcesSetEventArgs(previous));
    }
  }

  ProjectIdentity IProject.Identity => Identity;
  ProjectSettings IProject.Settings => Settings;
  ProjectLibraries IProject.Libraries => Libraries;
  ProjectResources IProject.Resources => Resources;

  /// <summary>The server that created the project (when one did).</summary>
  public virtual IProjectServer Server { get; set; }

  public IStorage Storage { get; private set; }
  public bool HasStorage => Storage is not null;
  public StorageStatus StoredStatus => !HasStorage ? StorageStatus.NoStorage : Storage.Exists ? StorageStatus.UpToDate : StorageStatus.NonExistent;

  /// <summary>The folder of the project's file (the scripting core's folder when it has none).</summary>
  public Uri Base => HasStorage ? Storage.Uri.GetParentUri() : RhinoCode.Base;

  public virtual IEnumerable<ProjectPackageBuild> PackageBuilds => Array.Empty<ProjectPackageBuild>();
  public virtual IEnumerable<ProjectPackageServer> PackageServers => Array.Empty<ProjectPackageServer>();
  public virtual IEnumerable<ProjectPublishTarget> PublishTargets => Array.Empty<ProjectPublishTarget>();

  bool m_events;

  /// <summary>True while the project raises its events (and watches what it needs to).</summary>
  public bool Events
  {
    get => m_events;
    set
    {
      if (m_events == value) return;
      m_events = value;
      if (value) OnEventsEnabled();
      else OnEventsDisabled();
    }
  }

  protected virtual void OnEventsEnabled() { }
  protected virtual void OnEventsDisabled() { }
  public LibraryEventFilter EventsFilter { get; set; }
  public event Action<ILibrary> Changed;
  public event Action<IProject, ProjectLibrariesSetEventArgs> LibrariesSet;
  public event Action<IProject, ProjectResourcesSetEventArgs> ResourcesSet;
  public event Action<IProject, StorageSetEventArgs> StorageSet;

  /// <summary>The project code that stands for <paramref name="code"/>.</summary>
  protected abstract TCode CreateCode(ICode code);

  /// <summary>A folder of the project at <paramref name="uri"/>.</summary>
  protected abstract TPath CreatePath(Uri uri);

  #region Codes
  public IEnumerable<TCode> GetCodes() => m_codes.ToArray();

  public virtual bool ContainsCode(ICode code) => m_codes.Any(c => c.Id == code.Id);

  public ProjectCode Find(Guid id) => m_codes.FirstOrDefault(c => c.Id == id);

  public ProjectCode Add(ICode code) => Add(code as TCode ?? CreateCode(code));

  public ProjectCode Add(ProjectPath path, ICode code) => path is TPath p ? Add(p, code as TCode ?? CreateCode(code)) : Add(code);

  /// <summary>Adds a code of the project (a project may keep it under a folder of its own).</summary>
  public virtual TCode Add(TCode code)
  {
    m_codes.Add(code);
    OnChanged();
    return code;
  }

  public virtual TCode Add(TPath path, TCode code) => Add(code);

  /// <summary>The uri and the path of the project's root (the folder of its file).</summary>
  protected Uri m_rootUri => Base;
  protected TPath m_rootPath => Root;

  /// <summary>The code of <paramref name="id"/>, else null.</summary>
  protected TCode FindCode(Guid id) { lock (m_codes) return m_codes.FirstOrDefault(c => c.Id == id); }

  /// <summary>Adds <paramref name="code"/> under the lock of the codes, then tells of the new code and the change.</summary>
  protected void LockAndAdd(TCode code)
  {
    lock (m_codes) m_codes.Add(code);
    OnCodeAdded(code);
    OnChanged();
  }

  /// <summary>Removes the code of <paramref name="id"/> under the lock of the codes.</summary>
  protected void LockAndRemove(Guid id)
  {
    bool removed;
    lock (m_codes) removed = m_codes.RemoveAll(c => c.Id == id) > 0;
    if (removed) OnChanged();
  }

  /// <summary>Called when a code joins the project (derived projects watch it).</summary>
  protected virtual void OnCodeAdded(TCode code) { }

  /// <summary>Removes the code of <paramref name="id"/>; the code removed (null when there was none).</summary>
  public virtual TCode Remove(Guid id)
  {
    var code = m_codes.FirstOrDefault(c => c.Id == id);
    if (code is not null && m_codes.Remove(code))
      OnChanged();
    return code;
  }

  void IProject.Remove(Guid id) => Remove(id);
  void IProject.Relink(Guid id, Uri uri) => Relink(id, uri);

  /// <summary>Builds the code into the project's packages.</summary>
  public void Promote(Guid id) => SetExposure(id, ProjectCodeExposure.Public);

  /// <summary>Keeps the code in the project but out of its packages.</summary>
  public void Demote(Guid id) => SetExposure(id, ProjectCodeExposure.Private);

  void SetExposure(Guid id, ProjectCodeExposure exposure)
  {
    if (Find(id) is { } code)
    {
      code.Exposure = exposure;
      OnChanged();
    }
  }

  /// <summary>Points the code of <paramref name="id"/> at another storage; the code (null when there is none).</summary>
  public virtual TCode Relink(Guid id, Uri uri)
  {
    var code = m_codes.FirstOrDefault(c => c.Id == id);
    if (code is not null)
    {
      code.Relink(uri);
      OnChanged();
    }
    return code;
  }

  public IEnumerable<LanguageSpec> QueryLanguageSpecs() => m_codes.Select(c => c.LanguageSpec).Distinct().ToArray();

  protected void OnChanged() { if (Events) Changed?.Invoke(this); }
  #endregion

  #region Folders: the codes are kept in the project's root folder
  TPath Root => CreatePath(Base);

  /// <summary>The folders of the project (none: the codes are in its root folder unless the project says otherwise).</summary>
  protected virtual IEnumerable<TPath> SafeGetPaths() => Array.Empty<TPath>();
  protected virtual IEnumerable<TPath> SafeGetPaths(TPath path) => Array.Empty<TPath>();
  protected virtual IEnumerable<TCode> SafeGetCodes() => GetCodes();
  protected virtual IEnumerable<TCode> SafeGetCodes(TPath path) => GetCodes();
  /// <summary>The folders and codes under <paramref name="path"/>, at any depth.</summary>
  protected virtual IEnumerable<TPath> SafeTraversePaths(TPath path) => SafeGetPaths(path);
  protected virtual IEnumerable<TCode> SafeTraverseCodes(TPath path) => SafeGetCodes(path);

  IEnumerable<ProjectPath> ILibrary<IProjectShelf, ProjectPath, ProjectCode>.GetPaths() => SafeGetPaths();
  IEnumerable<ProjectPath> ILibrary<IProjectShelf, ProjectPath, ProjectCode>.GetPaths(ProjectPath path) => path is TPath p ? SafeGetPaths(p) : Array.Empty<TPath>();
  IEnumerable<ProjectCode> ILibrary<IProjectShelf, ProjectPath, ProjectCode>.GetCodes() => SafeGetCodes();
  IEnumerable<ProjectCode> ILibrary<IProjectShelf, ProjectPath, ProjectCode>.GetCodes(ProjectPath path) => path is TPath p ? SafeGetCodes(p) : SafeGetCodes();
  IProjectShelf ILibrary<IProjectShelf, ProjectPath, ProjectCode>.Traverse() => new Shelf(Root, SafeTraversePaths(Root), SafeTraverseCodes(Root));
  IProjectShelf ILibrary<IProjectShelf, ProjectPath, ProjectCode>.Traverse(ProjectPath path) => Traverse(path);
  IProjectShelf ILibrary<IProjectShelf, ProjectPath, ProjectCode>.Traverse(ILibraryFilter filter) => Traverse(Root);
  IProjectShelf ILibrary<IProjectShelf, ProjectPath, ProjectCode>.Traverse(ProjectPath path, ILibraryFilter filter) => Traverse(path);

  Shelf Traverse(ProjectPath path) => path is TPath p ? new Shelf(p, SafeTraversePaths(p), SafeTraverseCodes(p)) : new Shelf(path, Array.Empty<TPath>(), SafeGetCodes());
  ProjectCode ILibrary<IProjectShelf, ProjectPath, ProjectCode>.FindCode(ICode code) => m_codes.FirstOrDefault(c => c.Id == code.Id);
  ProjectCode ILibrary<IProjectShelf, ProjectPath, ProjectCode>.FindCode(Guid id) => Find(id);

  IEnumerable<ICode> ILibrary.GetCodes() => GetCodes();
  IEnumerable<ILibraryPath> ILibrary.GetPaths() => SafeGetPaths();
  IEnumerable<ILibraryPath> ILibrary.GetPaths(ILibraryPath path) => path is TPath p ? SafeGetPaths(p) : Array.Empty<TPath>();
  IEnumerable<ICode> ILibrary.GetCodes(ILibraryPath path) => path is TPath p ? SafeGetCodes(p) : SafeGetCodes();
  ILibraryShelf ILibrary.Traverse() => Traverse(Root);
  ILibraryShelf ILibrary.Traverse(ILibraryPath path) => path is ProjectPath p ? Traverse(p) : Traverse(Root);
  ILibraryShelf ILibrary.Traverse(ILibraryFilter filter) => Traverse(Root);
  ILibraryShelf ILibrary.Traverse(ILibraryPath path, ILibraryFilter filter) => path is ProjectPath p ? Traverse(p) : Traverse(Root);
  ICode ILibrary.FindCode(ICode code) => m_codes.FirstOrDefault(c => c.Id == code.Id);
  ICode ILibrary.FindCode(Guid id) => Find(id);

  sealed class Shelf : LibraryShelf<ProjectPath, ProjectCode>, IProjectShelf
  {
    public Shelf(ProjectPath path, IEnumerable<ProjectCode> codes) : base(path, Array.Empty<ProjectPath>(), codes) { }
    public Shelf(ProjectPath path, IEnumerable<ProjectPath> paths, IEnumerable<ProjectCode> codes) : base(path, paths, codes) { }
  }
  #endregion

  #region Storage
  /// <summary>The data the project writes to the storage whose current state is <paramref name="currentState"/>.</summary>
  protected abstract StorageData Write(StorageState currentState, StorableSerializerContext context);

  /// <summary>Reads the project from the state of its storage.</summary>
  protected abstract void Read(StorageState currentState);

  /// <summary>The error raised when the project is stored to a kind of file it only reads.</summary>
  protected virtual ProjectReadOnlyStorageException CreateReadOnlyFilterException(IStorageFilter filter)
    => new ProjectReadOnlyStorageException(filter, $"Can not store project as {filter.Description}");

  public bool TryLoad()
  {
    if (!HasStorage || !Storage.Exists)
      return false;
    Read(Storage.Load());
    return true;
  }

  public bool TryLoad(IStorage storage)
  {
    SetStorage(storage);
    return TryLoad();
  }

  public void Store() => Store(Storage ?? throw new StorageSiteException("Project has no storage", null));

  /// <summary>Writes the project to <paramref name="storage"/>, which becomes its storage; a kind of file the project
  /// writes nothing to is read-only.</summary>
  public void Store(IStorage storage)
  {
    var data = Write(new StorageState(storage.Uri, StorageData.Empty, StorageEvent.Save), new StorableSerializerContext());
    if (data.Bytes.Length == 0)
    {
      var filter = (Server?.StorageFilters ?? Array.Empty<IStorageFilter>())
        .Concat(RhinoCode.ProjectServers.SelectMany(s => s.StorageFilters))
        .FirstOrDefault(f => f.Passes(storage.Uri))
        ?? new StorageExtensionFilter(storage.Uri.GetExtension(), storage.Uri.GetExtension());
      throw CreateReadOnlyFilterException(filter);
    }

    storage.Store(data);
    SetStorage(storage);
  }

  public bool TryStore()
  {
    if (!HasStorage)
      return false;
    try
    {
      Store(Storage);
      return true;
    }
    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ProjectReadOnlyStorageException)
    {
      return false;
    }
  }

  void SetStorage(IStorage storage)
  {
    if (ReferenceEquals(storage, Storage))
      return;
    var previous = Storage;
    Storage = storage;
    StorageSet?.Invoke(this, new StorageSetEventArgs(previous));
  }
  #endregion

  #region Packages
  public abstract void Package(Host host, ProjectPackageBuild build, IProgress<ProgressReport> progress);
  public abstract void Preview(Host host, ProjectPackageBuild build, IProgress<ProgressReport> progress);
  public abstract Task Publish(Host host, ProjectPackageBuild build, ProjectPackageServer server, IProgress<ProgressReport> progress);
  #endregion

  #region Serialization
  public virtual void Read(IReader reader)
  {
    if (reader.TryReadGuid("id", out var id)) Id = id;
    if (reader.TryGetReader("identity", out var identity)) Identity.Read(identity);
    if (reader.TryGetReader("settings", out var settings)) Settings.Read(settings);
    reader.TryRead("libraries", Libraries);
    reader.TryRead("resources", Resources);
    if (reader.TryReadArray<TCode>("codes", out var codes))
      m_codes = codes.ToList();
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteGuid("id", Id);
    writer.Write("identity", Identity);
    writer.Write("settings", Settings);
    writer.Write("libraries", Libraries);
    writer.Write("resources", Resources);
    writer.WriteArray("codes", m_codes);
  }
  #endregion

  public override string ToString() => Identity?.Name ?? Id.ToString();
}
