// Stand-in for the older node editor's SDK: a radial dimension as data (RadialDimension of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_RadialDimension : GH_GeometryBaseGoo<RadialDimension>
  {
    public GH_RadialDimension() { }
    public GH_RadialDimension(RadialDimension internal_data) : base(internal_data) { }

    public override string TypeName => "Radial Dimension";
    public override string TypeDescription => "a radial dimension";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_RadialDimension(DuplicateValue());
  }
}
