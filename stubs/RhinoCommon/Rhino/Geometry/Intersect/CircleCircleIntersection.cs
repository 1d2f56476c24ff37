// Stand-in for the host SDK: Rhino.Geometry.Intersect.CircleCircleIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum CircleCircleIntersection
  {
    None = 0,
    Single = 1,
    Multiple = 2,
    Overlap = 3,
  }
}
