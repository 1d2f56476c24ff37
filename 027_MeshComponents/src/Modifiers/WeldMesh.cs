/*
 * Welds edges of a copy of the input mesh at the given angle threshold. It reports how many edges
 * were welded as the drop in unwelded topology edges between the input and the result.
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

[IoId("00000000-8892-4bde-9a9a-ea0f28918466")]
[Author("ObleDor")]
public sealed class WeldMesh : Component
{
  public WeldMesh() : base(new Nomen("Weld Mesh", "Weld all edges in a mesh whose adjacent facets form an angle exceeding a given threshold.", "Mesh", "Modifiers", 10, Rank.Normal, null)) { }
  public WeldMesh(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose edges to weld.").Set(Rhino.Geometry.Mesh.CreateFromBox(new BoundingBox(-1, -1, -1, 1, 1, 1), 4, 4, 4));
    inputs.AddAngle("Welding Angle", "An", "All edges whose adjacent facets form an angle larger than this threshold will be welded.").Set(Angle.FromDegrees(180));
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with welded edges.");
    outputs.AddInteger("Count", "N", "Number welded edges.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out Angle weldingAngle);
    // before is counted on the input mesh, ahead of duplication.
    int before = 0;
    for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      if (mesh.TopologyEdges.IsEdgeUnwelded(i))
        before++;
    mesh = mesh.DuplicateMesh();
    // Weld takes radians, so the default of 180 degrees is passed as pi.
    mesh.Weld(weldingAngle.Radians);
    int after = 0;
    for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      if (mesh.TopologyEdges.IsEdgeUnwelded(i))
        after++;
    access.SetItem(0, mesh);
    // before minus after gives the number of edges welded: 12 unwelded edges going down to 0
    // reports 12.
    access.SetItem(1, before - after);
  }
}
