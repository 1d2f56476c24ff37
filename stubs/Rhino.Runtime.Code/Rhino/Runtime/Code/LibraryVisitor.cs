// Stand-in for the host scripting core (Rhino.Runtime.Code): a library walker that does nothing unless overridden.

namespace Rhino.Runtime.Code;

public abstract class LibraryVisitor : ILibraryVisitor
{
  public virtual void Begin() { }
  public virtual void End() { }
  public virtual void Visit(ILibraryPath path) { }
  public virtual void Visit(ICode code) { }
  public virtual void Dispose() { }
}
