// Stand-in for the host SDK: Rhino.Geometry.Point4d (a homogeneous point, for rational control points).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point4d : IEquatable<Point4d>
  {
    double m_x, m_y, m_z, m_w;

    public Point4d(double x, double y, double z, double w) { m_x = x; m_y = y; m_z = z; m_w = w; }

    public static Point4d Unset => new Point4d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }
    public double W { get => m_w; set => m_w = value; }

    public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z) && RhinoMath.IsValidDouble(m_w);

    public static Point4d operator +(Point4d a, Point4d b) => new Point4d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z, a.m_w + b.m_w);
    public static Point4d operator -(Point4d a, Point4d b) => new Point4d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z, a.m_w - b.m_w);
    public static Point4d operator *(Point4d a, double t) => new Point4d(a.m_x * t, a.m_y * t, a.m_z * t, a.m_w * t);
    public static bool operator ==(Point4d a, Point4d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z && a.m_w == b.m_w;
    public static bool operator !=(Point4d a, Point4d b) => !(a == b);

    public bool Equals(Point4d other) => this == other;
    public override bool Equals(object obj) => obj is Point4d p && this == p;
    public override int GetHashCode() => m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode() ^ m_w.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", m_x, m_y, m_z, m_w);
  }
}
