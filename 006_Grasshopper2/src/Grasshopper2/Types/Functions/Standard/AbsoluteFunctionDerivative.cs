/*
 * Differentiates an AbsoluteFunction piecewise. Where F is at or above the baseline, or the
 * baseline is NaN, the slope is F′. Elsewhere it is the slope of the mirrored branch 2G − F, which
 * is 2G′ − F′.
 */
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-6050-4E4C-9666-53C85BBD8F67")]
  internal sealed class AbsoluteFunctionDerivative : FunctionF<AbsoluteFunction>
  {
    public AbsoluteFunctionDerivative(AbsoluteFunction function)
      : base(new UI.Nomen(function.Nomen.Name + " derivative", "The derivative of an absolute function.", null, null, 0, UI.Rank.Normal, null), function)
    {
    }

    public AbsoluteFunctionDerivative(IReader reader)
      : base(reader)
    { }

    public override string Notation => $"abs′({F.InnerNotation})";

    public override double Y(double x)
    {
      var y1 = F.F.Y(x);
      var y0 = F.G.Y(x);

      if (double.IsNaN(y0) || y1 >= y0)
        return F.F.Derivative.Y(x);
      return 2.0 * F.G.Derivative.Y(x) - F.F.Derivative.Y(x);
    }
  }
}
