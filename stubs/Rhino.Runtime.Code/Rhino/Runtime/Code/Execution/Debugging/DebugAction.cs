// Stand-in for the host scripting core (Rhino.Runtime.Code): what a paused run does next.

namespace Rhino.Runtime.Code.Execution.Debugging;

public enum DebugAction
{
  Continue,
  StepInto,
  StepOver,
  StepOut,
  RunToEnd,
  Stop,
}
