// Stand-in for the host SDK: Rhino.Geometry.BoundingBox (a world-aligned box given by two corners).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct BoundingBox : IEquatable<BoundingBox>
  {
    Point3d m_min, m_max;

    public BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }
    public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
    {
      m_min = new Point3d(minX, minY, minZ);
      m_max = new Point3d(maxX, maxY, maxZ);
    }

    public BoundingBox(IEnumerable<Point3d> points) : this(points, Geometry.Transform.Identity) { }

    public BoundingBox(IEnumerable<Point3d> points, Transform xform)
    {
      m_min = Empty.m_min;
      m_max = Empty.m_max;
      if (points == null) return;
      bool identity = xform.IsIdentity;
      foreach (var p in points)
        Union(identity ? p : xform * p);
    }

    /// <summary>An invalid box: the union with it is the other operand.</summary>
    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

    public Point3d Min { get => m_min; set => m_min = value; }
    public Point3d Max { get => m_max; set => m_max = value; }

    public bool IsValid => m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z && m_min.IsValid && m_max.IsValid;
    public Point3d Center => 0.5 * (m_min + m_max);
    public Vector3d Diagonal => m_max - m_min;

    public double Area
    {
      get
      {
        if (!IsValid) return 0.0;
        var d = Diagonal;
        return 2.0 * (d.X * d.Y + d.Y * d.Z + d.Z * d.X);
      }
    }

    public double Volume
    {
      get
      {
        if (!IsValid) return 0.0;
        var d = Diagonal;
        return d.X * d.Y * d.Z;
      }
    }

    public Point3d PointAt(double tx, double ty, double tz)
      => new Point3d((1 - tx) * m_min.X + tx * m_max.X, (1 - ty) * m_min.Y + ty * m_max.Y, (1 - tz) * m_min.Z + tz * m_max.Z);

    /// <summary>The corner picked by choosing the min or max side per axis.</summary>
    public Point3d Corner(bool minX, bool minY, bool minZ)
      => new Point3d(minX ? m_min.X : m_max.X, minY ? m_min.Y : m_max.Y, minZ ? m_min.Z : m_max.Z);

    /// <summary>Eight corners: the bottom four counter-clockwise from Min, then the top four.</summary>
    public Point3d[] GetCorners()
    {
      if (!IsValid) return null;
      return new[]
      {
        new Point3d(m_min.X, m_min.Y, m_min.Z), new Point3d(m_max.X, m_min.Y, m_min.Z),
        new Point3d(m_max.X, m_max.Y, m_min.Z), new Point3d(m_min.X, m_max.Y, m_min.Z),
        new Point3d(m_min.X, m_min.Y, m_max.Z), new Point3d(m_max.X, m_min.Y, m_max.Z),
        new Point3d(m_max.X, m_max.Y, m_max.Z), new Point3d(m_min.X, m_max.Y, m_max.Z),
      };
    }

    /// <summary>Twelve edges: the bottom four, the top four, then the four verticals.</summary>
    public Line[] GetEdges()
    {
      var c = GetCorners();
      if (c == null) return null;
      return new[]
      {
        new Line(c[0], c[1]), new Line(c[1], c[2]), new Line(c[2], c[3]), new Line(c[3], c[0]),
        new Line(c[4], c[5]), new Line(c[5], c[6]), new Line(c[6], c[7]), new Line(c[7], c[4]),
        new Line(c[0], c[4]), new Line(c[1], c[5]), new Line(c[2], c[6]), new Line(c[3], c[7]),
      };
    }

    /// <summary>Number of axes along which the box is no thicker than the tolerance (4 if invalid).</summary>
    public int IsDegenerate(double tolerance)
    {
      if (!IsValid) return 4;
      if (!(tolerance >= 0.0)) tolerance = RhinoMath.SqrtEpsilon * Math.Max(Math.Abs(m_min.X), Math.Max(Math.Abs(m_min.Y), Math.Max(Math.Abs(m_min.Z), Math.Max(Math.Abs(m_max.X), Math.Max(Math.Abs(m_max.Y), Math.Abs(m_max.Z))))));
      var d = Diagonal;
      int count = 0;
      if (d.X <= tolerance) count++;
      if (d.Y <= tolerance) count++;
      if (d.Z <= tolerance) count++;
      return count;
    }

    public bool MakeValid()
    {
      if (!m_min.IsValid || !m_max.IsValid) return false;
      var a = m_min;
      var b = m_max;
      m_min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
      m_max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
      return true;
    }

    public void Inflate(double amount) => Inflate(amount, amount, amount);

    public void Inflate(double xAmount, double yAmount, double zAmount)
    {
      if (!IsValid) return;
      m_min = new Point3d(m_min.X - xAmount, m_min.Y - yAmount, m_min.Z - zAmount);
      m_max = new Point3d(m_max.X + xAmount, m_max.Y + yAmount, m_max.Z + zAmount);
    }

    public bool Contains(Point3d point) => Contains(point, false);

    public bool Contains(Point3d point, bool strict)
    {
      if (!IsValid || !point.IsValid) return false;
      if (strict)
        return point.X > m_min.X && point.X < m_max.X && point.Y > m_min.Y && point.Y < m_max.Y && point.Z > m_min.Z && point.Z < m_max.Z;
      return point.X >= m_min.X && point.X <= m_max.X && point.Y >= m_min.Y && point.Y <= m_max.Y && point.Z >= m_min.Z && point.Z <= m_max.Z;
    }

    public bool Contains(BoundingBox box) => Contains(box, false);
    public bool Contains(BoundingBox box, bool strict) => box.IsValid && Contains(box.m_min, strict) && Contains(box.m_max, strict);

    public Point3d ClosestPoint(Point3d point) => ClosestPoint(point, true);

    /// <summary>Closest point in the box; with includeInterior false, a point inside goes to the nearest face.</summary>
    public Point3d ClosestPoint(Point3d point, bool includeInterior)
    {
      var p = new Point3d(Clamp(point.X, m_min.X, m_max.X), Clamp(point.Y, m_min.Y, m_max.Y), Clamp(point.Z, m_min.Z, m_max.Z));
      if (includeInterior || !Contains(point, true)) return p;
      double best = double.MaxValue;
      int axis = 0;
      bool toMin = true;
      for (int i = 0; i < 3; i++)
      {
        double dmin = point[i] - m_min[i], dmax = m_max[i] - point[i];
        if (dmin < best) { best = dmin; axis = i; toMin = true; }
        if (dmax < best) { best = dmax; axis = i; toMin = false; }
      }
      p[axis] = toMin ? m_min[axis] : m_max[axis];
      return p;
    }

    public Point3d FurthestPoint(Point3d point)
    {
      double x = Math.Abs(point.X - m_min.X) > Math.Abs(point.X - m_max.X) ? m_min.X : m_max.X;
      double y = Math.Abs(point.Y - m_min.Y) > Math.Abs(point.Y - m_max.Y) ? m_min.Y : m_max.Y;
      double z = Math.Abs(point.Z - m_min.Z) > Math.Abs(point.Z - m_max.Z) ? m_min.Z : m_max.Z;
      return new Point3d(x, y, z);
    }

    static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;

    public bool Transform(Transform xform)
    {
      if (!IsValid) return false;
      this = new BoundingBox(GetCorners(), xform);
      return IsValid;
    }

    public Brep ToBrep() => Brep.CreateFromBox(this);

    public void Union(BoundingBox other) => this = Union(this, other);
    public void Union(Point3d point) => this = Union(this, point);

    public static BoundingBox Union(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid) return b.IsValid ? b : a;
      if (!b.IsValid) return a;
      return new BoundingBox(
        Math.Min(a.m_min.X, b.m_min.X), Math.Min(a.m_min.Y, b.m_min.Y), Math.Min(a.m_min.Z, b.m_min.Z),
        Math.Max(a.m_max.X, b.m_max.X), Math.Max(a.m_max.Y, b.m_max.Y), Math.Max(a.m_max.Z, b.m_max.Z));
    }

    public static BoundingBox Union(BoundingBox box, Point3d point)
    {
      if (!point.IsValid) return box;
      if (!box.IsValid) return new BoundingBox(point, point);
      return new BoundingBox(
        Math.Min(box.m_min.X, point.X), Math.Min(box.m_min.Y, point.Y), Math.Min(box.m_min.Z, point.Z),
        Math.Max(box.m_max.X, point.X), Math.Max(box.m_max.Y, point.Y), Math.Max(box.m_max.Z, point.Z));
    }

    /// <summary>The overlap of two boxes; an invalid box when they do not overlap.</summary>
    public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid || !b.IsValid) return Empty;
      var box = new BoundingBox(
        Math.Max(a.m_min.X, b.m_min.X), Math.Max(a.m_min.Y, b.m_min.Y), Math.Max(a.m_min.Z, b.m_min.Z),
        Math.Min(a.m_max.X, b.m_max.X), Math.Min(a.m_max.Y, b.m_max.Y), Math.Min(a.m_max.Z, b.m_max.Z));
      return box.IsValid ? box : Empty;
    }

    public static bool operator ==(BoundingBox a, BoundingBox b) => a.m_min == b.m_min && a.m_max == b.m_max;
    public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);
    public bool Equals(BoundingBox other) => this == other;
    public override bool Equals(object obj) => obj is BoundingBox b && this == b;
    public override int GetHashCode() => m_min.GetHashCode() ^ m_max.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} - {1}", m_min, m_max);
  }
}
