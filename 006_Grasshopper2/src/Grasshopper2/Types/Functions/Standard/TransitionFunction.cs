/*
 * Blends two functions point by point and weights the second by a third function's value, so the
 * result is (1 − h)·F + h·G. The default blends two cosines with a constant factor of 0.5.
 */
using Grasshopper2.UI;
using GrasshopperIO;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-4948-48F3-A48B-C06B8AF4B750")]
public sealed class TransitionFunction : FunctionFGH<Function, Function, Function>
{
  private static readonly Nomen _nomen =
      new("Transition", "Controlled transition between two functions.", "Operators", "Calculus", 1);

  public TransitionFunction()
    : this(new CosineFunction(1, 1, 0, 0), new CosineFunction(1, 3, 0, 0), new ScalarFunction(0.5))
  {
  }

  public TransitionFunction(Function f, Function g, Function h)
    : base(_nomen, f, g, h)
  {
  }

  public TransitionFunction(IReader reader)
    : base(reader)
  {
  }

  public override Grasshopper2.UI.Graphing.FunctionUi Ui => new TransitionFunctionUi(this);

  public override string Notation => $"(1-({H.Notation}))·({F.Notation})+({H.Notation})·({G.Notation})";

  public override double Y(double x)
  {
    var a = F.Y(x);
    var b = G.Y(x);
    var h = H.Y(x);

    // h = 0 returns F and h = 1 returns G. For example, F = 1, G = 3 and h = 0.25 give 0.75 + 0.75
    // = 1.5. Values of h outside 0..1 extrapolate.
    return (1 - h) * a + h * b;
  }
}
