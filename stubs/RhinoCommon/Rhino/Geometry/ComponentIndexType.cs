// Stand-in for the host SDK: Rhino.Geometry.ComponentIndexType (kinds of sub-object components).
namespace Rhino.Geometry
{
  public enum ComponentIndexType
  {
    InvalidType = 0,
    BrepVertex = 1,
    BrepEdge = 2,
    BrepFace = 3,
    BrepTrim = 4,
    BrepLoop = 5,
    MeshVertex = 11,
    MeshFace = 14,
    PolycurveSegment = 31,
    SubdEdge = 72,
    NoType = -1
  }
}
