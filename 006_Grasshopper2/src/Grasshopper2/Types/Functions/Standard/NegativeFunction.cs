/*
 * Clamps a function to non-positive values, so Y = min(0, F(x)). NegativeDerivative returns F′
 * wherever F(x) ≤ 0 and 0 everywhere else. The editor exposes F as a single referent argument, and
 * CreateFromArguments reads it back.
 */
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-0D63-4326-BF81-733482E666B7")]
public sealed class NegativeFunction : FunctionF<Function>
{
  static readonly Nomen _nomen = new("Negative", "Limit a function to only negative values.", "Operators", "Limits", 1, Rank.Obscure);

  public NegativeFunction() : this(new CosineFunction()) { }
  public NegativeFunction(Function f) : base(_nomen, f) { }
  public NegativeFunction(IReader reader) : base(reader) { }

  public override FunctionUi Ui => new NegativeFunctionUi(this);
  public override string Notation => $"min(0, {F.Notation})";
  protected override Function EmitDerivative() => new NegativeDerivative(this);
  /// <summary>
  /// Math.Min returns NaN if either operand is NaN, so a NaN from F passes straight through.
  /// </summary>
  public override double Y(double x) => Math.Min(0.0, F.Y(x));
}

[IoId("00000000-AA6B-4527-B764-251E448DD548")]
internal sealed class NegativeDerivative : FunctionF<NegativeFunction>
{
  static readonly Nomen _nomen = new("Negʹ", "Derivative of the Negative function.");

  public NegativeDerivative(NegativeFunction f) : base(_nomen, f) { }
  public NegativeDerivative(IReader reader) : base(reader) { }

  /// <summary>
  /// F(x) = 0 falls on the F′ side. For example, with F = x, x = 0 gives 1 and x = 1 gives 0. The
  /// value is compared with 0 only, so a NaN from F gives 0.
  /// </summary>
  public override double Y(double x) => F.Y(x) <= 0 ? F.Derivative.Y(x) : 0;
}

[IoId("00000000-3408-48cd-8d74-88dd039e462c")]
internal sealed class NegativeFunctionUi : FunctionUi<NegativeFunction>
{
  public NegativeFunctionUi(NegativeFunction function) :
    base(function, AbstractIcon.FromName(nameof(NegativeFunction)))
  {
    Arguments.AddReferent(
      0, int.MinValue, new Nomen("F", "Negative argument"),
      UiNumber.Standard(-10.0m, 10.0m), function.F);
  }
  public NegativeFunctionUi(IReader reader) : base(reader) { }

  protected override NegativeFunction? CreateFromArguments() => new(Arguments[0].ToFunction());
}
