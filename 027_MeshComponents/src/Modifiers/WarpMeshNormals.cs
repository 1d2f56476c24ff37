/*
 * Replaces every vertex normal of a copy of the input mesh with the unitised vector a field
 * returns at that vertex's position. Vertex positions and faces are left unchanged.
 */
using System.Linq;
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

namespace MeshComponents.Modifiers;

[IoId("00000000-96ae-4ddd-90ef-18a4894458f4")]
[Author("ObleDor")]
public sealed class WarpMeshNormals : Component
{
  public WarpMeshNormals() : base(new Nomen("Warp Mesh Normals", "Assign vertex normals from a vector field to an existing mesh.", "Mesh", "Modifiers", 50, Rank.Normal, null)) { }
  public WarpMeshNormals(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to modify.").Set(Rhino.Geometry.Mesh.CreateFromSphere(new Rhino.Geometry.Sphere(Rhino.Geometry.Plane.WorldXY, 10), 100, 50));
    inputs.AddField("Normal Field", "Nf", "Vector field for normals.").Set(new SimplexVectorField(Rhino.Geometry.Plane.WorldXY, 1, 0.1, 0.5, 3.0, 0.5));
    // The preview of the mesh input is hidden.
    inputs[0].Display = ObjectDisplay.Hidden;
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with warped normals.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out Field normalField);
    // The normal array is filled from the input mesh before duplication; the duplicate keeps the
    // same vertices, so index i still matches vertex i.
    var normals = new Rhino.Geometry.Vector3f[mesh.Vertices.Count];
    for (int i = 0; i < normals.Length; i++)
    {
      var p = mesh.Vertices[i];
      // The field is sampled at the single precision vertex position.
      var v = normalField.VectorAt(p);
      // Only the direction is kept; unitising discards the magnitude the field returned.
      v.Unitize();
      normals[i] = v.To3f();
    }
    mesh = mesh.DuplicateMesh();
    mesh.Normals.SetNormals(normals);
    access.SetItem(0, mesh);
  }
}
