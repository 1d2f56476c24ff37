// Stand-in for the host SDK: Rhino.Geometry.Intersect.SphereSphereIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum SphereSphereIntersection
  {
    None = 0,
    Point = 1,
    Circle = 2,
    Overlap = 3,
  }
}
