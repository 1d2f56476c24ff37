// Stand-in for the host scripting core (Rhino.Runtime.Code): the debugger of a code: state, breakpoints, results and its events.

namespace Rhino.Runtime.Code.Execution.Debugging;

public interface IDebugControls
{
}
