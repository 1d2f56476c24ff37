/*
 * Computes the pointwise product F(x)·G(x). The derivative follows the product rule, F·G′ + G·F′,
 * assembled with Function operators. An ApproximateDerivative is used only in a narrow case. The
 * editor exposes F and G as two referent arguments.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-BD9C-40AC-9BA3-8354555CF7FC")]
public sealed class MultiplicationFunction : FunctionFG<Function, Function>
{
  static readonly Nomen _nomen = new("Multiplication", "Product of two functions: $f(x)·g(x)$", "Operators", "Arithmetic", 1, Rank.Important);

  public MultiplicationFunction() : this(new CosineFunction(), new ScalarFunction(1.0)) { }
  public MultiplicationFunction(Function f, Function g) : base(_nomen, f, g) { }
  public MultiplicationFunction(IReader reader) : base(reader) { }

  public override FunctionUi Ui => new MultiplicationFunctionUi(this);
  public override string Notation => $"({F.Notation})·({G.Notation})";
  public override double Y(double x)
  {
    // The product is not guarded, so any NaN or infinity from F or G goes straight into the
    // result.
    return F.Y(x) * G.Y(x);
  }
  protected override Function EmitDerivative()
  {
    var a = F.Derivative;
    var b = G.Derivative;
    // The numeric fallback applies only when both derivatives and both factors are themselves
    // ApproximateDerivative; in every other case the symbolic product rule is used.
    if (a is ApproximateDerivative && b is ApproximateDerivative && F is ApproximateDerivative && G is ApproximateDerivative)
      return new ApproximateDerivative(this, 1);

    // For example, with F = x and G = cos x, the result is x·(−sin x) + cos x·1.
    return F * b + G * a;
  }
}

[IoId("00000000-6c04-4d77-9ad4-3a4c5041a435")]
internal sealed class MultiplicationFunctionUi : FunctionUi<MultiplicationFunction>
{
  public MultiplicationFunctionUi(MultiplicationFunction function) :
    base(function, UI.Icon.AbstractIcon.FromName("Multiplication"))
  {
    Arguments.AddReferent(
      0, int.MinValue, new Nomen("F", "Base."),
      UiNumber.Standard(-10.0m, 10.0m), function.F);
    Arguments.AddReferent(
      1, 0, new Nomen("G", "Factor."),
      UiNumber.Standard(-10.0m, 10.0m), function.G);
  }
  public MultiplicationFunctionUi(IReader reader) : base(reader) { }

  protected override MultiplicationFunction? CreateFromArguments() =>
    new(Arguments[0].ToFunction(), Arguments[1].ToFunction());
}
