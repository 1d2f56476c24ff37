// Stand-in for the older node editor's SDK: a data item holding a number.
using System.Globalization;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public class GH_Number : GH_Goo<double>
  {
    public GH_Number() { }
    public GH_Number(double internal_data) : base(internal_data) { }

    public override bool IsValid => !double.IsNaN(m_value) && !double.IsInfinity(m_value);
    public override string TypeName => "Number";
    public override string TypeDescription => "a number";
    public override IGH_Goo Duplicate() => new GH_Number(m_value);
    public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

    public override bool Write(GH_IWriter writer)
    {
      writer.SetDouble("Number", m_value);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      m_value = reader.GetDouble("Number");
      return true;
    }

    public override bool CastFrom(object source)
    {
      if (!GH_Convert.ToDouble(source, out double value, GH_Conversion.Both))
        return false;
      m_value = value;
      return true;
    }
  }
}
