// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a thread the debugger reports, with the native (operating system) thread id.

namespace Rhino.Runtime.Code.Execution;

public class ExecThreadIdNative : ExecThreadId
{
  public ExecThreadIdNative(int id, long nativeThreadId) : base(id) { NativeThreadId = nativeThreadId; }

  public long NativeThreadId { get; }
}
