// Stand-in for the older node editor's SDK: a hatch as data (Hatch of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Hatch : GH_GeometryBaseGoo<Hatch>
  {
    public GH_Hatch() { }
    public GH_Hatch(Hatch internal_data) : base(internal_data) { }

    public override string TypeName => "Hatch";
    public override string TypeDescription => "a hatch";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Hatch(DuplicateValue());
  }
}
