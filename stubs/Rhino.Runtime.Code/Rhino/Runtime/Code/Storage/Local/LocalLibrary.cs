// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of the local file system as a library: its sub-folders are the paths, its files (of a language that fits the spec) the codes.

namespace Rhino.Runtime.Code.Storage.Local;

public sealed class LocalLibrary : IStorageSiteLibraryMutable, IStorageSiteFastLibrary
{
  readonly LanguageSpec m_spec;
  readonly HashSet<Uri> m_expanded = new HashSet<Uri>();

  public LocalLibrary(Uri uri, LanguageSpec spec)
  {
    Base = new Uri(uri.LocalPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, '/') + System.IO.Path.DirectorySeparatorChar);
    m_spec = spec ?? LanguageSpec.Any;
  }

  public Uri Base { get; }
  public bool EnumerateHidden { get; set; }
  public bool Events { get; set; }
  public LibraryEventFilter EventsFilter { get; set; }
  public event Action<ILibrary> Changed;
  public bool IsReadOnly => false;

  ILibraryPath Root => new LibraryPath(Base, true);
  static Uri FolderUri(string path) => new Uri(path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar);

  bool Shows(string path)
    => EnumerateHidden || (!System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar)).StartsWith(".")
                           && !new FileInfo(path).Attributes.HasFlag(FileAttributes.Hidden));

  /// <summary>A file is a code when any language is asked for, else when a language that fits the spec claims it.</summary>
  bool IsCode(string file)
  {
    if (LanguageSpec.Any.Equals(m_spec)) return true;
    var uri = new Uri(file);
    return RhinoCode.Languages.WherePasses(m_spec).Any(l => l.Specifiers.Any(s => s.TrySpecify(uri, out _)));
  }

  IEnumerable<ILibraryPath> ChildPaths(string folder)
    => Directory.Exists(folder)
      ? Directory.GetDirectories(folder).Where(Shows).OrderBy(d => d).Select(d => (ILibraryPath)new LibraryPath(FolderUri(d))).ToArray()
      : Array.Empty<ILibraryPath>();

  IEnumerable<ICode> ChildCodes(string folder)
    => Directory.Exists(folder)
      ? Directory.GetFiles(folder).Where(f => Shows(f) && IsCode(f)).OrderBy(f => f).Select(f => (ICode)new StorageEntry(new Uri(f))).ToArray()
      : Array.Empty<ICode>();

  IEnumerable<string> AllFolders()
  {
    yield return Base.LocalPath;
    if (!Directory.Exists(Base.LocalPath)) yield break;
    var pending = new Stack<string>(new[] { Base.LocalPath });
    while (pending.Count > 0)
      foreach (var sub in Directory.GetDirectories(pending.Pop()).Where(Shows))
      {
        yield return sub;
        pending.Push(sub);
      }
  }

  public IEnumerable<ILibraryPath> GetPaths() => new[] { Root }.Concat(AllFolders().Skip(1).Select(d => (ILibraryPath)new LibraryPath(FolderUri(d)))).ToArray();
  public IEnumerable<ILibraryPath> GetPaths(ILibraryPath path) => ChildPaths(path.Uri.LocalPath);
  public IEnumerable<ICode> GetCodes() => AllFolders().SelectMany(ChildCodes).ToArray();
  public IEnumerable<ICode> GetCodes(ILibraryPath path) => ChildCodes(path.Uri.LocalPath);

  public ILibraryShelf Traverse() => Traverse(Root);
  public ILibraryShelf Traverse(ILibraryPath path) => new LibraryShelf<ILibraryPath, ICode>(path, GetPaths(path), GetCodes(path));
  public ILibraryShelf Traverse(ILibraryFilter filter) => Traverse(Root);
  public ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter) => Traverse(path);

  public ICode FindCode(ICode code) => code?.Uri is { } uri ? GetCodes().FirstOrDefault(c => c.Uri == uri) : null;
  public ICode FindCode(Guid id) => null;

  #region Fast listing
  public bool IsExpanded(ILibraryPath path) => m_expanded.Contains(path.Uri);

  public Task Expand(ILibraryPath path, CancellationToken token)
  {
    m_expanded.Add(path.Uri);
    return Task.CompletedTask;
  }

  public Task Expand(ILibraryPath path, ILibraryFilter filter, CancellationToken token) => Expand(path, token);

  public void Reduce(ILibraryPath path) => m_expanded.Remove(path.Uri);

  public Task Visit(ILibraryVisitor visitor, CancellationToken token)
  {
    visitor.Begin();
    foreach (var path in GetPaths())
    {
      if (token.IsCancellationRequested) break;
      visitor.Visit(path);
    }
    foreach (var code in GetCodes())
    {
      if (token.IsCancellationRequested) break;
      visitor.Visit(code);
    }
    visitor.End();
    return Task.CompletedTask;
  }
  #endregion

  #region Changes
  public void Make(Uri uri)
  {
    Directory.CreateDirectory(uri.LocalPath);
    OnChanged();
  }

  public IStorage Load(Uri uri)
  {
    var storage = new FileStorage(uri.LocalPath);
    if (!storage.Exists) storage.Store(StorageData.Empty);
    OnChanged();
    return storage;
  }

  public void Move(Uri uri, Uri newUri)
  {
    LocalStorageSite.Instance.Move(uri, newUri);
    OnChanged();
  }

  public void Remove(Uri uri)
  {
    LocalStorageSite.Instance.Remove(uri);
    OnChanged();
  }

  void OnChanged() { if (Events) Changed?.Invoke(this); }
  #endregion
}
