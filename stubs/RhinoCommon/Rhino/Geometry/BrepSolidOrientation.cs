// Stand-in for the host SDK: Rhino.Geometry.BrepSolidOrientation (orientation of a closed brep).
namespace Rhino.Geometry
{
  public enum BrepSolidOrientation
  {
    Inward = -1,
    None = 0,
    Outward = 1
  }
}
