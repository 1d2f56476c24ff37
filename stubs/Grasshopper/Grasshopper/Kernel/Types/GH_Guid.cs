// Stand-in for the older node editor's SDK: a globally unique identifier (e.g. of a host object) as data.
using System;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public class GH_Guid : GH_Goo<Guid>
  {
    public GH_Guid() { }
    public GH_Guid(Guid internal_data) : base(internal_data) { }

    public override bool IsValid => m_value != Guid.Empty;
    public override string TypeName => "Guid";
    public override string TypeDescription => "a globally unique identifier";
    public override IGH_Goo Duplicate() => new GH_Guid(m_value);
    public override string ToString() => m_value.ToString();

    public override bool Write(GH_IWriter writer)
    {
      writer.SetGuid("Guid", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetGuid("Guid");
      return true;
    }

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Guid value: m_value = value; return true;
        case string text when Guid.TryParse(text, out var parsed): m_value = parsed; return true;
        default: return false;
      }
    }
  }
}
