// Stand-in for the host SDK: Rhino.Geometry.SubDComponentParameter, a place on a SubD given by a
// vertex, an edge and its parameter, or a face corner and its two corner parameters (0 to 1/2).
namespace Rhino.Geometry
{
  public struct SubDComponentParameter
  {
    enum Kind { Unset, Vertex, Edge, Face }

    Kind _kind;

    public static SubDComponentParameter Unset => default;

    public static SubDComponentParameter CreateVertexParameter(uint vertexId, uint activeFaceId)
      => vertexId == 0 ? Unset : new SubDComponentParameter { _kind = Kind.Vertex, ComponentId = vertexId, ActiveFaceId = activeFaceId };

    public static SubDComponentParameter CreateEdgeParameter(uint edgeId, double edgeParameter, uint activeFaceId)
      => edgeId == 0 || !(edgeParameter >= 0 && edgeParameter <= 1) ? Unset
        : new SubDComponentParameter { _kind = Kind.Edge, ComponentId = edgeId, EdgeParameter = edgeParameter, ActiveFaceId = activeFaceId };

    public static SubDComponentParameter CreateFaceParameter(uint faceId, int faceEdgeCount, int cornerIndex, double s, double t)
    {
      if (faceId == 0 || faceEdgeCount < 3 || cornerIndex < 0 || cornerIndex >= faceEdgeCount) return Unset;
      if (!(s >= 0 && s <= 0.5 && t >= 0 && t <= 0.5)) return Unset;
      return new SubDComponentParameter { _kind = Kind.Face, ComponentId = faceId, ActiveFaceId = faceId, FaceCornerIndex = cornerIndex, FaceCornerParameters = new Point2d(s, t) };
    }

    public bool IsSet => _kind != Kind.Unset;
    public bool IsVertexParameter => _kind == Kind.Vertex;
    public bool IsEdgeParameter => _kind == Kind.Edge;
    public bool IsFaceParameter => _kind == Kind.Face;
    public uint ComponentId { get; private set; }
    public uint ActiveFaceId { get; private set; }
    public double EdgeParameter { get; private set; }
    public int FaceCornerIndex { get; private set; }
    public Point2d FaceCornerParameters { get; private set; }
  }
}
