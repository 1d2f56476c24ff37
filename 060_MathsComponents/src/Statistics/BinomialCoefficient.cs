/*
 * Computes n choose k exactly, as a BigInteger, and also as its natural logarithm. Negative inputs
 * are rectified to non-negative first. When k exceeds n, both outputs are zero.
 */
using System.Numerics;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.UI;

namespace MathsComponents.Statistics;

[IoId("00000000-5092-4A6C-B61F-C8FD1012C2BE")]
[Author("ObleDor")]
public sealed class BinomialCoefficient : Component
{
  public BinomialCoefficient()
    : base(new Nomen("Binomial Coefficient", "Compute the binomial coefficient ($n$ choose $k$).", nameof(Maths), nameof(Statistics), 2, Rank.Normal))
  {
  }

  public BinomialCoefficient(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddInteger("n argument", "n", "Binomial $n$ argument.", new UiInteger(10, 0, 100));

    // 1
    inputs.AddInteger("k argument", "k", "Binomial $k$ argument.", new UiInteger(2, 0, 100));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddNumeric("Coefficient", "Rc", "Binomial coefficient.").ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;

    // 1
    outputs.AddNumber("Ln(coefficient)", "Lc", "Natural logarithm of the binomial coefficient.");
  }

  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out int n)) return;
    if (!access.GetItem(1, out int k)) return;

    access.RectifyNonNegative(ref n, "n");
    access.RectifyNonNegative(ref k, "k");

    // With k above n there is no way to choose, so the coefficient is 0 and the log output
    // receives 0.0. For example, n = 3 and k = 5 give 0 and 0.0.
    if (n < k)
    {
      access.SetItem(0, 0);
      access.SetItem(1, 0.0);
      return;
    }

    // The exact computation receives the solution's token. The logarithm is computed separately by
    // BinomialLn without one.
    BigInteger coefficient = Maths.BinomialCoefficient(n, k, access.Solution.Token);
    double logValue = Maths.BinomialLn(n, k);

    access.SetItem(0, coefficient);
    access.SetItem(1, logValue);
  }
}
