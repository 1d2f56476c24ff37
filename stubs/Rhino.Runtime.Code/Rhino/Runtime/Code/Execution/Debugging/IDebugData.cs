// Stand-in for the host scripting core (Rhino.Runtime.Code): what a debugger reports: threads, frames and values.

namespace Rhino.Runtime.Code.Execution.Debugging;

public interface IDebugData
{
}
