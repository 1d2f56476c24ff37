// Stand-in for the older node editor's SDK: a data item holding a boolean.
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public class GH_Boolean : GH_Goo<bool>
  {
    public GH_Boolean() { }
    public GH_Boolean(bool internal_data) : base(internal_data) { }

    public override bool IsValid => true;
    public override string TypeName => "Boolean";
    public override string TypeDescription => "a boolean";
    public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
    public override string ToString() => m_value ? "True" : "False";

    public override bool Write(GH_IWriter writer)
    {
      writer.SetBoolean("Boolean", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetBoolean("Boolean");
      return true;
    }

    public override bool CastFrom(object source)
    {
      if (!GH_Convert.ToBoolean(source, out bool value, GH_Conversion.Both))
        return false;
      m_value = value;
      return true;
    }
  }
}
