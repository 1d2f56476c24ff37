// Stand-in for the host SDK: Rhino.DocObjects.TextVerticalAlignment, how text lines up up and down.
namespace Rhino.DocObjects
{
  public enum TextVerticalAlignment
  {
    Top = 0,
    MiddleOfTop = 1,
    BottomOfTop = 2,
    Middle = 3,
    MiddleOfBottom = 4,
    Bottom = 5,
    BottomOfBoundingBox = 6
  }
}
