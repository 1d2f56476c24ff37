/*
 * Computes the skewness of a twig of numbers. Collections with fewer than three items raise an
 * error and produce no output. Otherwise the non-null items go to Grasshopper2.Maths.Skewness.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MathsComponents.Statistics;

[IoId("00000000-845A-4BBC-AD2D-3F296DC8809D")]
[Author("ObleDor")]
public sealed class Skewness : Component
{
  public Skewness()
    : base(new Nomen("Skewness", "Compute the statistical skewness for a collection of values.", nameof(Maths), nameof(Statistics), 2, Rank.Normal))
  {
  }
  
  public Skewness(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddNumber("Numbers", "Nm", "Numbers to analyse.", Access.Twig);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumber("Skewness", "μ₃", "Skewness of the number collection.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<double> numbers);

    // Two items, for example {4, 9}, are rejected, while three or more pass.
    if (numbers.ItemCount < 3)
    {
      access.AddError("Insufficient inputs.", "A skewness measurement requires at least three values.");
      return;
    }

    // The skewness is written as a single item rather than a twig.
    double result = Grasshopper2.Maths.Skewness(numbers.NonNullItems);
    access.SetItem(0, result);
  }
}
