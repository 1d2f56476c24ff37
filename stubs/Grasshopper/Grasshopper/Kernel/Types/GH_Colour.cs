// Stand-in for the older node editor's SDK: a data item holding a colour.
using System.Drawing;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public class GH_Colour : GH_Goo<Color>
  {
    public GH_Colour() { }
    public GH_Colour(Color internal_data) : base(internal_data) { }

    public override bool IsValid => true;
    public override string TypeName => "Colour";
    public override string TypeDescription => "a colour";
    public override IGH_Goo Duplicate() => new GH_Colour(m_value);
    public override string ToString() => m_value.ToString();

    public override bool Write(GH_IWriter writer)
    {
      writer.SetDrawingColor("Colour", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetDrawingColor("Colour");
      return true;
    }

    /// <summary>
    /// Only a Color casts here. The SDK also converts text and numbers to a colour.
    /// </summary>
    public override bool CastFrom(object source)
    {
      if (!(GH_Convert.Unwrap(source) is Color value))
        return false;
      m_value = value;
      return true;
    }
  }
}
