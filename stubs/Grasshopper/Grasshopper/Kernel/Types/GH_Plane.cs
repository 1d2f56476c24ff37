// Stand-in for the older node editor's SDK: a data item holding a plane.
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
    public override string ToString() => m_value.ToString();

    public override bool CastFrom(object source)
    {
      if (!(GH_Convert.Unwrap(source) is Plane value))
        return false;
      m_value = value;
      return true;
    }
  }
}
