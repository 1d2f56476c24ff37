/*
 * Computes the kurtosis of a twig of numbers. Collections of fewer than four items are rejected
 * with an error. Otherwise the non-null items are handed to Grasshopper2.Maths.Kurtosis.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MathsComponents.Statistics;

[IoId("00000000-EBE5-4476-B7E0-DE0E8AC846B0")]
[Author("ObleDor")]
public sealed class Kurtosis : Component
{
  public Kurtosis()
    : base(new Nomen("Kurtosis", "Compute the statistical kurtosis for a collection of values.", nameof(Maths), nameof(Statistics), 2, Rank.Normal))
  {
  }
  
  public Kurtosis(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumber("Kurtosis", "k₄", "Kurtosis of the number collection.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<double> numbers);

    // Three items or fewer, for example {1, 2, 3}, stop the component with an error and leave the
    // output unset.
    if (numbers.ItemCount < 4)
    {
      access.AddError("Insufficient values.", "A kurtosis measurement requires at least four values.");
      return;
    }

    // The result is a single item, not a twig.
    double result = Grasshopper2.Maths.Kurtosis(numbers.NonNullItems);
    access.SetItem(0, result);
  }
}
