// Stand-in for the older node editor's SDK: a data item holding a piece of text.
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public class GH_String : GH_Goo<string>
  {
    public GH_String() { }
    public GH_String(string internal_data) : base(internal_data) { }

    public override bool IsValid => m_value is object;
    public override string TypeName => "Text";
    public override string TypeDescription => "a piece of text";
    public override IGH_Goo Duplicate() => new GH_String(m_value);
    public override string ToString() => m_value ?? string.Empty;

    public override bool Write(GH_IWriter writer)
    {
      writer.SetString("String", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetString("String");
      return true;
    }

    public override bool CastFrom(object source)
    {
      if (source is null)
        return false;
      m_value = GH_Convert.ToString(source);
      return true;
    }
  }
}
