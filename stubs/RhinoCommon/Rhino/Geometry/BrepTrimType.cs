// Stand-in for the host SDK: Rhino.Geometry.BrepTrimType (kind of a brep trim).
namespace Rhino.Geometry
{
  public enum BrepTrimType
  {
    Boundary = 1,
    Mated = 2,
    Seam = 3,
    Singular = 4
  }
}
