// Stand-in for the host SDK: Rhino.Geometry.SweepRebuild (rebuild option of sweeps).
namespace Rhino.Geometry
{
  public enum SweepRebuild
  {
    None = 0,
    Rebuild = 1,
    Refit = 2
  }
}
