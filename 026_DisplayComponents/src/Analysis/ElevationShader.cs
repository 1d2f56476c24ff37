/*
 * Colours a mesh by signed distance from a zero plane, with an optional second gradient for points
 * below it. The shape is meshed at accuracy 1 and each vertex's elevation is measured. The
 * gradients are remapped over the observed range, then one colour is chosen per vertex.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Documentation;
using Rhino.Geometry;
using GdiColour = System.Drawing.Color;
using ColourExtensionMethods = Grasshopper2.Extensions.ColourExtensionMethods;
using Grasshopper2.Parameters;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-87ea-4506-9bf4-4c667de38ede")]
  [Author("ObleDor")]
  public sealed class ElevationShader : Component
  {
    #region constructors
    public ElevationShader()
      : base(new Nomen(name: "Elevation Display",
                       info: "Paint a surface based on elevation.",
                       chapter: "Display", section: "Analysis", slot: 3, Rank.Normal)) { }

    public ElevationShader(IReader reader) : base(reader)
    { }
    #endregion

    #region methods
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Surface or mesh to analyse.", Access.Item);
      inputs.AddPlane("Zero", "Zr", "Zero elevation plane.", Access.Item).Set(Plane.WorldXY);
      inputs.AddGradient("Above", "Ab", "Colour gradient for elevations.", Access.Item).Set(StandardGradients.Logarithmic);
      inputs.AddGradient("Below", "Bl", "Optional override gradient for the below zero elevations.", Access.Item, Requirement.MayBeMissing);
      inputs[0].Display = ObjectDisplay.Visible;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(1, out Plane plane);
      access.GetItem(2, out Gradient gradient);
      access.GetItem(3, out Gradient gradient2);

      // Accuracy 1 caps edge length for breps and surfaces at one unit and gives boxes about one
      // division per unit of side length.
      var mesh = DraftAngleShader.ShapeToMesh(shape, 1.0);

      var minimumElevation = double.PositiveInfinity;
      var maximumElevation = double.NegativeInfinity;
      var elevations = new double[mesh.Vertices.Count];
      for (var i = 0; i < elevations.Length; i++)
      {
        var position = mesh.Vertices[i];
        // Plane.DistanceTo is signed: positive on the side the plane normal points to, negative on
        // the other.
        var elevation = plane.DistanceTo(position);
        elevations[i] = elevation;

        minimumElevation = Math.Min(minimumElevation, elevation);
        maximumElevation  = Math.Max(maximumElevation, elevation);
      }
      
      // Remap gradients
      if (gradient2 is null)
      {
        gradient = gradient.RemapAutomatic(minimumElevation, maximumElevation);
      }
      else
      {
        // With a Below gradient the range is split at zero: for elevations from -4 to 6, Above is
        // remapped over 0..6 and Below over -4..0.
        gradient = gradient.RemapAutomatic(Math.Max(minimumElevation,0 ), maximumElevation);
        gradient2 = gradient2.RemapAutomatic(minimumElevation, Math.Min(maximumElevation, 0));
      }
      // Set vertex colours
      var colours = new GdiColour[mesh.Vertices.Count];
      for (var i = 0; i < colours.Length; i++)
      {
        var elevation = elevations[i];
        // Only strictly negative elevations use Below. A vertex exactly on the plane takes the
        // Above gradient, and so does every vertex when Below is missing.
        var colourEto = (elevation < 0 && gradient2 is not null) ? gradient2.ColourAt(elevation) : gradient.ColourAt(elevation);
        colours[i] = colourEto.ToGdi();
      }
      mesh.VertexColors.SetColors(colours);

      access.SetItem(0, mesh);
    }
    #endregion
  }
}
