// Stand-in for the older node editor's SDK: a data item holding a subdivision surface.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_SubD : GH_GeometryBaseGoo<SubD>
  {
    public GH_SubD() { }
    public GH_SubD(SubD internal_data) : base(internal_data) { }

    public override string TypeName => "SubD";
    public override string TypeDescription => "a subdivision surface";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_SubD(DuplicateValue());
  }
}
