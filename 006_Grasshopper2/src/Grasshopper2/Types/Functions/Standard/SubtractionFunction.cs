using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-3b0d-441b-a922-f278d974e6bf")]
public sealed class SubtractionFunction : FunctionFG<Function, Function>
{
  private static readonly Nomen _nomen = new("Subtraction",
    "Difference of two functions: $f(x) - g(x)$", "Operators", "Arithmetic");

  public SubtractionFunction() : this(new CosineFunction(), new ScalarFunction(0.0))
  { }

  // This call passes the function `f` and `g` as arguments to the <see cref="FunctionFG{F, G}"/> constructor,
  // i.e. it coalesces these functions like a generic 'binary' operation.
  public SubtractionFunction(Function f, Function g)
    : base(_nomen, f, g)
  { }

  public SubtractionFunction(IReader reader)
    : base(reader)
  { }

  public override FunctionUi Ui => new SubtractionFunctionUi(this);

  // Create an infix notation, e.g. `f(x) - g(x)`.
  public override string Notation
  {
    get
    {
      string fn = F.Notation;
      string gn = G.Notation;
      return $"{fn}-{gn}";
    }
  }

  public override double Y(double x) => F.Y(x) - G.Y(x);

  // We can exploit the linearity of the integral.
  public override double Integrate(double x0, double x1)
  {
    double f = F.Integrate(x0, x1);
    double g = G.Integrate(x0, x1);
    return f - g;
  }

  // We can exploit the linearity of the derivative, as well as sparseness optimisations.
  protected override Function EmitDerivative()
  {
    // When F is a scalar its derivative is zero, so the result is just the negated derivative of
    // G.
    if (F is ScalarFunction)
      return new ScalarFunction(0.0) - G.Derivative;

    // The derivative of a scalar G is zero, so F's derivative is returned unchanged.
    if (G is ScalarFunction)
      return F.Derivative;

    Function dy = F.Derivative;
    Function dg = G.Derivative;

    // If both derivatives are approximate, approximate the difference directly.
    if (dy is ApproximateDerivative && dg is ApproximateDerivative)
      return new ApproximateDerivative(this, 1);

    return dy - dg;
  }

  // We can exploit the linearity of the integral.
  protected override Function EmitIntegral()
  {
    Function Y = F.Integral;
    Function G = this.G.Integral;

    // The same reasoning applies here: one numerical integral of f - g replaces the difference of
    // two approximations.
    if (Y is ApproximateIntegral && G is ApproximateIntegral)
      return new ApproximateIntegral(this, 0.0001);

    return Y - G;
  }
}
