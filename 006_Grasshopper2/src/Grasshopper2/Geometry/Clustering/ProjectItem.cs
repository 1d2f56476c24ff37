/*
 * Maps an item to a PointN; T is contravariant, so a projector written for a base type also
 * accepts derived items.
 */
namespace Grasshopper2.Geometry.Clustering
{
  public delegate PointN ProjectItem<in T>(T item);
}
