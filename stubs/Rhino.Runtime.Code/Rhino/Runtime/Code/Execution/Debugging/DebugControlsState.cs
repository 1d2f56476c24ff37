// Stand-in for the host scripting core (Rhino.Runtime.Code): the state of a debugger.

namespace Rhino.Runtime.Code.Execution.Debugging;

public enum DebugControlsState
{
  Stopped,
  Running,
  Active,
  StoppingForever,
  Disconnected,
  Paused,
}
