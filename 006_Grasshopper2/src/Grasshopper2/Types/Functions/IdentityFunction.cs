/*
 * Implements f(x) = x as a hidden polynomial function, with exact evaluation, a closed-form
 * integral and derivative, and a coefficient list so polynomial-aware code can treat it as degree
 * one.
 */
using GrasshopperIO;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions
{
  [IoId("00000000-84ca-4258-afbc-8229d2878a46")]
  public sealed class IdentityFunction : Function, IPolynomial
  {
    private static readonly Nomen _nomen = new Nomen("Identity", "An identity mapping from $x$ onto $y$.", "Functions", "Polynomial", 1, Rank.Hidden, null);

    public IdentityFunction()
    {

    }

    public IdentityFunction(IReader reader)
      : base(reader)
    {
    }

    public override Nomen Nomen => _nomen;

    public override string Notation => "x";

    public override double Y(double x)
    {
      return x;
    }

    public override double Integrate(double x0, double x1)
    {
      // Evaluates the antiderivative x²/2 between the bounds: x0 = 1 and x1 = 3 give 0.5 * (9 - 1)
      // = 4, and swapping the bounds gives -4.
      return 0.5 * (x1 * x1 - x0 * x0);
    }

    public override Function Derivative => 1;

    public override Function Integral => new ParabolaFunction(0.5, 0, 0);

    double[] IPolynomial.Coefficients => new[] { 0.0, 1.0 };
  }
}
