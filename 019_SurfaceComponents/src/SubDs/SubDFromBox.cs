/*
 * Builds a SubD from a box by meshing it with a set number of faces per direction and converting
 * that mesh. Face counts are clamped to the range 1 to 100000 before meshing. The Creases toggle
 * only switches the interior crease test of the conversion options.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-489e-4e46-af55-442dbdd5974a")]
  [Author("Contributor2")]
  public sealed class SubDFromBox : Component
  {
    public SubDFromBox () : base(new Nomen("SubD From Box", "Create a SubD surface from a box.", "Surface", "SubD", 2, (Rank)21))
    {
    }


    public SubDFromBox (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      inputs.AddBox("Box", "Bx", "Box for SubD control net.").Set(new[]
      {
        new Box(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), new Interval(-2, 2)),
      });

      inputs.AddInteger("X Faces", "Fx", "Number of faces in the box X direction.", new UiInteger(4, 1, 25));
      inputs.AddInteger("Y Faces", "Fy", "Number of faces in the box Y direction.", new UiInteger(4, 1, 25));
      inputs.AddInteger("Z Faces", "Fz", "Number of faces in the box Z direction.", new UiInteger(4, 1, 25));
      inputs.AddBoolean("Creases", "Cr", "When true, the box edges become sharp creases in the subdivision surface.").Set(new[] { false });
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on the input box.");
    }


    protected override void Process (IDataAccess access)
    {
      access.GetItem(index: 0, out Box b);
      access.GetItem(index: 1, out int x);
      access.GetItem(index: 2, out int y);
      access.GetItem(index: 3, out int z);
      access.GetItem(index: 4, out bool creases);
      // Clamp counts so the mesh call always gets at least one face per direction. For example, 0
      // becomes 1.
      access.RectifyDomain(ref x, (1, 100000), "x faces");
      access.RectifyDomain(ref y, (1, 100000), "y faces");
      access.RectifyDomain(ref z, (1, 100000), "z faces");

      // With the default of 4 in each direction, each side of the box gets a 4 by 4 grid of quads.
      var mesh = Mesh.CreateFromBox(b, x, y, z);
      // With creases on, SubD edges are creased where the mesh has double edges. With creases off,
      // no interior creases are made.
      var oof = new SubDCreationOptions()
      {
        InteriorCreaseTest = creases
          ? SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge
          : SubDCreationOptions.InteriorCreaseOption.None,
      };

      access.SetItem(0, SubD.CreateFromMesh(mesh, oof));
    }
  }
}
