// Stand-in for the host scripting core (Rhino.Runtime.Code): the frames a debugged run reached.

namespace Rhino.Runtime.Code.Execution.Debugging;

public sealed class DebugResults
{
  public DebugThread CurrentThread { get; } = new DebugThread();
}
