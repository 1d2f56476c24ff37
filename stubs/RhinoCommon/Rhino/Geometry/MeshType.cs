// Stand-in for the host SDK: Rhino.Geometry.MeshType (cached mesh kinds of objects).
namespace Rhino.Geometry
{
  public enum MeshType
  {
    Any = -1,
    Render = 1,
    Analysis = 2,
    Preview = 3
  }
}
