/*
 * For each topological edge of a mesh, lists the adjacent facet indices and the mesh vertex
 * indices at both of its ends. One pass over the edges fills three arrays with one twig per edge,
 * and each array is turned into a tree of those twigs in edge order.
 */
using System.Linq;
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-9dbf-47f5-b6e0-9da9827d7c45")]
  public sealed class MeshEdgeMap : Component
  {
    public MeshEdgeMap() : base(new Nomen("Mesh Edge Map", "Create a map from all mesh edges to all facet and vertex indices.", "Mesh", "Topology", 30, Rank.Obscure)) { }

    // De-serialisation constructor:
    public MeshEdgeMap(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh for edge map extraction.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Facets", "Fc", $"For each edge, the list of adjacent facet indices.", Access.Tree);
      outputs.AddInteger("Start Vertices", "Vs", $"For each edge, the index of the vertex at its start.", Access.Tree);
      outputs.AddInteger("End Vertices", "Ve", $"For each edge, the index of the vertex at its end.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);

      // The arrays are indexed by edge, so all three trees line up: twig i in each one describes
      // edge i.
      var edge_facets = new Twig<int>[mesh.TopologyEdges.Count];
      var edge_starts = new Twig<int>[mesh.TopologyEdges.Count];
      var edge_ends   = new Twig<int>[mesh.TopologyEdges.Count];

      for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      {
        // A naked edge yields one facet index, an interior edge two, and a non-manifold edge three
        // or more.
        int[] connected_facets = mesh.TopologyEdges.GetConnectedFaces(i);
        edge_facets[i] = Garden.TwigFromList(connected_facets);

        var vertex_indices = mesh.TopologyEdges.GetTopologyVertices(i);
        // Each end is a topology vertex, which can stand for several stacked mesh vertices; all of
        // them are listed, so a start twig holds two indices where a seam leaves the mesh unwelded
        // at that point.
        int[] start_indices = mesh.TopologyVertices.MeshVertexIndices(vertex_indices.I);
        int[] end_indices = mesh.TopologyVertices.MeshVertexIndices(vertex_indices.J);
        edge_starts[i] = Garden.TwigFromList(start_indices);
        edge_ends[i] = Garden.TwigFromList(end_indices);
      }

      // Output values:
      access.SetTree(0, Garden.TreeFromTwigs(edge_facets));
      access.SetTree(1, Garden.TreeFromTwigs(edge_starts));
      access.SetTree(2, Garden.TreeFromTwigs(edge_ends));
    }
  }
}
