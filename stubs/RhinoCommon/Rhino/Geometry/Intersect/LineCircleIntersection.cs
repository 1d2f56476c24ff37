// Stand-in for the host SDK: Rhino.Geometry.Intersect.LineCircleIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum LineCircleIntersection
  {
    None = 0,
    Single = 1,
    Multiple = 2,
  }
}
