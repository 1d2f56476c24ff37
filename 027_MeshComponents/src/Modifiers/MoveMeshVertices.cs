/*
 * Adds one motion vector to each vertex of a copied mesh, taking the vectors from a twig. Vertices
 * whose vector is invalid are collected and deleted after the loop. Normals can be rebuilt at the
 * end.
 */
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
  [IoId("00000000-0f57-4c12-a365-48957323bd39")]
  [Author("AlexK")]
  public sealed class MoveMeshVertices : Component
  {
    public MoveMeshVertices() : base(new Nomen("Move Mesh Vertices", "Move vertices of an existing mesh using per-vertex motion vectors.", "Mesh", "Modifiers", 40))
    { }

    public MoveMeshVertices(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh to modify.").Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1,1), new Interval(-1,1), 2, 2));
      // The default mesh is a 2 by 2 face plane, which has 3 × 3 = 9 vertices, so the nine default
      // vectors give one vector for each vertex.
      inputs.AddVector("Vectors", "Vc", "Per-vertex motion vectors.", Access.Twig).Set(new Vector3d(0,0,0.5), new Vector3d(0,0,0.2), new Vector3d(0,0,0.3), new Vector3d(0,0,0.2), new Vector3d(0,0,0.3), new Vector3d(0,0,0.5), new Vector3d(0,0,0.3), new Vector3d(0,0,0.2), new Vector3d(0,0,0.5));
      inputs.AddBoolean("Recompute Normals", "Rn", "Recompute the mesh normals to reflect the change in shape.", ("Recompute", "Recompute normals based on new shape."), ("Retain", "Retain the existing normals.")).Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with moved vertices.");
    }

    protected override void Process(IDataAccess access)
    {
      Mesh ms;
      access.GetItem(0, out ms);
      access.GetTwig(1, out Twig<Vector3d> v);
      access.GetItem(2, out bool recompute);

      // With no vectors the input mesh goes out unchanged and uncopied.
      if(v.ItemCount == 0)
      {
        access.SetItem(0, ms);
        return;
      }

      ms = ms.DuplicateMesh();
      int vertexCount = ms.Vertices.Count;
      // The removal set is only created once an invalid vector turns up, so the usual case
      // allocates nothing.
      HashSet<int> rm = null;
      for (int i = 0; i < vertexCount; i++)
      {
        // The vector for vertex i is found by passing i and the twig's LeafCount through
        // Maths.Wrap.
        int u = Maths.Wrap(i, 0, v.LeafCount);

        // A null vector leaves its vertex where it is.
        if (v.NullAt(u))
          continue;

        var vec = v.ItemAt(u);

        if (!vec.IsValid)
        {
          if (rm is null)
            rm = new HashSet<int>();

          // Vertices are only marked here and removed after the loop, so the indices i used for
          // the remaining moves still match the unchanged vertex list.
          rm.Add(i);
          continue;
        }

        var pt = ms.Vertices.Point3dAt(i);
        pt += vec;
        ms.Vertices.SetVertex(i, pt);
      }

      // Remove is given true for the same flag DeleteVertices exposes as Triangulate.
      if(rm is not null)
        ms.Vertices.Remove(rm, true);

      // Normals are rebuilt after any removal so they match the final shape and vertex set.
      if (recompute)
        ms.RebuildNormals();

      access.SetItem(0, ms);
    }
  }
}
