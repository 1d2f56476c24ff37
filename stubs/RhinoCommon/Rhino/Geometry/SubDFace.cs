// Stand-in for the host SDK: Rhino.Geometry.SubDFace, a control net face of a SubD. Control net
// normals are real; points on the limit surface are a plain stand-in (unset).
namespace Rhino.Geometry
{
  public class SubDFace
  {
    readonly SubD _subd;
    internal readonly SubDVertex[] _vertices;
    internal readonly SubDEdge[] _edges;

    internal SubDFace(SubD subd, uint id, SubDVertex[] vertices, SubDEdge[] edges) { _subd = subd; Id = id; _vertices = vertices; _edges = edges; }

    public uint Id { get; }
    public int VertexCount => _vertices.Length;
    public int EdgeCount => _edges.Length;
    public SubDVertex VertexAt(int index) => _vertices[index];
    public SubDEdge EdgeAt(int index) => _edges[index];
    public bool IsDamaged => false;
    public bool IsDeleted => false;

    /// <summary>Newell normal of the control net polygon, unitized.</summary>
    public Vector3d ControlNetCenterNormal
    {
      get
      {
        var n = Vector3d.Zero;
        for (int i = 0; i < _vertices.Length; i++)
        {
          var a = _vertices[i].ControlNetPoint; var b = _vertices[(i + 1) % _vertices.Length].ControlNetPoint;
          n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
        }
        n.Unitize();
        return n;
      }
    }

    public Point3d LimitSurfaceCenterPoint => Point3d.Unset;
    public Vector3d SurfaceCenterNormal => Vector3d.Unset;
    public bool EdgeDirectionMatchesFaceOrientation(int index) => _edges[index].VertexFrom == _vertices[index];
  }
}
