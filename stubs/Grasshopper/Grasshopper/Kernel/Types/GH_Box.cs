// Stand-in for the older node editor's SDK: a data item holding a box.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Box : GH_Goo<Box>
  {
    public GH_Box() { }
    public GH_Box(Box internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Box";
    public override string TypeDescription => "an oriented box";
    public override IGH_Goo Duplicate() => new GH_Box(m_value);
    public override string ToString() => "Box";

    public override bool Write(GH_IWriter writer)
    {
      Plane p = m_value.Plane;
      SetDoubles(writer, "Box", p.OriginX, p.OriginY, p.OriginZ, p.XAxis.X, p.XAxis.Y, p.XAxis.Z, p.YAxis.X, p.YAxis.Y, p.YAxis.Z,
        m_value.X.T0, m_value.X.T1, m_value.Y.T0, m_value.Y.T1, m_value.Z.T0, m_value.Z.T1);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Box", 15);
      var plane = new Plane(new Point3d(c[0], c[1], c[2]), new Vector3d(c[3], c[4], c[5]), new Vector3d(c[6], c[7], c[8]));
      m_value = new Box(plane, new Interval(c[9], c[10]), new Interval(c[11], c[12]), new Interval(c[13], c[14]));
      return true;
    }

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Box box: m_value = box; return true;
        case BoundingBox bbox: m_value = new Box(bbox); return true;
        default: return false;
      }
    }
  }
}
