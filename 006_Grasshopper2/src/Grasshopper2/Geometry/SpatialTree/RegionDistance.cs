/*
 * Delegate that reports the minimum and maximum distance for an OrthogonalBox region.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  public delegate void RegionDistance(OrthogonalBox region, out Double minDistance, out Double maxDistance);
}
