/*
 * For one mesh vertex, gathers the edges that meet its topology vertex and splits them into two
 * lists. Edges that pass EdgeTouchesVertex for that exact vertex index are direct; the rest reach
 * it only through coincident vertex copies. The index is first checked against the vertex range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace MeshComponents.Topology;

[IoId("00000000-480d-44f4-9d3d-b0578cbda18b"), Author("JaneQ")]
public sealed class VertexEdges : Component
{
  public VertexEdges() : base(new Grasshopper2.UI.Nomen("Vertex Edges", "Find all the edge indices emanating from a specified vertex.", "Mesh", "Topology"))
  {
  }
  public VertexEdges(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to examine.").Set(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1));
    inputs.AddInteger("Vertex Index", "Vi", "Index of vertex for edge search.").Set(0);

  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Direct Edges", "Ed", "Indices of all edges whose adjacent facets directly rely on the specified vertex.", Grasshopper2.Parameters.Access.Twig);
    outputs.AddInteger("Indirect Edges", "Ei", "Indices of all edges whose end points are coincident with the specified vertex.", Grasshopper2.Parameters.Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out int vi);
    // The valid range is 0 to Count - 1. For a mesh with no vertices the range becomes (0, -1),
    // which no index can satisfy.
    access.VerifyDomain(vi, (0, mesh.Vertices.Count - 1), "vertex index");

    var directEdges = new List<int>();
    var indirectEdges = new List<int>();
    // A topology vertex merges all coincident mesh vertices, so ConnectedEdges also returns edges
    // that attach only to copies of vi.
    var topIndex = mesh.TopologyVertices.TopologyVertexIndex(vi);

    foreach (var ei in mesh.TopologyVertices.ConnectedEdges(topIndex))
    {
      // Each edge ends up in exactly one of the two lists.
      if (mesh.EdgeTouchesVertex(ei, vi))
        directEdges.Add(ei);
      else
        indirectEdges.Add(ei);
    }

    access.SetTwig(0, Garden.TwigFromList(directEdges));

    access.SetTwig(1, Garden.TwigFromList(indirectEdges));
  }
}
