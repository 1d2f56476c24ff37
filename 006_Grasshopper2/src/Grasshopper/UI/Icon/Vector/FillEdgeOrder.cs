/*
 * Whether fill or edge comes first; FillFirst is zero.
 */
namespace Grasshopper.UI.Icon.Vector
{
  public enum FillEdgeOrder
  {
    FillFirst = 0,
    EdgeFirst = 1
  }
}
