// Stand-in for the host SDK: Rhino.Geometry.IsoStatus (position of a curve on a surface domain).
namespace Rhino.Geometry
{
  public enum IsoStatus
  {
    None = 0,
    X = 1,
    Y = 2,
    West = 3,
    South = 4,
    East = 5,
    North = 6
  }
}
