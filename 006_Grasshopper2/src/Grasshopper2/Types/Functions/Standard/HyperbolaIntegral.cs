/*
 * Evaluates the antiderivative ½ax² + bx + d·ln|x − c| of a HyperbolaFunction, reading its
 * coefficients from F.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-E795-45D7-8619-F6A20EA280DD")]
  sealed class HyperbolaIntegral : FunctionF<HyperbolaFunction>
  {
    public HyperbolaIntegral(HyperbolaFunction f) : base(new Nomen("Hyperbola Integral", "Indefinite integral of the hyperbola."), f) { }

    public HyperbolaIntegral(IReader reader) : base(reader) { }

    public override double Y(double x)
    {
      // y = ax + b + d/(x - c)
      // ∫y(x)∂x = ½ax² + bx + d ln|x - c|

      var u = x - F.C;
      // The log term is undefined at x = c.
      if (Math.Abs(u) < 1e-64)
        return double.NaN;

      // Halving ax² + 2bx gives ½ax² + bx; the constant of integration is zero.
      var v0 = F.A * x * x + 2 * F.B * x;
      var v1 = F.D * Math.Log(Math.Abs(u));

      return 0.5*v0 + v1;
    }
  }
}
