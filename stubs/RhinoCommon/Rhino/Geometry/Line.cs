// Stand-in for the host SDK: Rhino.Geometry.Line (a finite line segment between two points).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  /// <summary>
  /// Keeps a segment as two points, with t = 0 at From and t = 1 at To. ClosestParameter projects
  /// onto the infinite line: point (5,3,0) against (0,0,0)-(10,0,0) gives 0.5, and a zero-length
  /// segment gives 0. ClosestPoint clamps t to [0,1] only when asked. The constructor that takes a
  /// direction and a length, and the Length setter, fall back to +Z when the direction cannot be
  /// unitized. ExtendThroughBox spans the projections of the box corners, and TryFitLineToPoints
  /// points the principal axis from the first point toward the last.
  /// </summary>
  [Serializable]
  public struct Line : IEquatable<Line>
  {
    Point3d m_from, m_to;

    public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }
    public Line(Point3d start, Vector3d span) { m_from = start; m_to = start + span; }

    public Line(Point3d start, Vector3d direction, double length)
    {
      var dir = direction;
      if (!dir.Unitize()) dir = new Vector3d(0, 0, 1);
      m_from = start;
      m_to = start + dir * length;
    }

    public Line(double x0, double y0, double z0, double x1, double y1, double z1)
    {
      m_from = new Point3d(x0, y0, z0);
      m_to = new Point3d(x1, y1, z1);
    }

    public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

    public Point3d From { get => m_from; set => m_from = value; }
    public Point3d To { get => m_to; set => m_to = value; }
    public double FromX { get => m_from.X; set => m_from.X = value; }
    public double FromY { get => m_from.Y; set => m_from.Y = value; }
    public double FromZ { get => m_from.Z; set => m_from.Z = value; }
    public double ToX { get => m_to.X; set => m_to.X = value; }
    public double ToY { get => m_to.Y; set => m_to.Y = value; }
    public double ToZ { get => m_to.Z; set => m_to.Z = value; }

    public bool IsValid => m_from.IsValid && m_to.IsValid && m_from != m_to;
    public Vector3d Direction => m_to - m_from;

    public double Length
    {
      get => m_from.DistanceTo(m_to);
      set
      {
        var dir = Direction;
        if (!dir.Unitize()) dir = new Vector3d(0, 0, 1);
        m_to = m_from + dir * value;
      }
    }

    public Vector3d UnitTangent
    {
      get
      {
        var v = Direction;
        v.Unitize();
        return v;
      }
    }

    public BoundingBox BoundingBox => new BoundingBox(new[] { m_from, m_to });

    public Point3d PointAt(double t)
    {
      double s = 1.0 - t;
      return new Point3d(
        m_from.X == m_to.X ? m_from.X : s * m_from.X + t * m_to.X,
        m_from.Y == m_to.Y ? m_from.Y : s * m_from.Y + t * m_to.Y,
        m_from.Z == m_to.Z ? m_from.Z : s * m_from.Z + t * m_to.Z);
    }

    /// <summary>Parameter of the closest point on the infinite line through the segment.</summary>
    public double ClosestParameter(Point3d testPoint)
    {
      var d = Direction;
      double dd = d * d;
      if (!(dd > 0.0)) return 0.0;
      return ((testPoint - m_from) * d) / dd;
    }

    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(testPoint);
      if (limitToFiniteSegment) t = Math.Max(0.0, Math.Min(1.0, t));
      return PointAt(t);
    }

    public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment)
      => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);

    public double MinimumDistanceTo(Point3d testPoint) => DistanceTo(testPoint, true);

    /// <summary>Shortest distance between the two finite segments.</summary>
    public double MinimumDistanceTo(Line testLine)
    {
      var d1 = Direction;
      var d2 = testLine.Direction;
      var r = m_from - testLine.m_from;
      double a = d1 * d1, e = d2 * d2, f = d2 * r;
      double s, t;
      if (a <= RhinoMath.ZeroTolerance && e <= RhinoMath.ZeroTolerance) return m_from.DistanceTo(testLine.m_from);
      if (a <= RhinoMath.ZeroTolerance)
      {
        s = 0.0;
        t = Clamp01(f / e);
      }
      else
      {
        double c = d1 * r;
        if (e <= RhinoMath.ZeroTolerance)
        {
          t = 0.0;
          s = Clamp01(-c / a);
        }
        else
        {
          double b = d1 * d2, denom = a * e - b * b;
          s = denom > 0.0 ? Clamp01((b * f - c * e) / denom) : 0.0;
          t = (b * s + f) / e;
          if (t < 0.0) { t = 0.0; s = Clamp01(-c / a); }
          else if (t > 1.0) { t = 1.0; s = Clamp01((b - c) / a); }
        }
      }
      return PointAt(s).DistanceTo(testLine.PointAt(t));
    }

    static double Clamp01(double x) => x < 0.0 ? 0.0 : x > 1.0 ? 1.0 : x;

    public bool Transform(Transform xform)
    {
      m_from.Transform(xform);
      m_to.Transform(xform);
      return true;
    }

    public void Flip()
    {
      var t = m_from;
      m_from = m_to;
      m_to = t;
    }

    /// <summary>Lengthens the segment at both ends (negative values shorten it).</summary>
    public bool Extend(double startLength, double endLength)
    {
      if (!IsValid) return false;
      var dir = UnitTangent;
      var from = m_from - dir * startLength;
      var to = m_to + dir * endLength;
      m_from = from;
      m_to = to;
      return true;
    }

    public bool ExtendThroughBox(BoundingBox box) => ExtendThroughBox(box, 0.0);

    /// <summary>Makes the segment span the part of its infinite line inside the box, plus an extra length at both ends.</summary>
    public bool ExtendThroughBox(BoundingBox box, double additionalLength)
    {
      if (!IsValid || !box.IsValid) return false;
      double tmin = double.PositiveInfinity, tmax = double.NegativeInfinity;
      foreach (var corner in box.GetCorners())
      {
        double t = ClosestParameter(corner);
        tmin = Math.Min(tmin, t);
        tmax = Math.Max(tmax, t);
      }
      var from = PointAt(tmin);
      var to = PointAt(tmax);
      var dir = UnitTangent;
      m_from = from - dir * additionalLength;
      m_to = to + dir * additionalLength;
      return true;
    }

    public static bool TryFitLineToPoints(IEnumerable<Point3d> points, out Line fitLine)
    {
      fitLine = Unset;
      if (points == null) return false;
      var list = new List<Point3d>(points);
      if (list.Count < 2) return false;
      if (Plane.PrincipalAxes(list, out var centroid, out var axes, out var _) == PlaneFitResult.Failure) return false;
      var dir = axes[0];
      // Keep the direction of the points' order.
      if ((list[list.Count - 1] - list[0]) * dir < 0) dir = -dir;
      double tmin = double.PositiveInfinity, tmax = double.NegativeInfinity;
      foreach (var p in list)
      {
        double t = (p - centroid) * dir;
        tmin = Math.Min(tmin, t);
        tmax = Math.Max(tmax, t);
      }
      fitLine = new Line(centroid + dir * tmin, centroid + dir * tmax);
      return fitLine.IsValid;
    }

    public NurbsCurve ToNurbsCurve() => IsValid ? NurbsCurve.CreateFromLine(this) : null;

    public bool EpsilonEquals(Line other, double epsilon) => m_from.EpsilonEquals(other.m_from, epsilon) && m_to.EpsilonEquals(other.m_to, epsilon);

    public static bool operator ==(Line a, Line b) => a.m_from == b.m_from && a.m_to == b.m_to;
    public static bool operator !=(Line a, Line b) => !(a == b);
    public bool Equals(Line other) => this == other;
    public override bool Equals(object obj) => obj is Line l && this == l;
    public override int GetHashCode() => m_from.GetHashCode() ^ m_to.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", m_from, m_to);
  }
}
