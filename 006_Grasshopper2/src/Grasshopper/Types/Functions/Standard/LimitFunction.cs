/*
 * Clips one function's value between two others evaluated at the same x, whichever order the
 * limits come in, and supplies a matching derivative and editor.
 */
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-8174-4AED-94CE-C593DE4408C9")]
  public sealed class LimitFunction : FunctionFGH<Function, Function, Function>
  {
    private static readonly Nomen _nomen = new Nomen("Limit", "The clipped limit of a function.", "Operators", "Limits", 3, Rank.Obscure);

    public LimitFunction()
      : this(new SineFunction(1.0, 3.0, 0.0, 0.1, 0.0), new ScalarFunction(0.0), new ScalarFunction(1.0))
    {
    }

    public LimitFunction(Function f, Function g, Function h)
      : base(_nomen, f, g, h)
    {
    }

    public LimitFunction(IReader reader)
      : base(reader)
    {
    }

    public override FunctionUi Ui
    {
      get { return new LimitFunctionUi(this); }
    }

    /// <summary>
    /// Both limits are evaluated at every x and sorted, so G above H works the same as H above G.
    /// If either limit is NaN, F passes through unclipped. With F = 1.5, G = 1 and H = 0, the
    /// limits sort to 0..1 and the result is 1.
    /// </summary>
    public override double Y(double x)
    {
      double val = F.Y(x);
      double lim1 = G.Y(x);
      double lim2 = H.Y(x);
      if (double.IsNaN(lim1) || double.IsNaN(lim2))
        return val;
      
      Maths.Sort(ref lim1, ref lim2);

      return val.Clip(lim1, lim2);
    }
    protected override Function EmitDerivative()
    {
      return new LimitFunctionDerivative(this);
    }
  }
}
