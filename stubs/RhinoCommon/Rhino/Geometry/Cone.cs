// Stand-in for the host SDK: Rhino.Geometry.Cone (apex at the plane origin, axis along the plane normal).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Cone
  {
    Plane m_plane;
    double m_height, m_radius;

    public Cone(Plane plane, double height, double radius)
    {
      m_plane = plane;
      m_height = height;
      m_radius = radius;
    }

    public static Cone Unset => new Cone(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Height { get => m_height; set => m_height = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public Point3d BasePoint => m_plane.Origin + m_height * m_plane.ZAxis;
    public Vector3d Axis => m_plane.ZAxis;
    public bool IsValid => m_plane.IsValid && RhinoMath.IsValidDouble(m_height) && m_height != 0.0 && RhinoMath.IsValidDouble(m_radius) && m_radius != 0.0;

    public RevSurface ToRevSurface()
    {
      if (!IsValid) return null;
      var profile = new Line(m_plane.Origin, m_plane.PointAt(m_radius, 0.0, m_height));
      return RevSurface.Create(new LineCurve(profile), new Line(m_plane.Origin, BasePoint));
    }

    public Brep ToBrep(bool capBottom)
    {
      var rev = ToRevSurface();
      return rev == null ? null : Brep.CreateFromRevSurface(rev, false, capBottom);
    }
  }
}
