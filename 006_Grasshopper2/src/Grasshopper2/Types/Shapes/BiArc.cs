using Grasshopper2.Extensions;
using System.Diagnostics.Contracts;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Encapsulates a connecting biarc of two points, constrained by two tangents.
/// </summary>
public sealed class BiArc
{
  BiArc(Point3d pa,
        Vector3d ta,
        Point3d pb,
        Vector3d tb,
        Point3d pm)
  {
    PointA   = pa;
    PointB   = pb;
    PointM   = pm;
    TangentA = ta;
    TangentB = tb;
    A        = new BiArcSegment(pa, pm, ta);
    // The second segment is built from B back to the midpoint with a reversed tangent, then
    // reversed so it runs from M to B.
    B        = new BiArcSegment(pb, pm, -tb).Reverse();
  }

  /// <summary>
  /// Creates a balanced biarc based on two points and two tangents.
  /// </summary>
  [Pure]
  public static BiArc CreateBalanced(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
  {
    // Degenerate input (invalid points, coincident points or zero tangents) gets its midpoint
    // directly and skips the balanced solve.
    if (SolveInvalidMidPoint(pa, ta, pb, tb, out var mid))
      return new BiArc(pa, ta, pb, tb, mid);
    mid = SolveBalancedMidPoint(pa, ta, pb, tb);
    return new BiArc(pa, ta, pb, tb, mid);
  }

  /// <summary>
  /// Creates an interpolated biarc based on two points and two tangents.
  /// </summary>
  [Pure]
  public static BiArc? CreateInterpolated(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb, double factor)
  {
    // The sign of the factor picks the primary or alternate locus and its magnitude is the
    // position along it, so it is kept within -1..1.
    factor = factor.Clip(-1.0, 1.0);
    var locus = (factor >= 0.0)
      ? CreateSolutionLocusPrimary(pa, ta, pb, tb)
      : CreateSolutionLocusAlternate(pa, ta, pb, tb);

    if (locus is null)
      return null;
    if (factor < 0.0)
      factor *= -1.0;
    var mid = locus.Evaluate(factor);
    return new BiArc(pa, ta, pb, tb, mid);
  }

  /// <summary>
  /// Creates an approximate biarc to a seam hint.
  /// </summary>
  [Pure]
  public static BiArc? CreateApproximated(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb, Point3d seamHint)
  {
    var locus = CreateSolutionLocusPrimary(pa, ta, pb, tb);
    if (locus is null)
      return null;
    Point3d mid;
    if (locus.IsLine)
    {
      // The true argument limits the closest point to the segment between the endpoints.
      mid = locus.Line.ClosestPoint(seamHint, true);
    }
    else if (locus.IsArc)
    {
      // Uses the full circle so the hint may project outside the arc's span.
      var c = new Circle(locus.Arc.Plane, locus.Arc.Radius);
      mid = c.ClosestPoint(seamHint);
    }
    else return null;
    return new BiArc(pa, ta, pb, tb, mid);
  }

  /// <summary>
  /// Returns the primary biarc solution path, which is the same as alternate, except
  /// the opposite solution of midpoint calculation (+/- root) is used.
  /// </summary>
  [Pure]
  public static BiArcSegment? CreateSolutionLocusPrimary(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
  {
    if (!SolveInvalidMidPoint(pa, ta, pb, tb, out var mid))
      mid = SolveBalancedMidPoint(pa, ta, pb, tb);
    var line = new Line(pa, pb);
    // A midpoint on the chord cannot define a three-point arc, so the locus becomes the straight
    // line.
    if (line.DistanceTo(mid, false) > 1e-12)
    {
      var arc = new Arc(pa, mid, pb);
      if (arc.IsValid)
        return new BiArcSegment(arc);
    }
    return new BiArcSegment(line);
  }

  /// <summary>
  /// Returns the secondary biarc solution path, which is the same as primary, except
  /// the opposite direction of the midpoint is used.
  /// To be more precise: the [0, 1] range will trace over the archive of the opposite
  /// of the primary solution (tangent reversed + span inflection).
  /// Consequently, alternate solutions are degenerate at the 0.5 location.
  /// </summary>
  [Pure]
  public static BiArcSegment? CreateSolutionLocusAlternate(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
  {
    var primary = CreateSolutionLocusPrimary(pa, ta, pb, tb);
    if (primary is not { IsArc: true })
      return null;
    var arc = primary.Arc;
    // Restarting the arc with its start tangent negated traces the complementary arc through the
    // same endpoints.
    arc = new Arc(arc.StartPoint, -arc.TangentAt(arc.ClosestParameter(arc.StartPoint)), arc.EndPoint);
    return new BiArcSegment(arc);
  }

  // If both tangents are zero, infinite solutions exist. The area between the points and the
  // feasibility area (i.e. infinite intersection of circular segment areas) is returned.
  // Ref: http://citeseerx.ist.psu.edu/viewdoc/summary?doi=10.1.1.124.6898
  static bool SolveInvalidMidPoint(Point3d p1, Vector3d t1, Point3d p2, Vector3d t2, out Point3d mid)
  {
    mid = Point3d.Unset;
    if (!p1.IsValid || !p2.IsValid)
      return true;
    // Coincident endpoints mean a zero-length connection, so that point is the midpoint.
    if (p1.Equals(p2))
    {
      mid = p1;
      return true;
    }
    var vt1 = t1.IsValid && !t1.IsZero;
    var vt2 = t2.IsValid && !t2.IsZero;
    if (!vt1 && !vt2)
      return true;
    // With only one usable tangent, the midpoint sits on the point whose tangent is missing.
    if (!vt1)
    {
      mid = p1;
      return true;
    }
    if (!vt2)
    {
      mid = p2;
      return true;
    }
    return false;
  }

  // Ref: http://citeseerx.ist.psu.edu/viewdoc/summary?doi=10.1.1.124.6898
  static Point3d SolveBalancedMidPoint(Point3d p1, Vector3d t1, Point3d p2, Vector3d t2)
  {
    if (!t1.Unitize())
      return Point3d.Unset;
    if (!t2.Unitize())
      return Point3d.Unset;
    var d  = p2 - p1;
    var d2 = d * d;

    // Nearly coincident points return the plain average to avoid dividing by a near-zero distance.
    if (d2 < RhinoMath.ZeroTolerance)
      return 0.5 * p1 + 0.5 * p2;

    var tAvg        = t1 + t2;
    var dotDTAvg    = d * tAvg;
    var dotTanAngle = t1 * t2;

    var a = 2.0 * (1 - dotTanAngle);

    double lambda;
    Vector3d x;
    // Parallel equal tangents make a zero and the quadratic collapses to the linear form; a d at
    // right angles to the tangents as well means a straight line.
    if (a < RhinoMath.ZeroTolerance)
    {
      var dotProdDiff = d * t2;
      if (Math.Abs(dotProdDiff) < RhinoMath.ZeroTolerance)
        return 0.5 * p1 + 0.5 * p2; // A straight line.
      lambda = d2 / (4.0 * dotProdDiff);
    }
    else
    {
      var discriminant = (dotDTAvg * dotDTAvg) + (a * d2);
      // Takes the positive root; the alternate locus stands for the other solution.
      lambda = (-dotDTAvg + Math.Sqrt(discriminant)) / a;
    }
    
    x = t1 - t2;
    return (p2 + lambda * x + p1) * 0.5;
  }

  /// <summary>
  /// The starting point.
  /// </summary>
  public Point3d PointA { get; }

  /// <summary>
  /// The destination point.
  /// </summary>
  public Point3d PointB { get; }

  /// <summary>
  /// The middle point.
  /// </summary>
  public Point3d PointM { get; }

  /// <summary>
  /// The exact tangent at the starting point.
  /// </summary>
  public Vector3d TangentA { get; }

  /// <summary>
  /// The exact tangent at the destination point.
  /// </summary>
  public Vector3d TangentB { get; }

  /// <summary>
  /// The primary segment.
  /// </summary>
  public BiArcSegment A { get; }

  /// <summary>
  /// The secondary segment.
  /// </summary>
  public BiArcSegment B { get; }

  /// <summary>
  /// Converts to a polyline.
  /// </summary>
  public Curve? ToCurve()
  {
    // A and B are always assigned in the constructor; only validity really decides the result.
    if (A is null && B is null)
      return null;
    if (!A.IsValid && !B.IsValid)
      return null;
    // If one segment is degenerate the other is returned on its own instead of a one-part
    // polycurve.
    if (!A.IsValid)
      return B.ToCurve();
    if (!B.IsValid)
      return A.ToCurve();
    var pc = new PolyCurve();
    A.Append(pc);
    B.Append(pc);
    return pc;
  }
}
