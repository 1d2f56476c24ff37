// Stand-in for the host SDK: Rhino.Geometry.Vector3d (a vector in 3D, double precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Vector3d : IEquatable<Vector3d>, IComparable<Vector3d>, IComparable
  {
    internal const double DefaultAngleTolerance = Math.PI / 180.0;
    double m_x, m_y, m_z;

    public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
    public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
    public Vector3d(Vector3f vector) : this(vector.X, vector.Y, vector.Z) { }

    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }

    public double this[int index]
    {
      get
      {
        switch (index) { case 0: return m_x; case 1: return m_y; case 2: return m_z; }
        throw new IndexOutOfRangeException();
      }
      set
      {
        switch (index) { case 0: m_x = value; break; case 1: m_y = value; break; case 2: m_z = value; break; default: throw new IndexOutOfRangeException(); }
      }
    }

    public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z);
    public double Length => Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
    public double SquareLength => m_x * m_x + m_y * m_y + m_z * m_z;
    public bool IsZero => m_x == 0.0 && m_y == 0.0 && m_z == 0.0;
    public bool IsUnitVector => IsValid && Math.Abs(Length - 1.0) <= RhinoMath.SqrtEpsilon;

    public bool IsTiny() => IsTiny(RhinoMath.ZeroTolerance);
    public bool IsTiny(double tolerance) => Math.Abs(m_x) <= tolerance && Math.Abs(m_y) <= tolerance && Math.Abs(m_z) <= tolerance;

    public bool Unitize()
    {
      double d = Length;
      if (!(d > 0.0) || !IsValid) return false;
      m_x /= d; m_y /= d; m_z /= d;
      return true;
    }

    /// <summary>
    /// Unlike RhinoCommon, where a component that is not a valid double stays unchanged and the
    /// call returns false, this stub negates every component and always returns true.
    /// </summary>
    public bool Reverse()
    {
      m_x = -m_x; m_y = -m_y; m_z = -m_z;
      return true;
    }

    public void Transform(Transform transformation)
    {
      double x = transformation.M00 * m_x + transformation.M01 * m_y + transformation.M02 * m_z;
      double y = transformation.M10 * m_x + transformation.M11 * m_y + transformation.M12 * m_z;
      double z = transformation.M20 * m_x + transformation.M21 * m_y + transformation.M22 * m_z;
      m_x = x; m_y = y; m_z = z;
    }

    public bool Rotate(double angleRadians, Vector3d rotationAxis)
    {
      if (!RhinoMath.IsValidDouble(angleRadians) || !rotationAxis.IsValid) return false;
      var xf = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin);
      Transform(xf);
      return true;
    }

    /// <summary>Sets this vector to one perpendicular to <paramref name="other"/>.</summary>
    public bool PerpendicularTo(Vector3d other)
    {
      double ax = Math.Abs(other.m_x), ay = Math.Abs(other.m_y), az = Math.Abs(other.m_z);
      if (ax == 0 && ay == 0 && az == 0) { this = Zero; return false; }
      if (az >= ax && az >= ay) this = new Vector3d(other.m_z, 0, -other.m_x);
      else if (ax >= ay) this = new Vector3d(-other.m_y, other.m_x, 0);
      else this = new Vector3d(0, -other.m_z, other.m_y);
      return true;
    }

    /// <summary>1 if parallel, -1 if anti-parallel, 0 otherwise.</summary>
    public int IsParallelTo(Vector3d other) => IsParallelTo(other, DefaultAngleTolerance);
    public int IsParallelTo(Vector3d other, double angleTolerance)
    {
      double ll = Length * other.Length;
      if (!(ll > 0.0)) return 0;
      double cos = (this * other) / ll;
      double cosTol = Math.Cos(angleTolerance);
      if (cos >= cosTol) return 1;
      if (cos <= -cosTol) return -1;
      return 0;
    }

    public bool IsPerpendicularTo(Vector3d other) => IsPerpendicularTo(other, DefaultAngleTolerance);
    public bool IsPerpendicularTo(Vector3d other, double angleTolerance)
    {
      double ll = Length * other.Length;
      if (!(ll > 0.0)) return false;
      return Math.Abs((this * other) / ll) <= Math.Sin(angleTolerance);
    }

    public static Vector3d CrossProduct(Vector3d a, Vector3d b)
      => new Vector3d(a.m_y * b.m_z - b.m_y * a.m_z, a.m_z * b.m_x - b.m_z * a.m_x, a.m_x * b.m_y - b.m_x * a.m_y);

    /// <summary>Angle between two vectors in [0, pi]; UnsetValue when either is zero.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
      double dot = a * b;
      if (dot > 1.0) dot = 1.0;
      if (dot < -1.0) dot = -1.0;
      return Math.Acos(dot);
    }

    /// <summary>Counter-clockwise angle in [0, 2pi) from a to b, measured in the plane.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
      double ax = a * plane.XAxis, ay = a * plane.YAxis;
      double bx = b * plane.XAxis, by = b * plane.YAxis;
      if ((ax == 0 && ay == 0) || (bx == 0 && by == 0)) return RhinoMath.UnsetValue;
      double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
      if (angle < 0) angle += 2.0 * Math.PI;
      if (angle >= 2.0 * Math.PI) angle -= 2.0 * Math.PI;
      return angle;
    }

    /// <summary>Counter-clockwise angle in [0, 2pi) from a to b, seen along the normal.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Vector3d vNormal)
    {
      if (!vNormal.IsValid || vNormal.IsTiny()) return VectorAngle(a, b);
      return VectorAngle(a, b, new Plane(Point3d.Origin, vNormal));
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static Vector3d operator +(Vector3d v) => v;
    public static Vector3d operator -(Vector3d v) => new Vector3d(-v.m_x, -v.m_y, -v.m_z);
    public static double operator *(Vector3d a, Vector3d b) => a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
    public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.m_x * t, v.m_y * t, v.m_z * t);
    public static Vector3d operator *(double t, Vector3d v) => new Vector3d(v.m_x * t, v.m_y * t, v.m_z * t);
    public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.m_x / t, v.m_y / t, v.m_z / t);

    public static bool operator ==(Vector3d a, Vector3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public static bool operator <(Vector3d a, Vector3d b) => a.CompareTo(b) < 0;
    public static bool operator <=(Vector3d a, Vector3d b) => a.CompareTo(b) <= 0;
    public static bool operator >(Vector3d a, Vector3d b) => a.CompareTo(b) > 0;
    public static bool operator >=(Vector3d a, Vector3d b) => a.CompareTo(b) >= 0;

    public static implicit operator Vector3d(Vector3f vector) => new Vector3d(vector.X, vector.Y, vector.Z);
    public static explicit operator Vector3f(Vector3d vector) => new Vector3f((float)vector.m_x, (float)vector.m_y, (float)vector.m_z);

    public bool EpsilonEquals(Vector3d other, double epsilon) =>
      RhinoMath.EpsilonEquals(m_x, other.m_x, epsilon) && RhinoMath.EpsilonEquals(m_y, other.m_y, epsilon) && RhinoMath.EpsilonEquals(m_z, other.m_z, epsilon);

    public int CompareTo(Vector3d other)
    {
      if (m_x < other.m_x) return -1; if (m_x > other.m_x) return 1;
      if (m_y < other.m_y) return -1; if (m_y > other.m_y) return 1;
      if (m_z < other.m_z) return -1; if (m_z > other.m_z) return 1;
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Vector3d v ? CompareTo(v) : throw new ArgumentException("Input must be of type Vector3d", nameof(obj));

    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", m_x, m_y, m_z);
  }
}
