/*
 * Lists the other mesh vertices that share the topology vertex of a given vertex, that is, its
 * unwelded coincident copies, together with their count.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace MeshComponents.Topology;

[IoId("00000000-6d2b-410d-a583-a0e93be0ddba"), Author("JaneQ")]
public sealed class VertexRoommates : Component
{
  public VertexRoommates() : base(new Grasshopper2.UI.Nomen("Vertex Roommates", "Extract the indices of all vertices coincident with the given vertex.", "Mesh", "Topology"))
  {
  }
  public VertexRoommates(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh for roommate extraction.").Set(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1));
    inputs.AddInteger("Vertex Index", "Vi", "Index of mesh vertex.").Set(0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Roommate Indices", "Ri", "Indices of all vertices coincident with the given vertex.", Grasshopper2.Parameters.Access.Twig);
    outputs.AddInteger("Roommate Count", "Rc", "Number of coincident vertices. Zero means the vertex is fully welded, one or higher indicates the vertex is on an unwelded edge.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out int vi);

    // Unlike the sibling components, vi is not range-checked before the topology lookup.
    int ui = mesh.TopologyVertices.TopologyVertexIndex(vi);
    var list = mesh.TopologyVertices.MeshVertexIndices(ui);

    // A topology vertex holding one mesh vertex holds only vi itself, so the vertex is welded and
    // the count is zero.
    if (list.Length <= 1)
    {
      access.SetTwig(0, Garden.TwigEmpty<int>());
      access.SetItem(1, 0);
    }
    else
    {
      // After vi is removed with RemoveAll, the length of the remaining array is reported as the
      // roommate count.
      list = list.RemoveAll(vi);
      access.SetTwig(0, list);
      access.SetItem(1, list.Length);
    }
  }
}
