// Stand-in for the older node editor's SDK: an ordinate dimension as data (OrdinateDimension of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_OrdinateDimension : GH_GeometryBaseGoo<OrdinateDimension>
  {
    public GH_OrdinateDimension() { }
    public GH_OrdinateDimension(OrdinateDimension internal_data) : base(internal_data) { }

    public override string TypeName => "Ordinate Dimension";
    public override string TypeDescription => "an ordinate dimension";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_OrdinateDimension(DuplicateValue());
  }
}
