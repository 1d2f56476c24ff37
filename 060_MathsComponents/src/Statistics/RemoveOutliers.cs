/*
 * Computes outlier metrics for a twig of numbers using a neighbourhood size. The non-null values
 * are extracted in order and passed with the neighbourhood count to Maths.ComputeOutlierMetrics.
 * The returned array is written to the first output as a twig.
 */
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using static Grasshopper2.Maths;

namespace MathsComponents.Statistics;

[IoId("00000000-a880-4330-8fac-156b2f14a64c")]
[Author("ObleDor")]
public sealed class RemoveOutliers : Component
{
  public RemoveOutliers()
    : base(new Nomen("Remove Outliers", "Remove outliers from a set of numbers.", nameof(Maths), nameof(Statistics), 4, Rank.Hidden))
  {
  }
  
  public RemoveOutliers(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig).Set(0, 10, 11, 12, 13, 30, 31, 32);

    // 1
    inputs.AddInteger("Neighbourhood", "Nk", "Size of neighbourhood.", new UiInteger(2, 1, 100));

    // 2
    inputs.AddInteger("Amount", "Rn", "Optional number of outliers to remove.", new UiInteger(3, 1, 100), Access.Item, Requirement.MayBeMissing);

    // 3
    inputs.AddNumber("Threshold", "Th", "Optional threshold for outlier removal.", new UiNumber(3, decimal.Zero, decimal.Zero, decimal.One), Access.Item, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumber("Remainder", "Rn", "Remaining numbers.", Access.Twig);

    // 1
    outputs.AddNumber("Outliers", "Ol", "Outlying numbers.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<double> numbers);
    // The neighbourhood input is declared with UiInteger(2, 1, 100).
    access.GetItem(1, out int count);
    access.GetItem(2, out int amount);
    access.GetItem(3, out double threshold);

    // NonNullPears is materialised and each element is reduced to its Item, so only non-null
    // values, in their original order, reach the metric computation.
    double[] result = Maths.ComputeOutlierMetrics(numbers.NonNullPears.ToArray().Convert(p => p.Item), count);
    access.SetTwig(0, result);
  }
}
