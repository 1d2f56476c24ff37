/*
 * Reflects F about a baseline G. Where F is at or above G the value is F, and below G the value is
 * mirrored upward. The default is a linear function over a zero baseline, and the domain estimate
 * is taken from F alone.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-E1CA-4FA8-8576-540594F4160D")]
  public sealed class AbsoluteFunction : FunctionFG<Function, Function>
  {
    private static readonly Nomen _nomen = new Nomen("Absolute", "Returns the absolute value of a function with respect to a baseline.", "Operators", "Limits", 1, Rank.Important, null);

    public AbsoluteFunction()
      : this(new LinearFunction(), new ScalarFunction(0))
    { }

    public AbsoluteFunction(Function f, Function g)
      : base(_nomen, f, g)
    { }

    public AbsoluteFunction(IReader reader)
      : base(reader)
    { }

    public override FunctionUi Ui => new AbsoluteFunctionUi(this);

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      F.DomainEstimate(out x0, out x1, out y0, out y1);
    }

    public override string Notation => $"abs({InnerNotation})";

    public string InnerNotation
    {
      get
      {
        // A constant baseline of zero is left out of the notation, so this gives abs(f) instead of
        // abs(f, 0).
        if (G is ScalarFunction scalarFunction && scalarFunction.A == 0)
          return F.Notation;
        return $"{F.Notation}, {G.Notation}";
      }
    }

    public override double Y(double x)
    {
      var fx = F.Y(x);
      var gx = G.Y(x);

      // A NaN baseline switches off the reflection, so F passes through unchanged.
      if (double.IsNaN(gx))
        return fx;

      if (fx >= gx)
        return fx;

      // Mirrors F across the baseline: fx = 1 and gx = 3 give 3 + (3 - 1) = 5.
      return gx + (gx - fx);
    }
  }
}
