/*
 * Moves every vertex of a copy of the input mesh by the vector a field returns at that vertex.
 * Vertices where the field gives an invalid vector are collected and removed after the loop.
 * Normals are optionally rebuilt to fit the new shape.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2;
using Eto.Forms;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry.Collections;

namespace MeshComponents.Modifiers;

[IoId("00000000-80bf-489b-965b-b7493b034313")]
[Author("ObleDor")]
public sealed class WarpMeshVertices : Component
{
  public WarpMeshVertices() : base(new Nomen("Warp Mesh Vertices", "Move the vertices of an existing mesh using a vector field.", "Mesh", "Modifiers", 40, Rank.Normal, null)) { }
  public WarpMeshVertices(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to modify.").Set(Rhino.Geometry.Mesh.CreateFromSphere(new Rhino.Geometry.Sphere(Rhino.Geometry.Plane.WorldXY, 10), 100, 50));
    inputs.AddField("Motion Field", "Mf", "Vector field for vertex motion.").Set(new SimplexVectorField(Rhino.Geometry.Plane.WorldXY, 1, 0.1, 0.5, 3.0, 0.5));
    inputs.AddBoolean("Recompute Normals", "Rn", "Specifies whether to recompute the normals of the mesh to reflect the change in shape.", ("Recompute", "Recompute normals based on new shape."), ("Retain", "Retain the existing normals.")).Set(true);
    inputs[0].Display = ObjectDisplay.Hidden;
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with warped vertices.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out Field motionField);
    access.GetItem(2, out bool recomputeNormals);
    mesh = mesh.DuplicateMesh();
    int count = mesh.Vertices.Count;
    // The removal set is created only when the first invalid vector appears.
    HashSet<int> remove = null;
    for (int i = 0; i < count; i++)
    {
      // The vertex is read as a double precision point, both for sampling the field and for adding
      // the motion.
      var p = mesh.Vertices.Point3dAt(i);
      var motion = motionField.VectorAt(p);
      if (!motion.IsValid)
      {
        remove ??= new();
        // Removal is deferred because deleting inside the loop would shift later vertex indices
        // and throw i out of step.
        remove.Add(i);
        continue;
      }
      p += motion;
      mesh.Vertices.SetVertex(i, p);
    }
    if (remove is not null)
      mesh.Vertices.Remove(remove, true);
    // With Retain, the old normals stay even though the vertices have moved.
    if (recomputeNormals)
      mesh.RebuildNormals();
    access.SetItem(0, mesh);
  }
}
