// Stand-in for the host SDK: Rhino.Geometry.Point3f (a point in 3D, single precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point3f : IEquatable<Point3f>
  {
    float m_x, m_y, m_z;

    public Point3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

    public static Point3f Origin => new Point3f(0, 0, 0);
    public static Point3f Unset => new Point3f(RhinoMath.UnsetSingle, RhinoMath.UnsetSingle, RhinoMath.UnsetSingle);

    public float X { get => m_x; set => m_x = value; }
    public float Y { get => m_y; set => m_y = value; }
    public float Z { get => m_z; set => m_z = value; }

    public bool IsValid => RhinoMath.IsValidSingle(m_x) && RhinoMath.IsValidSingle(m_y) && RhinoMath.IsValidSingle(m_z);

    public double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);

    public void Transform(Transform xform)
    {
      Point3d p = this;
      p.Transform(xform);
      this = (Point3f)p;
    }

    public static Point3f operator +(Point3f point, Vector3f vector) => new Point3f(point.m_x + vector.X, point.m_y + vector.Y, point.m_z + vector.Z);
    public static Vector3f operator -(Point3f a, Point3f b) => new Vector3f(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static bool operator ==(Point3f a, Point3f b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Point3f a, Point3f b) => !(a == b);

    public bool Equals(Point3f other) => this == other;
    public override bool Equals(object obj) => obj is Point3f p && this == p;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", m_x, m_y, m_z);
  }
}
