/*
 * Models y = ax + b + d/(x − c): a hyperbola with a vertical pole at x = c and an inclined
 * asymptote y = ax + b. It can be built from three points (an origin, a point giving the asymptote
 * direction, and a point on the curve) or from the four coefficients. Either way the other form is
 * derived, and only the coefficients are serialised. A NaN in A marks a degenerate hyperbola,
 * which then reports no poles or asymptotes.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Line = Rhino.Geometry.Line;
using Point3d = Rhino.Geometry.Point3d;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-D8EE-4D8A-B482-45320CE69A01")]
  public class HyperbolaFunction : FunctionWithCaching
  {
    static readonly Nomen _nomen = new("Hyperbola", "A hyperbolic function with an inclined asymptote.", "Functions", "Polynomial", 5);

    public HyperbolaFunction() : this(0.0, 0.0, 1.0, 0.0) { }

    public HyperbolaFunction(Point2d origin, Point2d asymptote, Point2d intersect) : base(_nomen)
    {
      Origin = origin;
      Asymptote = asymptote;
      Intersect = intersect;

      var num = asymptote.Y - origin.Y;
      var den = asymptote.X - origin.X;
      // An asymptote point straight above or below the origin gives no slope, so every coefficient
      // becomes NaN.
      if (Math.Abs(den) < 1e-128)
      {
        A = double.NaN;
        B = double.NaN;
        C = double.NaN;
        D = double.NaN;
        return;
      }

      A = num / den;               // inclination
      B = origin.Y - A * origin.X; // y-intercept

      C = origin.X;
      // E.g. origin (1,2), asymptote (2,3) and intersect (3,5) give A=1, B=1, C=1 and
      // D=(3−1)(5−3−1)=2; Y(3)=3+1+2/2=5 passes through the intersect.
      D = (intersect.X - C) * (intersect.Y - A * intersect.X - B);
    }

    public HyperbolaFunction(double a, double b, double d, double c) : base(_nomen)
    {
      // Parameters arrive in the order a, b, d, c; a NaN in b, d or c is carried into A.
      if (double.IsNaN(b) || double.IsNaN(d) || double.IsNaN(c))
        a = double.NaN;

      A = a;
      B = b;
      D = d;
      C = c;

      Origin = new Point2d(c, c * a + b);
      Asymptote = new Point2d(Origin.X + 1, Origin.Y + a);
      // Origin lies on the asymptote at x = c, Asymptote one unit further along it, and Intersect
      // on the curve at x = c + 1.
      Intersect = new Point2d(Asymptote.X, Y(Asymptote.X));
    }

    public override void Store(IWriter writer)
    {
      writer.Number64("a", A);
      writer.Number64("b", B);
      writer.Number64("c", C);
      writer.Number64("d", D);
    }

    /// <summary>
    /// Only the four coefficients are read; Origin, Asymptote and Intersect are derived from them.
    /// </summary>
    public HyperbolaFunction(IReader reader) : base(_nomen)
    {
      A = reader.Number64("a");
      B = reader.Number64("b");
      C = reader.Number64("c");
      D = reader.Number64("d");

      Origin = new Point2d(C, C * A + B);
      Asymptote = new Point2d(Origin.X + 1, Origin.Y + A);
      Intersect = new Point2d(Asymptote.X, Y(Asymptote.X));
    }

    public Point2d Origin { get; }

    public Point2d Asymptote { get; }

    public Point2d Intersect { get; }

    public double A { get; }

    public double B { get; }

    public double C { get; }

    public double D { get; }

    public override string Notation
    {
      get
      {
        var m = string.Empty;
        if (Math.Abs(A) > 1e-8)
        {
          m = Num(A, false, false) + "·x" + Num(B, true, true);
          if (D < 0) m += " - ";
          else m += " + ";
        }

        var d = "x" + Num(-C, true, true);

        if (d.Length > 2) d = $"({d})";
        var t = $"{Num(Math.Abs(D), false, false)}/{d}";

        return m + t;
      }
    }

    public override FunctionUi Ui => new HyperbolaFunctionUi(this);

    public override double Y(double x)
    {
      // y = ax + b + d/(x - c)

      var d = x - C;
      if (Math.Abs(d) < 1e-128)
        return double.NaN;

      return A * x + B + D/d;
    }

    protected override Function EmitDerivative() => new HyperbolaDerivative(this);

    protected override Function EmitIntegral() => new HyperbolaIntegral(this);

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The x window is c ± 4r, with r = 1 as the fallback; e.g. D = 4, A = 0 gives r = 2 and x
      // from c − 8 to c + 8.
      var r = Math.Sqrt(Math.Abs(D) / Math.Max(1.0, Math.Abs(A)));
      if (double.IsNaN(r) || double.IsInfinity(r) || r < 1e-12)
        r = 1.0;

      x0 = C - 4.0 * r;
      x1 = C + 4.0 * r;

      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }

    public override Pole[] Poles(double x0, double x1)
    {
      if (double.IsNaN(A))
        return null;

      return new Pole[] { new(C) };
    }

    public override Line[] Asymptotes()
    {
      if (double.IsNaN(A))
        return null;

      var p = new Point3d(0.0, B, 0.0);
      // These are two points of y = ax + b, at x = 0 and x = 1.
      var d = new Point3d(1.0, A + B, 0.0);
      return new Line[] { new(p, d) };
    }
  }
}
