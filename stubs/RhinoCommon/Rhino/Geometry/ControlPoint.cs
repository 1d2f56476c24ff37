// Stand-in for the host SDK: Rhino.Geometry.ControlPoint (a weighted NURBS control point).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct ControlPoint : IEquatable<ControlPoint>
  {
    Point3d m_location;
    double m_weight;

    public ControlPoint(Point3d pt) : this(pt, 1.0) { }

    public ControlPoint(Point3d euclideanPt, double weight)
    {
      m_location = euclideanPt;
      m_weight = weight;
    }

    public Point3d Location { get => m_location; set => m_location = value; }
    public double Weight { get => m_weight; set => m_weight = value; }
    public double X { get => m_location.X; set => m_location.X = value; }
    public double Y { get => m_location.Y; set => m_location.Y = value; }
    public double Z { get => m_location.Z; set => m_location.Z = value; }

    public static bool operator ==(ControlPoint a, ControlPoint b) => a.m_location == b.m_location && a.m_weight == b.m_weight;
    public static bool operator !=(ControlPoint a, ControlPoint b) => !(a == b);
    public bool Equals(ControlPoint other) => this == other;
    public override bool Equals(object obj) => obj is ControlPoint c && this == c;
    public override int GetHashCode() => m_location.GetHashCode() ^ m_weight.GetHashCode();
  }
}
