/*
 * Defines a hidden tree-access test parameter that, before collecting its sources as usual, waits
 * about five seconds in 100 ms steps while reporting progress and checking for cancellation.
 */
using System.Threading.Tasks;

using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;

using Nomen = Grasshopper2.UI.Nomen;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-3c22-4ee4-b763-4a11af1e7ffb")]
  public class DelayingParameter : GenericParameter
  {
    public DelayingParameter()
      : base(new Nomen("Delay", "A parameter which imposes a five second delay. Used purely for testing.", "Params", "Data", 0, Rank.Hidden), Access.Tree)
    { }

    public DelayingParameter(IReader reader)
      : base(reader)
    { }

    public override void AppendToInputPanel(InputPanel panel)
    { }

    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, System.Guid[] inputs)
        {
            // 49 steps of 100 ms take about 4.9 s, with progress rising by 2 per step to 98;
            // cancelling the solution throws between steps, before the base collection runs.
            for (var i = 1; i < 50; i++)
            {
                solution.Token.ThrowIfCancellationRequested();
                Task.Delay(1000 / 10).Wait();
                SetProgressPercentage(2 * i);
            }
          return base.CollectFromSources(solution, stack, inputs);
        }

  }
}
