// Stand-in for the host scripting core (Rhino.Runtime.Code): the debugger of a code: its state, breakpoints and results, the commands that drive it and the events it raises.
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code.Execution.Debugging;

public interface IDebugControls
{
  DebugControlsState State { get; }
  TracerState TracerState { get; }
  IDebugData Results { get; }
  DebugBreakpointSet Breakpoints { get; }
  DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; }

  event Action<Guid, IExecTracer> Attached;
  event Action<IExecTracer> Detached;
  event Action<IDebugControls> Paused;
  event Action<IDebugControls> Continued;
  event Action<IDebugControls> SteppedOver;
  event Action<IDebugControls> SteppedIn;
  event Action<IDebugControls> SteppedOut;
  event Action<IDebugControls> Stopped;
  event Action<IDebugControls> Disconnected;
  event Action<IDebugControls> Resetted;
  event Action<IDebugControls> PauseOnExceptionPolicyChanged;

  void Continue();
  void ContinueWith(IEnumerable<ContextIdentity> contexts);
  void StepOver();
  void StepOverWith(IEnumerable<ContextIdentity> contexts);
  void StepIn();
  void StepInWith(IEnumerable<ContextIdentity> contexts);
  void StepOut();
  void StepOutWith(IEnumerable<ContextIdentity> contexts);
  void Stop();
  void Disconnect();
  void Reset();
  void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);
  void ResetPauseOnExceptionPolicy();
}
