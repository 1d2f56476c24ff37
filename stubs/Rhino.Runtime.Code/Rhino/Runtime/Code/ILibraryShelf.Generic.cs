// Stand-in for the host scripting core (Rhino.Runtime.Code): one folder of a typed library with the folders and codes right under it.

namespace Rhino.Runtime.Code;

public interface ILibraryShelf<TPath, TCode> : ILibraryShelf where TPath : ILibraryPath where TCode : ICode
{
  new TPath Path { get; }
  new IEnumerable<TPath> GetPaths();
  new IEnumerable<TCode> GetCodes();
}
