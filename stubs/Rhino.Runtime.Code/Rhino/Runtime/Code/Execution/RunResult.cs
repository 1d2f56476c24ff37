// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of running a code.

namespace Rhino.Runtime.Code.Execution;

public class RunResult
{
}
