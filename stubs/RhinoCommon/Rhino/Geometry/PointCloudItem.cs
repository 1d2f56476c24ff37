// Stand-in for the host SDK: Rhino.Geometry.PointCloudItem, one point of a PointCloud (the code only
// names the type).
namespace Rhino.Geometry
{
  public class PointCloudItem
  {
    PointCloudItem() { }
  }
}
