// Stand-in for the host scripting core (Rhino.Runtime.Code): SiteLibrary<T>, a storage site library of codes kept in memory; its folders are the folders of the codes' uris under the base.

namespace Rhino.Runtime.Code.Storage;

/// <summary>
/// Keeps its codes in a list and answers library queries from it: codes count unless hidden,
/// folders are each folder from a listed code's folder up to but not including the base, and
/// lookups match id or uri.
/// </summary>
public abstract class SiteLibrary<T> : IStorageSiteLibrary where T : ICode
{
  protected readonly List<T> m_codes = new List<T>();

  protected SiteLibrary(Uri baseUri) { Base = baseUri; }

  public Uri Base { get; }

  public bool EnumerateHidden { get; set; }
  public bool Events { get; set; }
  public LibraryEventFilter EventsFilter { get; set; }
  public event Action<ILibrary> Changed;

  public abstract bool IsHidden(ILibraryPath path);
  public abstract bool IsHidden(T code);

  ILibraryPath Root => new LibraryPath(Base, true);

  IEnumerable<T> Listed => m_codes.Where(c => EnumerateHidden || !IsHidden(c));

  static Uri FolderOf(Uri uri) => new Uri(uri, ".");

  bool IsUnderBase(Uri folder) => folder.AbsoluteUri.StartsWith(Base.AbsoluteUri, StringComparison.OrdinalIgnoreCase);

  /// <summary>Every folder between the base and the codes.</summary>
  IEnumerable<ILibraryPath> AllPaths()
  {
    var folders = new HashSet<Uri>();
    foreach (var code in Listed)
    {
      for (var folder = FolderOf(code.Uri); IsUnderBase(folder) && folder != Base; folder = new Uri(folder, ".."))
        folders.Add(folder);
    }
    return folders.Select(f => (ILibraryPath)new LibraryPath(f)).Where(p => EnumerateHidden || !IsHidden(p));
  }

  public IEnumerable<ICode> GetCodes() => Listed.Cast<ICode>().ToArray();

  public IEnumerable<ILibraryPath> GetPaths() => AllPaths().ToArray();

  public IEnumerable<ILibraryPath> GetPaths(ILibraryPath path)
  {
    var parent = path?.Uri ?? Base;
    return AllPaths().Where(p => new Uri(p.Uri, "..") == parent).ToArray();
  }

  public IEnumerable<ICode> GetCodes(ILibraryPath path)
  {
    var folder = path?.Uri ?? Base;
    return Listed.Where(c => FolderOf(c.Uri) == folder).Cast<ICode>().ToArray();
  }

  public ILibraryShelf Traverse() => Traverse(Root);
  public ILibraryShelf Traverse(ILibraryPath path) => new LibraryShelf<ILibraryPath, ICode>(path, GetPaths(path), GetCodes(path));
  public ILibraryShelf Traverse(ILibraryFilter filter) => Traverse(Root, filter);
  public ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter) => Traverse(path);

  public ICode FindCode(ICode code) => Listed.FirstOrDefault(c => c.Id == code.Id || (c.Uri is not null && c.Uri == code.Uri));
  public ICode FindCode(Guid id) => Listed.FirstOrDefault(c => c.Id == id);
}
