// Stand-in for the host scripting core (Rhino.Runtime.Code): a library that walks its own folders and codes (faster than listing them).

namespace Rhino.Runtime.Code.Storage;

public interface IFastLibrary
{
  Task Visit(ILibraryVisitor visitor, CancellationToken token);
}
