// Stand-in for the older node editor's SDK: a data item holding a two-dimensional domain.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Interval2D : GH_Goo<UVInterval>
  {
    public GH_Interval2D() { }
    public GH_Interval2D(UVInterval internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Domain²";
    public override string TypeDescription => "a two-dimensional domain";
    public override IGH_Goo Duplicate() => new GH_Interval2D(m_value);
    public override string ToString() => m_value.ToString();

    public override bool CastFrom(object source)
    {
      if (!(GH_Convert.Unwrap(source) is UVInterval value))
        return false;
      m_value = value;
      return true;
    }
  }
}
