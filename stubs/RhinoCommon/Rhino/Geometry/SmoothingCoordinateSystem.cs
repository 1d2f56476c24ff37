// Stand-in for the host SDK: Rhino.Geometry.SmoothingCoordinateSystem (coordinate system of curve smoothing).
namespace Rhino.Geometry
{
  public enum SmoothingCoordinateSystem
  {
  }
}
