/*
 * The four sides of a rectangle, in the order left, top, right, bottom.
 */
namespace Grasshopper2.Extensions
{
  public enum RectangleEdge
  {
    Left,
    Top,
    Right,
    Bottom,
  }
}
