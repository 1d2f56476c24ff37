// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshTopologyEdgeList, the edges between the
// welded vertices of a Mesh, with the faces along each.
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshTopologyEdgeList
  {
    readonly Mesh _mesh;
    internal MeshTopologyEdgeList(Mesh mesh) { _mesh = mesh; }

    public int Count => _mesh.Topo.Edges.Count;

    public IndexPair GetTopologyVertices(int topologyEdgeIndex)
    {
      var e = _mesh.Topo.Edges[topologyEdgeIndex];
      return new IndexPair(e.a, e.b);
    }

    public Line EdgeLine(int topologyEdgeIndex)
    {
      var t = _mesh.Topo;
      var e = t.Edges[topologyEdgeIndex];
      return new Line(t.TopoPoints[e.a], t.TopoPoints[e.b]);
    }

    public int[] GetConnectedFaces(int topologyEdgeIndex) => _mesh.Topo.EdgeFaces[topologyEdgeIndex].ToArray();

    public int[] GetConnectedFaces(int topologyEdgeIndex, out bool[] faceOrientationMatchesEdgeDirection)
    {
      var faces = GetConnectedFaces(topologyEdgeIndex);
      faceOrientationMatchesEdgeDirection = faces.Select(f => _mesh.EdgeDirection(f, topologyEdgeIndex)).ToArray();
      return faces;
    }

    public int GetEdgeIndex(int topologyVertex1, int topologyVertex2)
    {
      var key = topologyVertex1 < topologyVertex2 ? (topologyVertex1, topologyVertex2) : (topologyVertex2, topologyVertex1);
      return _mesh.Topo.EdgeIndex.TryGetValue(key, out var i) ? i : -1;
    }

    public int[] GetEdgesForFace(int faceIndex) => (int[])_mesh.Topo.FaceEdges[faceIndex].Clone();

    public int[] GetEdgesForFace(int faceIndex, out bool[] sameOrientation)
    {
      var edges = GetEdgesForFace(faceIndex);
      sameOrientation = edges.Select(e => _mesh.EdgeDirection(faceIndex, e)).ToArray();
      return edges;
    }

    /// <summary>True when the faces along the edge do not share mesh vertices at its ends.</summary>
    public bool IsEdgeUnwelded(int topologyEdgeIndex)
    {
      var t = _mesh.Topo;
      var faces = t.EdgeFaces[topologyEdgeIndex];
      if (faces.Count < 2) return false;
      var (a, b) = t.Edges[topologyEdgeIndex];
      int[] Ends(int fi)
      {
        var f = _mesh._f[fi];
        var c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
        return c.Where(v => t.VertexToTopo[v] == a || t.VertexToTopo[v] == b).OrderBy(v => v).ToArray();
      }
      var first = Ends(faces[0]);
      return faces.Skip(1).Any(f => !Ends(f).SequenceEqual(first));
    }

    public bool IsNgonInterior(int topologyEdgeIndex)
    {
      var faces = _mesh.Topo.EdgeFaces[topologyEdgeIndex];
      if (faces.Count != 2) return false;
      return _mesh._ngons.Any(g => g._faces.Contains(faces[0]) && g._faces.Contains(faces[1]));
    }

  }
}
