/*
 * Delegate that reads x, y and z coordinates out of an element.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  public delegate void Evaluate<in T>(T element, out Double x, out Double y, out Double z);
}
