using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

/// <summary>
/// Points of the two rolling ball paths, mapped back onto the source curves.
/// </summary>
static class RollingBallCurves
{
  /// <summary>
  /// Where the polyline may stray from the curve, as a fraction of the tolerance.
  /// </summary>
  const double SagFraction = 0.1;

  /// <summary>
  /// The angle tolerance asked of <c>ToPolyline</c>.
  /// </summary>
  const double AngleStep = Math.PI / 90;

  /// <summary>
  /// Fillets a closed boundary back by the radius.
  /// </summary>
  public static RegionLoop[] Open(Curve[] boundary, double radius, double tolerance, CancellationToken token)
    => Open(boundary, radius, tolerance, null, token);

  /// <inheritdoc cref="Open(Curve[], double, double, CancellationToken)"/>
  /// <param name="start">
  /// A point the tool is known to be able to reach, used to discard surfaces of the boundary it cannot
  /// roll around.
  /// </param>
  public static RegionLoop[] Open(Curve[] boundary, double radius, double tolerance, Point2d? start, CancellationToken token)
  {
    // Curves that are null or open are dropped here, so later indices count only the kept curves,
    // not positions in the input array.
    var oriented = Orient(boundary);
    if (oriented.Length == 0)
      return Array.Empty<RegionLoop>();

    // One sample list per oriented curve, in the same order, so a sample's curve index matches an
    // index into the oriented array.
    var samples = new List<IReadOnlyList<(double t, bool vertex, Point2d p)>>(oriented.Length);
    for (var c = 0; c < oriented.Length; c++)
      samples.Add(Sample(oriented[c], tolerance));

    var plans = RollingBallPipeline.Plan(samples, new Evaluator(oriented), radius, tolerance, start, token);

    var loops = new List<RegionLoop>(plans.Length);
    foreach (var loop in plans)
    {
      var segments = new List<RegionSegment>(loop.Segments.Length);
      foreach (var segment in loop.Segments)
      {
        var materialised = Materialise(segment, oriented);
        if (materialised is not null)
          segments.Add(materialised.Value);
      }
      // A loop whose every segment failed to materialise is dropped rather than returned empty.
      if (segments.Count > 0)
        loops.Add(new RegionLoop(loop.IsHole, loop.Outer, segments.ToArray()));
    }
    return loops.ToArray();
  }

  /// <summary>
  /// A planned segment, back as a curve on its own geometry.
  ///
  /// A curve keeps its own type and parameterisation, so a nurbs boundary comes back as one nurbs
  /// segment rather than a polyline.
  /// </summary>
  static RegionSegment? Materialise(PlanSegment segment, Curve[] curves)
  {
    if (!segment.IsArc)
    {
      var curve = curves[segment.Curve];
      if (segment.Whole)
        return RegionSegment.FromCurve(curve.DuplicateCurve(), segment.Curve, curve.Domain);

      // A non-wrapping trim with T1 below T0 would come back as the whole closed curve, so it is
      // refused.
      var whole = !segment.Wraps && segment.T1 < segment.T0;
      if (whole)
      {
        Grasshopper2.Diagnostics.Logger.Add(
          Grasshopper2.Diagnostics.Level.Warning,
          $"Rolling ball: refusing decreasing trim [{segment.T0}, {segment.T1}] on curve {segment.Curve}; it would return the whole loop.");
        return null;
      }

      // A wrapping trim passes T0 above T1 and relies on Trim crossing the seam of the closed
      // curve.
      var trimmed = curve.Trim(segment.T0, segment.T1);
      if (trimmed is null)
      {
        Grasshopper2.Diagnostics.Logger.Add(
          Grasshopper2.Diagnostics.Level.Warning,
          $"Rolling ball: trim [{segment.T0}, {segment.T1}] failed on curve {segment.Curve}.");
        return null;
      }
      return RegionSegment.FromCurve(trimmed, segment.Curve, new Interval(segment.T0, segment.T1));
    }

    // A whole arc segment is a full circle, built on a plane through its centre with the world Z
    // axis as normal.
    if (segment.Whole)
      return RegionSegment.FromCircle(
        new Circle(new Plane(To3d(segment.Centre), Vector3d.ZAxis), segment.Radius),
        segment.TouchesA, segment.TouchesB);
    return RegionSegment.FromArc(
      new Arc(To3d(segment.Start), To3d(segment.Mid), To3d(segment.End)), segment.TouchesA, segment.TouchesB);
  }

