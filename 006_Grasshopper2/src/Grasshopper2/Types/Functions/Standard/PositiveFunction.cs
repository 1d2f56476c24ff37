/*
 * Clamps a wrapped function to non-negative output by evaluating max(0, F(x)), with cosine as the
 * default F. PositiveDerivative uses F's derivative wherever F is non-negative and returns zero
 * elsewhere.
 */
using System;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-EAFB-401E-853D-926A046468E9")]
  public sealed class PositiveFunction : FunctionF<Function>
  {
    private static readonly Nomen _nomen = new Nomen("Positive", "Limit a function to only positive values.", "Operators", "Limits", 1, Rank.Normal);
    public PositiveFunction() : this(new CosineFunction()) { }
    public PositiveFunction(Function f) : base(_nomen, f) { }

    public PositiveFunction(IReader reader) : base(reader)
    {
    }

    public override FunctionUi Ui => new PositiveFunctionUi(this);

    public override string Notation => "max(0, " + F.Notation + ")";

    public override double Y(double x)
    {
      return Math.Max(0.0, F.Y(x));
    }

  }

  [IoId("00000000-85A6-4DFB-AF05-435F7AAAEB5E")]
  internal sealed class PositiveDerivative : FunctionF<PositiveFunction>
  {
    public PositiveDerivative(PositiveFunction f) : base(new Nomen("Posʹ", "Derivative of the Positive function."), f) { }

    public PositiveDerivative(IReader reader) : base(reader) { }

    public override double Y(double x)
    {
      // Where F(x) is exactly 0, F's derivative is returned rather than zero.
      return F.Y(x) >= 0.0 ? F.Derivative.Y(x) : 0.0;
    }

  }
}
