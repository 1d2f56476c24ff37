// Stand-in for the host scripting core (Rhino.Runtime.Code): the profiler of a code.

namespace Rhino.Runtime.Code.Execution.Profiling;

public interface IProfiler
{
}
