// Stand-in for the older node editor's SDK: a data item holding an integer.
using System.Globalization;

namespace Grasshopper.Kernel.Types
{
  public class GH_Integer : GH_Goo<int>
  {
    public GH_Integer() { }
    public GH_Integer(int internal_data) : base(internal_data) { }

    public override bool IsValid => true;
    public override string TypeName => "Integer";
    public override string TypeDescription => "an integer";
    public override IGH_Goo Duplicate() => new GH_Integer(m_value);
    public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

    public override bool CastFrom(object source)
    {
      if (!GH_Convert.ToInt32(source, out int value, GH_Conversion.Both))
        return false;
      m_value = value;
      return true;
    }
  }
}
