/*
 * A leaf, plus every non-empty combination of the X, Y and Z axes.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  enum NodeType
  {
    Leaf,
    X,
    Y,
    Z,
    Xy,
    Xz,
    Yz,
    Xyz
  }
}
