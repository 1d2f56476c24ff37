// Stand-in for the host scripting core (Rhino.Runtime.Code): a frame of a traced run (a call, a line, a return or an exception).

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecFrame
{
  ExecFrame(ExecEvent kind, ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecFrameScope scope, ExecuteException exception)
  {
    Event = kind;
    ContextId = context;
    ThreadId = threadId;
    FrameId = id;
    Reference = reference;
    Scope = scope;
    Exception = exception;
  }

  public static ExecFrame OnCall(ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecFrameScope scope)
    => new ExecFrame(ExecEvent.CallStart, context, threadId, id, reference, scope, null);

  public static ExecFrame OnLine(ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecFrameScope scope)
    => new ExecFrame(ExecEvent.CallCheck, context, threadId, id, reference, scope, null);

  public static ExecFrame OnReturn(ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecFrameScope scope)
    => new ExecFrame(ExecEvent.CallEnd, context, threadId, id, reference, scope, null);

  public static ExecFrame OnException(ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecuteException exception)
    => new ExecFrame(ExecEvent.Exception, context, threadId, id, reference, null, exception);

  public static ExecFrame OnException(ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, string exceptionId, string message, string trace)
    => OnException(context, threadId, id, reference, new ExecuteException($"{exceptionId}: {message}{Environment.NewLine}{trace}"));

  public static ExecFrame Empty { get; } = OnLine(ContextIdentity.Empty, 0, ExecFrameId.Empty, CodeReference.Empty, null);


  /// <summary>The variables of the frame's scope; false without a scope.</summary>
  public bool TryGetSlots(out ExecSlot[] slots)
  {
    slots = Scope?.GetSlots().ToArray();
    return slots is not null;
  }

  public bool TryEval(ExecExpression expression, out ExecValue value)
  {
    value = null;
    return Scope is not null && Scope.TryEval(expression, out value);
  }

  /// <summary>The value differs from what the same expression gave in <paramref name="previous"/>.</summary>
  public bool HasModified(ExecValue value, ExecFrame previous)
    => previous is not null && previous.TryEval(value.Expression, out var before) && !Equals(before.Value, value.Value);

  public ExecEvent Event { get; }
  public ContextIdentity ContextId { get; }
  public int ThreadId { get; }
  public ExecFrameId FrameId { get; }
  public CodeReference Reference { get; }
  public ExecFrameScope Scope { get; }
  public ExecuteException Exception { get; }
}
