// Stand-in for the host SDK: Rhino.Geometry.Vector2d (a vector in 2D, double precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Vector2d : IEquatable<Vector2d>, IComparable<Vector2d>, IComparable
  {
    double m_x, m_y;

    public Vector2d(double x, double y) { m_x = x; m_y = y; }

    public static Vector2d Zero => new Vector2d(0, 0);
    public static Vector2d Unset => new Vector2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }

    public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y);
    public double Length => Math.Sqrt(m_x * m_x + m_y * m_y);
    public double SquareLength => m_x * m_x + m_y * m_y;

    public bool IsTiny() => IsTiny(RhinoMath.ZeroTolerance);
    public bool IsTiny(double tolerance) => Math.Abs(m_x) <= tolerance && Math.Abs(m_y) <= tolerance;

    public bool Unitize()
    {
      double d = Length;
      if (!(d > 0.0) || !IsValid) return false;
      m_x /= d; m_y /= d;
      return true;
    }

    public bool Rotate(double angleRadians)
    {
      if (!RhinoMath.IsValidDouble(angleRadians)) return false;
      double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
      double x = c * m_x - s * m_y, y = s * m_x + c * m_y;
      m_x = x; m_y = y;
      return true;
    }

    public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.m_x + b.m_x, a.m_y + b.m_y);
    public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.m_x - b.m_x, a.m_y - b.m_y);
    public static Vector2d operator -(Vector2d v) => new Vector2d(-v.m_x, -v.m_y);
    public static double operator *(Vector2d a, Vector2d b) => a.m_x * b.m_x + a.m_y * b.m_y;
    public static Vector2d operator *(Vector2d v, double t) => new Vector2d(v.m_x * t, v.m_y * t);
    public static Vector2d operator *(double t, Vector2d v) => new Vector2d(v.m_x * t, v.m_y * t);
    public static Vector2d operator /(Vector2d v, double t) => new Vector2d(v.m_x / t, v.m_y / t);
    public static bool operator ==(Vector2d a, Vector2d b) => a.m_x == b.m_x && a.m_y == b.m_y;
    public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

    public int CompareTo(Vector2d other)
    {
      if (m_x < other.m_x) return -1; if (m_x > other.m_x) return 1;
      if (m_y < other.m_y) return -1; if (m_y > other.m_y) return 1;
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Vector2d v ? CompareTo(v) : throw new ArgumentException("Input must be of type Vector2d", nameof(obj));

    public bool Equals(Vector2d other) => this == other;
    public override bool Equals(object obj) => obj is Vector2d v && this == v;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", m_x, m_y);
  }
}
