// Stand-in for the host scripting core (Rhino.Runtime.Code): a document of the host program.

namespace Rhino.Runtime.Code.Platform;

public interface IPlatformDocument
{
  string Title { get; }
  string Location { get; }
  DocumentViewport ActiveViewport { get; }
}
