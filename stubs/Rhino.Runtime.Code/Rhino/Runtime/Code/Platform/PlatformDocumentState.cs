// Stand-in for the host scripting core (Rhino.Runtime.Code): the host's state of a document while a run goes on (e.g. its undo record).

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformDocumentState
{
  public PlatformDocumentState(PlatformDocument document, object handle)
  {
    Document = document;
    Handle = handle;
  }

  public PlatformDocument Document { get; }
  public object Handle { get; }
}
