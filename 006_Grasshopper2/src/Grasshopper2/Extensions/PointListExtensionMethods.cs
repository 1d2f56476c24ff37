/*
 * Treats a list of points as a polyline whose parameter runs from 0 at the first point to Count -
 * 1 at the last, with each whole unit covering one segment, and provides evaluation, trimming,
 * conversion between length and parameter, plane and sphere intersection, and division on that
 * basis. The Point3d methods share IsClosed and the WrapParameter rules. A list whose first and
 * last points are equal wraps out-of-range parameters. An open list snaps values just outside the
 * range to the nearest end and returns NaN for anything further out. The PointF methods serve 2D
 * work: normalized or index-based evaluation, trimming, and simplification by removing points
 * within a distance tolerance. SplitAtY cuts a polyline into the pieces that lie inside a
 * horizontal band.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Polyline = Rhino.Geometry.Polyline;

namespace Grasshopper2.Extensions
{
  public static class PointListExtensionMethods
  {
    #region Private Implementation
    /// <summary>
    /// Slack allowed when a parameter or length falls just outside the range of an open list;
    /// within it the value snaps to the nearest end instead of becoming NaN.
    /// </summary>
    private const double Tolerance = 1.490116119385e-08;

    /// <returns>true if and only if <paramref name="points"/> exists in a 
    /// <em>closed</em> state, ie. the first and last elements are ≡.</returns>
    private static bool IsClosed(IList<Point3d> points)
    {
      // Two-point lists never count as closed, even when both points are equal, so a degenerate
      // segment is not wrapped.
      return points.Count > 2 ? points[0].Equals(points.Last()) : false;
    }

    private static double WrapParameter(IList<Point3d> points, double parameter)
    {
      // NaN and infinities pass through unchanged; callers see them as an invalid result.
      if (double.IsNaN(parameter) || double.IsInfinity(parameter))
        return parameter;

      int last = points.Count - 1;

      if (parameter < 0)
      {
        if (IsClosed(points))
          return Maths.Wrap(parameter, 0, last);
        else if (parameter >= -Tolerance)
          return 0;
        else
          return double.NaN;
      }

      if (parameter > last)
      {
        if (IsClosed(points))
          return Maths.Wrap(parameter, 0, last);
        else if (parameter <= Math.Max(((double)last).Next(16), last + Tolerance))
          return (double)last;
        else
          return double.NaN;
      }

      return parameter;
    }
    #endregion

    /// <summary>
    /// Here t is normalized to 0..1 over the whole list rather than an index. The returned index is
    /// always a valid segment start, from 0 to last - 1. For example, 5 points with t = 0.6 scale
    /// to 2.4, which gives index 2 and a point 40% of the way from points[2] to points[3].
    /// </summary>
    public static void PointAt(this PointF[] points, double t, out PointF point, out int index)
    {
      if (points is null)
        throw new ArgumentNullException(nameof(points));

      int last = points.Length - 1;

      if (last < 1)
        throw new ArgumentException("At least two points are required.");

      if (t <= 0)
      {
        point = points[0];
        index = 0;
        return;
      }

      if (t >= 1)
      {
        point = points[last];
        // At the end the index names the final segment, not the final vertex, so callers can still
        // read points[index + 1].
        index = last - 1;
        return;
      }

      t *= last;
      index = (int)t;
      t -= index;

      // This keeps the index a valid segment start if rounding pushes the scaled parameter onto
      // last.
      if (index == last)
      {
        point = points[last];
        index = last - 1;
      }
      else if (Math.Abs(t) < 1E-32)
      {
        point = points[index];
      }
      else
      {
        point = (1 - (float)t) * points[index] + (float)t * points[index + 1];
      }
    }

    /// <summary>
    /// No closing segment is added. A closed list already repeats its first point at the end, so
    /// its final segment is counted by the loop.
    /// </summary>
    public static double Perimeter(this IList<Point3d> points)
    {
      if (points.Count < 2)
        return 0;

      double perimeter = 0;

      Point3d O = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        Point3d I = points[i];
        perimeter += O.DistanceTo(I);
        O = I;
      }

      return perimeter;
    }

    /// <summary>
    /// Each edge adds its span along the plane's first axis times the mean of its second coordinate
    /// (a trapezoid rule). Index κ wraps to 0, so the closing edge from last to first is included;
    /// it has zero length when the list already repeats its first point. As a check, the square
    /// (0,0),(1,0),(1,1),(0,1) in the world XY plane sums to 0 + 0 - 1 + 0 = -1, so anticlockwise
    /// order gives a negative signed area.
    /// </summary>
    public static double Area(this IList<Point3d> points, Plane plane, bool signed = false)
    {
      double A(int κ)
      {
        int n = (κ + 1) % points.Count;
        Point3d a = points[κ];
        Point3d b = points[n];

        plane.ClosestParameter(a, out double s_a, out double t_a);
        plane.ClosestParameter(b, out double s_b, out double t_b);

        double base_length = s_b - s_a;
        double base_height = 0.5 * t_a + 0.5 * t_b;
        return base_length * base_height;
      }

      if (points.Count < 3)
        return 0;

      double area = 0;

      for (int i = 0; i < points.Count; i++)
        area += A(i);

      return signed ? area : Math.Abs(area);
    }

    /// <summary>
    /// The parameter is an index-space value clipped to 0..Count - 1. For example, 1.25 returns 75%
    /// of points[1] plus 25% of points[2].
    /// </summary>
    public static PointF PointAt(this IList<PointF> points, float parameter)
    {
      if (points.Count == 0)
        return PointF.Empty;

      if (points.Count == 1)
        return points[0];

      parameter = parameter.Clip(0, points.Count - 1);
      int index = (int)parameter;
      float weight = parameter - index;

      // At the top of the range the weight is 0, so this return also keeps points[index + 1] from
      // reading past the end.
      if (weight == 0)
        return points[index];

      var O = points[index];
      var I = points[index + 1];
      return (1 - weight) * O + weight * I;
    }

    /// <summary>
    /// Unlike the PointF overload, this one goes through WrapParameter, so closed lists wrap and
    /// open lists snap or go to NaN instead of clamping.
    /// </summary>
    public static Point3d PointAt(this IList<Point3d> points, double parameter)
    {
      if (points.Count == 0)
        return Point3d.Unset;

      if (points.Count == 1)
        return points[0];

      parameter = WrapParameter(points, parameter);
      int index = (int)parameter;
      double weight = parameter - index;

      if (weight == 0)
        return points[index];

      var O = points[index];
      var I = points[index + 1];
      return (1 - weight) * O + weight * I;
    }

    public static Vector3d TangentAt(this IList<Point3d> points, double parameter, CurveEvaluationSide side)
    {
      if (points.Count < 2)
        return Vector3d.Unset;

      parameter = WrapParameter(points, parameter);

      var tangent = points.SpanAt(parameter, side);
      tangent.Unitize();
      return tangent;
    }

    /// <summary>
    /// The returned vector is the raw segment vector, so its length equals the segment length. This
    /// method does no wrapping; it clips instead.
    /// </summary>
    public static Vector3d SpanAt(this IList<Point3d> points, double parameter, CurveEvaluationSide side)
    {
      if (points.Count < 2)
        return Vector3d.Unset;

      // Clipping to Count - 1.1 keeps the value below the last vertex, so index + 1 is always in
      // range.
      parameter = parameter.Clip(0, points.Count - 1.1);

      int index;

      // At a vertex, the side picks the segment: with parameter 2, Below returns points[2] -
      // points[1] and any other side returns points[3] - points[2]. At vertex 0, Below falls back
      // to the first segment.
      if (parameter.IsInteger32())
      {
        if (side == CurveEvaluationSide.Below)
          index = Math.Max((int)parameter - 1, 0);
        else
          index = Math.Min((int)parameter, points.Count - 1);
      }
      else
      {
        index = (int)parameter;
      }

      var O = points[index];
      var I = points[index + 1];
      return I - O;
    }

    /// <summary>
    /// The result holds the interpolated end points plus every vertex strictly between them. For
    /// example, t0 = 0.5 and t1 = 2 give [PointAt(0.5), points[1], points[2]].
    /// </summary>
    public static PointF[] Trim(this IList<PointF> points, float t0, float t1)
    {
      t0 = t0.Clip(0, points.Count - 1);
      t1 = t1.Clip(0, points.Count - 1);
      Maths.Sort(ref t0, ref t1);

      if (t0.Equals(0) && t1.Equals(points.Count - 1))
        return points.ToArray();

      // A zero-length trim returns a single point, unlike the Point3d overload.
      if (t0.Equals(t1))
        return new PointF[1] { points.PointAt(t0) };

      var trim = new List<PointF>();

      if ((int)t0 != t0)
        trim.Add(points.PointAt(t0));

      int a = (int)Math.Ceiling(t0);
      int b = (int)t1;

      for (int i = a; i <= b; i++)
        trim.Add(points[i]);

      if ((int)t1 != t1)
        trim.Add(points.PointAt(t1));

      return trim.ToArray();
    }

    public static Point3d[] Trim(this IList<Point3d> points, double t0, double t1)
    {
      t0 = WrapParameter(points, t0);
      t1 = WrapParameter(points, t1);
      // After sorting, the result always runs forward from the smaller parameter, so a trim on a
      // closed list never crosses the seam.
      Maths.Sort(ref t0, ref t1);

      if (t0.Equals(0) && t1.Equals(points.Count - 1))
        return points.ToArray();

      if (t0.Equals(t1))
      {
        var p = points.PointAt(t0);
        // A zero-length trim returns the point twice, so the result still has two entries.
        return new Point3d[2] { p, p };
      }

      var trim = new List<Point3d>();

      double i0 = Math.Ceiling(t0);
      double i1 = Math.Floor(t1);

      // The start is interpolated only when it falls strictly inside a segment; an integer t0 is
      // added by the vertex loop.
      if (t0 < i0)
        trim.Add(points.PointAt(t0));

      int a = (int)i0;
      int b = (int)i1;

      for (int i = a; i <= b; i++)
        trim.Add(points[i]);

      if (t1 > i1)
        trim.Add(points.PointAt(t1));

      return trim.ToArray();
    }

    /// <summary>
    /// Walks the segments and subtracts each length from the residual until one segment can absorb
    /// what is left. The answer is that segment's index plus the fraction used. With segment
    /// lengths 3 and 4, a length of 5 leaves 2 after the first segment, giving 1 + 2/4 = 1.5.
    /// </summary>
    public static double ParameterAtLength(this IList<Point3d> points, double length)
    {
      if (points.Count < 2)
        return double.NaN;

      if (length < 0)
      {
        if (!IsClosed(points))
        {
          if (length >= -Tolerance)
            return 0;
          else
            return double.NaN;
        }

        double perimeter = points.Perimeter();
        length = Maths.Wrap(length, 0, perimeter);
      }

      double residual = length;
      double dα = 0;

      while (true)
      {
        var O = points[0];

        for (int i = 1; i < points.Count; i++)
        {
          var I = points[i];
          double segment_distance = O.DistanceTo(I);

          // Because of >=, a length that lands exactly on a vertex returns the end of the earlier
          // segment (i - 1 + 1), not the start of the next one.
          if (segment_distance >= residual)
          {
            double dI = residual / segment_distance;
            return (i - 1) + dI;
          }

          dα += segment_distance;
          residual -= segment_distance;
          O = I;
        }

        // On an open list, leftover length beyond the end is accepted only within Tolerance.
        if (!IsClosed(points))
        {
          if (residual < Tolerance)
            return (points.Count - 1);
          else
            return double.NaN;
        }

        // After a full pass, dα holds the perimeter, so the residual wraps by one lap and the walk
        // repeats.
        residual = Maths.Wrap(residual, 0, dα);
        dα = 0;
      }
    }

    /// <summary>
    /// The range rules match WrapParameter, except that a parameter slightly past the end of an
    /// open list returns the full perimeter.
    /// </summary>
    public static double LengthAtParameter(this IList<Point3d> points, double parameter)
    {
      int last = points.Count - 1;

      if (parameter < 0)
      {
        if (IsClosed(points))
          parameter = Maths.Wrap(parameter, 0, last);
        else if (parameter >= -Tolerance)
          return 0;
        else
          return double.NaN;
      }
      else if (parameter > last)
      {
        if (IsClosed(points))
          parameter = Maths.Wrap(parameter, 0, last);
        else if (parameter <= Math.Max(last + Tolerance, ((double)last).Next(16)))
          return points.Perimeter();
        else
          return double.NaN;
      }

      double length = 0;
      var start = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var end = points[i];
        double segment_length = start.DistanceTo(end);

        // Whole segments are added while more than one unit remains. For example, with segments of
        // length 3 and 4, parameter 1.5 gives 3 + 0.5 × 4 = 5, and parameter 1 gives exactly 3.
        if (parameter > 1)
        {
          parameter -= 1;
          length += segment_length;
        }
        else
        {
          length += parameter * segment_length;
          return length;
        }

        start = end;
      }

      return length;
    }

    public static IEnumerable<double> IntersectionParameters(this IList<Point3d> points, Plane plane)
    {
      bool TryIntersectLine(Line line, out double t)
        => Intersection.LinePlane(line, plane, out t) && t >= 0 && t <= 1;
      
      var o = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var p = points[i];

        // Zero-length segments are skipped. Since o and p are equal, not advancing o leaves
        // nothing out of step.
        if (o.Equals(p))
          continue;

        bool intersects = TryIntersectLine(new Line(o, p), out double x);
        bool first = i == 1;

        // A hit at x = 0 is reported only on the first segment. On later segments the same point
        // was already reported as x = 1 of the previous segment, so shared vertices are not listed
        // twice.
        if (intersects && (x > 0 || first))
          yield return i - 1 + x;

        o = p;
      }
    }

    public static IEnumerable<double> IntersectionParameters(this IList<Point3d> points, Sphere sphere)
    {
      // Yields up to two line parameters within 0..1. The second is dropped when it equals the
      // first, for example when the line touches the sphere.
      IEnumerable<double> IntersectLine(Line line)
      {
        var x = Intersection.LineSphere(line, sphere, out var a, out var b);

        if (x == LineSphereIntersection.None)
          yield break;

        double u = line.ClosestParameter(a);

        if (u >= 0 && u <= 1)
          yield return u;

        if (x == LineSphereIntersection.Multiple)
        {
          double s = line.ClosestParameter(b);

          if (s.Equals(u))
            yield break;

          if (s >= 0 && s <= 1)
            yield return s;
        }
      }

      var o = points[0];

      for (int i = 1; i < points.Count; i++)
      {
        var p = points[i];

        if (o.Equals(p))
          continue;

        bool first = i == 1;

        foreach (double t in IntersectLine(new Line(o, p)))
        {
          // Uses the same start-exclusion rule as the plane overload, so a crossing at a shared
          // vertex appears once.
          if (t > 0 || first)
            yield return i - 1 + t;
        }

        o = p;
      }
    }

    /// <summary>
    /// Count 0 returns only the start, with parameter 0. Otherwise the list is divided by arc
    /// length perimeter / count. The final entry is then forced to the exact end, or dropped when
    /// the list is closed, because it would repeat the start.
    /// </summary>
    public static void DivideByCount(this IList<Point3d> points, int count, out double[] ts, out Point3d[] ps)
    {
      if (count < 0)
        throw new ArgumentException("Count may not be negative.");

      if (count == 0)
      {
        ts = new double[1];
        ps = new Point3d[] { points[0] };
        return;
      }

      int n = points.Count;
      double perimeter = points.Perimeter();
      double length = perimeter / (double)count;
      points.DivideByLength(perimeter, length, out ts, out ps);

      // Rounding in perimeter / length can leave DivideByLength one slot short, so the arrays are
      // grown to count + 1.
      if (ts.Length == count)
      {
        Array.Resize<double>(ref ts, count + 1);
        Array.Resize<Point3d>(ref ps, count + 1);
      }

      // This check uses Equals directly, without IsClosed's minimum count.
      if (points[0].Equals(points.Last()))
      {
        ts = ArrayEx.RemoveAt(ts, ts.Length - 1);
        ps = ArrayEx.RemoveAt(ps, ps.Length - 1);
      }
      else
      {
        // Overwriting the last slot places the final division exactly on the end vertex. For
        // example, a perimeter of 10 with count 4 gives parameters at lengths 0, 2.5, 5, 7.5 and
        // the end parameter.
        ts[count] = n - 1;
        ps[count] = points[n - 1];
      }
    }

    public static void DivideByLength(this IList<Point3d> points, double segment, out double[] ts, out Point3d[] ps)
      => points.DivideByLength(points.Perimeter(), segment, out ts, out ps);

    /// <summary>
    /// Places a point every segment units of arc length, starting at the first point. Any remainder
    /// shorter than segment at the end gets no point. For example, a perimeter of 10 with segment 3
    /// gives 4 points at lengths 0, 3, 6 and 9.
    /// </summary>
    private static void DivideByLength(this IList<Point3d> points, double perimeter, double segment, out double[] ts, out Point3d[] ps)
    {
      if (segment < 0)
        throw new ArgumentException("Division length may not be negative.");

      if (segment < 1.0E-32)
        throw new ArgumentException("Division length may not be this close to zero.");

      if (perimeter < segment)
      {
        ts = new double[1];
        ps = new Point3d[] { points[0] };
        return;
      }

      int count = (int)(perimeter / segment);
      ts = new double[count + 1];
      ps = new Point3d[count + 1];
      ts[0] = 0;
      ps[0] = points[0];
      int targetIndex = 1;
      double offset = segment;

      for (int i = 0; i < points.Count - 1; i++)
      {
        // The returned offset carries the distance still to travel into the next segment. Infinity
        // means the arrays are full.
        offset = DivideLine(points, i, segment, offset, ref targetIndex, ts, ps);
        
        if (double.IsInfinity(offset))
          break;
      }
    }

    /// <summary>
    /// Fills as many division points as fit on segment index, then returns the distance left over
    /// for the next segment. For example, with a 7-long segment, length 3 and offset 3, points go
    /// at 3/7 and 6/7, and 2 is returned.
    /// </summary>
    private static double DivideLine(IList<Point3d> points, int index, double length, double offset, ref int targetIndex, double[] ts, Point3d[] ps)
    {
      if (targetIndex >= ts.Length || ts[targetIndex] != 0)
        return double.PositiveInfinity;

      var current = points[index];
      var next = points[index + 1];
      var segment = current.DistanceTo(next);

      // The segment is too short to reach the next point, so its length is subtracted from the
      // distance still owed.
      if (segment < offset)
        return offset - segment;

      double α = offset / segment;
      ts[targetIndex] = (double)index + α;
      ps[targetIndex] = (1 - α) * current + α * next;
      targetIndex++;

      if (segment < offset + length)
        return offset + length - segment;

      // This recursion stays on the same segment, so its depth grows with the number of divisions
      // that fit on one segment.
      return DivideLine(points, index, length, offset + length, ref targetIndex, ts, ps);
    }

    /// <summary>
    /// Spacing here is straight-line (chord) distance, not arc length. Each round centres a sphere
    /// of radius distance on the last point found and takes the first forward crossing. The loop
    /// ends when a round adds no point, so the end of the list is not appended unless it happens to
    /// lie exactly distance away.
    /// </summary>
    public static void DivideByDistance(this IList<Point3d> points, double distance, out double[] ts, out Point3d[] ps)
    {
      if (distance < 0)
        throw new ArgumentException("Distance may not be negative.");

      if (distance < 1.0E-32)
        throw new ArgumentException("Distance may not be this close to zero.");

      var ts_list = new List<double>();
      var ps_list = new List<Point3d>();

      ts_list.Add(0);
      ps_list.Add(points[0]);
      int index = 0;

      int count;
      do
      {
        count = ts_list.Count;
        var sphere = new Sphere(ps_list.Last(), distance);

        for (int i = index; i < points.Count - 1; i++)
        {
          // On the segment of the last hit the search starts at that hit, so the crossing behind
          // it is not taken.
          double t0 = i == index ? ts_list.Last() - i : 0.0;
          // The last hit sits at the end of its segment, so the search moves on to the next one.
          if (t0 >= 1.0)
            continue;

          var start = i == index ? ps_list.Last() : points[i];
          if (IntersectLine(new Line(start, points[i + 1]), sphere, out double t, out var p))
          {
            // t is measured on the partial line from the last hit, so it is mapped back onto the
            // segment. For example, a last hit at 2.4 with t = 0.5 gives 2 + 0.4 + 0.5 × 0.6 =
            // 2.7.
            ts_list.Add(i + t0 + t * (1.0 - t0));
            ps_list.Add(p);
            index = i;
            break;
          }
        }
      }
      while (ts_list.Count != count);

      ts = ts_list.ToArray();
      ps = ps_list.ToArray();
    }

    /// <summary>
    /// Returns the smallest sphere crossing with line parameter in (0, 1]. Excluding t &lt;= 0
    /// means a crossing at or behind the line start, where the current point is the sphere centre,
    /// is never returned.
    /// </summary>
    private static bool IntersectLine(Line line, Sphere s, out double t, out Point3d p)
    {
      t = 0.0;
      p = default;
      var x = Rhino.Geometry.Intersect.Intersection.LineSphere(line, s, out var p1, out var p2);
      
      switch (x)
      {
        case LineSphereIntersection.None:
          return false;
        case LineSphereIntersection.Single:
          t = line.ClosestParameter(p1);
          if (t <= 0.0 || t > 1.0)
            return false;
          
          p = line.PointAt(t);
          return true;
        case LineSphereIntersection.Multiple:
          double t1 = line.ClosestParameter(p1);
          double t2 = line.ClosestParameter(p2);
          Maths.Sort(ref t1, ref t2);

          if (t1 > 0.0 && t1 <= 1.0)
          {
            t = t1;
            p = line.PointAt(t);
            return true;
          }
          else if (t2 > 0.0 && t2 <= 1.0)
          {
            t = t2;
            p = line.PointAt(t);
            return true;
          }
          else
            return false;
        default:
          return false;
      }
    }
    
    /// <summary>
    /// C - D is twice the shoelace area over the listed segments only. Unlike Area, no closing edge
    /// is added. For the closed anticlockwise unit square, C = 2 and D = 0, which gives
    /// AntiClockwise, while Area's signed result for that order is negative.
    /// </summary>
    public static CurvePlaneOrientation Orientation(this IList<Point3d> points, Plane plane)
    {
      double C = 0.0;
      double D = 0.0;

      for (int i = 0; i < points.Count - 1; i++)
      {
        double _s_0, _t_0, _s_1, _t_1;

        plane.ClosestParameter(points[i], out _s_0, out _t_0);
        plane.ClosestParameter(points[i + 1], out _s_1, out _t_1);

        C += _s_0 * _t_1;
        D += _s_1 * _t_0;
      }

      if (C.Equals(D))
        return CurvePlaneOrientation.None;
      else if (!(C < D))
        return CurvePlaneOrientation.AntiClockwise;
      else
        return CurvePlaneOrientation.Clockwise;
    }

    /// <summary>
    /// Squared distances are enough because only their order matters. A start farther from the
    /// anchor than the end means the points move toward it (Convergent). A nearer start means
    /// Divergent, and exactly equal distances mean None.
    /// </summary>
    public static CurvePlaneOrientation Direction(this IList<Point3d> points, Point3d anchor)
    {
      double x = points[0].DistanceToSquared(anchor);
      double y = points.Last().DistanceToSquared(anchor);

      if (x.Equals(y))
      {
        return CurvePlaneOrientation.None;
      }
      else if (!(x < y))
      {
        return CurvePlaneOrientation.Convergent;
      }
      else
      {
        return CurvePlaneOrientation.Divergent;
      }
    }

    /// <summary>
    /// Yields the pieces of basis that lie inside the band y0 &lt;= Y &lt;= y1, with both bounds
    /// inclusive. Each segment is handled by whether its ends are inside. A null or one-point basis
    /// is yielded unchanged, even if null.
    /// </summary>
    public static IEnumerable<Polyline> SplitAtY(this Polyline basis, double y0, double y1)
    {
      if (basis is null || basis.Count < 2)
      {
        yield return basis;
        yield break;
      }

      Maths.Sort(ref y0, ref y1);
      Polyline current = null;
      var previous = basis[0];
      bool previous_inside = previous.Y >= y0 && previous.Y <= y1;

      for (int i = 0; i < basis.Count - 1; i++)
      {
        var p1 = basis[i + 1];
        bool p1_inside = p1.Y >= y0 && p1.Y <= y1;

        if (previous_inside && p1_inside)
        {
          if (current == null)
          {
            var n = new Polyline(basis.Count);
            n.Add(previous);
            n.Add(p1);
            current = n;
          }
          else
          {
            current.Add(p1);
          }
        }
        else if (previous_inside && !p1_inside)
        {
          if (current == null)
          {
            var n = new Polyline(basis.Count);
            n.Add(previous);
            current = n;
          }

          // Crossing points come from SegmentLimitIntersection and so have Z = 0, while original
          // vertices keep their Z.
          current.Add(SegmentLimitIntersection(previous, p1, y0, y1));
          yield return current;
          current = null;
        }
        else if (!previous_inside && p1_inside)
        {
          var start = SegmentLimitIntersection(previous, p1, y0, y1);
          var n = new Polyline(basis.Count);
          n.Add(start);
          n.Add(p1);
          current = n;
        }
        else
        {
          // Both ends are outside on opposite sides, so the segment crosses the whole band and
          // yields its own two-point piece. Ends outside on the same side yield nothing.
          if (previous.Y < y0 && p1.Y > y1 || previous.Y > y1 && p1.Y < y0)
          {
            // Passing NegativeInfinity disables the lower-bound check, so the helper picks y1 when
            // the starting point is above the band.
            var start = SegmentLimitIntersection(previous, p1, previous.Y < y0 ? y0 : double.NegativeInfinity, y1);
            var end = SegmentLimitIntersection(p1, previous, p1.Y < y0 ? y0 : double.NegativeInfinity, y1);

            var n = new Polyline(2);
            n.Add(start);
            n.Add(end);
            yield return n;
          }
        }

        previous = p1;
        previous_inside = p1_inside;
      }

      if (current != null && current.Count > 1)
        yield return current;
    }

    /// <summary>
    /// Chooses y0 if either end is below it, and y1 otherwise. Callers always pass one end inside
    /// and one outside, or ends on opposite sides, so p1.Y - p0.Y is never zero. For example, (0,0)
    /// to (4,8) with limit 2 gives t = 0.25 and the point (1, 2, 0).
    /// </summary>
    private static Point3d SegmentLimitIntersection(Point3d p0, Point3d p1, double y0, double y1)
    {
      double limit = y1;

      if (p0.Y < y0 || p1.Y < y0)
        limit = y0;

      double t = (limit - p0.Y) / (p1.Y - p0.Y);
      return new Point3d(p0.X + t * (p1.X - p0.X), limit, 0);
    }

    /// <param name="points">The points to simplify.</param>
    /// <param name="epsilon">Non-negative, similarity parameter.</param>
    /// <returns>The simplified points, or the input array if nothing was removed.</returns>
    public static PointF[] ReduceByEpsilon(this PointF[] points, float epsilon)
    {
      // Short arrays are returned as they are, without any simplification.
      if (points.Length <= 8)
        return points;

      int removeCount = 0;
      var remove = new bool[points.Length];
      // An explicit stack of spans replaces recursion. The first and last points of every span are
      // never marked, so both ends of the array always survive.
      var stack = new Stack<(int first, int last)>();
      stack.Push((0, points.Length - 1));
      // The squared tolerance is compared with squared distances, so no square root is needed.
      float _epsilon = epsilon * epsilon;
      
      while (stack.Count > 0)
      {
        (int a, int b) operation = stack.Pop();
        int first = operation.a, last = operation.b;
        float maxSqDist = 0.0f;
        int center = first;

        for (int i = first + 1; i < last; i++)
        {
          float sqDist = GetSqSegDist(points[i], points[first], points[last]);

          if (sqDist > maxSqDist)
          {
            center = i;
            maxSqDist = sqDist;
          }
        }

        // If the farthest interior point lies outside the tolerance, the span is split at that
        // point and each half is examined on its own.
        if (maxSqDist > _epsilon)
        {
          stack.Push((first, center));
          stack.Push((center, last));
        }
        else
        {
          // Otherwise every interior point of the span is within epsilon of its chord and is
          // marked for removal.
          removeCount += last - first - 1;

          for (int i = first + 1; i < last; i++)
            remove[i] = true;
        }
      }

      if (removeCount == 0)
        return points;

      int p = 0;
      PointF[] simplified = new PointF[points.Length - removeCount];

      for (int i = 0; i < points.Length; i++)
      {
        if (!remove[i])
          simplified[p++] = points[i];
      }

      return simplified;
    }

    /// <remarks>
    ///   Square distance between point and segment.
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetSqSegDist(PointF p, PointF a, PointF b)
    {
      // Projects p onto the segment and clamps the projection to 0..1, so points beyond an end are
      // measured to that end. For example, a = (0,0), b = (2,0) and p = (3,1) clamp to b and give
      // 2. A zero-length segment measures to a.
      var _s = b - a;
      float e = _s.X * _s.X + _s.Y * _s.Y;

      if (e == 0)
      {
        return (p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y);
      }

      float nt = ((p.X - a.X) * _s.X + (p.Y - a.Y) * _s.Y) / e;
      nt = Math.Max(0, Math.Min(1, nt));
      return (p.X - (a.X + nt * _s.X)) * (p.X - (a.X + nt * _s.X)) + (p.Y - (a.Y + nt * _s.Y)) * (p.Y - (a.Y + nt * _s.Y));
    }
  }
}
