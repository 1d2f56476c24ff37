/*
 * Adds two functions pointwise. Evaluation, integration and differentiation each split across F
 * and G, because all three are linear in the operands. The default is cosine plus a constant zero.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-3511-4D69-9021-DF971368CD2C")]
  public sealed class AdditionFunction : FunctionFG<Function, Function>
  {
    private static readonly Nomen _nomen = new Nomen("Addition", "Sum of two functions: $f(x) + g(x)$", "Operators", "Arithmetic", 0, Rank.Important, null);

    public AdditionFunction()
      : this(new CosineFunction(), new ScalarFunction(0))
    { }

    public AdditionFunction(Function f, Function g)
      : base(_nomen, f, g)
    { }

    public AdditionFunction(IReader reader)
      : base(reader)
    { }

    public override FunctionUi Ui => new AdditionFunctionUi(this);

    public override string Notation
    {
      get
      {
        var s1 = F.Notation;
        var s2 = G.Notation;
        return s1 + "+" + s2;
      }
    }

    public override double Y(double x)
    {
      return F.Y(x) + G.Y(x);
    }

    public override double Integrate(double x0, double x1)
    {
      // The integral of a sum is the sum of the integrals over the same bounds.
      var i1 = F.Integrate(x0, x1);
      var i2 = G.Integrate(x0, x1);
      return i1 + i2;
    }

    protected override Function EmitDerivative()
    {
      // A constant operand has a zero derivative, so the other operand's derivative is returned
      // directly and no sum node is built.
      if (F is ScalarFunction)
        return G.Derivative;
      if (G is ScalarFunction)
        return F.Derivative;

      var d1 = F.Derivative;
      var d2 = G.Derivative;
      // When neither operand has a closed-form derivative, one approximation of the whole sum
      // replaces the sum of two separate approximations.
      if (d1 is ApproximateDerivative && d2 is ApproximateDerivative)
        return new ApproximateDerivative(this, 1);

      return d1 + d2;
    }

    protected override Function EmitIntegral()
    {
      var i1 = F.Integral;
      var i2 = G.Integral;
      // The same rule applies to integrals: two approximate integrals collapse into a single
      // approximate integral of this sum.
      if (i1 is ApproximateIntegral && i2 is ApproximateIntegral)
        return new ApproximateIntegral(this, 0.0001);
      return i1 + i2;
    }
  }
}
