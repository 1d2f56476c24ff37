// Stand-in for the host scripting core (Rhino.Runtime.Code): common base of the language libraries: keeps the library's codes.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageLibrary : ILanguageLibrary
{
  readonly object m_lock = new object();
  readonly List<ICode> m_codes = new List<ICode>();

  protected LanguageLibrary(LanguageSpec spec, Uri @base, string name)
  {
    LanguageSpec = spec;
    Base = @base;
    Name = name;
  }

  public LanguageSpec LanguageSpec { get; }
  public Uri Base { get; }
  public string Name { get; }
  public LibraryEventFilter EventsFilter { get; set; }

  public IEnumerable<ICode> GetCodes() { lock (m_lock) return m_codes.ToArray(); }

  public bool Events { get; set; }
  public event Action<ILibrary> Changed;

  #region Folders: the codes are kept in one folder, the base
  ILibraryPath Root => new Storage.LibraryPath(Base, true);

  public IEnumerable<ILibraryPath> GetPaths() => Array.Empty<ILibraryPath>();
  public IEnumerable<ILibraryPath> GetPaths(ILibraryPath path) => Array.Empty<ILibraryPath>();
  public IEnumerable<ICode> GetCodes(ILibraryPath path) => path is null || path.Uri == Base ? GetCodes() : Array.Empty<ICode>();

  public ILibraryShelf Traverse() => Traverse(Root);
  public ILibraryShelf Traverse(ILibraryPath path) => new Storage.LibraryShelf<ILibraryPath, ICode>(path, Array.Empty<ILibraryPath>(), GetCodes(path));
  public ILibraryShelf Traverse(ILibraryFilter filter) => Traverse(Root, filter);
  public ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter) => Traverse(path);

  public ICode FindCode(ICode code) => GetCodes().FirstOrDefault(c => c.Id == code.Id || (c.Uri is not null && c.Uri == code.Uri));
  public ICode FindCode(Guid id) => GetCodes().FirstOrDefault(c => c.Id == id);
  #endregion

  public void Add(ICode code)
  {
    lock (m_lock) m_codes.Add(code);
    OnLibraryChanged();
  }

  protected virtual void OnLibraryChanged() { if (Events) Changed?.Invoke(this); }

  /// <summary>A library is read back by its language from its location (see LanguageStoredLibraryProxy); it writes where it is.</summary>
  public virtual void Read(IReader reader) { }

  public virtual void Write(IWriter writer)
  {
    writer.WriteString("language", LanguageSpec.ToString());
    writer.WriteUri("base", Base);
    writer.WriteString("name", Name);
  }
}
