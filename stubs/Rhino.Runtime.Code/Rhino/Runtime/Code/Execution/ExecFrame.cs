// Stand-in for the host scripting core (Rhino.Runtime.Code): a frame of a traced run (a call, a line, a return or an exception).

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecFrame
{
  ExecFrame(ExecEvent kind, ContextIdentity context, int threadId, ExecFrameId id, CodeReference reference, ExecFrameScope scope, ExecuteException exception)
  {
    Event = kind;
    Context = context;
    ThreadId = threadId;
    Id = id;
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

  public ExecEvent Event { get; }
  public ContextIdentity Context { get; }
  public int ThreadId { get; }
  public ExecFrameId Id { get; }
  public CodeReference Reference { get; }
  public ExecFrameScope Scope { get; }
  public ExecuteException Exception { get; }
}
