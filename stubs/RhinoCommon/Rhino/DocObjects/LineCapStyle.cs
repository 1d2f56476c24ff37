// Stand-in for the host SDK: Rhino.DocObjects.LineCapStyle, how the ends of thick lines are drawn.
namespace Rhino.DocObjects
{
  public enum LineCapStyle
  {
    Round = 1,
    Flat = 2,
    Square = 3
  }
}
