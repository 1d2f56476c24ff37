// Stand-in for the host SDK: Rhino.Geometry.RailType (fillet rail measurement).
namespace Rhino.Geometry
{
  public enum RailType
  {
    DistanceFromEdge = 0,
    RollingBall = 1
  }
}
