// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of running a code with the time it took.

namespace Rhino.Runtime.Code.Execution;

public class TimedRunResult
{
}
