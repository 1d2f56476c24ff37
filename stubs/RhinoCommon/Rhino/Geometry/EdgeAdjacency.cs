// Stand-in for the host SDK: Rhino.Geometry.EdgeAdjacency (how many faces meet at a brep edge).
namespace Rhino.Geometry
{
  public enum EdgeAdjacency
  {
    None = 0,
    Naked = 1,
    Interior = 2,
    NonManifold = 3
  }
}
