// Stand-in for the older node editor's SDK: a data item holding a boundary representation.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  /// <summary>
  /// A null Brep prints as "Null Brep" and any other as "Brep" in this stub, unlike Grasshopper,
  /// which shows "Closed Brep" or "Open Brep".
  /// </summary>
  public class GH_Brep : GH_GeometryBaseGoo<Brep>
  {
    public GH_Brep() { }
    public GH_Brep(Brep internal_data) : base(internal_data) { }

    public override string TypeName => "Brep";
    public override string TypeDescription => "a boundary representation";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep(DuplicateValue());

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Brep value: m_value = value; return true;
        case Surface surface: m_value = Brep.CreateFromSurface(surface); return m_value is object;
        default: return false;
      }
    }
  }
}
