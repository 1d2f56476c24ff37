// Stand-in for the host SDK: Rhino.Geometry.AnnotationType, the kinds of annotation.
namespace Rhino.Geometry
{
  public enum AnnotationType
  {
    Unset = 0,
    Aligned = 1,
    Angular = 2,
    Diameter = 3,
    Radius = 4,
    Rotated = 5,
    Ordinate = 6,
    Text = 7,
    Leader = 8,
    CenterMark = 9,
    Angular3pt = 10,
  }
}
