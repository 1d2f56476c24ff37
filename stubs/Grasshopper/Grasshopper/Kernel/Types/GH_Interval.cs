// Stand-in for the older node editor's SDK: a data item holding a one-dimensional domain.
using GH_IO.Serialization;
using GH_IO.Types;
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
    /// <summary>
    /// Uses Interval.ToString, unlike Grasshopper, which shows a domain as "0 To 1".
    /// </summary>
    public override string ToString() => m_value.ToString();

    public override bool Write(GH_IWriter writer)
    {
      writer.SetInterval1D("Interval", new GH_Interval1D(m_value.T0, m_value.T1));
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var interval = reader.GetInterval1D("Interval");
      m_value = new Interval(interval.a, interval.b);
      return true;
    }

    public override bool CastFrom(object source)
    {
      return GH_Convert.ToInterval(source, ref m_value, GH_Conversion.Both);
    }
  }
}
