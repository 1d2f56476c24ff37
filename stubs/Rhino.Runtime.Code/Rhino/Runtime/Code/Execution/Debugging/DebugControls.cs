// Stand-in for the host scripting core (Rhino.Runtime.Code): the debugger state of a code. Plain stand-in: no debugger engine runs here; the commands move the state and raise the events the editor listens to.
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugControls : IDebugControls
{
  const DebugPauseOnExceptionPolicy DefaultPolicy = DebugPauseOnExceptionPolicy.Uncaught;

  public DebugResults Results { get; } = new DebugResults();
  IDebugData IDebugControls.Results => Results;

  public DebugBreakpointSet Breakpoints { get; } = new DebugBreakpointSet();
  public DebugControlsState State { get; private set; } = DebugControlsState.Stopped;
  public TracerState TracerState => State is DebugControlsState.Running or DebugControlsState.Active ? TracerState.Running : TracerState.Stopped;
  public DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; private set; } = DefaultPolicy;

  public event Action<Guid, IExecTracer> Attached;
  public event Action<IExecTracer> Detached;
  public event Action<IDebugControls> Paused;
  public event Action<IDebugControls> Continued;
  public event Action<IDebugControls> SteppedOver;
  public event Action<IDebugControls> SteppedIn;
  public event Action<IDebugControls> SteppedOut;
  public event Action<IDebugControls> Stopped;
  public event Action<IDebugControls> Disconnected;
  public event Action<IDebugControls> Resetted;
  public event Action<IDebugControls> PauseOnExceptionPolicyChanged;

  /// <summary>A tracer of the code with <paramref name="id"/> started; the run is active.</summary>
  public void Attach(Guid id, IExecTracer tracer)
  {
    State = DebugControlsState.Active;
    Attached?.Invoke(id, tracer);
  }

  /// <summary>The tracer ended; the run stopped.</summary>
  public void Detach(IExecTracer tracer)
  {
    State = DebugControlsState.Stopped;
    Detached?.Invoke(tracer);
  }

  /// <summary>The run stopped at a frame: the action to go on with (a platform asks its user; continue here).</summary>
  protected virtual DebugAction Pause()
  {
    State = DebugControlsState.Active;
    Paused?.Invoke(this);
    return DebugAction.Continue;
  }

  /// <summary>True when the thread that pauses is the one the platform asks its user on.</summary>
  protected virtual bool IsPausingThread() => false;

  /// <summary>Hands the paused run the action to go on with.</summary>
  public virtual void Proceed(DebugAction action) { }

  public void Continue() => Move(DebugControlsState.Running, Continued);
  public void ContinueWith(IEnumerable<ContextIdentity> contexts) => Continue();
  public void StepOver() => Move(DebugControlsState.Running, SteppedOver);
  public void StepOverWith(IEnumerable<ContextIdentity> contexts) => StepOver();
  public void StepIn() => Move(DebugControlsState.Running, SteppedIn);
  public void StepInWith(IEnumerable<ContextIdentity> contexts) => StepIn();
  public void StepOut() => Move(DebugControlsState.Running, SteppedOut);
  public void StepOutWith(IEnumerable<ContextIdentity> contexts) => StepOut();
  public void Stop() => Move(DebugControlsState.StoppingForever, Stopped);
  public void Disconnect() => Move(DebugControlsState.Disconnected, Disconnected);

  public void Reset()
  {
    Results.Clear();
    Move(DebugControlsState.Stopped, Resetted);
  }

  public void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy)
  {
    if (PauseOnExceptionPolicy == policy) return;
    PauseOnExceptionPolicy = policy;
    PauseOnExceptionPolicyChanged?.Invoke(this);
  }

  public void ResetPauseOnExceptionPolicy() => SetPauseOnExceptionPolicy(DefaultPolicy);

  void Move(DebugControlsState state, Action<IDebugControls> raised)
  {
    State = state;
    raised?.Invoke(this);
  }
}
