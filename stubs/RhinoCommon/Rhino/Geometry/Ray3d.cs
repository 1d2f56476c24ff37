// Stand-in for the host SDK: Rhino.Geometry.Ray3d (a start point and a direction).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Ray3d : IEquatable<Ray3d>
  {
    readonly Point3d m_position;
    readonly Vector3d m_direction;

    public Ray3d(Point3d position, Vector3d direction)
    {
      m_position = position;
      m_direction = direction;
    }

    public Point3d Position => m_position;
    public Vector3d Direction => m_direction;
    public bool IsValid => m_position.IsValid && m_direction.IsValid && !m_direction.IsZero;

    public Point3d PointAt(double t) => m_position + t * m_direction;

    public static bool operator ==(Ray3d a, Ray3d b) => a.m_position == b.m_position && a.m_direction == b.m_direction;
    public static bool operator !=(Ray3d a, Ray3d b) => !(a == b);
    public bool Equals(Ray3d other) => this == other;
    public override bool Equals(object obj) => obj is Ray3d r && this == r;
    public override int GetHashCode() => m_position.GetHashCode() ^ m_direction.GetHashCode();
  }
}
