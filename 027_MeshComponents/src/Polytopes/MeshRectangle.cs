/*
 * Produces a flat grid mesh that spans a rectangle, with separate facet counts along its x and y
 * directions. Process reads the three inputs by their position in AddInputs and passes both counts
 * through RectifyPositive. Rhino's Mesh.CreateFromPlane then builds the grid from the rectangle's
 * plane and its X and Y intervals.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("3D50E42B-8B90-4238-8364-4FC4A003FB75")]
  [Author("ObleDor")]
  public sealed class MeshRectangle : Component
  {
    public MeshRectangle() : base(new Nomen("Mesh From Rectangle", "Create a rectangular mesh with a specific number of rows and columns.",
      "Mesh", "Polytope", 1, (Rank)43)) { }
    public MeshRectangle(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRectangle("Rectangle", "Rc", "Rectangular boundary for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Rectangle3d[]{ new Rectangle3d(Plane.WorldXY, new Interval(0.0, 2.0), new Interval(0.0, 1.0)) });
      inputs.AddInteger("X Facets", "X", "Number of facets in the x direction.", new UiInteger(10, 1, 100));
      inputs.AddInteger("Y Facets", "Y", "Number of facets in the y direction.", new UiInteger(10, 1, 100));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Rectangular mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rectangle3d rec);
      access.GetItem(1, out int faces_x);
      access.GetItem(2, out int faces_y);
      access.RectifyPositive(ref faces_x, "X faces");
      access.RectifyPositive(ref faces_y, "Y faces");

      // The mesh has faces_x by faces_y quads, so the defaults of 10 and 10 give 100 facets over
      // the 2 by 1 rectangle.
      access.SetItem(0, Mesh.CreateFromPlane(rec.Plane, rec.X, rec.Y, faces_x, faces_y));
    }
  }
}
