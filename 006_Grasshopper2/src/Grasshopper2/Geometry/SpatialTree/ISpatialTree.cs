/*
 * A set of elements addressed by index that reports its size, a threshold, and the bounds, mean or
 * coordinates of chosen indices.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  interface ISpatialTree
  {
    Int32 Count { get; }
    Int32 Threshold { get; }

    OrthogonalBox Bounds();
    OrthogonalBox Bounds(IEnumerable<Int32> indices);
    Locus Mean(IEnumerable<Int32> indices);
    Locus Coordinates(Int32 index);
  }
}
