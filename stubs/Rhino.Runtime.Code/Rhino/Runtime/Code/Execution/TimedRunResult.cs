// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of running a code with the time the run took.

namespace Rhino.Runtime.Code.Execution;

public class TimedRunResult : RunResult
{
  public static new TimedRunResult Empty { get; } = new TimedRunResult(RunResult.Empty, TimeSpan.Zero);

  public static new TimedRunResult Errored(ContextIdentity contextId, BuildKind buildKind, Exception exception)
    => new TimedRunResult(RunResult.Errored(contextId, buildKind, exception), TimeSpan.Zero);

  public TimedRunResult(RunResult result, TimeSpan duration) : base(result) { Duration = duration; }

  public TimeSpan Duration { get; }

  /// <summary>Both succeeded (as for <see cref="RunResult"/>), taking the time of both.</summary>
  public static TimedRunResult operator &(TimedRunResult left, TimedRunResult right)
  {
    if (left is null) return right;
    if (right is null) return left;
    return new TimedRunResult((RunResult)left & (RunResult)right, left.Duration + right.Duration);
  }
}
