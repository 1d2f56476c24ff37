/*
 * Turns a box and three facet counts into a box-shaped mesh by passing them to Rhino's
 * Mesh.CreateFromBox. Each solve reads the four inputs by index, in the order AddInputs registers
 * them.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Polytopes
{
  [IoId("00000000-bf89-4757-920e-250e22d126c2")]
  [Author("LeeT")]
  public sealed class MeshBox :Component
  {
    public MeshBox()
      : base(new Nomen("Mesh From Box", "Create a box-shaped mesh with a specific number of facets in each direction.",
          "Mesh",
          "Polytope",
          1, Rank.Normal))
    {
    }

    public MeshBox(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default box is centred on the world origin in X and Y, spanning 2 by 4 units, and
      // rises from the XY plane to a height of 0.5.
      inputs.AddBox("Box", "Bx", "Box for mesh.", Access.Item).Set(
        new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-2, 2), new Interval(0, 0.5)));

      // Each count slider defaults to 10 facets, within a range of 1 to 25.
      inputs.AddInteger("X Facets", "X", "Number of facets in the box x direction.", new UiInteger(10, 1, 25));

      inputs.AddInteger("Y Facets", "Y", "Number of facets in the box y direction.", new UiInteger(10, 1, 25));

      inputs.AddInteger("Z Facets", "Z", "Number of facets in the box z direction.", new UiInteger(10, 1, 25));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Box shaped mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);
      access.GetItem(1, out int x);
      access.GetItem(2, out int y);
      access.GetItem(3, out int z);
      // The counts pass through RectifyPositive by reference, so whatever value it leaves is the
      // one CreateFromBox receives. The string names the count in any message it reports.
      access.RectifyPositive(ref x, "X facets");
      access.RectifyPositive(ref y, "Y facets");
      access.RectifyPositive(ref z, "Z facets");
      access.SetItem(0, Mesh.CreateFromBox(box, x, y, z));
    }
  }
}
