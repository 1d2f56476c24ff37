// Stand-in for the host scripting core (Rhino.Runtime.Code): when the debugger pauses on exceptions.

namespace Rhino.Runtime.Code.Execution.Debugging;

public enum DebugPauseOnExceptionPolicy
{
  None,
  Uncaught,
  PauseTopCapturesOnly,
  Any,
}
