// Stand-in for the older node editor's SDK: a data item holding a box.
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
