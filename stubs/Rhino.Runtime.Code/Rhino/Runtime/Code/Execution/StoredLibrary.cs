// Stand-in for the host scripting core (Rhino.Runtime.Code): a typed view of the library a storage site holds under a base uri; the derived class gives the typed listings.

namespace Rhino.Runtime.Code.Execution;

public abstract class StoredLibrary<TShelf, TPath, TCode> : IStorageSiteLibrary<TShelf, TPath, TCode> where TShelf : ILibraryShelf<TPath, TCode> where TPath : ILibraryPath where TCode : ICode
{
  protected readonly IStorageSiteLibrary m_library;

  protected StoredLibrary(IStorageSite site, Uri baseUri, LanguageSpec languageSpec)
    : this(site.Query(baseUri, languageSpec)) { }

  protected StoredLibrary(IStorageSiteLibrary library)
  {
    m_library = library;
  }

  public Uri Base => m_library.Base;

  public bool EnumerateHidden { get => m_library.EnumerateHidden; set => m_library.EnumerateHidden = value; }
  public bool Events { get => m_library.Events; set => m_library.Events = value; }
  public LibraryEventFilter EventsFilter { get => m_library.EventsFilter; set => m_library.EventsFilter = value; }

  public event Action<ILibrary> Changed
  {
    add => m_library.Changed += value;
    remove => m_library.Changed -= value;
  }

  public abstract IEnumerable<TPath> GetPaths();
  public abstract IEnumerable<TPath> GetPaths(TPath path);
  public abstract IEnumerable<TCode> GetCodes();
  public abstract IEnumerable<TCode> GetCodes(TPath path);

  public abstract TShelf Traverse();
  public abstract TShelf Traverse(TPath path);
  public abstract TShelf Traverse(ILibraryFilter filter);
  public abstract TShelf Traverse(TPath path, ILibraryFilter filter);

  public abstract TCode FindCode(ICode code);
  public abstract TCode FindCode(Guid id);

  IEnumerable<ILibraryPath> ILibrary.GetPaths() => GetPaths().Cast<ILibraryPath>();
  IEnumerable<ILibraryPath> ILibrary.GetPaths(ILibraryPath path) => path is TPath typed ? GetPaths(typed).Cast<ILibraryPath>() : Array.Empty<ILibraryPath>();
  IEnumerable<ICode> ILibrary.GetCodes() => GetCodes().Cast<ICode>();
  IEnumerable<ICode> ILibrary.GetCodes(ILibraryPath path) => path is TPath typed ? GetCodes(typed).Cast<ICode>() : Array.Empty<ICode>();
  ILibraryShelf ILibrary.Traverse() => Traverse();
  ILibraryShelf ILibrary.Traverse(ILibraryPath path) => path is TPath typed ? Traverse(typed) : null;
  ILibraryShelf ILibrary.Traverse(ILibraryFilter filter) => Traverse(filter);
  ILibraryShelf ILibrary.Traverse(ILibraryPath path, ILibraryFilter filter) => path is TPath typed ? Traverse(typed, filter) : null;
  ICode ILibrary.FindCode(ICode code) => FindCode(code);
  ICode ILibrary.FindCode(Guid id) => FindCode(id);
}
