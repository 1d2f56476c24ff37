/*
 * A periodic wave defined by two points, base (A, C) and unit (B, D). Y takes the fractional
 * position of x that Maths.IntegralAndFractional reports against A and B, and maps it linearly
 * onto the range from C to D. The editor shows the two points as grips and rebuilds the function
 * from where they are dragged. The derivative is the constant slope of the ramp.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-D282-4D4C-858D-B1925D19D944")]
  public class SawToothFunction : FunctionABCD
  {
    internal static readonly Nomen _nomen =
      new Nomen("Sawtooth Wave", "A periodic linear interpolation between two $y$ values followed by a sudden drop.", "Functions", "Periodic", 2, Rank.Normal);

    public SawToothFunction() : this(0.0, 0.0, 1.0, 1.0) { }
    /// <summary>
    /// Arguments arrive as two points (x0, y0, x1, y1) but are passed on as x0, x1, y0, y1. So A
    /// and B hold the x values, and C and D the y values.
    /// </summary>
    public SawToothFunction(double x0, double y0, double x1, double y1) : base(_nomen, x0, x1, y0, y1) { }

    public SawToothFunction(IReader reader) : base(reader)
    {
    }

    public override FunctionUi Ui => new SawToothFunctionUi(this);

    public static SawToothFunction FromPoints(Point2d a, Point2d b)
    {
      return new SawToothFunction(a.X, a.Y, b.X, b.Y);
    }

    #region abstract implementation

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The view is centred between A and B and extends 2·|B - A| to each side. A NaN or near-zero
      // distance falls back to 1. Example: A = 0, B = 1 gives the window -1.5 to 2.5.
      double d = Math.Abs(B - A);
      if (double.IsNaN(d) || d < 1e-12)
        d = 1.0;
      double cen = 0.5 * (A + B);
      x0 = cen - 2.0 * d;
      x1 = cen + 2.0 * d;
      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }
    public override double Y(double x)
    {
      Maths.IntegralAndFractional(A, B, x, out long _, out double f);
      // f = 0 gives C, and f close to 1 approaches D. Example: C = 0, D = 2, f = 0.25 gives 0.5.
      return f * (D - C) + C;
    }
    protected override Function EmitDerivative()
    {
      // Slope of each ramp: rise D - C over run B - A.
      return new ConstantFunction((D - C) / (B - A));
    }
    #endregion
  }

  [IoId("00000000-82f0-409d-adad-fd5283289c63")]
  internal class SawToothFunctionUi : FunctionUi<SawToothFunction>
  {
    public SawToothFunctionUi(SawToothFunction function) : base(function, AbstractIcon.FromName("SawtoothWaveFunction"))
    {
      var na = new Nomen("Base", "Base vertex controlling the origin of the wave.");
      var nb = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the wave.");

      Arguments.AddVector(0, na, new Point2d(function.A, function.C));
      Arguments.AddVector(1, 0, nb, new Point2d(function.B, function.D), GripShape.SolidDisc,
        GripFlourish.BoxFromParent);
    }

    public SawToothFunctionUi(IReader reader) : base(reader)
    {
    }

    protected override SawToothFunction CreateFromArguments()
    {
      VectorArgument a = Arguments.FindVector(0);
      VectorArgument b = Arguments.FindVector(1);
      return SawToothFunction.FromPoints(a.Location, b.Location);
    }
  }
}
