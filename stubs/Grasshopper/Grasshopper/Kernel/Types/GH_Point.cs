// Stand-in for the older node editor's SDK: a data item holding a point.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Point : GH_GeometricGoo<Point3d>
  {
    public GH_Point() { }
    public GH_Point(Point3d internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Point";
    public override string TypeDescription => "a 3D point";
    /// <summary>
    /// Uses Point3d.ToString, unlike Grasshopper, which shows a point in braces, as {1, 2, 3}.
    /// </summary>
    public override string ToString() => m_value.ToString();
    public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(m_value);

    public override IGH_GeometricGoo Transform(Transform xform)
    {
      m_value.Transform(xform);
      return this;
    }

    public override bool Write(GH_IWriter writer)
    {
      SetDoubles(writer, "Coordinates", m_value.X, m_value.Y, m_value.Z);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Coordinates", 3);
      m_value = new Point3d(c[0], c[1], c[2]);
      return true;
    }

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Point3d point: m_value = point; return true;
        case Point point: m_value = point.Location; return true;
        default: return false;
      }
    }
  }
}
