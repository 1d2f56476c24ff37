// Stand-in for the host SDK: Rhino.Geometry.RTree, spatial searches. The stand-in searches by
// comparing every pair of points (same results, no tree).
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public static class RTree
  {
    /// <summary>For each needle point, the indices of the cloud's points within limitDistance of it, nearest first.</summary>
    public static IEnumerable<int[]> PointCloudClosestPoints(PointCloud pointcloud, IEnumerable<Point3d> needlePts, double limitDistance)
    {
      var points = pointcloud.GetPoints();
      var limit = limitDistance * limitDistance;
      return needlePts.Select(needle => Enumerable.Range(0, points.Length)
        .Select(i => (i, d: points[i].DistanceToSquared(needle)))
        .Where(t => t.d <= limit)
        .OrderBy(t => t.d)
        .Select(t => t.i)
        .ToArray()).ToArray();
    }
  }
}
