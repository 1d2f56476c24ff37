/*
 * Builds the pointwise minimum of two functions, its derivative and its editor. Y evaluates F and
 * G at x and returns the smaller value, but if one value is NaN it returns the other one.
 * MinimumDerivative repeats that comparison on the owning MinimumFunction's F and G, then returns
 * the derivative of whichever function was chosen. MinimumFunctionUi puts F and G at argument
 * indices 0 and 1, and CreateFromArguments reads them back in the same order.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System.Linq;
using System;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-16A1-4DEF-9444-F71BB5B9FA6C")]
public sealed class MinimumFunction : FunctionFG<Function, Function>
{
  private static readonly Nomen _nomen = new("Minimum", "Minimum of two functions.", "Operators", "Limits", 2, Rank.Important);

  /// <summary>
  /// The default function is min(cos x, 0).
  /// </summary>
  public MinimumFunction() : this(new CosineFunction(), new ScalarFunction(0.0)) { }
  public MinimumFunction(Function f, Function g) : base(_nomen, f, g) { }
  public MinimumFunction(IReader reader) : base(reader) { }

  protected override Function EmitDerivative() => new MinimumDerivative(this);
  public override FunctionUi Ui => new MinimumFunctionUi(this);
  public override string Notation => $"min({F.Notation}, {G.Notation})";
  public override double Y(double x)
  {
    // Get the function values
    var y_f = F.Y(x);
    var y_g = G.Y(x);

    // Evaluate NaN
    if (double.IsNaN(y_f)) return y_g;
    // Math.Min would return NaN if either operand were NaN, so these checks let a NaN on one side
    // drop out. For example, f = NaN and g = 2 gives 2. If both values are NaN, y_g is returned,
    // which is NaN.
    if (double.IsNaN(y_g)) return y_f;

    // Safe to math
    return Math.Min(y_f, y_g);
  }
}

[IoId("00000000-ac8f-4497-b3c9-15a5c2824d80")]
internal sealed class MinimumDerivative : FunctionF<MinimumFunction>
{
  public MinimumDerivative(MinimumFunction f) :
    base(new Nomen("Minimumʹ", "The derivative of the Minimum function."), f)
  { }
  public MinimumDerivative(IReader reader) : base(reader) { }
  public override double Y(double x)
  {
    // Get the function values
    var y_f = F.F.Y(x);
    var y_g = F.G.Y(x);

    // Evaluate NaN
    if (double.IsNaN(y_f)) return F.G.Derivative.Y(x);
    if (double.IsNaN(y_g)) return F.F.Derivative.Y(x);

    // Safe to math
    return y_f < y_g ? F.F.Derivative.Y(x) : F.G.Derivative.Y(x);
  }
}

[IoId("00000000-58c8-4866-9266-aa1bb642b164")]
internal sealed class MinimumFunctionUi : FunctionUi<MinimumFunction>
{
  public MinimumFunctionUi(MinimumFunction function) : base(function, UI.Icon.AbstractIcon.FromName("MinimumFunction"))
  {
    Arguments.AddReferent(
      0, int.MinValue, new Nomen("F", "First function."),
      UiNumber.Standard(-10.0m, 10.0m), function.F);
    Arguments.AddReferent(
      1, 0, new Nomen("G", "Second function."),
      UiNumber.Standard(-10.0m, 10.0m), function.G);
  }
  public MinimumFunctionUi(IReader reader) : base(reader) { }

  /// <summary>
  /// Index 0 is F and index 1 is G, the order in which the constructor registered them.
  /// </summary>
  protected override MinimumFunction? CreateFromArguments() =>
    new(Arguments[0].ToFunction(), Arguments[1].ToFunction());
}
