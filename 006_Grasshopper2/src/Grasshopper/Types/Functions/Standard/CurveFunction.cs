/*
 * Uses a Rhino curve as the graph of a function. The constructor copies the curve, flattens it
 * onto the world XY plane and records its bounding box. Y intersects the curve with a vertical
 * line at x and returns the lowest crossing. Results are memoised per x rounded to 8 decimals, and
 * a lock guards the cache. Outside the curve's x extent, Y is NaN, and Holes reports those two
 * ranges.
 */
using Grasshopper.Extensions;
using Grasshopper.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using System;
using System.Collections.Generic;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-FAAE-446C-9AFB-1DC2410B66A0")]
  public class CurveFunction : FunctionWithCaching
  {
    readonly double _x0;
    readonly double _x1;
    readonly double _y0;
    readonly double _y1;

    /// <summary>
    /// The default is a degree-3 NURBS curve zigzagging between heights 0 and 2 over x 0..4.
    /// </summary>
    public CurveFunction() : this(NurbsCurve.Create(false, 3, new[]{new Point3d(0, 0, 0),
                                                                    new Point3d(1, 2, 0),
                                                                    new Point3d(2, 0, 0),
                                                                    new Point3d(3, 2, 0),
                                                                    new Point3d(4, 0, 0)})) { }

    /// <summary>
    /// Maps x, rounded to 8 decimals, to the lowest y found there, or to NaN when nothing was hit.
    /// It is shared by all threads calling Y, hence the lock.
    /// </summary>
    readonly Dictionary<double, double> _cache = new Dictionary<double, double>();

    public CurveFunction(Curve curve) : base(_name)
    {
      // The bounding box is taken from the processed, flattened copy, so the cached extents match
      // the curve that Y intersects.
      Curve = ProcessCurve(curve);
      var bb = Curve.GetBoundingBox(accurate: true);
      _x0 = bb.Min.X;
      _x1 = bb.Max.X;
      _y0 = bb.Min.Y;
      _y1 = bb.Max.Y;
    }

    internal static Curve ProcessCurve(Curve curve)
    {
      // Null throws here, so a stored object that is not a Curve fails in the reader constructor.
      if (curve is null) throw new ArgumentNullException(nameof(curve));

      // The caller's curve is never transformed; all work happens on a duplicate.
      curve = curve.DuplicateCurve();

      var bb = curve.GetBoundingBox(accurate: true);
      // A curve counts as already in the XY plane when its whole box lies within 1e-9 of z = 0;
      // otherwise it is projected flat.
      var planarZ = Math.Abs(bb.Min.Z) <= 1E-9 && Math.Abs(bb.Max.Z) <= 1E-9;
      if (!planarZ)
      {
        // Non-deformable curve types are turned into NURBS first, so the planar projection can be
        // applied.
        if (!curve.IsDeformable) curve = curve.ToNurbsCurve();
        curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
      }

      return curve;
    }

    internal static readonly Grasshopper.UI.Nomen _name = new Grasshopper.UI.Nomen("Curve", "A Rhino curve acting as a function graph.", "Functions", "Piecewise", 1);

    public override void Store(IWriter writer)
    {
      writer.CommonObject("curve", Curve);
    }

    /// <summary>
    /// Reading goes back through the main constructor, so the stored curve is duplicated and
    /// re-flattened again.
    /// </summary>
    public CurveFunction(IReader reader) : this(reader.CommonObject("curve") as Curve) { }

    internal Curve Curve { get; }

    public override FunctionUi Ui => new CurveFunctionUi(this);

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The padding is 10% of the extent, but at least 1 unit. For x 0..4 this gives max(0.4, 1) =
      // 1, so the window is −1..5.
      var len = Math.Max(0.1 * (_x1 - _x0), 1);
      var hei = Math.Max(0.1 * (_y1 - _y0), 1);
      x0 = _x0 - len;
      x1 = _x1 + len;
      y0 = _y0 - hei;
      y1 = _y1 + hei;
    }

    /// <summary>
    /// The ranges left and right of the curve's x extent, where Y returns NaN.
    /// </summary>
    public override Interval[] Holes(double x0, double x1) => new[]{
      new Interval(double.NegativeInfinity, _x0.Prev()),
      new Interval(_x1.Next(), double.PositiveInfinity),
    };

    public override double Y(double x)
    {
      // These range checks run before rounding and before the lock, so out-of-range calls never
      // touch the cache.
      if (x < _x0) return double.NaN;
      if (x > _x1) return double.NaN;

      // Rounding lets nearby queries share one cache entry. For example, 1.000000001 and
      // 1.000000004 both become 1.0.
      x = Math.Round(x, 8);

      lock (_cache)
      {
        if (_cache.TryGetValue(x, out var v))
        {
          if (double.IsNaN(v)) return double.NaN;
          return v;
        }

        // A vertical probe reaching one unit past the curve's full y extent, so every crossing at
        // this x is hit, even when the curve is flat.
        var ln = new Line(new Point3d(x, _y0 - 1, 0), new Point3d(x, _y1 + 1, 0));
        var xs = Intersection.CurveCurve(Curve, new LineCurve(ln), 1e-8, 1e-8);

        // A miss is also cached as NaN, so repeated probes at a gap skip the intersection.
        if (xs.Count == 0)
        {
          _cache.Add(x, double.NaN);
          return double.NaN;
        }

        // Where the curve crosses this x more than once, the lowest crossing is used.
        var y = double.PositiveInfinity;
        for (int i = 0; i < xs.Count; i++)
        {
          // Each point is taken on the curve at its own intersection parameter, not on the probe
          // line.
          var pt = Curve.PointAt(xs[i].ParameterA);
          y = Math.Min(y, pt.Y);
        }

        _cache.Add(x, y);
        return y;
      }
    }
  }
}
