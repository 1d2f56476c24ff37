// Stand-in for the older node editor's SDK: an angular dimension as data (AngularDimension of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_AngularDimension : GH_GeometryBaseGoo<AngularDimension>
  {
    public GH_AngularDimension() { }
    public GH_AngularDimension(AngularDimension internal_data) : base(internal_data) { }

    public override string TypeName => "Angular Dimension";
    public override string TypeDescription => "an angular dimension";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_AngularDimension(DuplicateValue());
  }
}
