// Stand-in for the host scripting core (Rhino.Runtime.Code): a breakpoint at a position of a code.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class CodeReferenceBreakpoint : DebugBreakpoint
{
}
