// Stand-in for the host SDK: Rhino.Geometry.SweepMiter (miter option of sweeps).
namespace Rhino.Geometry
{
  public enum SweepMiter
  {
    None = 0,
    Trimmed = 1,
    Untrimmed = 2
  }
}
