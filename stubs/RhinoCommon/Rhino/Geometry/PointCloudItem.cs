// Stand-in for the host SDK: Rhino.Geometry.PointCloudItem, one point of a PointCloud with its colour.
using System.Drawing;

namespace Rhino.Geometry
{
  public class PointCloudItem
  {
    internal PointCloudItem(Color color) { Color = color; }

    public Color Color { get; }
    public Point3d Location { get; internal set; }
  }
}
