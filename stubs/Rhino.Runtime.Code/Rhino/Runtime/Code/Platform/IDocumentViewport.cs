// Stand-in for the host scripting core (Rhino.Runtime.Code): a viewport of a host document.

namespace Rhino.Runtime.Code.Platform;

public interface IDocumentViewport
{
  string Title { get; }
}
