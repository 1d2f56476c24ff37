using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-c5de-49fd-b606-1806efed3a34")]
public sealed class ThresholdFunction : FunctionWithCaching
{
  internal static readonly Nomen _nomen =
      new("Threshold", "A sudden jump from zero to a constant at a threshold value.",
          "Functions", "Piecewise", 1);

  public ThresholdFunction()
    : this(1, 1, false)
  {
  }

  public ThresholdFunction(double threshold, double constant, bool zeroBefore)
    : base(_nomen)
  {
    Threshold = threshold;
    Constant = constant;
    ZeroBefore = zeroBefore;
  }

  /// <summary>
  /// Field names must match those written by Store.
  /// </summary>
  public ThresholdFunction(IReader reader)
    : this(reader.Number64("Threshold"), reader.Number64("Constant"),
    reader.Boolean("ZeroBefore"))
  {
  }

  public override void Store(IWriter writer)
  {
    writer.Number64("Threshold", Threshold);
    writer.Number64("Constant", Constant);
    writer.Boolean("ZeroBefore", ZeroBefore);
  }

  public bool ZeroBefore { get; }
  public double Threshold { get; }
  public double Constant { get; }

  public override FunctionUi Ui => new ThresholdFunctionUi(this);

  public override double Y(double x)
  {
    // At x equal to Threshold both branches return Constant.
    return ZeroBefore
        ? (x < Threshold ? 0 : Constant)
        : (x > Threshold ? 0 : Constant);
  }

  public override Line[] Asymptotes()
  {
    // Both lines run horizontally to the right of Threshold, one at y = 0 and one at y = Constant.
    return [
        new Line(Threshold, 0, 0, Threshold + 1, 0, 0),
            new Line(Threshold, Constant, 0, Threshold + 1, Constant, 0)
    ];
  }

  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    // Center on the threshold. The range comfortably covers both the zero and constant states
    var span = System.Math.Abs(Constant);
    x0 = Threshold - span;
    x1 = Threshold + span;
    // Example: Constant = 4 gives y from −1 to 5.
    y0 = System.Math.Min(0, Constant) - span * 0.25;
    y1 = System.Math.Max(0, Constant) + span * 0.25;
  }

  protected override Function EmitDerivative()
  {
    // Derivative of a step function is a delta function, which we can't model
    // with continuous curves. Return a zero function instead.
    return (Function)0;
  }

  protected override Function EmitIntegral()
  {
    // The integral is represented as a sequence of two pieces split at x = Threshold.
    Function lo, hi;
    if (ZeroBefore)
    {
      lo = (Function)0d;
      // Slope = Constant; anchor so ∫ at x = Threshold equals 0.
      hi = LinearFunction.FromPoints(new Point2d(Threshold, 0), new Point2d(Threshold + 1, Constant));
    }
    else
    {
      // This line is zero at Threshold and has slope Constant on the side left of Threshold.
      lo = LinearFunction.FromPoints(new Point2d(Threshold, 0), new Point2d(Threshold + 1, Constant));
      // Constant tail used to the right of the threshold.
      hi = new ConstantFunction(0d);
    }
    // A single breakpoint at Threshold means lo applies below it and hi above it.
    return new SequenceFunction(new[] { Threshold }, new Function[] { lo, hi });
  }
}
