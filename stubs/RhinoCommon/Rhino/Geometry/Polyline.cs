// Stand-in for the host SDK: Rhino.Geometry.Polyline (an ordered list of points joined by straight segments;
// parameter t runs from 0 to SegmentCount, segment i spanning [i, i+1]).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
  [Serializable]
  public class Polyline : Point3dList
  {
    public Polyline() { }
    public Polyline(int initialCapacity) : base(initialCapacity) { }
    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

    public bool IsValid
    {
      get
      {
        if (Count < 2) return false;
        for (int i = 0; i < Count; i++) if (!this[i].IsValid) return false;
        for (int i = 1; i < Count; i++) if (this[i] != this[i - 1]) return true;
        return false;
      }
    }

    public int SegmentCount => Math.Max(0, Count - 1);
    public bool IsClosed => Count >= 4 && this[0] == this[Count - 1];

    public double Length
    {
      get
      {
        double length = 0.0;
        for (int i = 1; i < Count; i++) length += this[i - 1].DistanceTo(this[i]);
        return length;
      }
    }

    public Polyline Duplicate() => new Polyline(this);

    public Line SegmentAt(int index)
    {
      if (index < 0 || index >= SegmentCount) return Line.Unset;
      return new Line(this[index], this[index + 1]);
    }

    public Line[] GetSegments()
    {
      if (Count < 2) return null;
      var segments = new Line[SegmentCount];
      for (int i = 0; i < segments.Length; i++) segments[i] = new Line(this[i], this[i + 1]);
      return segments;
    }

    public Point3d PointAt(double t)
    {
      if (Count == 0) return Point3d.Unset;
      if (Count == 1) return this[0];
      int i = SegmentIndex(t);
      return new Line(this[i], this[i + 1]).PointAt(t - i);
    }

    public Vector3d TangentAt(double t)
    {
      if (Count < 2) return Vector3d.Zero;
      int i = SegmentIndex(t);
      var v = this[i + 1] - this[i];
      v.Unitize();
      return v;
    }

    int SegmentIndex(double t)
    {
      int i = (int)Math.Floor(t);
      if (i < 0) i = 0;
      if (i > Count - 2) i = Count - 2;
      return i;
    }

    public double ClosestParameter(Point3d testPoint)
    {
      if (Count == 0) return 0.0;
      if (Count == 1) return 0.0;
      double best = double.MaxValue, parameter = 0.0;
      for (int i = 0; i < Count - 1; i++)
      {
        var line = new Line(this[i], this[i + 1]);
        double t = line.IsValid ? Math.Max(0.0, Math.Min(1.0, line.ClosestParameter(testPoint))) : 0.0;
        double d = line.PointAt(t).DistanceToSquared(testPoint);
        if (d < best) { best = d; parameter = i + t; }
      }
      return parameter;
    }

    public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));

    /// <summary>Average of the vertices (the repeated end of a closed polyline counted once).</summary>
    public Point3d CenterPoint()
    {
      int n = IsClosed ? Count - 1 : Count;
      if (n <= 0) return Point3d.Unset;
      double x = 0, y = 0, z = 0;
      for (int i = 0; i < n; i++) { x += this[i].X; y += this[i].Y; z += this[i].Z; }
      return new Point3d(x / n, y / n, z / n);
    }

    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    public NurbsCurve ToNurbsCurve() => ToPolylineCurve().ToNurbsCurve();

    /// <summary>The part of the polyline over a parameter interval.</summary>
    public Polyline Trim(Interval domain)
    {
      double t0 = Math.Max(0.0, domain.Min), t1 = Math.Min(SegmentCount, domain.Max);
      var result = new Polyline();
      if (Count < 2 || t0 > t1) return result;
      result.Add(PointAt(t0));
      for (int i = (int)Math.Floor(t0) + 1; i < t1; i++) result.Add(this[i]);
      var end = PointAt(t1);
      if (result.Count == 1 || result.Last != end) result.Add(end);
      return result;
    }

    /// <summary>Removes points closer than the tolerance to the previous point; returns the number removed.</summary>
    public int RemoveNearlyEqualSubsequentPoints(double tolerance)
    {
      int removed = 0;
      for (int i = Count - 1; i > 0; i--)
      {
        if (this[i].DistanceTo(this[i - 1]) <= tolerance && Count > 2)
        {
          // Keep the last point of the polyline; drop its predecessor instead.
          RemoveAt(i == Count - 1 ? i - 1 : i);
          removed++;
        }
      }
      return removed;
    }

    /// <summary>Removes vertices so that no segment is shorter than the tolerance; returns the number removed.</summary>
    public int DeleteShortSegments(double tolerance)
    {
      int removed = 0;
      int i = 1;
      while (i < Count && Count > 2)
      {
        if (this[i].DistanceTo(this[i - 1]) < tolerance)
        {
          RemoveAt(i == Count - 1 ? i - 1 : i);
          removed++;
        }
        else i++;
      }
      return removed;
    }

    /// <summary>Replaces each segment shorter than the tolerance by its midpoint; returns the number collapsed.</summary>
    public int CollapseShortSegments(double tolerance)
    {
      int collapsed = 0;
      int i = 1;
      while (i < Count && Count > 2)
      {
        var a = this[i - 1];
        var b = this[i];
        if (a.DistanceTo(b) < tolerance)
        {
          bool first = i - 1 == 0, last = i == Count - 1;
          var mid = first ? a : last ? b : 0.5 * (a + b);
          this[i - 1] = mid;
          RemoveAt(i);
          collapsed++;
        }
        else i++;
      }
      return collapsed;
    }

    /// <summary>Joins consecutive segments whose directions differ by less than the angle tolerance.</summary>
    public int MergeColinearSegments(double angleTolerance, bool includeSeam)
    {
      int merged = 0;
      int i = 1;
      while (i < Count - 1)
      {
        var u = this[i] - this[i - 1];
        var v = this[i + 1] - this[i];
        if (u.IsTiny() || v.IsTiny() || Vector3d.VectorAngle(u, v) <= angleTolerance)
        {
          RemoveAt(i);
          merged++;
        }
        else i++;
      }
      if (includeSeam && IsClosed && Count > 4)
      {
        var u = this[0] - this[Count - 2];
        var v = this[1] - this[0];
        if (Vector3d.VectorAngle(u, v) <= angleTolerance)
        {
          RemoveAt(0);
          this[Count - 1] = this[0];
          merged++;
        }
      }
      return merged;
    }

    /// <summary>Douglas-Peucker reduction: removes vertices within the tolerance of the simplified shape.</summary>
    public int ReduceSegments(double tolerance)
    {
      if (Count < 3) return 0;
      var keep = new bool[Count];
      keep[0] = keep[Count - 1] = true;
      var stack = new Stack<(int, int)>();
      stack.Push((0, Count - 1));
      while (stack.Count > 0)
      {
        var (a, b) = stack.Pop();
        var line = new Line(this[a], this[b]);
        double worst = -1.0;
        int index = -1;
        for (int i = a + 1; i < b; i++)
        {
          double d = line.IsValid ? line.DistanceTo(this[i], true) : this[i].DistanceTo(this[a]);
          if (d > worst) { worst = d; index = i; }
        }
        if (index >= 0 && worst > tolerance)
        {
          keep[index] = true;
          stack.Push((a, index));
          stack.Push((index, b));
        }
      }
      int removed = 0;
      for (int i = Count - 1; i >= 0; i--)
        if (!keep[i]) { RemoveAt(i); removed++; }
      return removed;
    }

    /// <summary>
    /// The fillet arc of each vertex (an invalid arc where a vertex has no fillet: the ends of an open
    /// polyline, straight or degenerate corners). A radius that does not fit is reduced to the largest that
    /// does, each segment giving at most half its length to each of its filleted ends.
    /// </summary>
    public Arc[] CornerFillets(double radius)
    {
      bool closed = IsClosed;
      int n = closed ? Count - 1 : Count;
      var arcs = new Arc[Math.Max(0, Count)];
      for (int i = 0; i < arcs.Length; i++) arcs[i] = Arc.Unset;
      if (radius <= 0.0) return arcs;
      for (int i = 0; i < n; i++)
      {
        if (!closed && (i == 0 || i == n - 1)) continue;
        var p = this[i];
        var prev = this[(i - 1 + n) % n];
        var next = this[(i + 1) % n];
        var a = prev - p;
        var b = next - p;
        double la = a.Length, lb = b.Length;
        if (!(la > 0) || !(lb > 0)) continue;
        double theta = Vector3d.VectorAngle(a, b);
        if (!RhinoMath.IsValidDouble(theta) || theta < RhinoMath.SqrtEpsilon || Math.PI - theta < 1e-9) continue;
        double t = Math.Tan(0.5 * theta);
        bool prevIsEnd = !closed && i - 1 == 0, nextIsEnd = !closed && i + 1 == n - 1;
        double available = Math.Min(prevIsEnd ? la : 0.5 * la, nextIsEnd ? lb : 0.5 * lb);
        double r = Math.Min(radius, available * t);
        double d = r / t;
        a.Unitize();
        b.Unitize();
        var arc = new Arc(p + d * a, -a, p + d * b);
        if (arc.IsValid) arcs[i] = arc;
      }
      if (closed && arcs.Length > 0) arcs[arcs.Length - 1] = arcs[0];
      return arcs;
    }

    /// <summary>The polyline with its corners replaced by the given fillet arcs (see CornerFillets).</summary>
    public Curve FilletCorners(Arc[] corners)
    {
      if (corners == null || Count < 2) return null;
      bool closed = IsClosed;
      int n = closed ? Count - 1 : Count;
      bool Has(int k) => k < corners.Length && corners[k].IsValid;
      var curve = new PolyCurve();
      var cursor = closed && Has(0) ? corners[0].EndPoint : this[0];

      void To(Point3d target)
      {
        if (cursor.DistanceTo(target) > RhinoMath.ZeroTolerance) curve.Append(new Line(cursor, target));
        cursor = target;
      }

      void Corner(int k)
      {
        if (Has(k))
        {
          To(corners[k].StartPoint);
          curve.Append(corners[k]);
          cursor = corners[k].EndPoint;
        }
        else To(this[k]);
      }

      for (int k = 1; k < n - (closed ? 0 : 1); k++) Corner(k);
      if (closed) Corner(0);
      else To(this[n - 1]);
      return curve.SegmentCount > 0 ? curve : null;
    }

    /// <summary>Regular polygon with its vertices on the circle (the first at angle zero), closed.</summary>
    public static Polyline CreateInscribedPolygon(Circle circle, int sideCount)
    {
      var polyline = new Polyline(sideCount + 1);
      if (sideCount < 3) return polyline;
      for (int i = 0; i < sideCount; i++) polyline.Add(circle.PointAt(2.0 * Math.PI * i / sideCount));
      polyline.Add(polyline[0]);
      return polyline;
    }

    /// <summary>Regular polygon with its edges tangent to the circle, closed.</summary>
    public static Polyline CreateCircumscribedPolygon(Circle circle, int sideCount)
    {
      if (sideCount < 3) return new Polyline();
      var outer = circle;
      outer.Radius = circle.Radius / Math.Cos(Math.PI / sideCount);
      return CreateInscribedPolygon(outer, sideCount);
    }

    /// <summary>Joins lines whose ends lie within the tolerance into polylines.</summary>
    public static Polyline[] CreateByJoiningLines(IEnumerable<Line> lines, double tolerance, bool splitAtBranches)
    {
      var pool = lines.Where(l => l.IsValid).ToList();
      var result = new List<Polyline>();
      while (pool.Count > 0)
      {
        var chain = new Polyline { pool[0].From, pool[0].To };
        pool.RemoveAt(0);
        bool grew = true;
        while (grew)
        {
          grew = false;
          for (int end = 0; end < 2 && !grew; end++)
          {
            var tip = end == 0 ? chain.Last : chain.First;
            var matches = new List<int>();
            for (int i = 0; i < pool.Count; i++)
              if (pool[i].From.DistanceTo(tip) <= tolerance || pool[i].To.DistanceTo(tip) <= tolerance) matches.Add(i);
            if (matches.Count == 0 || (splitAtBranches && matches.Count > 1)) continue;
            var line = pool[matches[0]];
            pool.RemoveAt(matches[0]);
            var next = line.From.DistanceTo(tip) <= tolerance ? line.To : line.From;
            if (end == 0) chain.Add(next); else chain.Insert(0, next);
            grew = true;
          }
        }
        result.Add(chain);
      }
      return result.ToArray();
    }
  }
}
