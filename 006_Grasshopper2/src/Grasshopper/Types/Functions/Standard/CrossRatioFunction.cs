/*
 * Combines four functions point by point with Maths.CrossRatio. The default mixes three lines with
 * a cosine.
 */
using GrasshopperIO;
using Grasshopper.UI.Graphing;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-5ec9-49b2-8f86-835ed9966bd4")]
  public sealed class CrossRatioFunction : FunctionFGHJ<Function, Function, Function, Function>
  {
    public CrossRatioFunction() : this(new LinearFunction(-0.25, -1), new LinearFunction(0.25, 0), new LinearFunction(0.5, 0.5), new CosineFunction()) { }

    public CrossRatioFunction(Function f, Function g, Function h, Function j) : base(_nomen, f, g, h, j) { }

    static readonly Grasshopper.UI.Nomen _nomen = new Grasshopper.UI.Nomen("Cross-ratio", "Controlled transition between two functions.", "Operators", "Arithmetic", 4, Grasshopper.UI.Rank.Obscure);

    public CrossRatioFunction(IReader reader) : base(reader) { }

    public override FunctionUi Ui => new CrossRatioFunctionUi(this);

    public override string Notation => "CrossRatio(" + F.Notation + ", " + G.Notation + ", " + H.Notation + ", " + J.Notation + ")";

    public override double Y(double x)
    {
      var f = F.Y(x);
      var g = G.Y(x);
      var h = H.Y(x);
      var j = J.Y(x);
      // The four values are passed in the order F, G, H, J; reordering them changes the result.
      return Maths.CrossRatio(f, g, h, j);
    }
  }
}
