/*
 * Models y = sign(x - b) / |x - b|^p + c: a reciprocal curve with a pole at x = b and a horizontal
 * asymptote at y = c. A NaN b marks the function as invalid. In that case evaluation gives NaN and
 * no asymptote or pole is reported.
 */
using System;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-9E93-447C-A4AA-E575275ACDA7")]
  public class ReciprocalFunction : FunctionWithCaching
  {
    private readonly double _b;
    private readonly double _c;
    private readonly double _p;

    #region factory
    // The order is: focus.X, focus.Y, power.
    public static ReciprocalFunction FromInput(Point2d focus, double power)
    {
      return new ReciprocalFunction(focus.X, focus.Y, power);
    }
    #endregion

    public ReciprocalFunction(double b, double c, double p) : base(_name)
    {
      // A NaN c or p, or a negative power, invalidates the function by setting b to NaN.
      if (double.IsNaN(c) || double.IsNaN(p) || p < 0.0) b = double.NaN;

      _b = b;
      _c = c;
      _p = p;
    }

    public override void Store(IWriter writer)
    {
      writer.Number64("b", _b);
      writer.Number64("c", _c);
      writer.Number64("p", _p);
    }

    public ReciprocalFunction(IReader reader) : base(_name)
    {
      _b = reader.Number64("b");
      _c = reader.Number64("c");
      _p = reader.Number64("p");
    }

    internal double B => _b;
    internal double C => _c;
    internal double P => _p;
    public override Line[] Asymptotes()
    {
      if (double.IsNaN(_b)) return null;
      var a = new Point3d(0.0, _c, 0.0);
      var b = new Point3d(1.0, _c, 0.0);
      // Two points at height c define the horizontal asymptote y = c.
      return [new Line(a, b)];
    }
    public override Pole[] Poles(double x0, double x1)
    {
      return double.IsNaN(_b) ? null : [new Pole(_b)];
    }

    public override double Y(double x)
    {
      if (double.IsNaN(_b)) return double.NaN;
      if (System.Math.Abs(x - _b) < 1e-128) return double.NaN; // Evaluation close to singularity.

      // Example with b = 1, c = 2, p = 2: x = 3 gives 1/4 + 2 = 2.25, and x = -1 gives -1/4 + 2 =
      // 1.75. With p = 0 the curve becomes a step of ±1 around c.
      x -= _b;
      double d = Math.Pow(Math.Abs(x), _p);
      // A power term that underflows to near zero is handled like the singularity.
      if (Math.Abs(d) < 1e-128) return double.NaN;
      return Math.Sign(x) / d + _c;
    }

    #region nomen
    internal static readonly Nomen _name = (Nomen)"Functions.Polynomial.Reciprocal//Reciprocal function with fractional exponents.";
    #endregion
  }
}
