/*
 * Turns a SubD-convertible input into a mesh, either the control net or a subdivided approximation
 * at a chosen density. Inputs that SurfaceBroker.ToSubD cannot convert produce an error carrying
 * its failure text, and nothing is output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-595e-42cd-97be-d8964eb1fc0e")]
  [Author("AlexM")]
  public sealed class SubDToMesh : Component
  {
    public SubDToMesh() : base(new Nomen("SubD To Mesh", "Convert a subdivision surface into a mesh.", "Surface", "SubD", 100, Rank.Normal)) { }
    public SubDToMesh(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to convert.");
      inputs.AddInteger("Density", "Ds", "Density, or level of subdivision, of the resulting mesh. Use -1 to extract the control-net mesh.", new UiInteger(2, -1, 8));
    }
    protected override void AddOutputs(OutputAdder outputs) => outputs.AddMesh("Mesh", "Ms", "Mesh approximation of the SubD limit surface.");
    protected override void Process(IDataAccess access)
    {
      access.GetItem(SubDParam, out object? subD);
      // Reads the density input by its literal index 1, which has no named constant.
      access.GetItem(1, out int density);
      var surface = SurfaceBroker.ToSubD(subD, out string failure);
      if (surface is null) access.AddError("SubD input fault.", $"The '{access.NameIn(SubDParam)}' parameter does not contains a SubD compliant shape: {failure}");
      else
      {
        // Before the mesh type is chosen, RectifyDomain receives density by reference together
        // with the range -1 to 5.
        access.RectifyDomain(ref density, (-1, 5), "density");
        // -1 selects the control-net mesh; any other value is passed to Mesh.CreateFromSubD as the
        // subdivision level.
        if (density == -1) access.SetItem(MeshParam, Mesh.CreateFromSubDControlNet(surface));
        else access.SetItem(MeshParam, Mesh.CreateFromSubD(surface, density));
      }
    }

    const int SubDParam = 0;
    const int MeshParam = 0;
  }
}
