// Stand-in for the host scripting core (Rhino.Runtime.Code): a library of codes under a base location, in folders (paths).

namespace Rhino.Runtime.Code;

public interface ILibrary
{
  Uri Base { get; }
  IEnumerable<ICode> GetCodes();

  IEnumerable<ILibraryPath> GetPaths();
  IEnumerable<ILibraryPath> GetPaths(ILibraryPath path);
  IEnumerable<ICode> GetCodes(ILibraryPath path);

  ILibraryShelf Traverse();
  ILibraryShelf Traverse(ILibraryPath path);
  ILibraryShelf Traverse(ILibraryFilter filter);
  ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter);

  ICode FindCode(ICode code);
  ICode FindCode(Guid id);

  /// <summary>Raises <see cref="Changed"/> when true.</summary>
  bool Events { get; set; }
  LibraryEventFilter EventsFilter { get; set; }
  event Action<ILibrary> Changed;
}
