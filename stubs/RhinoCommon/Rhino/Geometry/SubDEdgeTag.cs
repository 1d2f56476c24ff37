// Stand-in for the host SDK: Rhino.Geometry.SubDEdgeTag (kind of a SubD edge).
namespace Rhino.Geometry
{
  public enum SubDEdgeTag
  {
    Unset = 0,
    Smooth = 1,
    Crease = 2,
    SmoothX = 4
  }
}
