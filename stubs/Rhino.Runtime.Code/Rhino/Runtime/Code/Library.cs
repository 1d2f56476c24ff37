// Stand-in for the host scripting core (Rhino.Runtime.Code): Library<T>, a library that keeps its codes in memory.

namespace Rhino.Runtime.Code;

public abstract class Library<T> : ILibrary, IEnumerable<T> where T : ICode
{
  readonly object m_lock = new object();
  protected List<T> m_codes = new List<T>();

  protected Library(Uri @base) { Base = @base; }

  public Uri Base { get; protected set; }

  public IEnumerable<T> GetCodes() { lock (m_lock) return m_codes.ToArray(); }

  IEnumerable<ICode> ILibrary.GetCodes() => GetCodes().Cast<ICode>();

  protected void LockAndAdd(T code) { lock (m_lock) m_codes.Add(code); }

  public bool Events { get; set; }
  public LibraryEventFilter EventsFilter { get; set; }
  public event Action<ILibrary> Changed;

  /// <summary>Raises <see cref="Changed"/> (when events are on).</summary>
  protected void OnChanged() { if (Events) Changed?.Invoke(this); }

  #region Folders: the codes are kept in one folder, the base
  ILibraryPath Root => new Storage.LibraryPath(Base, true);

  public IEnumerable<ILibraryPath> GetPaths() => Array.Empty<ILibraryPath>();
  public IEnumerable<ILibraryPath> GetPaths(ILibraryPath path) => Array.Empty<ILibraryPath>();
  public IEnumerable<ICode> GetCodes(ILibraryPath path) => path is null || path.Uri == Base ? GetCodes().Cast<ICode>() : Array.Empty<ICode>();

  public ILibraryShelf Traverse() => Traverse(Root);
  public ILibraryShelf Traverse(ILibraryPath path) => new Storage.LibraryShelf<ILibraryPath, ICode>(path, Array.Empty<ILibraryPath>(), GetCodes(path));
  public ILibraryShelf Traverse(ILibraryFilter filter) => Traverse(Root, filter);
  public ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter) => Traverse(path);

  public ICode FindCode(ICode code) => GetCodes().FirstOrDefault(c => c.Id == code.Id || (c.Uri is not null && c.Uri == code.Uri));
  public ICode FindCode(Guid id) => GetCodes().FirstOrDefault(c => c.Id == id);
  #endregion

  public IEnumerator<T> GetEnumerator() => GetCodes().GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
