/*
 * Derivative of a clipped function. It applies the same band test as ClipFunction.Y and otherwise
 * returns the slope of the base function; the limit functions are never differentiated.
 */
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-4307-4b6e-9f22-0f71495b30bb")]
  sealed class ClipFunctionDerivative : FunctionF<ClipFunction>
  {
    public ClipFunctionDerivative(ClipFunction f) : base(new UI.Nomen("Derivative of Clip", "Derivative of the clipping function."), f) { }

    public override double Y(double x)
    {
      var v = F.F.Y(x);
      var v0 = F.G.Y(x);
      var v1 = F.H.Y(x);

      // When either limit is NaN, the base slope is always returned, just as ClipFunction.Y passes
      // the value through.
      if (!double.IsNaN(v0) && !double.IsNaN(v1))
      {
        Maths.Sort(ref v0, ref v1);
        if (v < v0 || v > v1)
        {
          return double.NaN;
        }
      }

      // Inside the band, clipping does not change the value, so the slope is F's own slope.
      return F.F.Derivative.Y(x);
    }
  }
}
