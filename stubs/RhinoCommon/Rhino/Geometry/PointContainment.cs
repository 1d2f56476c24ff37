// Stand-in for the host SDK: Rhino.Geometry.PointContainment (point-in-region test result).
namespace Rhino.Geometry
{
  public enum PointContainment
  {
    Unset = 0,
    Inside = 1,
    Outside = 2,
    Coincident = 3
  }
}
