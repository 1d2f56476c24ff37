/*
 * Holds a stored item together with the x, y, z coordinates it was given.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  public class TreeItem<T>
  {
    internal TreeItem(T item, double x, double y, double z)
    {
      Item = item;
      Locus = new Locus(x, y, z);
    }

    public T Item { get; }
    public Locus Locus { get; }
  }
}
