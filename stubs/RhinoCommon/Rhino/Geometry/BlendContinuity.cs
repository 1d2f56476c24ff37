// Stand-in for the host SDK: Rhino.Geometry.BlendContinuity (continuity of blends).
namespace Rhino.Geometry
{
  public enum BlendContinuity
  {
    Position = 0,
    Tangency = 1,
    Curvature = 2,
    G3 = 3,
    G4 = 4
  }
}
