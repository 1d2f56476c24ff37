/*
 * Evaluates the slope a − d/(x − c)² of a HyperbolaFunction, reading the coefficients from F.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-7E4C-4172-9F98-2815BC28D2AA")]
  sealed class HyperbolaDerivative : FunctionF<HyperbolaFunction>
  {
    public HyperbolaDerivative(HyperbolaFunction f) : base(new Nomen("Hyperbolaʹ", "Derivative of the hyperbola"), f) { }

    public HyperbolaDerivative(IReader reader) : base(reader) { }

    public override double Y(double x)
    {
      // dy/dx = a - d/(x - c)²

      x -= F.C;
      // The slope is undefined at the pole x = c; e.g. a=2, d=3, c=1 at x=2 gives 2 − 3 = −1.
      if (Math.Abs(x) < 1e-64)
        return double.NaN;

      var y = F.A;
      var o = -F.D / (x * x);
      return y + o;
    }
  }
}
