// Stand-in for the host SDK: Rhino.Geometry.RegionContainment (relation of two closed planar curves).
namespace Rhino.Geometry
{
  public enum RegionContainment
  {
    Disjoint = 0,
    MutualIntersection = 1,
    AInsideB = 2,
    BInsideA = 3
  }
}
