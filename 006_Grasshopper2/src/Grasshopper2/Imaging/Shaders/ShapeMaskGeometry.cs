/*
 * Enum of three mask shapes: square, rectangle and circle.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public enum ShapeMaskGeometry
  {
    Square,
    Rectangle,
    Circle
  }
}
