using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
  public sealed class BiArc
  {
    /// <summary>
    ///   Private constructor, use static methods to create bi-arcs.
    /// </summary>
    BiArc(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb, Point3d pm)
    {
      PointA = pa;
      PointB = pb;
      PointM = pm;
      TangentA = ta;
      TangentB = tb;

      // Both halves meet at pm. B is built from pb going backwards with -tb and is then reversed,
      // so it runs from pm to pb and ends along tb.
      A = new BiArcSegment(pa, pm, ta);
      B = new BiArcSegment(pb, pm, -tb).Reverse();
    }

    /// <summary>
    ///   Create the best bi-arc subject to the supplied constraints. This method will generate the shortest bi-arc
    ///   (under the constraints) subject to point pa, pb, tangent ta and tb.
    /// </summary>
    /// <returns>
    ///   May return <see langword="null" /> for any reason. You must detect and handle <see langword="null" />.
    /// </returns>
    public static BiArc CreateBalanced(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
    {
      // Degenerate inputs (unset points, coincident points, zero tangents) pick their own
      // midpoint; only the regular case uses the balanced solve.
      if (!SolveInvalidMidPoint(pa, ta, pb, tb, out var pm))
      {
        // Otherwise, solve a valid period and return it as a bi-arc.
        pm = SolveBalancedMidPoint(pa, ta, pb, tb);
      }

      return new BiArc(pa, ta, pb, tb, pm);
    }

    /// <summary>
    ///   Create a parameterised bi-arc subject to the supplied constraints. This method will generate a bi-arc by solving
    ///   for the midpoint which is furthest away from the balanced midpoint.
    /// </summary>
    /// <param name="pa">Start point.</param>
    /// <param name="ta">Tangent at start point.</param>
    /// <param name="pb">End point.</param>
    /// <param name="tb">Tangent at end point.</param>
    /// <param name="factor">Number from (-1, 1) representing the parameter to use.</param>
    /// <returns>
    ///   May return <see langword="null" /> for any reason. You must detect and handle <see langword="null" />.
    /// </returns>
    public static BiArc CreateInterpolated(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb, double factor)
    {
      // Factor is clipped to [-1, 1]; its sign picks the locus and its size is the unit parameter
      // along it, so 0 and -0 both give the locus start.
      factor = factor.Clip(-1, 1);

      // Generate the arc locus.
      BiArcSegment locus;

      if (factor >= 0)
        locus = CreateSolutionLocusPrimary(pa, ta, pb, tb);
      else
        locus = CreateSolutionLocusAlternate(pa, ta, pb, tb);

      // If we couldn't generate the solution, exit early.
      if (locus == null)
      {
        // Only the alternate locus returns null, and it does so when the primary locus is not an
        // arc.
        return null;
      }

      // If factor is between 0, -1 then flip it good.
      if (factor < 0.0)
      {
        factor *= -1.0;
      }

      // Return it.
      return new BiArc(pa, ta, pb, tb, locus.Evaluate(factor));
    }

    /// <summary>
    ///   Create a bi-arc subject to the supplied constraints, whose midpoint is the point on the
    ///   solution locus closest to the seam hint.
    /// </summary>
    public static BiArc CreateApproximated(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb, Point3d seamHint)
    {
      var locus = CreateSolutionLocusPrimary(pa, ta, pb, tb);

      if (locus == null)
      {
        return null;
      }

      // Extract and construct new bi-arc (if possible)
      Point3d mid;

      if (locus.IsLine)
      {
        // The closest point is limited to the segment, whereas on an arc locus the whole circle is
        // used, so the midpoint may lie off the arc span.
        mid = locus.Line.ClosestPoint(seamHint, true);
      }
      else if (locus.IsArc)
      {
        var circle = new Circle(locus.Arc.Plane, locus.Arc.Radius);
        mid = circle.ClosestPoint(seamHint);
      }
      else
      {
        return null;
      }

      return new BiArc(pa, ta, pb, tb, mid);
    }

    /// <summary>
    ///   Obtain the primary solution which represents all possible solutions points PM.
    /// </summary>
    public static BiArcSegment CreateSolutionLocusPrimary(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
    {
      // First, try and solve for any points which are invalid on their own.
      if (!SolveInvalidMidPoint(pa, ta, pb, tb, out var pm))
      {
        pm = SolveBalancedMidPoint(pa, ta, pb, tb);
      }

      // Construct the locus and return it.
      var line = new Line(pa, pb);

      // Construct locus of points which represent the arc which is formed
      if (line.DistanceTo(pm, false) > 1e-12)
      {
        var arc = new Arc(pa, pm, pb);

        if (arc.IsValid)
        {
          return new BiArcSegment(arc);
        }
      }

      return new BiArcSegment(line);
    }

    public static BiArcSegment CreateSolutionLocusAlternate(Point3d pa, Vector3d ta, Point3d pb, Vector3d tb)
    {
      var locus = CreateSolutionLocusPrimary(pa, ta, pb, tb);

      if (locus.IsArc)
      {
        var arc = locus.Arc;

        // Builds the complementary arc through the same end points by starting along the reversed
        // start tangent, which covers the other part of the circle.
        arc = new Arc(
          arc.StartPoint,
          -arc.TangentAt(arc.ClosestParameter(arc.StartPoint)),
          arc.EndPoint
        );

        return new BiArcSegment(arc);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    ///   Private solution to solve for meaningful situations where the mid point can't be solved for using the routine below.
    /// </summary>
    static bool SolveInvalidMidPoint(Point3d p1, Vector3d t1, Point3d p2, Vector3d t2, out Point3d mid)
    {
      mid = Point3d.Unset;

      // Invalid points are not considered.
      if (!p1.IsValid || !p2.IsValid)
      {
        // Returning true with an Unset midpoint makes both callers skip the balanced solve and go
        // ahead with an unset point.
        return true;
      }

      // If the points are equal, then they are the solution.
      if (p1.Equals(p2))
      {
        mid = p1;
        return true;
      }

      // Check for invalid tangents. 
      var t1IsValid = t1.IsValid && !t1.IsZero;
      var t2IsValid = t2.IsValid && !t2.IsZero;

      // If it doesn't matter what tangents are used, this constitutes an invalid midpoint solution.
      if (!t1IsValid && !t2IsValid)
      {
        return true;
      }

      // This is also a line case. If t1 is invalid, the midpoint is p1.
      if (!t1IsValid)
      {
        mid = p1;
        return true;
      }

      // And if t2 is invalid, the midpoint is p2.
      if (!t2IsValid)
      {
        mid = p2;
        return true;
      }

      // Otherwise, the common case. t1 & t2 are valid. Return false.
      return false;
    }

    /// <summary>
    ///   Solve for the balanced mid point, where we assume that |t1| = |t2| = L and we take the positive root.
    /// </summary>
    static Point3d SolveBalancedMidPoint(Point3d p1, Vector3d t1, Point3d p2, Vector3d t2)
    {
      // Normalise the tangents. We no longer need the precision.
      if (!t1.Unitize())
      {
        // Zero-length tangents cannot be normalised; the result is Unset and the segments built
        // from it are expected to be invalid.
        return Point3d.Unset;
      }

      if (!t2.Unitize())
      {
        return Point3d.Unset;
      }

      var v = p2 - p1;
      var vv = v * v;

      // Check for small missing points. If the two points are less than a millionth of a unit apart,
      // and both are valid, then just return their half way point.
      if (vv < 1e-12)
      {
        return (0.5 * p1) + (0.5 * p2);
      }

      var w = t1 + t2;
      var vw = v * w;

      var t1t2 = t1 * t2;
      // a = 2(1 - t1·t2) is the quadratic coefficient; it is 0 for equal unit tangents and 4 for
      // opposite ones.
      var a = 2.0 * (1.0 - t1t2);
      double alpha;

      // If the tangents are parallel.
      if (a < 1e-12)
      {
        // Check for non zero term in the denominator
        // if dot(v, w) != 0 this equation can't be used + alpha can't be negative.
        var vw2 = v * t2;

        if (Math.Abs(vw2) < 1e-12)
        {
          return (0.5 * p1) + (0.5 * p2);
        }
        else
        {
          alpha = vv / (4.0 * vw2);
        }
      }
      else
      {
        // Standard case.
        var disc = (vw * vw) + (a * vv);
        // This is the positive root of a·alpha² + 2(v·w)·alpha - |v|² = 0. With unit t1 = t2 =
        // (1,0,0) and v = (2,0,0), a is 0, so the parallel branch applies: alpha = 4/8 = 0.5.
        alpha = (-vw + Math.Sqrt(disc)) / a;
      }

      // Make sure T1, T2 are output in the correct orientation.
      var d = t1 - t2;
      // The midpoint is the chord midpoint moved by alpha·(t1 - t2)/2, which equals p1 + alpha·t1
      // and p2 - alpha·t2 averaged.
      var mid = 0.5 * (p2 + (alpha * d) + p1);

      return mid;
    }

    #region Public properties

    /// <summary>
    ///   Original point A.
    /// </summary>
    public Point3d PointA { get; }

    /// <summary>
    ///   Original point B.
    /// </summary>
    public Point3d PointB { get; }

    /// <summary>
    ///   The resulting mid point M created by this bi-arc.
    /// </summary>
    public Point3d PointM { get; }

    /// <summary>
    ///   Original tangent of A.
    /// </summary>
    public Vector3d TangentA { get; }

    /// <summary>
    ///   Original tangent B.
    /// </summary>
    public Vector3d TangentB { get; }

    /// <summary>
    ///   Gets the segment which starts at A.
    /// </summary>
    public BiArcSegment A { get; }

    /// <summary>
    ///   Gets the segment which ends at B.
    /// </summary>
    public BiArcSegment B { get; }
    #endregion

    /// <summary>
    /// Convert this bi-arc into a <see cref="Curve"/> representation.
    /// </summary>
    public Curve ToCurve()
    {
      // If either segment is null but not both, the IsValid checks below will dereference null.
      if (A == null && B == null)
      {
        return null;
      }

      if (!A.IsValid && !B.IsValid)
      {
        return null;
      }

      // When only one half is valid, a single line or arc curve is returned instead of a
      // polycurve.
      if (!A.IsValid)
      {
        return B.ToCurve();
      }

      if (!B.IsValid)
      {
        return A.ToCurve();
      }

      var curve = new PolyCurve();

      A.Append(curve);
      B.Append(curve);

      return curve;
    }
  }
}
