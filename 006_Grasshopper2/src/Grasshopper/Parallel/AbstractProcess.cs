/*
 * Base class for parallel work that turns its ThreadCount into ParallelOptions, falling back to
 * the global Settings.ThreadCount when ThreadCount is zero or negative.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
  public abstract class AbstractProcess
  {
    public int CountOverride { get; set; } = -1;

    public bool RunSingleThreaded => (ThreadCount == 1 || (ThreadCount == 0 && Settings.ThreadCount == 1));

    public int ThreadCount { get; set; } = -1;

    protected ParallelOptions CreateOptions(CancellationToken token)
    {
      var output = new ParallelOptions();

      if (token.CanBeCanceled)
      {
        output.CancellationToken = token;
      }

      // The default of -1, like 0, defers to Settings.ThreadCount; a positive value caps
      // parallelism directly.
      if (ThreadCount <= 0)
      {
        output.MaxDegreeOfParallelism = Settings.ThreadCount;
      }
      else
      {
        output.MaxDegreeOfParallelism = ThreadCount;
      }

      return output;
    }
  }
}
