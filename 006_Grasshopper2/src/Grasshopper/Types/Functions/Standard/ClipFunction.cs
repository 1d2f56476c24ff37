/*
 * Cuts a function wherever it leaves the band between two limit functions, instead of flattening
 * it against the limits.
 */
using Grasshopper.Extensions;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-9a60-4eab-bc98-08fe354e724f")]
  public sealed class ClipFunction : FunctionFGH<Function, Function, Function>
  {
    /// <summary>
    /// The numbers 0 and 1 become constant limit functions through an implicit conversion from
    /// double, because the constructor takes Function.
    /// </summary>
    public ClipFunction() : this(new SineFunction(1.0, 5.0, 0, 0, 0), 0, 1) { }

    public ClipFunction(Function f, Function g, Function h) : base(_nomen, f, g, h) { }

    static readonly Grasshopper.UI.Nomen _nomen = new Grasshopper.UI.Nomen("Clip", "Cut away the parts of a function which exceed the limits.", "Operators", "Limits", 3, Grasshopper.UI.Rank.Obscure);

    public ClipFunction(IReader reader) : base(reader) { }

    public override FunctionUi Ui => new ClipFunctionUi(this);
    public override double Y(double x)
    {
      var y = F.Y(x);
      var y0 = G.Y(x);
      var y1 = H.Y(x);
      // If either limit is undefined at x, there is no band, and F's value passes through
      // unclipped.
      if (double.IsNaN(y0) || double.IsNaN(y1)) return y;

      // Sorting lets either limit be the lower one. For example, y = 0.7 with limits 1 and 0
      // becomes the band 0..1, and 0.7 is returned.
      Maths.Sort(ref y0, ref y1);
      // Values outside the band become NaN, so the graph has gaps there rather than flat segments.
      if (y < y0 || y > y1) return double.NaN;

      return y.Clip(y0, y1);
    }

    protected override Function EmitDerivative() => new ClipFunctionDerivative(this);
  }
}
