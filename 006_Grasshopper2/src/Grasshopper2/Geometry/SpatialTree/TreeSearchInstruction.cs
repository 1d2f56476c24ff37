/*
 * Search verdict for one element: reject it, include it, or recurse further.
 */
namespace Grasshopper2.Geometry.SpatialTree
{
  public enum TreeSearchInstruction
  {
    Reject,
    Include,
    Recurse
  }
}
