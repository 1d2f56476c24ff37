// Stand-in for the host scripting core (Rhino.Runtime.Code): the state of a debugger or profiler.

namespace Rhino.Runtime.Code.Execution.Profiling;

public enum TracerState
{
  Stopped,
  Running,
}
