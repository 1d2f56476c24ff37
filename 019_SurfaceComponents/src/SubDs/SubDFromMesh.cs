/*
 * Converts one mesh into a SubD through a SubDCreationOptions object built from the inputs. Both
 * corner tests start disabled. A corner test is switched on only when its optional angle input
 * actually supplied a value, which is detected from the boolean returned by GetItem. The interior
 * crease test and vertex interpolation map directly from the two boolean inputs, and the finished
 * options go to SubD.CreateFromMesh.
 */
using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-dc3f-4121-a178-9b8b54dc0b20")]
  [Author("ObleDor")]
  public sealed class SubDFromMesh : Component
  {
    public SubDFromMesh() : base(new Nomen("SubD From Mesh", "Convert a mesh into a SubD surface.", "Surface", "SubD", 1, (Rank)43)) { }

    public SubDFromMesh(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is a box two units on a side, resting on the world XY plane, meshed with
      // three faces along each direction.
      Mesh mesh = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 2)), 3, 3, 3);
      ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to convert.")).Set([mesh]);

      ((Parameter<bool>)inputs.AddBoolean("Interior Creases", "Ic", "Interior crease state. When true, unwelded edges in the mesh become creases in the subd.")).Set([false]);

      inputs.AddAngle("Convex Corner", "Cv", "Optional convex corner angle threshold.", Access.Item, Requirement.MayBeMissing);
      inputs.AddAngle("Concave Corner", "Cc", "Optional concave corner angle threshold.", Access.Item, Requirement.MayBeMissing);

      ((Parameter<bool>)inputs.AddBoolean("Interpolate", "Ip", "If true, the SubD surface passes through the mesh vertices.")).Set([false]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<Mesh>(0, out Mesh mesh);
      access.GetItem<bool>(1, out bool interior_creases);
      // Both angle inputs are MayBeMissing, so the return value of GetItem tells whether an angle
      // was given. False leaves the matching corner test off.
      bool convex_corners = access.GetItem<Angle>(2, out Angle convex_corner);
      bool concave_corners = access.GetItem<Angle>(3, out Angle concave_corner);
      access.GetItem<bool>(4, out bool interpolate);

      // The corner tests default to None so that an omitted angle adds no corner handling. When
      // the crease flag is true, creases are placed at doubled (unwelded) mesh edges.
      SubDCreationOptions options = new()
      {
        ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.None,
        ConcaveCornerTest = SubDCreationOptions.ConcaveCornerOption.None,
        InteriorCreaseTest = interior_creases ? SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge : SubDCreationOptions.InteriorCreaseOption.None
      };

      // Switching to AtMeshCorner is what makes the angle and edge count fields below take effect.
      // The Angle value is passed in radians to match the option field.
      if (convex_corners)
      {
        options.ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.AtMeshCorner;
        options.MaximumConvexCornerAngleRadians = convex_corner.Radians;
        options.MaximumConvexCornerEdgeCount = 100;
      }

      // Mirrors the convex branch, but the concave test uses a minimum angle where the convex test
      // uses a maximum.
      if (concave_corners)
      {
        options.ConcaveCornerTest = SubDCreationOptions.ConcaveCornerOption.AtMeshCorner;
        options.MinimumConcaveCornerAngleRadians = concave_corner.Radians;
        options.MinimumConcaveCornerEdgeCount = 0;
      }

      // This is set last, after both corner branches, and applies whether or not any corner test
      // was enabled.
      options.InterpolateMeshVertices = interpolate;

      access.SetItem(0, SubD.CreateFromMesh(mesh, options));
    }
  }
}
