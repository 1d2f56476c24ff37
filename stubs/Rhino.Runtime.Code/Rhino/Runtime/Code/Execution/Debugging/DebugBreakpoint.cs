// Stand-in for the host scripting core (Rhino.Runtime.Code): a breakpoint.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugBreakpoint
{
}
