// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a run context, with its threads and frames.

namespace Rhino.Runtime.Code.Execution;

public sealed class ContextIdentity
{
  public ContextIdentity(Guid id) { Id = id; }

  public Guid Id { get; }

  public int GetThreadId() => Environment.CurrentManagedThreadId;

  public ExecFrameId GetFrameId(string frameId) => new ExecFrameId(frameId);

  public ExecFrameId GetFrameId(System.Diagnostics.StackFrame frame)
    => new ExecFrameId(frame?.GetMethod() is { } m ? $"{m.DeclaringType?.FullName}.{m.Name}" : string.Empty);

  public override string ToString() => Id.ToString();
}
