// Stand-in for the host SDK: Rhino.Geometry.Concavity (convexity of a brep edge).
namespace Rhino.Geometry
{
  public enum Concavity
  {
    None = -1,
    Convex = 0,
    Concave = 1
  }
}
