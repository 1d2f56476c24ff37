// Stand-in for the older node editor's SDK: a data item holding an integer.
using System.Globalization;
using GH_IO.Serialization;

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

    public override bool Write(GH_IWriter writer)
    {
      writer.SetInt32("Integer", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetInt32("Integer");
      return true;
    }

    public override bool CastFrom(object source)
    {
      if (!GH_Convert.ToInt32(source, out int value, GH_Conversion.Both))
        return false;
      m_value = value;
      return true;
    }
  }
}
