// Stand-in for the host scripting core (Rhino.Runtime.Code): raised to stop a debugged run.

namespace Rhino.Runtime.Code.Execution.Debugging;

public sealed class DebugStopException : ExecuteException
{
  public DebugStopException() : base("Debugging stopped") { }
}
