// Stand-in for the host scripting core (Rhino.Runtime.Code): a thread the debugger reports.

namespace Rhino.Runtime.Code.Execution;

public class ExecThread
{
  public static ExecThread Empty { get; } = new ExecThread();
}
