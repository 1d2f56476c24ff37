// Stand-in for the older node editor's SDK: a linear dimension as data (LinearDimension of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_LinearDimension : GH_GeometryBaseGoo<LinearDimension>
  {
    public GH_LinearDimension() { }
    public GH_LinearDimension(LinearDimension internal_data) : base(internal_data) { }

    public override string TypeName => "Linear Dimension";
    public override string TypeDescription => "a linear dimension";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_LinearDimension(DuplicateValue());
  }
}
