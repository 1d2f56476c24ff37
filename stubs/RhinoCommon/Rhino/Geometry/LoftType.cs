// Stand-in for the host SDK: Rhino.Geometry.LoftType (loft styles).
namespace Rhino.Geometry
{
  public enum LoftType
  {
    Normal = 0,
    Loose = 1,
    Tight = 2,
    Straight = 3,
    Uniform = 5
  }
}
