/*
 * Delegate that maps a single Locus to a Double distance.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  public delegate Double LocusDistance(Locus locus);
}
