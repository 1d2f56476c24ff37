// Stand-in for the older node editor's SDK: a data item holding a line segment.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Line : GH_GeometricGoo<Line>
  {
    public GH_Line() { }
    public GH_Line(Line internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Line";
    public override string TypeDescription => "a line segment";
    public override string ToString() => m_value.ToString();
    public override BoundingBox Boundingbox => m_value.BoundingBox;
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Line(m_value);

    public override IGH_GeometricGoo Transform(Transform xform)
    {
      m_value.Transform(xform);
      return this;
    }

    public override bool Write(GH_IWriter writer)
    {
      SetDoubles(writer, "Line", m_value.FromX, m_value.FromY, m_value.FromZ, m_value.ToX, m_value.ToY, m_value.ToZ);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Line", 6);
      m_value = new Line(c[0], c[1], c[2], c[3], c[4], c[5]);
      return true;
    }

    /// <summary>
    /// Only Line and LineCurve convert in this stub; Grasshopper's GH_Line also accepts other
    /// linear curves.
    /// </summary>
    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Line line: m_value = line; return true;
        case LineCurve curve: m_value = curve.Line; return true;
        default: return false;
      }
    }
  }
}
