/*
 * Grasshopper component that reads a twig of numbers and a confidence level, drops NaN entries,
 * and passes the remaining values to Sampling.Ttest. The mean, interval and p-value it returns
 * fill the three outputs in declaration order. Fewer than two values, before or after filtering,
 * end processing with an error and no outputs set.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Statistics
{
  [IoId("00000000-57bf-4fb6-a767-42404977ebbe")]
  [Author("JordanK")]
  public sealed class TTest : Component
  {
    public TTest() : base(new Nomen
    (
      "TTest",
      "Compute the mean and a confidence interval for a collection of values.",
      "Maths",
      "Statistics",
      2,
      Rank.Hidden,
      null
    ))
    { }

    public TTest(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig);
      inputs.AddNumber("Confidence level", "C", "The confidence level, or desired likelihood of the confidence interval containing the true mean", new UiNumber(3, 0.95m, 0, 1), Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Mean", "m", "Mean of the number collection");
      outputs.AddInterval("Confidence interval", "C", "Confidence interval for the mean");
      outputs.AddNumber("p-value", "p", "P-value, or probability of obtaining at least such an extreme result if the true mean of the generating process was exactly zero.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<double> x);
      access.GetItem(1, out double level);

      access.VerifyDomain(level, (0, 1), "Confidence level");

      // This count includes NaN entries, so it only rejects twigs that are too short outright.
      if (x.ItemCount < 2)
      {
        access.AddError("Insufficient values.", "A confidence interval computation requires at least two values.");
        return;
      }

      // NaN is filtered here, so {5, NaN} passes the first check with two items but keeps only one
      // value and fails the next check.
      double[] valid = x.Items.Where(value => !double.IsNaN(value)).ToArray();

      if (valid.Length < 2)
      {
        access.AddError("Insufficient valid values.", "A confidence interval computation requires at least two valid values.");
        return;
      }

      var (mean, interval, p) = Sampling.Ttest(valid, level);
      // Output indices 0, 1 and 2 follow the order used in AddOutputs.
      access.SetItem(0, mean);
      access.SetItem(1, interval);
      access.SetItem(2, p);
    }
  }
}
