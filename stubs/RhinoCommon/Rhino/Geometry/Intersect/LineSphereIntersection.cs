// Stand-in for the host SDK: Rhino.Geometry.Intersect.LineSphereIntersection, the kinds of result of that intersection.
namespace Rhino.Geometry.Intersect
{
  public enum LineSphereIntersection
  {
    None = 0,
    Single = 1,
    Multiple = 2,
  }
}
