// Stand-in for the host SDK: Rhino.Geometry.Point2d (a point in 2D, double precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point2d : IEquatable<Point2d>, IComparable<Point2d>, IComparable
  {
    double m_x, m_y;

    public Point2d(double x, double y) { m_x = x; m_y = y; }
    public Point2d(Point3d point) : this(point.X, point.Y) { }
    public Point2d(Vector2d vector) : this(vector.X, vector.Y) { }

    public static Point2d Origin => new Point2d(0, 0);
    public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }

    public double this[int index]
    {
      get { switch (index) { case 0: return m_x; case 1: return m_y; } throw new IndexOutOfRangeException(); }
      set { switch (index) { case 0: m_x = value; break; case 1: m_y = value; break; default: throw new IndexOutOfRangeException(); } }
    }

    public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y);

    public double DistanceTo(Point2d other)
    {
      double dx = other.m_x - m_x, dy = other.m_y - m_y;
      return Math.Sqrt(dx * dx + dy * dy);
    }

    public void Transform(Transform xform)
    {
      double w = xform.M30 * m_x + xform.M31 * m_y + xform.M33;
      if (w != 0.0) w = 1.0 / w;
      double x = w * (xform.M00 * m_x + xform.M01 * m_y + xform.M03);
      double y = w * (xform.M10 * m_x + xform.M11 * m_y + xform.M13);
      m_x = x; m_y = y;
    }

    public bool EpsilonEquals(Point2d other, double epsilon)
      => RhinoMath.EpsilonEquals(m_x, other.m_x, epsilon) && RhinoMath.EpsilonEquals(m_y, other.m_y, epsilon);

    public static Point2d operator +(Point2d point, Vector2d vector) => new Point2d(point.m_x + vector.X, point.m_y + vector.Y);
    public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.m_x + b.m_x, a.m_y + b.m_y);
    public static Point2d operator -(Point2d point, Vector2d vector) => new Point2d(point.m_x - vector.X, point.m_y - vector.Y);
    public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.m_x - b.m_x, a.m_y - b.m_y);
    public static Point2d operator -(Point2d point) => new Point2d(-point.m_x, -point.m_y);
    public static Point2d operator *(Point2d point, double t) => new Point2d(point.m_x * t, point.m_y * t);
    public static Point2d operator *(double t, Point2d point) => new Point2d(point.m_x * t, point.m_y * t);
    public static Point2d operator /(Point2d point, double t) => new Point2d(point.m_x / t, point.m_y / t);
    public static bool operator ==(Point2d a, Point2d b) => a.m_x == b.m_x && a.m_y == b.m_y;
    public static bool operator !=(Point2d a, Point2d b) => !(a == b);
    public static bool operator <(Point2d a, Point2d b) => a.CompareTo(b) < 0;
    public static bool operator >(Point2d a, Point2d b) => a.CompareTo(b) > 0;
    public static bool operator <=(Point2d a, Point2d b) => a.CompareTo(b) <= 0;
    public static bool operator >=(Point2d a, Point2d b) => a.CompareTo(b) >= 0;

    public int CompareTo(Point2d other)
    {
      if (m_x < other.m_x) return -1; if (m_x > other.m_x) return 1;
      if (m_y < other.m_y) return -1; if (m_y > other.m_y) return 1;
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Point2d p ? CompareTo(p) : throw new ArgumentException("Input must be of type Point2d", nameof(obj));

    public bool Equals(Point2d other) => this == other;
    public override bool Equals(object obj) => obj is Point2d p && this == p;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", m_x, m_y);
  }
}
