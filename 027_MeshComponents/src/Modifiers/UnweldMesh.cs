/*
 * Unwelds edges of a copy of the input mesh at the given angle threshold. It reports how many
 * edges became unwelded by counting unwelded topology edges on the input and again on the result.
 */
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
using Grasshopper2.Types.Numeric;

namespace MeshComponents.Modifiers;

[IoId("00000000-f489-43de-8c76-a5d1bbfef871")]
[Author("ObleDor")]
public sealed class UnweldMesh : Component
{
  public UnweldMesh() : base(new Nomen("Unweld Mesh", "Unweld all mesh edges whose adjacent facets form an angle sharper than a given threshold.", "Mesh", "Modifiers", 10, Rank.Normal, null)) { }
  public UnweldMesh(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose edges to unweld.").Set(Rhino.Geometry.Mesh.CreateFromSphere(new Rhino.Geometry.Sphere(Rhino.Geometry.Plane.WorldXY, 1), 8, 4));
    inputs.AddAngle("Unwelding Angle", "An", "Unweld angle. All edges whose adjacent facets form an angle sharper than this threshold will be unwelded.").Set(Angle.FromDegrees(0));
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with unwelded edges.");
    outputs.AddInteger("Count", "N", "Number of unwelded edges.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out Angle unweldingAngle);
    // before is counted on the input mesh, ahead of duplication, so it reflects the mesh as
    // supplied.
    int before = 0;
    for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      if (mesh.TopologyEdges.IsEdgeUnwelded(i))
        before++;
    mesh = mesh.DuplicateMesh();
    // The angle is passed in radians, and the second argument lets Unweld modify vertex normals
    // along the split edges.
    mesh.Unweld(unweldingAngle.Radians, true);
    int after = 0;
    for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      if (mesh.TopologyEdges.IsEdgeUnwelded(i))
        after++;
    access.SetItem(0, mesh);
    // The difference counts only edges newly unwelded by this call; for example, 4 unwelded edges
    // before and 10 after report 6.
    access.SetItem(1, after - before);
  }
}
