/*
 * Turns a triangle into a mesh with a given number of edges along each side. After
 * RectifyPositive, the count is handed to the triangle's own ToMesh call.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("BDE7E8C3-8D61-4A2F-9969-42172221F87B")]
  [Author("ObleDor")]
  public sealed class MeshTriangle : Component
  {
    public MeshTriangle() : base(new Nomen("Mesh From Triangle", "Create a  triangular mesh with a custom density.", 
      "Mesh", "Polytope", 1, (Rank)21)) { }
    public MeshTriangle(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTriangle("Triangle", "Tr", "Triangular boundary for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Triangle[] { new Triangle(Rhino.Geometry.Point3d.Origin, new Rhino.Geometry.Point3d(1,0,0), new Rhino.Geometry.Point3d(1,1,0)) });
      // The default triangle has corners (0,0,0), (1,0,0) and (1,1,0), and the slider starts at 3
      // edges per side.
      inputs.AddInteger("Divisions", "Dv", "Number of mesh edges per triangle edge", new UiInteger(3, 1, 100));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Triangular mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      // Indices 0 and 1 follow the order in which AddInputs registers the inputs.
      access.GetItem(0, out Triangle tri);
      access.GetItem(1, out int divisions);
      access.RectifyPositive(ref divisions, "divisions");

      access.SetItem(0, tri.ToMesh(divisions));
    }
  }
}
