/*
 * Meshes a tube shape with separate facet counts around it, along its sides and across its caps.
 * All three counts are passed to the tube's own ToMesh call.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("512EFC84-96B4-4258-9069-CEDD6D40230B")]
  [Author("ObleDor")]
  public sealed class MeshTube : Component
  {
    public MeshTube() : base(new Nomen("Mesh From Tube", "Create a tube-shaped mesh with a specific number of facets.",
      "Mesh", "Polytope", 2, (Rank)21)) { }
    public MeshTube(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTube("Tube", "Tb", "Tube envelope for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Tube[] { new Tube(Rhino.Geometry.Plane.WorldXY, 2.0, 1.0, 0.5, double.PositiveInfinity) });
      inputs.AddInteger("Around Facets", "Af", "Number of facets around the tube.", new UiInteger(30, 1, 60));
      inputs.AddInteger("Vertical Facets", "Vf", "Number of facets along the sides of the tube.", new UiInteger(1, 1, 30));
      inputs.AddInteger("Cap Facets", "Cf", "Number of facets on the caps of the tube.", new UiInteger(1, 1, 30));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Tube shaped mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Tube tube);
      access.GetItem(1, out int around);
      access.GetItem(2, out int vertical);
      access.GetItem(3, out int caps);
      // Around facets are checked against a lower bound of 3, while the vertical and cap counts go
      // through RectifyPositive.
      access.RectifyDomain(ref around, (3, int.MaxValue), "around facets");
      access.RectifyPositive(ref vertical, "vertical facets");
      access.RectifyPositive(ref caps, "cap facets");

      // The counts are passed in the order around, vertical, caps, which matches input indices 1,
      // 2 and 3 read above.
      access.SetItem(0, tube.ToMesh(around, vertical, caps));
    }
  }
}
