// Stand-in for the host SDK: Rhino.Geometry.Intersect.PlaneCircleIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum PlaneCircleIntersection
  {
    None = 0,
    Tangent = 1,
    Secant = 2,
    Parallel = 3,
    Coincident = 4,
  }
}
