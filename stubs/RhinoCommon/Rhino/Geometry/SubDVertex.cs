// Stand-in for the host SDK: Rhino.Geometry.SubDVertex, a control net vertex of a SubD; its point on
// the limit surface is a plain stand-in (unset).
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class SubDVertex
  {
    readonly SubD _subd;
    internal readonly List<SubDEdge> _edges = new List<SubDEdge>();

    internal SubDVertex(SubD subd, uint id, Point3d point) { _subd = subd; Id = id; ControlNetPoint = point; }

    public uint Id { get; }
    public Point3d ControlNetPoint { get; }
    public Point3d SurfacePoint() => Point3d.Unset;
    public SubDVertex Next { get; internal set; }
    public SubDVertexTag Tag { get; set; } = SubDVertexTag.Smooth;
    public int EdgeCount => _edges.Count;
    public SubDEdge EdgeAt(int index) => _edges[index];
    public IEnumerable<SubDEdge> Edges => _edges;
    public int FaceCount => _subd._faces.Count(f => f._vertices.Contains(this));
  }
}
