using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Parallel;

public abstract class AbstractProcess
{
  /// <summary>
  /// An override for the amount of work to be performed.
  /// </summary>
  public int CountOverride { get; set; } = -1;

  /// <summary>
  /// An override for the maximum thread count to be utilized.
  /// </summary>
  public int ThreadCount { get; set; } = -1;

  public bool RunSingleThreaded => Threads == 1;

  /// <summary>
  /// The amount of principal threads to use for a compute process,
  /// limited by the budget available from <see cref="ParallelBudget"/>.
  /// </summary>
  internal int Threads
  {
    get
    {
      var budget = ParallelBudget.Available;
      // A ThreadCount of zero or less means no override, so the full budget is used. A positive
      // value is still capped at the budget.
      return ThreadCount <= 0
        ? budget
        : Math.Min(ThreadCount, budget);
    }
  }

  /// <summary>
  /// The amount of threads available for nested parallelism inside a job
  /// dispatched with this process (see <see cref="ParallelBudget"/>).
  /// </summary>
  internal int Budget => ParallelBudget.Available;

  protected ParallelOptions CreateOptions(CancellationToken token)
  {
    var options = new ParallelOptions();
    // The token is assigned only when it can cancel, so the default options are left untouched
    // otherwise.
    if (token.CanBeCanceled)
      options.CancellationToken = token;

    options.MaxDegreeOfParallelism = Threads;
    return options;
  }
}
