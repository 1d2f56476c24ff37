// Stand-in for the older node editor's SDK: a data item holding a one-dimensional domain.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Interval : GH_Goo<Interval>
  {
    public GH_Interval() { }
    public GH_Interval(Interval internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Domain";
    public override string TypeDescription => "a one-dimensional domain";
    public override IGH_Goo Duplicate() => new GH_Interval(m_value);
    public override string ToString() => m_value.ToString();

    public override bool CastFrom(object source)
    {
      return GH_Convert.ToInterval(source, ref m_value, GH_Conversion.Both);
    }
  }
}
