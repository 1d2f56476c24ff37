// Stand-in for the older node editor's SDK: a data item holding an extrusion.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Extrusion : GH_GeometryBaseGoo<Extrusion>
  {
    public GH_Extrusion() { }
    public GH_Extrusion(Extrusion internal_data) : base(internal_data) { }

    public override string TypeName => "Extrusion";
    public override string TypeDescription => "an extrusion";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Extrusion(DuplicateValue());
  }
}
