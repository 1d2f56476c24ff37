/*
 * Rebuilds a surface to new control point counts along one or both parameter directions. The input
 * is converted to a Rhino surface first. A missing count leaves its direction alone, and missing
 * degrees fall back to the surface's own degrees. Which counts are present decides between a
 * one-direction rebuild and a full rebuild. When there is nothing to rebuild, or rebuilding fails,
 * the input is passed through unchanged.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
  [Author("JordanP")]
  [IoId("00000000-3ad4-4f39-83eb-72f7a68762a2")]
  public sealed class RebuildSurface
    : Component
  {
    public RebuildSurface()
      : base(new Nomen(
          "Rebuild Surface",
          "Rebuild a surface to a new control point count.",
          "Surface",
          "Modifier",
          1, (Rank)10))
    {
    }

    public RebuildSurface(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf",
        "Surface to rebuild.",
        Access.Item);
      inputs.AddInteger("U Count", "Nu",
        "Optional point count along the U direction. " +
        "When left blank, the surface will not be rebuild in the U direction.",
        new UiInteger(10, 2, 100),
        Access.Item, Requirement.MayBeMissing);
      inputs.AddInteger("V Count", "Nv",
        "Optional point count along the V direction. " +
        "When left blank, the surface will not be rebuild in the V direction.",
        new UiInteger(10, 2, 100),
        Access.Item, Requirement.MayBeMissing);
      inputs.AddInteger("U Degree", "Du",
        "Optional surface degree override along the U direction.",
        new UiInteger(3, 1, 11),
        Access.Item, Requirement.MayBeMissing);
      inputs.AddInteger("V Degree", "Dv",
        "Optional surface degree override along the V direction.",
        new UiInteger(3, 1, 11),
        Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Surface", "Sf",
        "Surface rebuild with new control point count.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object input);
      // A conversion issue is reported as an error even when a surface still comes back. Only a
      // null surface stops processing, and then the raw input is echoed to the output.
      var s = SurfaceBroker.ToSurface(input, out string issue);
      if (!string.IsNullOrWhiteSpace(issue))
        access.AddError($"The '{access.NameIn(0)}' input does not contain valid surface data.", issue);
      if (s is null)
      {
        access.SetItem(0, input);
        return;
      }

      // int.MinValue marks an absent count, and any negative count is treated the same way below.
      // For example, U = 8 with V left empty leads to a U-only rebuild to 8 points.
      if (!access.GetItem(1, out int u)) u = int.MinValue;
      if (!access.GetItem(2, out int v)) v = int.MinValue;
      if (!access.GetItem(3, out int du)) du = s.Degree(0);
      if (!access.GetItem(4, out int dv)) dv = s.Degree(1);
      // With neither count usable, the surface is not rebuilt and the input is output as is.
      if (u < 0 && v < 0)
      {
        access.SetItem(0, input);
        return;
      }

      Rhino.Geometry.NurbsSurface rebuild;
      // Only V given: direction index 1 is rebuilt to v points with a normal loft type and a 0.01
      // tolerance, and U is left as it is.
      if (u < 0)
      {
        access.RectifyDomain(ref v, (2, int.MaxValue), "V count");
        access.RectifyDomain(ref dv, (1, 11), "V degree");
        rebuild = s.RebuildOneDirection(1, v, LoftType.Normal, 0.01);
      }
      else if (v < 0)
      {
        access.RectifyDomain(ref u, (2, int.MaxValue), "U count");
        access.RectifyDomain(ref du, (1, 11), "U degree");
        rebuild = s.RebuildOneDirection(0, u, LoftType.Normal, 0.01);
      }
      else
      {
        access.RectifyDomain(ref u, (2, int.MaxValue), "U count");
        access.RectifyDomain(ref v, (2, int.MaxValue), "V count");
        access.RectifyDomain(ref du, (1, 11), "U degree");
        access.RectifyDomain(ref dv, (1, 11), "V degree");
        // Both counts given: a full rebuild using degrees and counts that have each been through
        // RectifyDomain, for example du = dv = 3, u = 10, v = 6.
        rebuild = s.Rebuild(du, dv, u, v);
      }
      // A null result from any rebuild path is an error, and the original input is output instead.
      if (rebuild is null)
      {
        access.AddError(
          "The input surface could not be rebuild.",
          "The surface rebuilding algorithm failed to produce a result, the " +
          "original surface will be outputted.");
        access.SetItem(0, input);
      }
      else
        access.SetItem(0, rebuild);
    }
  }
}
