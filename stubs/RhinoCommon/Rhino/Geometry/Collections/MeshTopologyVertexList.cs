// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshTopologyVertexList, the welded vertices of a
// Mesh (mesh vertices at one location share a topology vertex).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshTopologyVertexList : IEnumerable<Point3f>
  {
    readonly Mesh _mesh;
    internal MeshTopologyVertexList(Mesh mesh) { _mesh = mesh; }

    public int Count => _mesh.Topo.TopoPoints.Count;

    public Point3f this[int topologyVertexIndex]
    {
      get { var p = _mesh.Topo.TopoPoints[topologyVertexIndex]; return new Point3f((float)p.X, (float)p.Y, (float)p.Z); }
    }

    public int TopologyVertexIndex(int vertexIndex) => _mesh.Topo.VertexToTopo[vertexIndex];
    public int[] MeshVertexIndices(int topologyVertexIndex) => _mesh.Topo.TopoToVertices[topologyVertexIndex].ToArray();
    public int[] ConnectedEdges(int topologyVertexIndex) => _mesh.Topo.TopoEdges[topologyVertexIndex].ToArray();

    public int[] ConnectedTopologyVertices(int topologyVertexIndex)
    {
      var t = _mesh.Topo;
      return t.TopoEdges[topologyVertexIndex].Select(e => t.Edges[e].a == topologyVertexIndex ? t.Edges[e].b : t.Edges[e].a).ToArray();
    }

    /// <summary>
    /// The sorted argument is ignored in this stub, so the neighbours come back in the order of
    /// this vertex's edge list; in RhinoCommon, true returns them in radial order around the
    /// vertex.
    /// </summary>
    public int[] ConnectedTopologyVertices(int topologyVertexIndex, bool sorted) => ConnectedTopologyVertices(topologyVertexIndex);

    /// <summary>
    /// Puts the edges at the vertex in radial order, walking from face to face; a boundary or
    /// non-manifold edge comes first if there is one.
    /// </summary>
    public bool SortEdges(int topologyVertexIndex)
    {
      var t = _mesh.Topo;
      var edges = t.TopoEdges[topologyVertexIndex];
      if (edges.Count == 0) return false;
      int start = edges.Where(e => t.EdgeFaces[e].Count != 2).DefaultIfEmpty(edges[0]).First();
      var sorted = new List<int>();
      var visited = new HashSet<int>();
      for (int e = start; e >= 0 && !sorted.Contains(e);)
      {
        sorted.Add(e);
        int face = t.EdgeFaces[e].Where(f => !visited.Contains(f)).DefaultIfEmpty(-1).First();
        if (face < 0) break;
        visited.Add(face);
        e = t.FaceEdges[face].Where(o => o != e && (t.Edges[o].a == topologyVertexIndex || t.Edges[o].b == topologyVertexIndex)).DefaultIfEmpty(-1).First();
      }
      sorted.AddRange(edges.Where(e => !sorted.Contains(e)).ToList());
      edges.Clear();
      edges.AddRange(sorted);
      return true;
    }

    public int[] ConnectedFaces(int topologyVertexIndex)
    {
      var t = _mesh.Topo;
      return t.TopoEdges[topologyVertexIndex].SelectMany(e => t.EdgeFaces[e]).Distinct().OrderBy(f => f).ToArray();
    }

    public IEnumerator<Point3f> GetEnumerator()
    {
      for (int i = 0; i < Count; i++) yield return this[i];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
