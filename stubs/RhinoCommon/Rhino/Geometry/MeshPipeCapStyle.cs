// Stand-in for the host SDK: Rhino.Geometry.MeshPipeCapStyle (end caps of mesh pipes).
namespace Rhino.Geometry
{
  public enum MeshPipeCapStyle
  {
    None = 0,
    Dome = 3
  }
}
