// Stand-in for the host SDK: Rhino.Geometry.PointFaceRelation (relation of a point to a closed mesh or brep).
namespace Rhino.Geometry
{
  public enum PointFaceRelation
  {
    Exterior = 0,
    Interior = 1
  }
}
