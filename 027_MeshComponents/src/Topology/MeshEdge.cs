/*
 * Extracts one topological edge of a mesh as a line and estimates a normal for it. After the index
 * is checked against the edge count, the line is output. The vertex normals at both ends and the
 * facet normals of adjacent facets are then summed into one vector, which is unitised and output
 * with its display anchor at the edge midpoint.
 */
using System;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-5e0e-4e71-8e8e-6a2ad0ebdb2b")]
  public sealed class MeshEdge : Component
  {
    public MeshEdge() : base(new Nomen("Mesh Edge", "Extract the line and implied normal direction of a specific mesh edge.", "Mesh", "Topology", 10, Rank.Important)) { }

    // De-serialisation constructor:
    public MeshEdge(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh to extract an edge line and normal from.", Access.Item, Requirement.MustExist)
        .Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 2, 2));
      inputs.AddInteger("Edge Index", "Ei", "Index of the mesh edge.", Access.Item, Requirement.MustExist).Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddLine("Edge", "Ed", "Edge line.", Access.Item);
      outputs.AddVector("Edge Normal", "En", "Normal direction for the edge, as implied by adjacent vertex and facet normals.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);
      access.GetItem(1, out int edge_index);

      // Verify values:
      access.VerifyDomain(edge_index, (0, mesh.TopologyEdges.Count - 1), "edge index");
      // Compute values:
      var edge_line = mesh.TopologyEdges.EdgeLine(edge_index);

      // Output values:
      access.SetItem(0, edge_line);
      // Normals are summed rather than averaged, since unitising at the end gives the same
      // direction. For a flat XY mesh, an interior edge collects two vertex normals and two facet
      // normals, giving (0,0,4), which unitises to (0,0,1).
      Vector3d mean_normal = Vector3d.Zero;

      // Add available vertex normals:
      if (mesh.Normals.Count == mesh.Vertices.Count)
      {
        IndexPair vertex_indices = mesh.TopologyEdges.GetTopologyVertices(edge_index);
        // One end of the edge may map to several stacked mesh vertices, and the normal of each one
        // is added.
        foreach (int mesh_vertex_index in mesh.TopologyVertices.MeshVertexIndices(vertex_indices.I))
          mean_normal += mesh.Normals[mesh_vertex_index];
        foreach (int mesh_vertex_index in mesh.TopologyVertices.MeshVertexIndices(vertex_indices.J))
          mean_normal += mesh.Normals[mesh_vertex_index];
      }

      // Add available facet normals:
      if (mesh.FaceNormals.Count == mesh.Faces.Count)
      {
        foreach (int facet_index in mesh.TopologyEdges.GetConnectedFaces(edge_index))
          mean_normal += mesh.FaceNormals[facet_index];
      }

      // If anything got added, output and show it:
      if (mean_normal.Unitize())
      {
        var meta = MetaData.Empty.Add(StandardNames.Display.Anchor, edge_line.PointAt(0.5));
        access.SetPear(1, Pear<Vector3d>.Create(mean_normal, meta));
      }
    }
  }
}