  static Point3d To3d(Point2d p) => new Point3d(p.X, p.Y, 0);

  #region Orientation

  static Curve[] Orient(Curve[] boundary)
  {
    var curves = new List<Curve>(boundary.Length);
    for (var i = 0; i < boundary.Length; i++)
    {
      var curve = boundary[i];
      if (curve is null || !curve.IsClosed)
        continue;

      curve = curve.DuplicateCurve();
      // The first kept boundary is made counter-clockwise and every later one clockwise, so the
      // first reads as the outer loop and the rest as holes.
      var wanted = curves.Count == 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
      if (curve.ClosedCurveOrientation(Plane.WorldXY) != wanted)
        curve.Reverse();
      curves.Add(curve);
    }
    return curves.ToArray();
  }

  #endregion

  #region Sampling

  /// <summary>
  /// The vertices of a curve, read as (t, IsVertex, point).
  ///
  /// A polyline's own corners are all vertices. Any other curve is walked by
  /// <see cref="Rhino.Geometry.Curve.ToPolyline"/>, and a sample is marked as a vertex when it
  /// coincides with a discontinuity of the curve.
  /// </summary>
  static List<(double t, bool vertex, Point2d p)> Sample(Curve curve, double tolerance)
  {
    var samples = new List<(double, bool, Point2d)>();
    if (curve.TryGetPolyline(out var polyline))
    {
      // A closed polyline repeats its first point at the end; that duplicate is skipped so each
      // corner is sampled once.
      var count = polyline.IsClosed ? polyline.Count - 1 : polyline.Count;
      for (var i = 0; i < count; i++)
      {
        // The parameter is recovered by closest point, so it is only as exact as that projection.
        curve.ClosestPoint(polyline[i], out var t);
        samples.Add((t, true, new Point2d(polyline[i].X, polyline[i].Y)));
      }
      return samples;
    }

    // The sag is a tenth of the tolerance. For example, a tolerance of 0.01 lets the polyline
    // stray at most 0.001 from the curve.
    var mesh = curve.ToPolyline(tolerance * SagFraction, AngleStep, 0, 0);
    if (mesh is null || !mesh.TryGetPolyline(out polyline))
      return samples;

    var kinks = Kinks(curve);
    // The match window scales with the domain length but never drops below 1e-9. For example, a
    // domain of length 1000 gives 1e-6.
    var eps = 1e-9 * Math.Max(1, Math.Abs(curve.Domain.Length));
    {
      var count = polyline.IsClosed ? polyline.Count - 1 : polyline.Count;
      for (var i = 0; i < count; i++)
      {
        curve.ClosestPoint(polyline[i], out var t);
        // A sample is marked as a vertex only when its parameter falls within eps of a G1
        // discontinuity.
        var hinge = kinks.Any(k => Math.Abs(k - t) <= eps);
        samples.Add((t, hinge, new Point2d(polyline[i].X, polyline[i].Y)));
      }
    }
    return samples;
  }

  /// <summary>Where a curve stops being smooth, by the curve's own account.</summary>
  static List<double> Kinks(Curve curve)
  {
    var kinks = new List<double>();
    var start = curve.Domain.T0;
    var end = curve.Domain.T1;
    var t0 = start;
    while (curve.GetNextDiscontinuity(Continuity.G1_locus_continuous, t0, end, out var t))
    {
      // A discontinuity reported at the domain end is recorded at the domain start, since on a
      // closed curve the two are the same point, and the walk stops there.
      if (t >= end)
      {
        kinks.Add(start); // Discontinuous at the seam, which for a closed curve is an interior corner.
        break;
      }
      kinks.Add(t);
      // The search resumes after the last hit, so the loop always moves forward through the
      // domain.
      t0 = t;
    }
    return kinks;
  }

  #endregion

  #region Evaluator

  sealed class Evaluator : ICurveEvaluator
  {
    private readonly Curve[] _curves;

    public Evaluator(Curve[] curves) => _curves = curves;

    public double DomainStart(int curve) => _curves[curve].Domain.T0;

    public double DomainLength(int curve) => _curves[curve].Domain.Length;

    public Point2d PointAt(int curve, double t)
    {
      var p = _curves[curve].PointAt(t);
      return new Point2d(p.X, p.Y);
    }
  }

  #endregion
}
