/*
 * Extension methods that treat a list of points as a polyline addressed by a parameter whose
 * integer part picks a segment and whose fraction interpolates along it, so parameter 2.5 is
 * halfway between points[2] and points[3]. Evaluation, trimming and tangents work on that
 * parameter, while length, plane-area, orientation and intersection queries return or take values
 * in the same space. The division methods fill parallel arrays of parameters and points. Most
 * methods expect a non-empty list, and several index points[0] without a check.
 */
namespace Grasshopper.Extensions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;
  using Grasshopper.Types.Assistant;
  using Eto.Drawing;

  public static class PointListExtensionMethods
  {
    /// <summary>
    /// Unlike the other PointAt overloads, t is normalised over the whole polyline. Example: five
    /// points give last = 4, and t = 0.6 scales to 2.4, so index 2 and the point is 40% of the way
    /// from points[2] to points[3]. At t &gt;= 1 the index is last - 1, so it always names the
    /// start of a segment.
    /// </summary>
    public static void PointAt(this PointF[] points, double t, out PointF point, out int index)
    {
      if (points == null)
      {
        throw new ArgumentNullException("points");
      }
      var last = points.Length - 1;
      if (last < 1)
      {
        throw new ArgumentException("At least two points are required.");
      }
      if (t <= 0.0)
      {
        point = points[0];
        index = 0;
        return;
      }
      if (t >= 1.0)
      {
        point = points[last];
        index = last - 1;
        return;
      }

      t *= last;
      index = (int)t;
      t -= index;

      if (index == last)
      {
        point = points[last];
        index = last - 1;
        return;
      }

      if (Math.Abs(t) < 1e-32)
      {
        point = points[index];
        return;
      }

      point = (1 - (float)t) * points[index] + (float)t * points[index + 1];
    }

    /// <summary>
    /// Sums consecutive segment lengths only, so a closed shape must repeat its first point at the
    /// end.
    /// </summary>
    public static double Perimeter(this IList<Point3d> points)
    {
      if (points.Count < 2) { return 0.0; }

      var length = 0.0;
      var a = points[0];
      for (int i = 1; i < points.Count; i++)
      {
        var b = points[i];
        length += a.DistanceTo(b);
        a = b;
      }

      return length;
    }

    /// <summary>
    /// Each point is projected into plane coordinates, and every edge adds du times its average v,
    /// including the wrap-around edge from the last point back to the first. Example: the unit
    /// square (0,0),(1,0),(1,1),(0,1) gets -1 only from the edge (1,1)-&gt;(0,1), so an
    /// anticlockwise loop gives a negative signed area.
    /// </summary>
    public static double Area(this IList<Point3d> points, Plane plane, bool signed = false)
    {
      // https://en.wikipedia.org/wiki/Shoelace_formula
      if (points.Count < 3) { return 0.0; }

      double A(int κ)
      {
        var ι = (κ + 1) % points.Count;
        var a = points[κ];
        var b = points[ι];

        plane.ClosestParameter(a, out double u0, out double v0);
        plane.ClosestParameter(b, out double u1, out double v1);

        var du = u1 - u0;
        var dv = 0.5 * v0 + 0.5 * v1;

        return du * dv;
      }

      var area = 0.0;
      for (int i = 0; i < points.Count; i++)
      {
        area += A(i);
      }

      if (signed) { return area; }
      else { return Math.Abs(area); }
    }

    /// <summary>
    /// The parameter is bounded to [0, Count-1]. At Count-1 the fraction is zero and the early
    /// return runs, so index + 1 is never read past the end.
    /// </summary>
    public static PointF PointAt(this IList<PointF> points, float parameter)
    {
      if (points.Count == 0) { return PointF.Empty; }
      if (points.Count == 1) { return points[0]; }
      parameter = parameter.Clip(0f, points.Count - 1);

      var index = (int)parameter;
      var factor = parameter - index;
      if (factor == 0.0) { return points[index]; }

      var a = points[index];
      var b = points[index + 1];
      return (1 - factor) * a + factor * b;
    }

    public static Point3d PointAt(this IList<Point3d> points, double parameter)
    {
      if (points.Count == 0) { return Point3d.Unset; }
      if (points.Count == 1) { return points[0]; }
      parameter = parameter.Clip(0.0, points.Count - 1);

      var index = (int)parameter;
      var factor = parameter - index;
      if (factor == 0.0) { return points[index]; }

      var a = points[index];
      var b = points[index + 1];
      return (1 - factor) * a + factor * b;
    }

    public static Vector3d TangentAt(this IList<Point3d> points, double parameter, CurveEvaluationSide side)
    {
      if (points.Count < 2) { return Vector3d.Unset; }
      var vector = points.SpanAt(parameter, side);
      vector.Unitize();
      return vector;
    }

    /// <summary>
    /// At an interior vertex the parameter touches two segments, and side picks the one before
    /// (Below) or after it. Example: four points at parameter 2 give segment 1 for Below and
    /// segment 2 otherwise. At the ends the index is held inside [0, Count-2], so parameter 0 with
    /// Below still yields segment 0.
    /// </summary>
    public static Vector3d SpanAt(this IList<Point3d> points, double parameter, CurveEvaluationSide side)
    {
      if (points.Count < 2) { return Vector3d.Unset; }
      parameter = parameter.Clip(0.0, points.Count - 1);

      int index;
      if (parameter.IsInteger32())
      {
        if (side == CurveEvaluationSide.Below) { index = Math.Max((int)parameter - 1, 0); }
        else { index = Math.Min((int)parameter, points.Count - 2); }
      }
      else
      {
        index = (int)parameter;
      }

      return points[index + 1] - points[index];
    }

    /// <summary>
    /// Keeps the interpolated point at each fractional bound plus every vertex strictly between
    /// them. Example: t0 = 0.5, t1 = 2.25 gives PointAt(0.5), points[1], points[2], PointAt(2.25).
    /// Reversed bounds are swapped first.
    /// </summary>
    public static PointF[] Trim(this IList<PointF> points, float t0, float t1)
    {
      t0 = t0.Clip(0f, points.Count - 1);
      t1 = t1.Clip(0f, points.Count - 1);
      Maths.Sort(ref t0, ref t1);

      if (t0 == 0.0 && t1 == points.Count - 1)
      {
        return points.ToArray();
      }
      else if (t0 == t1)
      {
        return new PointF[1] { points.PointAt(t0) };
      }
      else
      {
        var trimmed = new List<PointF>();
        if ((int)t0 != t0)
        {
          trimmed.Add(points.PointAt(t0));
        }
        var i0 = (int)Math.Ceiling(t0);
        var i1 = (int)t1;
        for (int i = i0; i <= i1; i++)
        {
          trimmed.Add(points[i]);
        }
        if ((int)t1 != t1)
        {
          trimmed.Add(points.PointAt(t1));
        }
        return trimmed.ToArray();
      }
    }

    public static Point3d[] Trim(this IList<Point3d> points, double t0, double t1)
    {
      t0 = t0.Clip(0.0, points.Count - 1);
      t1 = t1.Clip(0.0, points.Count - 1);
      Maths.Sort(ref t0, ref t1);

      if (t0 == 0.0 && t1 == points.Count - 1)
      {
        return points.ToArray();
      }
      else if (t0 == t1)
      {
        return new[] { points.PointAt(t0) };
      }
      else
      {
        var trimmed = new List<Point3d>();
        var f0 = Math.Ceiling(t0);
        var f1 = Math.Floor(t1);
        if (t0 < f0)
        {
          trimmed.Add(points.PointAt(t0));
        }
        for (int i = (int)f0; i <= (int)f1; i++)
        {
          trimmed.Add(points[i]);
        }
        if (t1 > f1)
        {
          trimmed.Add(points.PointAt(t1));
        }
        return trimmed.ToArray();
      }
    }

    /// <summary>
    /// Walks the segments and subtracts each full length until one contains the rest. Example:
    /// segment lengths 2 and 3 with length 3.5 leave 1.5 on the second segment, giving 1 + 1.5/3 =
    /// 1.5. Lengths beyond the perimeter give NaN.
    /// </summary>
    public static double ParameterAtLength(this IList<Point3d> points, double length)
    {
      if (points.Count < 2) { return double.NaN; }
      if (length < 0.0) { return double.NaN; }

      var a = points[0];
      for (int i = 1; i < points.Count; i++)
      {
        var b = points[i];
        var seglength = a.DistanceTo(b);
        if (seglength >= length)
        {
          return (i - 1) + length / seglength;
        }
        else
        {
          length -= seglength;
        }
        a = b;
      }

      return double.NaN;
    }

    /// <summary>
    /// Inverse of ParameterAtLength: each whole unit of parameter adds a full segment length, and
    /// the remaining fraction adds that share of the next segment. Parameters past the last segment
    /// give NaN.
    /// </summary>
    public static double LengthAtParameter(this IList<Point3d> points, double parameter)
    {
      var length = 0.0;

      var a = points[0];
      for (int i = 1; i < points.Count; i++)
      {
        var b = points[i];
        var seglength = a.DistanceTo(b);
        if (parameter > 1.0)
        {
          parameter--;
          length += seglength;
        }
        else
        {
          length += parameter * seglength;
          return length;
        }
        a = b;
      }

      return double.NaN;
    }

    /// <summary>
    /// Hits at t = 0 are only kept on the first segment, because each later segment's start vertex
    /// was already reported as t = 1 of the segment before it.
    /// </summary>
    public static IEnumerable<double> IntersectionParameters(this IList<Point3d> points, Plane plane)
    {
      var a = points[0];
      for (int i = 1; i < points.Count; i++)
      {
        var b = points[i];
        // Zero-length segments are skipped, but i still advances, so the parameters of later
        // segments stay correct.
        if (a.Equals(b)) { continue; }
        var l = new Line(a, b);
        if (Intersection.LinePlane(l, plane, out double t) && t >= 0.0 && t <= 1.0 && (t > 0.0 || i == 1)) { yield return (i - 1) + t; }
        a = b;
      }
    }

    /// <summary>
    /// Yields up to two hits per segment, in the order the sphere intersection reports them. The
    /// same t &gt; 0 rule as the plane overload keeps shared vertices from being reported twice.
    /// </summary>
    public static IEnumerable<double> IntersectionParameters(this IList<Point3d> points, Sphere sphere)
    {
      IEnumerable<double> Intersect(Line line)
      {
        var result = Intersection.LineSphere(line, sphere, out Point3d p0, out Point3d p1);
        if (result == LineSphereIntersection.None) { yield break; }

        var t0 = line.ClosestParameter(p0);
        if (t0 >= 0.0 && t0 <= 1.0) { yield return t0; }

        if (result == LineSphereIntersection.Double)
        {
          var t1 = line.ClosestParameter(p1);
          if (t1.Equals(t0)) { yield break; }
          if (t1 >= 0.0 && t1 <= 1.0) { yield return t1; }
        }
      }

      var a = points[0];
      for (int i = 1; i < points.Count; i++)
      {
        var b = points[i];
        if (a.Equals(b)) { continue; }
        foreach (var t in Intersect(new Line(a, b)))
        {
          if (t > 0.0 || i == 1) { yield return (i - 1) + t; }
        }
        a = b;
      }
    }

    /// <summary>
    /// Divides by the length perimeter/count, then forces the final entry to be exactly the
    /// polyline end, since the division loop may leave it unfilled or slightly off. Example: an
    /// open perimeter of 10 with count 4 gives parameters at lengths 0, 2.5, 5, 7.5 and then N - 1.
    /// On a closed polyline the last division coincides with the start and is dropped, leaving
    /// count entries.
    /// </summary>
    public static void DivideByCount(this IList<Point3d> points, int count, out double[] ts, out Point3d[] ps)
    {
      if (count < 0)
      {
        throw new ArgumentException("Count may not be negative.");
      }

      if (count == 0)
      {
        ts = new double[1];
        ps = new[] { points[0] };
        return;
      }

      var N = points.Count;
      var P = points.Perimeter();
      var d = P / count;
      points.DivideByLength(P, d, out ts, out ps);
      // When rounding makes perimeter/d fall just under count, only count slots are allocated, so
      // the arrays are grown to hold the end point.
      if (ts.Length == count)
      {
        Array.Resize(ref ts, count + 1);
        Array.Resize(ref ps, count + 1);
      }

      if (points[0].Equals(points.Last())) // closed
      {
        ts = ts.RemoveAt(ts.Length - 1);
        ps = ps.RemoveAt(ps.Length - 1);
      }
      else
      {
        ts[count] = N - 1;
        ps[count] = points[N - 1];
      }
    }
    public static void DivideByLength(this IList<Point3d> points, double segment, out double[] ts, out Point3d[] ps)
    {
      points.DivideByLength(points.Perimeter(), segment, out ts, out ps);
    }
    private static void DivideByLength(this IList<Point3d> points, double perimeter, double segment, out double[] ts, out Point3d[] ps)
    {
      if (segment < 0.0)
      {
        throw new ArgumentException("Division length may not be negative.");
      }

      if (segment < 1e-32)
      {
        throw new ArgumentException("Division length may not be this close to zero.");
      }

      if (perimeter < segment)
      {
        // no divisions possible for the given division length
        ts = new double[1];
        ps = new[] { points[0] };
        return;
      }

      // One slot per whole division length plus the start point. Every other slot stays 0.0 until
      // DivideLine fills it, and DivideLine relies on that zero to tell which slots are still
      // free.
      var N = (int)(perimeter / segment);
      ts = new double[N + 1];
      ps = new Point3d[N + 1];
      ts[0] = 0.0;
      ps[0] = points[0];

      var index = 1;
      // offset is the distance still to travel before the next division point, carried over from
      // segment to segment.
      var offset = segment;
      for (int i = 0; i < points.Count - 1; i++)
      {
        offset = DivideLine(points, i, segment, offset, ref index, ts, ps);
        if (double.IsInfinity(offset)) { break; } // marker to get out early
      }
    }
    /// <summary>
    /// Returns the distance still to travel into the next segment. Example: a segment of length 5
    /// with length 2 and offset 2 fills t = 0.4, recurses with offset 4 to fill t = 0.8, then 6
    /// exceeds 5 and it returns 1 for the next segment.
    /// </summary>
    private static double DivideLine(IList<Point3d> points, int index, double length, double offset, ref int targetIndex, double[] ts, Point3d[] ps)
    {
      // this "line" has already been divided
      // we always need to visit every line though, otherwise we might fail a division on the first segment of the "line"
      if (targetIndex >= ts.Length || ts[targetIndex] != 0.0)
      {
        return double.PositiveInfinity;
      }

      var a = points[index];
      var b = points[index + 1];
      var line = a.DistanceTo(b);
      if (line < offset)
      {
        return offset - line;
      }

      var t = offset / line;
      ts[targetIndex] = index + t;
      ps[targetIndex] = (1 - t) * a + t * b;
      targetIndex++;

      if (line < offset + length)
      {
        return offset + length - line;
      }

      return DivideLine(points, index, length, offset + length, ref targetIndex, ts, ps);
    }
    /// <summary>
    /// Chains points at a fixed straight-line distance rather than along-curve length. Each step
    /// centres a sphere on the last found point and takes the first crossing further along the
    /// polyline. It stops when no remaining segment is crossed.
    /// </summary>
    public static void DivideByDistance(this IList<Point3d> points, double distance, out double[] ts, out Point3d[] ps)
    {
      if (distance < 0.0)
      {
        throw new ArgumentException("Distance may not be negative.");
      }

      if (distance < 1e-32)
      {
        throw new ArgumentException("Distance may not be this close to zero.");
      }

      var tlist = new List<double>();
      var plist = new List<Point3d>();

      tlist.Add(0.0);
      plist.Add(points[0]);

      // memory is the segment holding the last found point. The search restarts there so a later
      // crossing on the same segment is not missed.
      var memory = 0;
      while (true)
      {
        var count = tlist.Count;
        var sphere = new Sphere(plist.Last(), distance);

        for (int i = memory; i < points.Count - 1; i++)
        {
          // t0 is the last point's local parameter on this segment, and the search line starts at
          // that point. Example: the last point at 2.4 gives t0 = 0.4, and a hit at t = 0.5 on the
          // sub-line maps to 2 + 0.4 + 0.5 * 0.6 = 2.7.
          var t0 = i == memory ? tlist.Last() - i : 0.0;
          if (t0 >= 1.0) { continue; }
          var start = i == memory ? plist.Last() : points[i];
          if (IntersectLine(new Line(start, points[i + 1]), sphere, out double t, out Point3d closest))
          {
            tlist.Add(i + t0 + t * (1.0 - t0));
            plist.Add(closest);
            memory = i;
            break;
          }
        }

        if (tlist.Count == count)
        {
          break;
        }
      }

      ts = tlist.ToArray();
      ps = plist.ToArray();
    }
    /// <summary>
    /// Accepts only parameters in (0, 1]. With Double the two parameters are sorted, so the
    /// crossing nearest the line start wins.
    /// </summary>
    private static bool IntersectLine(Line line, Sphere s, out double t, out Point3d p)
    {
      t = 0.0;
      p = new Point3d();

      switch (Intersection.LineSphere(line, s, out Point3d p0, out Point3d p1))
      {
        case LineSphereIntersection.None:
          return false;

        case LineSphereIntersection.Single:
          t = line.ClosestParameter(p0);
          if (t <= 0.0 || t > 1.0) { return false; }
          p = line.PointAt(t);
          return true;

        case LineSphereIntersection.Double:
          var u = line.ClosestParameter(p0);
          var v = line.ClosestParameter(p1);
          Maths.Sort(ref u, ref v);
          if (u > 0.0 && u <= 1.0) { t = u; p = line.PointAt(t); return true; }
          if (v > 0.0 && v <= 1.0) { t = v; p = line.PointAt(t); return true; }
          return false;

        default:
          return false;
      }
    }

    /// <summary>
    /// Shoelace sums taken in plane coordinates over consecutive pairs only, with no closing pair.
    /// a exceeding b means positive signed area, which is reported as anticlockwise.
    /// </summary>
    public static CurvePlaneOrientation Orientation(this IList<Point3d> points, Plane plane)
    {
      var a = 0.0;
      var b = 0.0;

      for (int i = 0; i < points.Count - 1; i++)
      {
        plane.ClosestParameter(points[i], out double x0, out double x1);
        plane.ClosestParameter(points[i + 1], out double y0, out double y1);

        a += x0 * y1;
        b += y0 * x1;
      }

      if (a.Equals(b)) { return CurvePlaneOrientation.None; }
      if (!(a < b)) { return CurvePlaneOrientation.AntiClockwise; }
      return CurvePlaneOrientation.Clockwise;
    }

    /// <summary>
    /// Squared distances keep the same ordering as true distances without square roots. If the
    /// first point is farther from the anchor than the last, the points run towards it and the
    /// result is Convergent.
    /// </summary>
    public static CurvePlaneOrientation Direction(this IList<Point3d> points, Point3d anchor)
    {
      var F = points[0].DistanceToSquared(anchor);
      var L = points.Last().DistanceToSquared(anchor);
      if (F.Equals(L)) { return CurvePlaneOrientation.None; }
      if (!(F < L)) { return CurvePlaneOrientation.Convergent; }
      return CurvePlaneOrientation.Divergent;
    }
  }
}
