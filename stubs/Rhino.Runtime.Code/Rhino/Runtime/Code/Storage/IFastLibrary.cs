// Stand-in for the host scripting core (Rhino.Runtime.Code): a library that lists its folders as they are expanded (faster than listing all at once) and walks its own codes.

namespace Rhino.Runtime.Code.Storage;

public interface IFastLibrary
{
  Task Visit(ILibraryVisitor visitor, CancellationToken token);

  bool IsExpanded(ILibraryPath path);
  Task Expand(ILibraryPath path, CancellationToken token);
  Task Expand(ILibraryPath path, ILibraryFilter filter, CancellationToken token);
  void Reduce(ILibraryPath path);
}
