/*
 * Converts a mesh into a SubD, with optional corner detection and interior creases. The creation
 * options begin with both corner tests off. Each corner test is switched on only when its angle
 * input was supplied. The interior crease toggle selects whether mesh double edges become creases.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [Obsolete]
  [IoId("00000000-812b-4604-bd72-95d76964a95b")]
  [Author("Contributor2")]
  public sealed class SubDFromMesh_Obsolete : Component
  {
    public SubDFromMesh_Obsolete () : base(new Nomen("SubD From Mesh", "Convert a mesh into a SubD surface.", "Surface", "SubD", 1, Rank.Hidden))
    {
    }


    public SubDFromMesh_Obsolete (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      var mesh = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 2)), 3, 3, 3);

      inputs.AddMesh("Mesh", "Ms", "Mesh to convert.").Set(new[] { mesh });
      inputs.AddBoolean("Interior Creases", "Ic", "Interior crease state. When true, unwelded edges in the mesh become creases in the subd.")
        .Set(new[] { false });
      inputs.AddAngle("Convex Corner", "Cv", "Optional convex corner angle threshold.", Access.Item, Requirement.MayBeMissing);
      inputs.AddAngle("Concave Corner", "Cc", "Optional concave corner angle threshold.", Access.Item, Requirement.MayBeMissing);
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on mesh.");
    }


    protected override void Process (IDataAccess access)
    {
      access.GetItem(index: 0, out Mesh o);
      access.GetItem(index: 1, out bool creases);
      // Both angle inputs are optional, so GetItem's result decides whether each corner test is
      // enabled.
      var convexValid = access.GetItem(index: 2, out Angle convex);
      var concave = access.GetItem(index: 3, out Angle taproot);

      // Start with no corner tests, so a missing angle leaves that kind of corner undetected.
      var opt = new SubDCreationOptions()
      {
        ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.None,
        ConcaveCornerTest = SubDCreationOptions.ConcaveCornerOption.None,
        InteriorCreaseTest = creases
          ? SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge
          : SubDCreationOptions.InteriorCreaseOption.None,
      };

      if (convexValid)
      {
        // Convex corners are tested at mesh corners using the supplied angle as the maximum, with
        // an edge-count limit of 100.
        opt.ConvexCornerTest = SubDCreationOptions.ConvexCornerOption.AtMeshCorner;
        opt.MaximumConvexCornerAngleRadians= convex.Radians;
        opt.MaximumConvexCornerEdgeCount= 100;
      }

      if (concave)
      {
        // Concave corners use the supplied angle as the minimum, with the minimum edge count set
        // to 0.
        opt.ConcaveCornerTest = SubDCreationOptions.ConcaveCornerOption.AtMeshCorner;
        opt.MinimumConcaveCornerAngleRadians = taproot.Radians;
        opt.MinimumConcaveCornerEdgeCount = 0;
      }

      access.SetItem(0, SubD.CreateFromMesh(o, opt));
    }
  }
}
