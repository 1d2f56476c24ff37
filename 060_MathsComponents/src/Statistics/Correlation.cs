/*
 * Measures the correlation between two twigs of numbers, using the algorithm picked on the third
 * input. The twigs are checked for equal item counts, and A for at least two items. Then
 * Maths.Correlation receives the non-null items of each twig and the single result goes to the
 * output.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using static Grasshopper2.Maths;

namespace MathsComponents.Statistics;

[IoId("00000000-DA46-4256-977A-AE8430584A00")]
[Author("ObleDor")]
public sealed class Correlation : Component
{
  public Correlation()
    : base(new Nomen("Correlation", "Compute the correlation between two sets of values.", nameof(Maths), nameof(Statistics), 2, Rank.Normal))
  {
  }

  public Correlation(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddNumber("First Set", "A", "First set of values.", Access.Twig);

    // 1
    inputs.AddNumber("Second Set", "B", "Second set of values.", Access.Twig);

    // 2
    inputs.AddInteger("Algorithm", "C", "Correlation algorithm.").SetEnum<CorrelationMethod>(default(CorrelationMethod));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumber("Correlation", "Co", "Correlation measure between input sets.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<double> aTwig);
    access.GetTwig(1, out Twig<double> bTwig);
    // The algorithm arrives through the enum-backed integer input as a CorrelationMethod value.
    access.GetItem(2, out CorrelationMethod algorithm);

    access.VerifyEqualTwigItemCount(aTwig, bTwig, "A", "B");
    // Only A is counted here, because the check above already ties B's item count to A's.
    access.VerifyTwigItemCount(aTwig, 2, int.MaxValue, "A", "At least two numbers are required to compute a correlation.");

    double result = Maths.Correlation(algorithm, aTwig.NonNullItems, bTwig.NonNullItems);
    access.SetItem(0, result);
  }
}
