// Stand-in for the host scripting core (Rhino.Runtime.Code): times numbered steps (a step runs from BeginStep to EndStep;
// a step timed again adds to its time).

namespace Rhino.Runtime.Code.Execution;

public class PerfMonitor
{
  readonly Dictionary<uint, System.Diagnostics.Stopwatch> m_steps = new Dictionary<uint, System.Diagnostics.Stopwatch>();

  public void BeginStep(uint step)
  {
    if (!m_steps.TryGetValue(step, out var watch))
      m_steps[step] = watch = new System.Diagnostics.Stopwatch();
    watch.Start();
  }

  public void EndStep(uint step)
  {
    if (m_steps.TryGetValue(step, out var watch))
      watch.Stop();
  }

  /// <summary>The time of a step; false for a step never begun.</summary>
  public bool TryGetTimeSpan(uint step, out TimeSpan span)
  {
    span = m_steps.TryGetValue(step, out var watch) ? watch.Elapsed : TimeSpan.Zero;
    return watch is not null;
  }

  /// <summary>The time of a step (zero for a step never begun).</summary>
  public TimeSpan GetTimeSpan(uint step) => TryGetTimeSpan(step, out var span) ? span : TimeSpan.Zero;
}
