/*
 * Reports three size figures for one input mesh: its raw vertex count, facet count and topological
 * edge count.
 */
using System;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-9061-4517-ae25-d44891f88351")]
  public sealed class MeshCounts : Component
  {
    public MeshCounts() : base(new Nomen("Mesh Counts", "Count the number of elements that make up a mesh shape.", "Mesh", "Topology", 10, Rank.Obscure)) { }

    // De-serialisation constructor:
    public MeshCounts(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a 2 by 2 grid on the XY plane spanning -1 to 1, which gives 9 vertices, 4
      // facets and 12 edges.
      inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", Access.Item, Requirement.MustExist)
        .Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 2, 2));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Vertex Count", "Vn", "Number of vertices in the mesh.", Access.Item);
      outputs.AddInteger("Facet Count", "Fn", "Number of facets in the mesh.", Access.Item);
      outputs.AddInteger("Edge Count", "En", "Number of edges in the mesh.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);

      // Output values:
      access.SetItem(0, mesh.Vertices.Count);
      access.SetItem(1, mesh.Faces.Count);
      access.SetItem(2, mesh.TopologyEdges.Count);
    }
  }
}
