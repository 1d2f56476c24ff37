// Stand-in for the host SDK: Rhino.Geometry.Cylinder (a base circle swept along its normal).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Cylinder
  {
    Plane m_basePlane;
    double m_radius, m_height1, m_height2;

    public Cylinder(Circle baseCircle)
    {
      m_basePlane = baseCircle.Plane;
      m_radius = baseCircle.Radius;
      m_height1 = m_height2 = 0.0;
    }

    public Cylinder(Circle baseCircle, double height) : this(baseCircle)
    {
      m_height2 = height;
    }

    public static Cylinder Unset => new Cylinder(Circle.Unset);

    public Plane BasePlane { get => m_basePlane; set => m_basePlane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public double TotalHeight => m_height2 - m_height1;
    public bool IsFinite => m_height1 != m_height2;
    public Vector3d Axis => m_basePlane.ZAxis;
    public Point3d Center => m_basePlane.Origin;
    public bool IsValid => m_basePlane.IsValid && m_radius > 0.0 && RhinoMath.IsValidDouble(m_radius);

    public RevSurface ToRevSurface()
    {
      if (!IsValid || !IsFinite) return null;
      var profile = new Line(m_basePlane.PointAt(m_radius, 0.0, m_height1), m_basePlane.PointAt(m_radius, 0.0, m_height2));
      var axis = new Line(m_basePlane.PointAt(0.0, 0.0, m_height1), m_basePlane.PointAt(0.0, 0.0, m_height2));
      return RevSurface.Create(new LineCurve(profile), axis);
    }

    public Brep ToBrep(bool capBottom, bool capTop)
    {
      var rev = ToRevSurface();
      return rev == null ? null : Brep.CreateFromRevSurface(rev, capBottom, capTop);
    }
  }
}
