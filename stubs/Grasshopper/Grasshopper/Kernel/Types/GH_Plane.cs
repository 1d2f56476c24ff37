// Stand-in for the older node editor's SDK: a data item holding a plane.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Plane : GH_Goo<Plane>
  {
    public GH_Plane() { }
    public GH_Plane(Plane internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Plane";
    public override string TypeDescription => "a plane";
    public override IGH_Goo Duplicate() => new GH_Plane(m_value);
    /// <summary>
    /// Uses Plane.ToString, unlike Grasshopper, which shows origin and normal, as O(0,0,0)
    /// Z(0,0,1).
    /// </summary>
    public override string ToString() => m_value.ToString();

    public override bool Write(GH_IWriter writer)
    {
      Plane p = m_value;
      SetDoubles(writer, "Plane", p.OriginX, p.OriginY, p.OriginZ, p.XAxis.X, p.XAxis.Y, p.XAxis.Z, p.YAxis.X, p.YAxis.Y, p.YAxis.Z);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Plane", 9);
      m_value = new Plane(new Point3d(c[0], c[1], c[2]), new Vector3d(c[3], c[4], c[5]), new Vector3d(c[6], c[7], c[8]));
      return true;
    }

    public override bool CastFrom(object source)
    {
      if (!(GH_Convert.Unwrap(source) is Plane value))
        return false;
      m_value = value;
      return true;
    }
  }
}
