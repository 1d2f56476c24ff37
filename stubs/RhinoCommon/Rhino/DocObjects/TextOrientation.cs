// Stand-in for the host SDK: Rhino.DocObjects.TextOrientation, whether text lies in its plane or faces the view.
namespace Rhino.DocObjects
{
  public enum TextOrientation
  {
    InPlane = 0,
    InView = 1,
  }
}
