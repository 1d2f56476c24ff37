// Stand-in for the host scripting core (Rhino.Runtime.Code): one folder of a library with the folders and codes right under it.

namespace Rhino.Runtime.Code;

public interface ILibraryShelf
{
  ILibraryPath Path { get; }
  IEnumerable<ILibraryPath> GetPaths();
  IEnumerable<ICode> GetCodes();
}
