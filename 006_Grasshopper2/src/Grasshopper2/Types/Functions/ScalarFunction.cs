/*
 * Represents the constant function y = A, where A is held by the base class, with a closed-form
 * integral, a zero derivative and a one-entry coefficient list.
 */
using GrasshopperIO;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions
{
  [IoId("00000000-D88F-4A4A-89FA-C635D304BBDC")]
  internal sealed class ScalarFunction : FunctionA, IPolynomial
  {
    private static readonly Nomen _nomen = new Nomen("Constant", "A constant, scalar value.", "Functions", "Polynomial", 2, Rank.Hidden, null);

    public ScalarFunction() : this(0.0) { }

    public ScalarFunction(double value)
      : base(_nomen, value)
    {
    }

    public ScalarFunction(IReader reader)
      : base(reader)
    {
    }

    public override string Notation => Function.Num(A, false, false);

    public override double Y(double x)
    {
      return A;
    }

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The value does not depend on x, so the x-range is a fixed unit span around zero and the
      // y-range collapses to the single value A.
      x0 = -1;
      x1 = +1;
      y0 = A;
      y1 = A;
    }

    public override double Integrate(double x0, double x1)
    {
      // This is the area of a rectangle: A = 2 over 1..4 gives 2 * 3 = 6.
      return A * (x1 - x0);
    }

    protected override Function EmitDerivative()
    {
      return 0.0;
    }

    protected override Function EmitIntegral()
    {
      return new LinearFunction(A, 0);
    }

    double[] IPolynomial.Coefficients => new[] { A };
  }
}
