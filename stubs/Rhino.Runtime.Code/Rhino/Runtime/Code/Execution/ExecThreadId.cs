// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a thread the debugger reports.

namespace Rhino.Runtime.Code.Execution;

public class ExecThreadId
{
  public static ExecThreadId Empty { get; } = new ExecThreadId();
}
