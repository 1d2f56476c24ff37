// Stand-in for the host SDK: Rhino.Geometry.Vector3f (a vector in 3D, single precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Vector3f : IEquatable<Vector3f>
  {
    float m_x, m_y, m_z;

    public Vector3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

    public static Vector3f Zero => new Vector3f(0, 0, 0);
    public static Vector3f Unset => new Vector3f(RhinoMath.UnsetSingle, RhinoMath.UnsetSingle, RhinoMath.UnsetSingle);

    public float X { get => m_x; set => m_x = value; }
    public float Y { get => m_y; set => m_y = value; }
    public float Z { get => m_z; set => m_z = value; }

    public bool IsValid => RhinoMath.IsValidSingle(m_x) && RhinoMath.IsValidSingle(m_y) && RhinoMath.IsValidSingle(m_z);
    public bool IsZero => m_x == 0 && m_y == 0 && m_z == 0;
    public float Length => (float)Math.Sqrt((double)m_x * m_x + (double)m_y * m_y + (double)m_z * m_z);
    public bool IsUnitVector => IsValid && Math.Abs(Length - 1.0) <= 1.0e-5;

    public bool Unitize()
    {
      Vector3d v = this;
      if (!v.Unitize()) return false;
      this = (Vector3f)v;
      return true;
    }

    public bool Rotate(double angleRadians, Vector3f rotationAxis)
    {
      Vector3d v = this;
      if (!v.Rotate(angleRadians, rotationAxis)) return false;
      this = (Vector3f)v;
      return true;
    }

    public void Transform(Transform transformation)
    {
      Vector3d v = this;
      v.Transform(transformation);
      this = (Vector3f)v;
    }

    public static Vector3f CrossProduct(Vector3f a, Vector3f b)
      => new Vector3f(a.m_y * b.m_z - b.m_y * a.m_z, a.m_z * b.m_x - b.m_z * a.m_x, a.m_x * b.m_y - b.m_x * a.m_y);

    public static Vector3f operator +(Vector3f a, Vector3f b) => new Vector3f(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    public static Vector3f operator -(Vector3f a, Vector3f b) => new Vector3f(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static Vector3f operator -(Vector3f v) => new Vector3f(-v.m_x, -v.m_y, -v.m_z);
    public static float operator *(Vector3f a, Vector3f b) => a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
    public static Vector3f operator *(Vector3f v, float t) => new Vector3f(v.m_x * t, v.m_y * t, v.m_z * t);
    public static Vector3f operator *(float t, Vector3f v) => new Vector3f(v.m_x * t, v.m_y * t, v.m_z * t);
    public static bool operator ==(Vector3f a, Vector3f b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Vector3f a, Vector3f b) => !(a == b);

    public bool Equals(Vector3f other) => this == other;
    public override bool Equals(object obj) => obj is Vector3f v && this == v;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", m_x, m_y, m_z);
  }
}
