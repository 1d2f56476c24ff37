// Stand-in for the host SDK: Rhino.DocObjects.TextHorizontalAlignment, how text lines up across.
namespace Rhino.DocObjects
{
  public enum TextHorizontalAlignment
  {
    Left = 0,
    Center = 1,
    Right = 2
  }
}
