// Stand-in for the host scripting core (Rhino.Runtime.Code): the profiler of a code and the events it raises.

namespace Rhino.Runtime.Code.Execution.Profiling;

public interface IProfiler
{
  TracerState TracerState { get; }

  /// <summary>Clears what was recorded (raises <see cref="Resetted"/>).</summary>
  void Reset();

  event Action<Guid, IExecTracer> Attached;
  event Action<IExecTracer> Detached;
  event Action<IProfiler> Resetted;
}
