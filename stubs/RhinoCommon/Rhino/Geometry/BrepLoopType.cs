// Stand-in for the host SDK: Rhino.Geometry.BrepLoopType (kind of a brep loop).
namespace Rhino.Geometry
{
  public enum BrepLoopType
  {
    Outer = 1,
    Inner = 2
  }
}
