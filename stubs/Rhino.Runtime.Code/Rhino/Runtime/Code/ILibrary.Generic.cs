// Stand-in for the host scripting core (Rhino.Runtime.Code): a library whose folders, codes and listings have their own types.

namespace Rhino.Runtime.Code;

public interface ILibrary<TShelf, TPath, TCode> : ILibrary where TShelf : ILibraryShelf<TPath, TCode> where TPath : ILibraryPath where TCode : ICode
{
  new IEnumerable<TPath> GetPaths();
  IEnumerable<TPath> GetPaths(TPath path);
  new IEnumerable<TCode> GetCodes();
  IEnumerable<TCode> GetCodes(TPath path);

  new TShelf Traverse();
  TShelf Traverse(TPath path);
  new TShelf Traverse(ILibraryFilter filter);
  TShelf Traverse(TPath path, ILibraryFilter filter);

  new TCode FindCode(ICode code);
  new TCode FindCode(Guid id);
}
