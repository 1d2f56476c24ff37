// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps the identity of a code's current run context.

namespace Rhino.Runtime.Code.Execution;

public sealed class ContextTracker
{
  public ContextIdentity CurrentContextId { get; internal set; } = new ContextIdentity(Guid.Empty);
}
