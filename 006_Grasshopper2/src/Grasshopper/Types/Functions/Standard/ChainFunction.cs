/*
 * Composes two functions as F(G(x)). Y feeds G's result into F, and the derivative follows the
 * chain rule. The default chains a cosine around a parabola.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-de7d-4214-bb7f-02bc8befd3ea")]
  public sealed class ChainFunction : FunctionFG<Function, Function>
  {
    public ChainFunction() : this(new CosineFunction(), new ParabolaFunction(0.2, 0, 0)) { }

    public ChainFunction(Function f, Function g) : base(_nomen, f, g) { }

    static readonly Nomen _nomen = new Nomen("Chain", "Chain of functions: f(g(x))", "Operators", "Calculus", 1);

    public ChainFunction(IReader reader) : base(reader) { }

    public override FunctionUi Ui => new ChainFunctionUi(this);

    /// <summary>
    /// Every "x" character in F's notation is replaced by G's notation wrapped in parentheses.
    /// </summary>
    public override string Notation => F.Notation.Replace("x", "(" + G.Notation + ")");

    public override double Y(double x)
    {
      var x0 = G.Y(x);
      return F.Y(x0);
    }

    protected override Function EmitDerivative()
    {
      var dF = F.Derivative;
      var dG = G.Derivative;

      // Chain rule: F'(G(x)) multiplied by G'(x). The product is built with the Function multiply
      // operator.
      return new ChainFunction(dF, G) * dG;
    }
  }
}
