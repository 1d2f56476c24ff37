// Stand-in for the host SDK: Rhino.Geometry.SweepFrame (frame option of sweeps).
namespace Rhino.Geometry
{
  public enum SweepFrame
  {
    Freeform = 0,
    Roadlike = 1
  }
}
