/*
 * For one mesh vertex, gathers the faces around its topology vertex and splits them into two
 * lists. Faces whose Touches test passes for that exact vertex index are direct; the rest use only
 * a coincident copy. The index is validated against the vertex range before any topology lookup.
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

[IoId("00000000-8dbc-42a8-98ac-d9a2c4ba1eb2"), Author("JaneQ")]
public sealed class VertexFacets : Component
{
  public VertexFacets() : base(new Grasshopper2.UI.Nomen("Vertex Facets", "Find all the facet indices that rely upon a given vertex.", "Mesh", "Topology"))
  {
  }
  public VertexFacets(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to examine.").Set(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1));
    inputs.AddInteger("Vertex Index", "Vi", "Index of mesh vertex.").Set(0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Direct Facets", "Fd", "Indices of all facets which directly rely on the specified vertex.", Grasshopper2.Parameters.Access.Twig);
    outputs.AddInteger("Indirect Facets", "Fi", "Indices of all facets which rely on a vertex coincident with the specified vertex.", Grasshopper2.Parameters.Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out int vi);
    access.VerifyDomain(vi, (0, mesh.Vertices.Count - 1), "vertex index");

    var directFacets = new List<int>();
    var indirectFacets = new List<int>();
    // Looking up the topology vertex is what makes faces of unwelded coincident vertices reachable
    // at all.
    var topIndex = mesh.TopologyVertices.TopologyVertexIndex(vi);

    foreach (var fi in mesh.TopologyVertices.ConnectedFaces(topIndex))
    {
      // Each connected face lands in exactly one list.
      if (mesh.Faces[fi].Touches(vi))
        directFacets.Add(fi);
      else
        indirectFacets.Add(fi);
    }

    access.SetTwig(0, Garden.TwigFromList(directFacets));
    
    access.SetTwig(1, Garden.TwigFromList(indirectFacets));
  }
}
