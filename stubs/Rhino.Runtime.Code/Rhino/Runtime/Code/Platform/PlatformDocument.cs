// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of a host document as a platform offers it.
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Platform;

public abstract class PlatformDocument : IPlatformDocument
{
  public abstract string Title { get; }
  public abstract string Location { get; }
  public abstract IDocumentViewport ActiveViewport { get; }
  DocumentViewport IPlatformDocument.ActiveViewport => ActiveViewport as DocumentViewport;

  /// <summary>A run begins in the document (e.g. the host starts an undo record).</summary>
  public virtual bool TryBeginContext(ContextIdentity id, out PlatformDocumentState docState)
  {
    docState = new PlatformDocumentState(this, null);
    return true;
  }

  /// <summary>The run of <see cref="TryBeginContext"/> ended.</summary>
  public virtual bool TryEndContext(ContextIdentity id, PlatformDocumentState docState) => true;
}
