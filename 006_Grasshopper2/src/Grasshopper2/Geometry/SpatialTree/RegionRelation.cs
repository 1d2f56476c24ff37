/*
 * Three-way classification of a region as inside, outside or intersecting.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  enum RegionRelation
  {
    Inside,
    Outside,
    Intersecting
  }
}
