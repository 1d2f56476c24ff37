// Stand-in for the host scripting core (Rhino.Runtime.Code): a set of breakpoints.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugBreakpointSet
{
}
