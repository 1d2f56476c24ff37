// Stand-in for the host SDK: Rhino.Geometry.SubDEdge, a control net edge of a SubD; its curve is the
// straight control net edge (the limit curve is not computed).
using System.Collections.Generic;

namespace Rhino.Geometry
{
  public class SubDEdge
  {
    readonly SubD _subd;
    internal readonly List<SubDFace> _faces = new List<SubDFace>();

    internal SubDEdge(SubD subd, uint id, SubDVertex from, SubDVertex to) { _subd = subd; Id = id; VertexFrom = from; VertexTo = to; }

    public uint Id { get; }
    public SubDVertex VertexFrom { get; }
    public SubDVertex VertexTo { get; }
    public SubDEdgeTag Tag { get; set; } = SubDEdgeTag.Smooth;
    public bool IsHidden => false;
    public bool IsDeleted => false;
    public bool IsDamaged => false;
    public int FaceCount => _faces.Count;
    public SubDFace FaceAt(int index) => _faces[index];
    public Interval GetSharpness() => new Interval(0, 0);
    internal SubDEdgeSharpness _sharpness;
    public SubDEdgeSharpness GetSharpness(bool endAtEdgeVertexTag) => _sharpness;
    public Line ControlNetLine => new Line(VertexFrom.ControlNetPoint, VertexTo.ControlNetPoint);
    public NurbsCurve ToNurbsCurve(bool clampEnds) => NurbsCurve.Create(false, 1, new[] { VertexFrom.ControlNetPoint, VertexTo.ControlNetPoint });
  }
}
