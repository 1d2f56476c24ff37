/*
 * Deletes the vertices at the given indices from a copy of the input mesh. Process checks each
 * index against the vertex count, drops and warns about any that fall outside it, and passes the
 * rest to the vertex list's Remove together with the triangulate flag.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
  [IoId("00000000-10fa-4bab-adc9-a9b750dbf5f8")]
  [Author("AlexK")]
  public sealed class DeleteVertices : Component
  {
    public DeleteVertices() : base(new Nomen("Delete Vertices", "Delete mesh vertices whose indices are included in a given list.", "Mesh", "Modifiers", 20))
    { }

    public DeleteVertices(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default 4 by 4 face plane has 5 × 5 = 25 vertices, so the default indices 0, 1 and 2
      // are all in range.
      inputs.AddMesh("Mesh", "Ms", "Mesh whose vertices to delete.").Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), 4, 4));
      inputs.AddInteger("Indices", "Ix", "Vertex indices to delete.", Access.Twig).Set(0, 1, 2);
      inputs.AddBoolean("Triangulate", "Tr", "Triangulate partially affected quads.").Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh without the indexed vertices");
    }

    protected override void Process(IDataAccess access)
    {
      Mesh ms;
      access.GetItem(0, out ms);
      access.GetTwig(1, out Twig<int> ix);
      access.GetItem(2, out bool triangulate);

      // An empty index twig returns the input mesh as it is, without copying it.
      if (ix.ItemCount == 0)
      {
        access.SetItem(0, ms);
        return;
      }

      int vertexCount = ms.Vertices.Count;

      var indices = new List<int>();
      foreach (int i in ix.NonNullItems)
      {
        // With 25 vertices, -1 and 25 each add a warning and are skipped, while 24 is kept; a
        // duplicate valid index is added again.
        if(i < 0 || i >= vertexCount)
          access.AddWarning("Invalid Index", "Valid vertex indices must be less than the mesh vertex count.");
        else
          indices.Add(i);
      }

      // The removal runs on a copy so the upstream mesh is not changed.
      ms = ms.DuplicateMesh();
      ms.Vertices.Remove(indices, triangulate);

      access.SetItem(0, ms);
    }
  }
}
