// Stand-in for the host scripting core (Rhino.Runtime.Code): one folder of a library with the folders and codes right under it, as listed.

namespace Rhino.Runtime.Code.Storage;

public class LibraryShelf<TPath, TCode> : ILibraryShelf<TPath, TCode> where TPath : ILibraryPath where TCode : ICode
{
  readonly TPath[] m_paths;
  readonly TCode[] m_codes;

  public LibraryShelf(TPath path, IEnumerable<TPath> paths, IEnumerable<TCode> codes)
  {
    Path = path;
    m_paths = paths.ToArray();
    m_codes = codes.ToArray();
  }

  public TPath Path { get; }
  public IEnumerable<TPath> GetPaths() => m_paths;
  public IEnumerable<TCode> GetCodes() => m_codes;

  ILibraryPath ILibraryShelf.Path => Path;
  IEnumerable<ILibraryPath> ILibraryShelf.GetPaths() => m_paths.Cast<ILibraryPath>();
  IEnumerable<ICode> ILibraryShelf.GetCodes() => m_codes.Cast<ICode>();
}
