// Stand-in for the host SDK: Rhino.Geometry.Torus (a circle of minor radius turned about the plane normal).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Torus
  {
    Plane m_plane;
    double m_major, m_minor;

    public Torus(Plane basePlane, double majorRadius, double minorRadius)
    {
      m_plane = basePlane;
      m_major = majorRadius;
      m_minor = minorRadius;
    }

    public static Torus Unset => new Torus(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double MajorRadius { get => m_major; set => m_major = value; }
    public double MinorRadius { get => m_minor; set => m_minor = value; }
    public bool IsValid => m_plane.IsValid && m_minor > 0.0 && m_major > m_minor;

    public RevSurface ToRevSurface()
    {
      if (!IsValid) return null;
      var profilePlane = new Plane(m_plane.PointAt(m_major, 0.0), m_plane.XAxis, m_plane.ZAxis);
      var profile = new ArcCurve(new Circle(profilePlane, m_minor));
      return RevSurface.Create(profile, new Line(m_plane.Origin, m_plane.Origin + m_plane.ZAxis));
    }

    public NurbsSurface ToNurbsSurface() => ToRevSurface()?.ToNurbsSurface();

    public Brep ToBrep()
    {
      var rev = ToRevSurface();
      return rev == null ? null : Brep.CreateFromRevSurface(rev, false, false);
    }
  }
}
