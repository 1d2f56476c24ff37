// Stand-in for the host SDK: Rhino.Geometry.Quaternion (a + bi + cj + dk, used for rotations).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Quaternion : IEquatable<Quaternion>
  {
    double m_a, m_b, m_c, m_d;

    public Quaternion(double a, double b, double c, double d)
    {
      m_a = a; m_b = b; m_c = c; m_d = d;
    }

    public static Quaternion Zero => new Quaternion(0, 0, 0, 0);
    public static Quaternion Identity => new Quaternion(1, 0, 0, 0);
    public static Quaternion I => new Quaternion(0, 1, 0, 0);
    public static Quaternion J => new Quaternion(0, 0, 1, 0);
    public static Quaternion K => new Quaternion(0, 0, 0, 1);

    public double A { get => m_a; set => m_a = value; }
    public double B { get => m_b; set => m_b = value; }
    public double C { get => m_c; set => m_c = value; }
    public double D { get => m_d; set => m_d = value; }

    public bool IsValid => RhinoMath.IsValidDouble(m_a) && RhinoMath.IsValidDouble(m_b) && RhinoMath.IsValidDouble(m_c) && RhinoMath.IsValidDouble(m_d);
    public bool IsZero => m_a == 0 && m_b == 0 && m_c == 0 && m_d == 0;
    public bool IsScalar => m_b == 0 && m_c == 0 && m_d == 0;
    public bool IsVector => m_a == 0;
    double LengthSquared => m_a * m_a + m_b * m_b + m_c * m_c + m_d * m_d;
    public double Length => Math.Sqrt(LengthSquared);
    public Quaternion Conjugate => new Quaternion(m_a, -m_b, -m_c, -m_d);

    public Quaternion Inverse
    {
      get
      {
        double l2 = LengthSquared;
        return l2 > 0 ? new Quaternion(m_a / l2, -m_b / l2, -m_c / l2, -m_d / l2) : Zero;
      }
    }

    public bool Invert()
    {
      if (!(LengthSquared > 0)) return false;
      this = Inverse;
      return true;
    }

    public bool Unitize()
    {
      double l = Length;
      if (!(l > 0) || !IsValid) return false;
      m_a /= l; m_b /= l; m_c /= l; m_d /= l;
      return true;
    }

    /// <summary>Rotation by angle (radians) about an axis.</summary>
    public static Quaternion Rotation(double angle, Vector3d axisOfRotation)
    {
      if (!axisOfRotation.Unitize()) return Identity;
      double s = Math.Sin(0.5 * angle);
      return new Quaternion(Math.Cos(0.5 * angle), s * axisOfRotation.X, s * axisOfRotation.Y, s * axisOfRotation.Z);
    }

    /// <summary>Rotation that turns the axes of plane0 into the axes of plane1 (origins ignored).</summary>
    public static Quaternion Rotation(Plane plane0, Plane plane1)
    {
      var rotation = Transform.ChangeBasis(plane1.XAxis, plane1.YAxis, plane1.ZAxis, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis)
                   * Transform.ChangeBasis(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, plane0.XAxis, plane0.YAxis, plane0.ZAxis);
      return rotation.GetQuaternion(out var q) ? q : Identity;
    }

    /// <summary>Angle (radians) and unit axis of the rotation; false for the zero quaternion.</summary>
    public bool GetRotation(out double angle, out Vector3d axis)
    {
      angle = 0.0;
      axis = Vector3d.ZAxis;
      var q = this;
      if (!q.Unitize()) return false;
      double s = Math.Sqrt(q.m_b * q.m_b + q.m_c * q.m_c + q.m_d * q.m_d);
      if (s <= RhinoMath.ZeroTolerance) return true;
      angle = 2.0 * Math.Atan2(s, q.m_a);
      axis = new Vector3d(q.m_b / s, q.m_c / s, q.m_d / s);
      return true;
    }

    /// <summary>The world XY plane rotated by this quaternion.</summary>
    public bool GetRotation(out Plane plane)
    {
      plane = Plane.WorldXY;
      var q = this;
      if (!q.Unitize()) return false;
      plane.XAxis = q.Rotate(Vector3d.XAxis);
      plane.YAxis = q.Rotate(Vector3d.YAxis);
      plane.ZAxis = q.Rotate(Vector3d.ZAxis);
      return true;
    }

    /// <summary>Rotates the vector by q v q^-1.</summary>
    public Vector3d Rotate(Vector3d v)
    {
      var p = this * new Quaternion(0, v.X, v.Y, v.Z) * Inverse;
      return new Vector3d(p.m_b, p.m_c, p.m_d);
    }

    public static Quaternion Product(Quaternion p, Quaternion q) => p * q;
    public static double Distance(Quaternion p, Quaternion q) => (p - q).Length;

    /// <summary>Blends each coefficient linearly.</summary>
    public static Quaternion Lerp(Quaternion a, Quaternion b, double t) => a + t * (b - a);

    /// <summary>Spherical interpolation between the unitized quaternions.</summary>
    public static Quaternion Slerp(Quaternion a, Quaternion b, double t)
    {
      a.Unitize();
      b.Unitize();
      double dot = a.m_a * b.m_a + a.m_b * b.m_b + a.m_c * b.m_c + a.m_d * b.m_d;
      dot = Math.Max(-1.0, Math.Min(1.0, dot));
      double theta = Math.Acos(dot);
      double s = Math.Sin(theta);
      if (s < 1e-12) return Lerp(a, b, t);
      return (Math.Sin((1.0 - t) * theta) / s) * a + (Math.Sin(t * theta) / s) * b;
    }

    /// <summary>Turns a towards b by at most maxRadians of rotation.</summary>
    public static Quaternion RotateTowards(Quaternion a, Quaternion b, double maxRadians)
    {
      a.Unitize();
      b.Unitize();
      double dot = Math.Abs(a.m_a * b.m_a + a.m_b * b.m_b + a.m_c * b.m_c + a.m_d * b.m_d);
      double angle = 2.0 * Math.Acos(Math.Min(1.0, dot));
      if (angle <= maxRadians || angle <= RhinoMath.ZeroTolerance) return b;
      return Slerp(a, b, maxRadians / angle);
    }

    public static Quaternion operator +(Quaternion p, Quaternion q) => new Quaternion(p.m_a + q.m_a, p.m_b + q.m_b, p.m_c + q.m_c, p.m_d + q.m_d);
    public static Quaternion operator -(Quaternion p, Quaternion q) => new Quaternion(p.m_a - q.m_a, p.m_b - q.m_b, p.m_c - q.m_c, p.m_d - q.m_d);
    public static Quaternion operator *(double t, Quaternion q) => new Quaternion(t * q.m_a, t * q.m_b, t * q.m_c, t * q.m_d);
    public static Quaternion operator *(Quaternion q, double t) => t * q;

    public static Quaternion operator *(Quaternion p, Quaternion q) => new Quaternion(
      p.m_a * q.m_a - p.m_b * q.m_b - p.m_c * q.m_c - p.m_d * q.m_d,
      p.m_a * q.m_b + p.m_b * q.m_a + p.m_c * q.m_d - p.m_d * q.m_c,
      p.m_a * q.m_c - p.m_b * q.m_d + p.m_c * q.m_a + p.m_d * q.m_b,
      p.m_a * q.m_d + p.m_b * q.m_c - p.m_c * q.m_b + p.m_d * q.m_a);

    public static bool operator ==(Quaternion p, Quaternion q) => p.m_a == q.m_a && p.m_b == q.m_b && p.m_c == q.m_c && p.m_d == q.m_d;
    public static bool operator !=(Quaternion p, Quaternion q) => !(p == q);
    public bool Equals(Quaternion other) => this == other;
    public override bool Equals(object obj) => obj is Quaternion q && this == q;
    public override int GetHashCode() => m_a.GetHashCode() ^ m_b.GetHashCode() ^ m_c.GetHashCode() ^ m_d.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", m_a, m_b, m_c, m_d);
  }
}
