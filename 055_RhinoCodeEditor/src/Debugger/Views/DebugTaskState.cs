
/*
 * States a debug task can be in: awaiting, paused, completed, disconnected or stopped.
 */
namespace RhinoCodeEditor.Debugger.Views
{
  public enum DebugTaskState
  {
    Awaiting,
    Paused,
    PausedOnBreakPoint,
    CompletedErrored,
    Completed,
    Disconnected,
    Stopped
  }
}
