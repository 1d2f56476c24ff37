// Stand-in for the older node editor's SDK: a data item holding a vector.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Vector : GH_Goo<Vector3d>
  {
    public GH_Vector() { }
    public GH_Vector(Vector3d internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Vector";
    public override string TypeDescription => "a vector";
    public override IGH_Goo Duplicate() => new GH_Vector(m_value);
    public override string ToString() => m_value.ToString();

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Vector3d v: m_value = v; return true;
        case Point3d p: m_value = new Vector3d(p); return true;
        default: return false;
      }
    }
  }
}
