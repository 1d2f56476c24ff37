/*
 * Contract for objects that expose a dimension count and a text description.
 */
namespace Grasshopper2.Geometry.Clustering
{
  public interface IDimensional
  {
    Int32 Dimensionality { get; }
    String Description { get; }
  }
}
