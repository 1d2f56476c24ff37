// Stand-in for the older node editor's SDK: a point cloud as data (PointCloud of the host SDK).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_PointCloud : GH_GeometryBaseGoo<PointCloud>
  {
    public GH_PointCloud() { }
    public GH_PointCloud(PointCloud internal_data) : base(internal_data) { }

    public override string TypeName => "Point Cloud";
    public override string TypeDescription => "a point cloud";
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_PointCloud(DuplicateValue());
  }
}
