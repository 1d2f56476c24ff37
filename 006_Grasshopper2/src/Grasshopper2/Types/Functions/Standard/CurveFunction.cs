/*
 * Uses a planar Rhino curve as a graph y=f(x). Each x is answered by intersecting a vertical line
 * with the curve and taking the lowest hit, and results are cached per rounded x. Without a curve,
 * the bounds default to fixed values and sampling and storage use a built-in five-point NURBS
 * curve. Because that curve is what gets stored, a reloaded function carries it explicitly.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Rhino.Runtime;
using Grasshopper2.Extensions;
using MathNet.Numerics;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-FAAE-446C-9AFB-1DC2410B66A0")]
public class CurveFunction : FunctionWithCaching
{
  /// <summary>
  /// Bounding box of the curve: the x bounds limit where Y answers, and the y bounds size the
  /// intersection line.
  /// </summary>
  readonly double _x0, _x1;
  readonly double _y0, _y1;

  internal static readonly Nomen _name = new Nomen("Curve", "A Rhino curve acting as a function graph.", "Functions", "Piecewise", 1);

  public CurveFunction() : this((Curve)null) 
  { }

  /// <summary>
  /// Maps x, rounded to 8 decimals, to its answer, NaN included, so misses are not intersected
  /// again.
  /// </summary>
  readonly Dictionary<double, double> _cache = new Dictionary<double, double>();

  public CurveFunction(Curve curve) : base(_name)
  {
    // Default bounds used when there is no curve.
    if (curve is null)
    {
      _x0 = 0.0; _x1 = 4.0;
      _y0 = 0.0; _y1 = 1.25;
      return;
    }

    Curve = ProcessCurve(curve);
    var box = Curve.GetBoundingBox(true);
    _x0 = box.Min.X; _x1 = box.Max.X;
    _y0 = box.Min.Y; _y1 = box.Max.Y;
  }

  internal static Curve ProcessCurve(Curve curve)
  {
    if (curve is null)
      throw new ArgumentNullException(nameof(curve));

    // Works on a copy, so the caller's curve is left unchanged.
    curve = curve.DuplicateCurve();

    // Remove any elevation.
    var box = curve.GetBoundingBox(true);
    if ((Math.Abs(box.Min.Z) > 1e-9) || (Math.Abs(box.Max.Z) > 1e-9))
    {
      // A planar projection is not a rigid transform, so curves that cannot be deformed are
      // converted to NURBS first.
      if (!curve.IsDeformable)
        curve = curve.ToNurbsCurve();
      curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
    }

    return curve;
  }

  public override void Store(IWriter writer) => writer.CommonObject("curve", (CommonObject)Curve ?? Fallback);
  public CurveFunction(IReader reader) : this(reader.CommonObject("curve") as Curve)
  { }

  internal Curve Curve { get; }
  /// <summary>
  /// Created on first use and then shared by every instance without a curve.
  /// </summary>
  internal static NurbsCurve Fallback => _fallback ?? (_fallback = NurbsCurve.Create(false, 3, new[]
  {
        new Point3d(0.0, 0.0, 0.0),
        new Point3d(1.0, 2.0, 0.0),
        new Point3d(2.0, 0.0, 0.0),
        new Point3d(3.0, 2.0, 0.0),
        new Point3d(4.0, 0.0, 0.0)
  }));
  static NurbsCurve _fallback;

  public override FunctionUi Ui => new CurveFunctionUi(this);

  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    x0 = _x0; x1 = _x1;
    AutoCoDomain(x0, x1, out y0, out y1, samples: (Curve ?? Fallback).SpanCount * 5);
  }

  /// <summary>
  /// Excludes everything just outside the curve's x-range, whatever window is requested.
  /// </summary>
  public override Interval[] Holes(double x0, double x1)
  {
    // Never sample outside the x-range of the curve.
    return new[]
    {
      new Interval(double.NegativeInfinity, _x0.Prev()),
      new Interval(_x1.Next(), double.PositiveInfinity)
    };
  }

  public override double Y(double x)
  {
    if (x < _x0)
      return double.NaN;
    if (x > _x1)
      return double.NaN;

    var curve = Curve ?? Fallback;

    // Rounding means x-values that agree to 8 decimals share one cache entry.
    x = Math.Round(x, 8);
    // The lock serialises cache lookups and insertions between concurrent callers.
    lock (_cache)
    {
      if (_cache.TryGetValue(x, out var ys))
      {
        if (double.IsNaN(ys))
          return double.NaN;
        return ys;
      }

      // Intersect a vertical line reaching one unit past the height of the curve, so a flat
      // curve is hit too.
      var domLine = new Line(x, _y0 - 1.0, 0.0, x, _y1 + 1.0, 0.0);
      var icc = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new LineCurve(domLine), 1e-8, 1e-8);
      if (icc.Count == 0)
      {
        _cache.Add(x, double.NaN);
        return double.NaN;
      }

      // For a curve that crosses x more than once, for example at y=0.2 and y=0.9, the result is
      // 0.2.
      var lowestY = double.PositiveInfinity;

      for (int i = 0; i < icc.Count; i++)
      {
        // We want the lowest of any solutions, not the first!
        var protyl = curve.PointAt(icc[i].ParameterA);
        lowestY = Math.Min(lowestY, protyl.Y);
      }

      _cache.Add(x, lowestY);
      return lowestY;
    }
  }
}
