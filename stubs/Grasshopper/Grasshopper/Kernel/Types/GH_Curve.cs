// Stand-in for the older node editor's SDK: a data item holding a curve.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Curve : GH_GeometryBaseGoo<Curve>
  {
    public GH_Curve() { }
    public GH_Curve(Curve internal_data) : base(internal_data) { }

    public override string TypeName => "Curve";
    public override string TypeDescription => "a curve";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve(DuplicateValue());

    /// <summary>
    /// Arcs and circles do not cast here, unlike the SDK, which turns them into curves.
    /// </summary>
    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Curve value: m_value = value; return true;
        case Line line: m_value = new LineCurve(line); return true;
        case Polyline polyline: m_value = new PolylineCurve(polyline); return true;
        default: return false;
      }
    }
  }
}
