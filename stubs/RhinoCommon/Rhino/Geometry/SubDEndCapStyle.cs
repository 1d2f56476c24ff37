// Stand-in for the host SDK: Rhino.Geometry.SubDEndCapStyle (end caps of SubD pipes).
namespace Rhino.Geometry
{
  public enum SubDEndCapStyle
  {
    Triangles = 1,
    Quads = 2,
    Ngon = 3
  }
}
