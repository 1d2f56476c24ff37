// Stand-in for the host SDK: Rhino.Geometry.SubDVertexTag (kind of a SubD vertex).
namespace Rhino.Geometry
{
  public enum SubDVertexTag
  {
    Unset = 0,
    Smooth = 1,
    Crease = 2,
    Corner = 3,
    Dart = 4
  }
}
