/*
 * Gives the slope of LimitFunction by returning the derivative of whichever function currently
 * decides its value.
 */
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-A2FD-4DE7-9175-3EAE3DDA336B")]
  internal sealed class LimitFunctionDerivative : FunctionF<LimitFunction>
  {
    public LimitFunctionDerivative(LimitFunction f)
      : base(new Nomen("Derivative of Clip", "Derivative of the clipping function.", null, null, 0, Rank.Normal, null), f)
    {
    }

    /// <summary>
    /// Mirrors the clipping in LimitFunction without sorting, so when lim1 &gt; lim2 the roles
    /// swap. With limits 1 and 0 and F at 1.5, F exceeds lim1 and G's derivative is used. At a
    /// value exactly on a limit, or with a NaN limit, F's own derivative is returned.
    /// </summary>
    public override double Y(double x)
    {
      double val = F.F.Y(x);
      double lim1 = F.G.Y(x);
      double lim2 = F.H.Y(x);
      if (!double.IsNaN(lim1) && !double.IsNaN(lim2))
      {
        if (lim1 <= lim2)
        {
          if (val < lim1)
            return F.G.Derivative.Y(x);
          if (val > lim2)
            return F.H.Derivative.Y(x);
        }
        else
        {
          if (val < lim2)
            return F.H.Derivative.Y(x);
          if (val > lim1)
            return F.G.Derivative.Y(x);
        }
      }

      return F.F.Derivative.Y(x);
    }
  }
}
