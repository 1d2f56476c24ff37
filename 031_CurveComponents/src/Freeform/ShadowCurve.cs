/*
 * Holds one curve as seen along a viewing direction. It caches the curve's end directions
 * flattened into the plane perpendicular to that direction, and its depth range along -Direction.
 * Split cuts the curve at extreme points along the plane's axes, keeping only cuts where the curve
 * runs along the direction or reverses in the flattened view, and drops straight fragments lying
 * along the direction. TrimFromOcclusion compares this curve with another. Rays cast along
 * Direction from the other curve's endpoints, and if those miss, rays cast back from this curve's
 * ends, decide which parameter ranges survive. Both return new ShadowCurve instances with the same
 * direction and indices, and never modify this one.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Freeform;

public class ShadowCurve
{
  public int SurfaceIndex { get; }

  public int CurveIndex { get; }

  public Curve Curve { get; }

  public Vector3d Direction { get; }

  public Point3d Point0 => Curve.PointAtStart;

  public Point3d Point1 => Curve.PointAtEnd;

  public Vector3d Tangent0 => Curve.TangentAtStart;

  /// <summary>
  /// Negated so that, like Tangent0, it points from the endpoint into the curve.
  /// </summary>
  public Vector3d Tangent1 => - Curve.TangentAtEnd;

  /// <summary>
  /// Start tangent flattened into the plane perpendicular to Direction and unitized, or
  /// Vector3d.Unset when no usable direction can be found.
  /// </summary>
  public Vector3d Inward0 { get; }

  public Vector3d Inward1 { get; }

  /// <summary>
  /// Depth extent measured along -Direction, so larger values lie further in the -Direction sense.
  /// </summary>
  public Interval Bounds { get; }

  public ShadowCurve(Curve curve, Vector3d direction, int surfaceIndex, int curveIndex)
  {
    Curve = curve;
    Direction = direction;
    CurveIndex = curveIndex;
    SurfaceIndex = surfaceIndex;

    var projection = Transform.PlanarProjection(new Plane(Point3d.Origin, Direction));

    Inward0 = InwardTangentAtStart(Curve, projection);
    Inward1 = InwardTangentAtEnd(Curve, projection);

    // A plane with normal -direction makes the box's Z axis run along -direction, so Min.Z and
    // Max.Z give the depth range.
    var box = curve.GetBoundingBox(new Plane(Point3d.Origin, -direction));
    Bounds = new Interval(box.Min.Z, box.Max.Z);
  }

  private static Vector3d InwardTangentAtStart(Curve curve, Transform projection)
  {
    var result = curve.TangentAtStart;
    result.Transform(projection);

    if (!result.IsTiny(1e-8))
    {
      result.Unitize();
      return result;
    }

    // Reached when the flattened tangent vanishes, as for a curve leaving its start along
    // Direction. For a clamped NURBS curve the start tangent points from control point 0 toward 1,
    // so scanning starts at index 2 and takes the first control point that gives a non-tiny
    // flattened offset.
    var nurbsCurve = curve as Rhino.Geometry.NurbsCurve ?? curve.ToNurbsCurve();
    var position = curve.PointAtStart;

    for (var i = 2; i < nurbsCurve.Points.Count; ++i)
    {
      result = nurbsCurve.Points[i].Location - position;
      result.Transform(projection);

      if (result.IsTiny(1e-8)) continue;
      result.Unitize();

      return result;
    }

    return Vector3d.Unset;
  }

  private static Vector3d InwardTangentAtEnd(Curve curve, Transform projection)
  {
    var result = -curve.TangentAtEnd;
    result.Transform(projection);

    if (!result.IsTiny(1e-8))
    {
      result.Unitize();
      return result;
    }

    var nurbsCurve = curve as Rhino.Geometry.NurbsCurve ?? curve.ToNurbsCurve();
    var position = curve.PointAtEnd;

    // Mirror of the start case: scanning runs from the third-last control point back toward the
    // first.
    for (var i = nurbsCurve.Points.Count - 3; i >= 0; --i)
    {
      result = nurbsCurve.Points[i].Location - position;
      result.Transform(projection);

      if (result.IsTiny(1e-8)) continue;
      result.Unitize();

      return result;
    }

    return Vector3d.Unset;
  }

  public override string ToString()
  {
    return $"[{CurveIndex}] ({Curve.Domain.Min:0.####}, {Curve.Domain.Max:0.####})";
  }

  /// <summary>
  /// Returns null when no cut survives, or when a closed curve has only one cut, which cannot split
  /// it. Otherwise it returns the fragments, which may be an empty list.
  /// </summary>
  public List<ShadowCurve>? Split()
  {
    #region Find Cut Parameters

    var plane = new Plane(Point3d.Origin, Direction);

    // ExtremeParameters along the two in-plane axes can include the domain ends; open curves drop
    // those just below.
    var xValues = Curve.ExtremeParameters(plane.XAxis);
    var yValues = Curve.ExtremeParameters(plane.YAxis);

    var cutParameters = MergeSorted(xValues, yValues);

    if (!Curve.IsClosed)
    {
      // This is an exact comparison, so only end parameters returned verbatim are removed.
      if (cutParameters[0] == Curve.Domain.Min)
      {
        cutParameters.RemoveAt(0);
      }

      if (cutParameters.Last() == Curve.Domain.Max)
      {
        cutParameters.RemoveAt(cutParameters.Count - 1);
      }
    }

    // Remove all cut points that are linear, not vertically tangent and on the
    // inward side of the curve.
    for (var i = cutParameters.Count - 1; i >= 0; --i)
    {
      // These are one-sided tangents at the cut. They differ only where the curve has a kink.
      var tangentPos = CorrectTangentAt(Curve, cutParameters[i], CurveEvaluationSide.Below);
      var tangentNeg = CorrectTangentAt(Curve, cutParameters[i], CurveEvaluationSide.Above);

      // At a smooth point the cut is kept only when the tangent runs along ±Direction, i.e. the
      // flattened tangent vanishes there.
      if (tangentPos.EpsilonEquals(tangentNeg, 1e-6))
      {
        if (!AreVeryParallel(tangentPos, Direction) && !AreVeryAntiParallel(tangentPos, Direction))
        {
          cutParameters.RemoveAt(i);
        }

        continue;
      }

      // At a kink both sides are flattened. The cut survives only if they point in opposite
      // directions within about 8°, meaning the curve doubles back in the view.
      tangentPos.Transform(Transform.PlanarProjection(plane));
      tangentNeg.Transform(Transform.PlanarProjection(plane));

      if (AreVeryAntiParallel(tangentPos, tangentNeg)) continue;
      cutParameters.RemoveAt(i);
    }

    if (cutParameters.Count == 0) return null;
    if (cutParameters.Count == 1 && Curve.IsClosed) return null;

    #endregion

    var fragments = new List<ShadowCurve>();

    // A range is skipped if NumbersBetween puts its ends under 16 apart, if either bound is NaN,
    // or if Trim cannot produce it.
    bool TrimAndAppend(double t0, double t1)
    {
      if (t0.NumbersBetween(t1) < 16UL) return false;
      if (double.IsNaN(t0) || double.IsNaN(t1)) return false;

      var curve = Curve.Trim(t0, t1);
      if (curve is null) return false;

      fragments.Add(new ShadowCurve(curve, Direction, SurfaceIndex, CurveIndex));
      return true;
    }

    // On a closed curve whose cuts avoid the seam, the pieces before the first cut and after the
    // last cut join into one. Passing the last cut first makes Trim return that piece across the
    // seam, and the closing trim is skipped. For example, domain [0,1] with cuts [0.25, 0.75]
    // yields 0.75→0.25 across the seam, then [0.25, 0.75].
    var closedAtCut = Curve.IsClosed && cutParameters[0] > Curve.Domain.Min && cutParameters.Last() < Curve.Domain.Max;
    if (closedAtCut)
    {
      TrimAndAppend(cutParameters.Last(), cutParameters[0]);
    }
    else
    {
      TrimAndAppend(Curve.Domain.Min, cutParameters[0]);
    }

    for (var i = 1; i < cutParameters.Count; ++i)
    {
      TrimAndAppend(cutParameters[i - 1], cutParameters[i]);
    }

    if (!closedAtCut)
    {
      TrimAndAppend(cutParameters.Last(), Curve.Domain.Max);
    }

    // Straight fragments running along ±Direction flatten to a single point, so they are removed.
    for (var i = fragments.Count - 1; i >= 0; --i)
    {
      if (fragments[i].Curve.IsLinear(1e-6))
      {
        var diff = fragments[i].Point1 - fragments[i].Point0;
        if (AreVeryParallel(diff, Direction) || AreVeryAntiParallel(diff, Direction))
        {
          fragments.RemoveAt(i);
        }
      }
    }

    return fragments;
  }

  /// <summary>
  /// Merges two ascending arrays. Values whose NumbersBetween count is under 16 are emitted once,
  /// keeping x. For example, xs [0.2, 0.5] and ys [0.5, 0.8] give [0.2, 0.5, 0.8].
  /// </summary>
  private static List<double> MergeSorted(double[] xs, double[] ys)
  {
    var result = new List<double>(xs.Length + ys.Length);

    var i0 = 0;
    var i1 = 0;

    while (i0 < xs.Length && i1 < ys.Length)
    {
      var x = xs[i0];
      var y = ys[i1];

      if (x.NumbersBetween(y) < 16UL)
      {
        result.Add(x);
        ++i0;
        ++i1;
        continue;
      }

      if (x < y)
      {
        result.Add(x);
        ++i0;
      }
      else
      {
        result.Add(y);
        ++i1;
      }
    }

    while (i0 < xs.Length) result.Add(xs[i0++]);
    while (i1 < ys.Length) result.Add(ys[i1++]);

    return result;
  }

  /// <summary>
  /// Absolute 1e-6 test against the domain ends. It decides when a cut would leave nothing to trim
  /// off.
  /// </summary>
  private bool IsMin(double t) => Math.Abs(Curve.Domain.Min - t) < 1e-6;
  private bool IsMax(double t) => Math.Abs(Curve.Domain.Max - t) < 1e-6;

  // Given another shadow curve, trim out any pieces of this one that will be completely (not partially)
  // hidden behind other.
  public ShadowCurve[] TrimFromOcclusion(ShadowCurve other, double tolerance)
  {
    // This curve lies wholly further along -Direction than other, so rays cast from other along
    // +Direction cannot reach it.
    if (Bounds.Min > other.Bounds.Max) return [ this ];

    // Rays from other's two endpoints; where they land on this curve become candidate cut
    // parameters.
    var ray0 = new Ray3d(other.Curve.PointAtStart, Direction);
    var ray1 = new Ray3d(other.Curve.PointAtEnd, Direction);

    var (t0, side0) = TrimSideFromDownwardsHit(ray0, other.Inward0, tolerance);
    var (t1, side1) = TrimSideFromDownwardsHit(ray1, other.Inward1, tolerance);

    // Against a closed other, any hit from the start ray discards this curve entirely.
    if (other.Curve.IsClosed && !double.IsNaN(t0))
    {
      return [ ];
    }

    // Neither endpoint ray hits this curve. Rays from both of this curve's ends are then cast back
    // toward other; if either misses, the whole curve is kept, otherwise all of it is dropped.
    if (double.IsNaN(t0) && double.IsNaN(t1))
    {
      var start = TrimSideFromUpwardsHit(Curve.Domain.Min, other, tolerance);
      var end = TrimSideFromUpwardsHit(Curve.Domain.Max, other, tolerance);

      if (start == TrimSide.Neither || end == TrimSide.Neither)
        return [ this ];

      return [ ];
    }

    if (double.IsNaN(t0) || double.IsNaN(t1))
    {
      var t = double.IsNaN(t0) ? t1 : t0;
      var side = double.IsNaN(t0) ? side1 : side0;

      // With a single hit, Below keeps [t, Max] and Above keeps [Min, t]. A cut at the kept end's
      // opposite end keeps everything, and a cut at the kept end itself keeps nothing.
      if (side == TrimSide.Below)
      {
        if (IsMin(t)) return [ this ];
        if (IsMax(t)) return [ ];

        var c0 = Curve.Trim(t, Curve.Domain.Max);
        return [ new ShadowCurve(c0, Direction, SurfaceIndex, CurveIndex) ];
      }

      if (side == TrimSide.Above)
      {
        if (IsMax(t)) return [ this ];
        if (IsMin(t)) return [ ];

        var c1 = Curve.Trim(Curve.Domain.Min, t);
        return [ new ShadowCurve(c1, Direction, SurfaceIndex, CurveIndex) ];
      }

      return [ ];
    }

    // Two hits, ordered by parameter so the one-hit rules can be applied to each end.
    var min = Math.Min(t0, t1);
    var max = Math.Max(t0, t1);

    var sideMin = t0 < t1 ? side0 : side1;
    var sideMax = t0 < t1 ? side1 : side0;

    // Following the one-hit rule, Above at min keeps [Min, min] and Below at max keeps [max, Max].
    if (sideMin == TrimSide.Above && sideMax == TrimSide.Below)
    {
      // Return the two pieces to the left and right, but not the middle bit.
      var fragments = Array.Empty<ShadowCurve>();

      if (!IsMin(min))
      {
        var c0 = Curve.Trim(Curve.Domain.Min, min);
        fragments = fragments.Append(new ShadowCurve(c0, Direction, SurfaceIndex, CurveIndex));
      }

      if (!IsMax(max))
      {
        var c1 = Curve.Trim(max, Curve.Domain.Max);
        fragments = fragments.Append(new ShadowCurve(c1, Direction, SurfaceIndex, CurveIndex));
      }

      return fragments;
    }

    if (sideMin == TrimSide.Below && sideMax == TrimSide.Above)
    {
      // Only return the middle bit.
      if (IsMin(min) && IsMax(max)) return [ this ];
      // Following the same rule, only [min, max] survives here. It is dropped when NumbersBetween
      // puts min and max under 32 apart.
      if (min.NumbersBetween(max) < 32UL) return [ ];

      var c0 = Curve.Trim(new Interval(min, max));
      return [ new ShadowCurve(c0, Direction, SurfaceIndex, CurveIndex) ];
    }

    // Matching sides (both Above or both Below) discard this curve.
    return [ ];
  }

  /// <summary>
  /// Returns the parameter where the ray meets this curve and which side to keep, or (NaN, Neither)
  /// on a miss. If this curve starts or ends within a tenth of tolerance of the ray origin and
  /// heads along the ray (dot ≥ 0), that domain end is returned without intersecting.
  /// </summary>
  private (double, TrimSide) TrimSideFromDownwardsHit(Ray3d ray, Vector3d inward, double tolerance)
  {
    if (Point0.DistanceTo(ray.Position) < tolerance * 0.1 &&
        AreMoreParallelThanAntiParallel(Tangent0, ray.Direction))
    {
      return (Curve.Domain.Min, TrimSide.Above);
    }

    if (Point1.DistanceTo(ray.Position) < tolerance * 0.1 &&
        AreMoreParallelThanAntiParallel(Tangent1, ray.Direction))
    {
      return (Curve.Domain.Max, TrimSide.Below);
    }

    var t = FindParameter(ray, tolerance);

    if (double.IsNaN(t)) return (t, TrimSide.Neither);

    // This tangent is flattened and compared with other's inward direction at the ray's endpoint.
    // Agreement within about 8° gives Above; anything else gives Below.
    var tangent = Curve.TangentAt(t);

    // If curve is moving in the same direction as the hit ray, check if it is moving more towards its own inward, or its own outward.
    if (AreVeryParallelInSection(tangent, inward))
    {
      return (t, TrimSide.Above);
    }

    return (t, TrimSide.Below);
  }

  private TrimSide TrimSideFromUpwardsHit(double parameter, ShadowCurve other, double tolerance)
  {
    var point = Curve.PointAt(parameter);
    var ray = new Ray3d(point, -Direction);
    // Casts from this curve's point along -Direction onto other; a miss returns Neither.
    var t = other.FindParameter(ray, tolerance);

    if (double.IsNaN(t)) return TrimSide.Neither;

    // Since the stroke width of the down and up curves are the same, we
    // should never hit the same hole from above and below.
    if (other.Curve.IsClosed) return TrimSide.Both;

    // Need to find out which side of the curve was hit by ray.

    // Compare tangent of this with tangent of other.
    var tangentThis = Curve.TangentAt(parameter);
    var tangentOther = other.Curve.TangentAt(t);

    // Assuming we hit the curve going up, which side of the other curve did we
    // hit, and is the tangent used to get the correct parameter, pointing
    // towards the hit direction?
    var hit = other.Curve.PointAt(t);

    // Near other's start, agreeing flattened tangents give Above. Near its end the mapping is
    // reversed, and hits elsewhere give Both.
    if (hit.DistanceTo(other.Curve.PointAtStart) < tolerance * 4)
    {
      if (AreVeryParallelInSection(tangentThis, tangentOther))
      {
        return TrimSide.Above;
      }

      return TrimSide.Below;
    }

    if (hit.DistanceTo(other.Curve.PointAtEnd) < tolerance * 4)
    {
      if (AreVeryParallelInSection(tangentThis, tangentOther))
      {
        return TrimSide.Below;
      }

      return TrimSide.Above;
    }

    return TrimSide.Both;
  }

  private double FindParameter(Ray3d ray, double tolerance)
  {
    var line = new Line(ray.Position, ray.Direction);
    // Intersects with the infinite line through the ray, with 2×tolerance for overlaps. The loop
    // keeps the curve parameter of the hit with the smallest line parameter above 1e-8, so hits at
    // or behind the origin are ignored and NaN remains if none lie ahead.
    var intersections = Intersection.CurveLine(Curve, line, tolerance, 2.0 * tolerance);

    if (intersections.Count == 0) return double.NaN;

    var t = double.PositiveInfinity;
    var result = double.NaN;

    foreach (var intersection in intersections)
    {
      if (intersection.ParameterB > 1E-8 && intersection.ParameterB < t)
      {
        t = intersection.ParameterB;
        result = intersection.ParameterA;
      }
    }

    return result;
  }

  /// <summary>
  /// Returns a unit tangent from one side. Evaluating the domain start from below, or the domain
  /// end from above, wraps to the other end's tangent, which is the seam neighbour on a closed
  /// curve.
  /// </summary>
  private static Vector3d CorrectTangentAt(Curve curve, double parameter, CurveEvaluationSide side)
  {
    if (parameter.NumbersBetween(curve.Domain.Min) < 8)
    {
      if (side == CurveEvaluationSide.Below) return curve.TangentAtEnd;
    }
    else if (parameter.NumbersBetween(curve.Domain.Max) < 16)
    {
      if (side == CurveEvaluationSide.Above) return curve.TangentAtStart;
    }

    var derivatives = curve.DerivativeAt(parameter, 1, side);
    var tangent = derivatives[1];
    tangent.Unitize();
    return tangent;
  }

  private bool AreVeryParallelInSection(Vector3d a, Vector3d b)
  {
    var projection = Transform.PlanarProjection(new Plane(Point3d.Origin, Direction));
    a.Transform(projection);
    b.Transform(projection);
    return AreVeryParallel(a, b);
  }

  /// <summary>
  /// The difference |a+b|² − |a−b|² equals 4(a·b), so this is true exactly when a·b ≥ 0;
  /// perpendicular vectors count as parallel.
  /// </summary>
  private static bool AreMoreParallelThanAntiParallel(Vector3d a, Vector3d b)
  {
    var x = a.X - b.X;
    var y = a.Y - b.Y;
    var z = a.Z - b.Z;

    var p = x * x + y * y + z * z;

    x = -a.X - b.X;
    y = -a.Y - b.Y;
    z = -a.Z - b.Z;

    var q = x * x + y * y + z * z;
    return p <= q;
  }

  /// <summary>
  /// True when the unit dot product exceeds 0.99, roughly within 8.1° of parallel; a zero-length
  /// input gives false. The vectors are structs, so unitizing here leaves the caller's values
  /// untouched.
  /// </summary>
  private static bool AreVeryParallel(Vector3d a, Vector3d b)
  {
    if (!a.Unitize()) return false;
    if (!b.Unitize()) return false;

    var dot = a * b;
    return dot - 1.0 > -0.01;
  }

  /// <summary>
  /// Mirror test: true when the unit dot product is below −0.99.
  /// </summary>
  private static bool AreVeryAntiParallel(Vector3d a, Vector3d b)
  {
    if (!a.Unitize()) return false;
    if (!b.Unitize()) return false;

    var dot = a * b;
    return dot + 1.0 < +0.01;
  }

  /// <summary>
  /// Bit flags, so Both equals Below | Above.
  /// </summary>
  private enum TrimSide : int
  {
    Neither = 0b00,
    Below = 0b01,
    Above = 0b10,
    Both = 0b11,
  }
}
