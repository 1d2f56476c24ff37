// Stand-in for the host SDK: Rhino.DocObjects.LineJoinStyle, how the corners of thick lines are drawn.
namespace Rhino.DocObjects
{
  public enum LineJoinStyle
  {
    Round = 1,
    Miter = 2,
    Bevel = 3
  }
}
