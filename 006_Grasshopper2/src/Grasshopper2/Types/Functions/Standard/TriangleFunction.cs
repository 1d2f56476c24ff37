/*
 * Evaluates a periodic triangle wave. Each unit starts at (A, B), lasts C along x, rises by D to a
 * peak placed at fraction E of the unit and falls back to B. FromPoints turns three vertices into
 * these parameters for the UI, and the derivative is built from the two segment slopes.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-D425-4165-AF08-E4436D032149")]
public class TriangleFunction : FunctionABCDE
{
  internal static readonly Nomen _nomen =
      new("Triangle Wave", @"A periodic linear interpolation between two $y$ values.",
        "Functions", "Periodic", 2, Rank.Normal);

  public TriangleFunction()
    : this(0, 0, 2, 1, 0.5)
  {
  }

  public TriangleFunction(
      double x0,
      double y0,
      double width,
      double height,
      double ratio)
    : base(_nomen, x0, y0, width, height, ratio)
  {
  }

  public TriangleFunction(IReader reader)
    : base(reader)
  {
  }

  public static TriangleFunction FromPoints(Point2d a, Point2d b, Point2d c)
  {
    // Example: a = (0,0), b = (0.5,1) and c = (2,0) give width 2, height 1 and ratio 0.25. A width
    // near zero leaves the ratio NaN.
    var width = c.X - a.X;
    var height = b.Y - a.Y;
    var ratio = double.NaN;
    if (Math.Abs(width) > 1e-64)
    {
      ratio = ((b.X - a.X) / width).Clip(0, 1);
    }

    return new TriangleFunction(a.X, a.Y, width, height, ratio);
  }

  public override FunctionUi Ui => new TriangleFunctionUi(this);

  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    var frequency = C;
    // With the defaults C = 2 and A = 0, the center is 1 and x runs from −3 to 5.
    if (double.IsNaN(frequency) || Math.Abs(frequency) < 1e-12) frequency = 1;
    var center = A + frequency * 0.5;
    x0 = center - 2 * Math.Abs(frequency);
    x1 = center + 2 * Math.Abs(frequency);
    AutoCoDomain(x0, x1, out y0, out y1);
  }

  public override double Y(double x)
  {
    Maths.IntegralAndFractional(A, A + C, x, out _, out var frac);
    // frac is used as the position of x inside the unit from A to A + C, so a frac that equals E
    // exactly returns the peak B + D.
    if (frac.Equals(E)) return B + D;
    if (frac <= 0 || frac >= 1) return B;

    // Do interpolation here...
    frac = frac < E ? frac / E : (1 - frac) / (1 - E);
    return B + frac * D;
  }

  protected override Function EmitDerivative()
  {
    // Slopes of rising and falling segments, period is C.
    var slopeUp = D / (E * C);
    var slopeDown = -D / ((1 - E) * C);
    return new BlockWaveFunction(A, A + C, E, slopeUp, slopeDown);
  }
}
