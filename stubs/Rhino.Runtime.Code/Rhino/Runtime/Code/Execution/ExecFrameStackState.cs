// Stand-in for the host scripting core (Rhino.Runtime.Code): how the frames of a debugged thread ended, if they did.

namespace Rhino.Runtime.Code.Execution;

public enum ExecFrameStackState
{
  Running,
  Awaited,
  Completed,
  Errored,
}
