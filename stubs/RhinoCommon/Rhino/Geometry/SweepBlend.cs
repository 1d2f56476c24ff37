// Stand-in for the host SDK: Rhino.Geometry.SweepBlend (shape blending of sweeps).
namespace Rhino.Geometry
{
  public enum SweepBlend
  {
    Local = 0,
    Global = 1
  }
}
