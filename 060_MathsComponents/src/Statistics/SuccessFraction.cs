/*
 * Turns a count of successes out of a number of trials into the observed success fraction, plus an
 * interval from Sampling.SuccessFractionInterval at the chosen confidence level. Inputs are
 * checked against their domains before both outputs are set. Trials must be at least one,
 * successes between zero and trials, and confidence between zero and one.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using static Grasshopper2.Maths;

namespace MathsComponents.Statistics;

[IoId("00000000-5068-4772-a939-1d05de506c5a")]
[Author("ZalriTix")]
public sealed class SuccessFraction : Component
{
  public SuccessFraction()
    : base(new Nomen("Success Fraction", "Compute the observed fraction of successful trials, along with a confidence interval for the success probability.", nameof(Maths), nameof(Statistics), 2, Rank.Normal))
  {
  }

  public SuccessFraction(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddInteger("Successes", "Sc", "Number of trials which succeeded.", new UiInteger(7, 0, 100));

    // 1
    inputs.AddInteger("Trials", "Tr", "Total number of trials.", new UiInteger(10, 1, 100));

    // 2
    inputs.AddNumber("Confidence level", "Cl", "The confidence level, or desired likelihood of the confidence interval containing the true success probability.", new UiNumber(3, 0.95m, 0, 1));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumber("Fraction", "Fr", "Observed fraction of successes, i.e. the number of successes divided by the number of trials.");

    // 1
    outputs.AddInterval("Confidence interval", "Cf", "Clopper-Pearson confidence interval for the true success probability.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out int k);
    access.GetItem(1, out int n);
    access.GetItem(2, out double cl);

    access.VerifyDomain(n, (1, int.MaxValue), "trials");
    // The successes domain depends on n, so n must already be read. For example, k = 12 with n =
    // 10 falls outside (0, 10).
    access.VerifyDomain(k, (0, n), "successes");
    access.VerifyDomain(cl, (0.0, 1.0), "confidence level");

    // Casting n to double avoids integer division, so 7 of 10 gives 0.7 rather than 0.
    access.SetItem(0, k / (double)n);
    access.SetItem(1, Sampling.SuccessFractionInterval(k, n, cl));
  }
}
