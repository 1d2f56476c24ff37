/*
 * Colours a mesh by local wall thickness. The shape is turned into a mesh and the optional upper
 * limit is capped at the length of its bounding-box diagonal. Rhino's thickness analysis is run
 * against that mesh. Each measured vertex gets a colour: red at or below the lower limit, yellow
 * at or above the upper limit, and the remapped gradient in between.
 */
using System;
using System.Drawing;
using System.Linq;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Analysis;

[IoId("00000000-eb8d-4a8a-abba-f0800246320b")]
[Author("ObleDor")]
public sealed class ThicknessShader : Component
{
  public ThicknessShader()
    : base(new Nomen("Thickness Display", "Display the local thickness of a surface or a mesh.",
      "Display", "Analysis", 3,
      rank: Rank.Normal)) { }
  public ThicknessShader(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Shape", "Sh", "Surface or mesh to analyse.");
    inputs.AddNumber("Lower Limit", "Mn", "Lower thickness limit. Regions thinner than this limit will be drawn in red.")
      .Set(1.0);
    inputs.AddNumber("Upper Limit", "Mx", "Optional upper thickness limit. Regions thicker than this limit will be drawn in yellow.", requirement: Requirement.MayBeMissing);
    inputs.AddGradient("Gradient", "Gr", "Visualisation gradient to be used between the limits.")
      .Set(StandardGradients.Delta);

    inputs[0].Display = ObjectDisplay.Visible;
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object shape);
    var mesh = DraftAngleShader.ShapeToMesh(shape, 0.0);
    // The bounding-box diagonal is a size no thickness sample can meaningfully exceed, so it
    // serves as the default upper limit and as a cap.
    var boxDim = mesh.GetBoundingBox(true).Diagonal.Length;

    access.GetItem(1, out double downLo);
    access.RectifyDomain(ref downLo, (0.0, double.PositiveInfinity), "lower limit");
    // The upper limit must not be below the lower limit. Whether it was supplied decides, after
    // the analysis, if it is replaced by the largest measured thickness.
    var peaked = access.GetItem(2, out double upLo);
    if (peaked)
      access.RectifyDomain(ref upLo, (downLo, double.PositiveInfinity), "upper limit");
    else
      upLo = boxDim;
    upLo = Math.Min(upLo, boxDim);

    access.GetItem(3, out Gradient gradient);

    // The search distance is the capped upper limit plus 0.1, and the solution token lets the
    // computation be cancelled. A null result is reported as an error and leaves the output unset.
    var thickness = Mesh.ComputeThickness([mesh], upLo + 0.1, access.Solution.Token);
    if (thickness is null)
    {
      access.AddError("Thickness Failure", "Thickness diagnostic failed to compute.");
      return;
    }

    // Compute upper limit when there is no upper limit.
    if (!peaked)
    {
      // Without a user limit, the gradient range ends at the thickest measured sample rather than
      // at the bounding-box diagonal.
      upLo = 0.0;
      for (int i = 0; i < thickness.Length; i++)
        upLo = Math.Max(upLo, thickness[i].Thickness);
      upLo = upLo.Next(32);
    }

    // Remapping stretches the gradient across [lower, upper], so thickness values index it
    // directly.
    gradient = gradient.Remap(downLo, upLo);

    var colours = new System.Drawing.Color[mesh.Vertices.Count];
    // Vertices that receive no thickness measurement keep this yellow.
    colours.SetAll(OpenColor.Yellow5.ToGdi());
    for (int i = 0; i < thickness.Length; i++)
    {
      var meas = thickness[i];
      Eto.Drawing.Color rgb;
      // Values within a small Next/Prev margin of either limit snap to the solid limit colours
      // instead of the gradient ends.
      if (meas.Thickness <= downLo.Next(16))
        rgb = OpenColor.Red8;
      else if (meas.Thickness >= upLo.Prev(16))
        rgb = OpenColor.Yellow5;
      else
        rgb = gradient.ColourAt(meas.Thickness);
      colours[meas.VertexIndex] = rgb.ToGdi();
    }

    mesh.VertexColors.SetColors(colours);
    access.SetItem(0, mesh);
  }
}
