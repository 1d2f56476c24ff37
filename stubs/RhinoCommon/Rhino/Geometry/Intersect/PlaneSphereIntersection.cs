// Stand-in for the host SDK: Rhino.Geometry.Intersect.PlaneSphereIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum PlaneSphereIntersection
  {
    None = 0,
    Point = 1,
    Circle = 2,
  }
}
