/*
 * Combines four child functions pointwise: each child is evaluated at the same x and the four
 * values are passed to Maths.CrossRatio.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-5ec9-49b2-8f86-835ed9966bd4")]
public sealed class CrossRatioFunction : FunctionFGHJ<Function, Function, Function, Function>
{
  static readonly Nomen _nomen = new Nomen("Cross-ratio", "The cross-ratio equation based on four functions.", "Operators", "Arithmetic", 4, Rank.Obscure);

  /// <summary>
  /// The default children are three linear functions and a default cosine.
  /// </summary>
  public CrossRatioFunction() : this(new LinearFunction(-0.25, -1.0), new LinearFunction(0.25, 0.0), 
    new LinearFunction(0.50, 0.5), new CosineFunction())
  { }

  public CrossRatioFunction(Function f, Function g, Function h, Function j) : base(_nomen, f, g, h, j)
  {
  }

  public CrossRatioFunction(IReader reader) : base(reader)
  {
  }

  public override FunctionUi Ui => new CrossRatioFunctionUi(this);

  public override string Notation => $"CrossRatio({F.Notation}, {G.Notation}, {H.Notation}, {J.Notation})";

  public override double Y(double x)
  {
    var f = F.Y(x);
    var g = G.Y(x);
    var h = H.Y(x);
    var j = J.Y(x);
    return Maths.CrossRatio(f, g, h, j);
  }
}
