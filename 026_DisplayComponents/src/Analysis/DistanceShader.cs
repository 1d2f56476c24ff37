/*
 * Colours a mesh by its distance to a set of shapes. The input is meshed through
 * DraftAngleShader.ShapeToMesh, and each vertex is sampled in a DistanceField built from the
 * falloff function and the shapes. The gradient is then stretched over the smallest and largest
 * sampled values before every vertex gets its colour.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Documentation;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Colour;
using GdiColour = System.Drawing.Color;
using ColourExtensionMethods = Grasshopper2.Extensions.ColourExtensionMethods;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-c4d9-477c-883f-7a93578a0dc4")]
  [Author("ObleDor")]
  public sealed class DistanceShader : Component
  {
    #region constructors
    public DistanceShader()
      : base(new Nomen(name: "Distance Display",
                       info: "Display a colour gradient on a surface representing the distance from that surface to one or more shapes.",
                       chapter: "Display", section: "Analysis", slot: 3, Rank.Normal)) { }

    public DistanceShader(IReader reader) : base(reader)
    { }
    #endregion

    #region methods
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Surface", "Sf", "Surface or mesh to analyse.", Access.Item);
      // Twig access passes all shapes of a branch together; with nothing connected the world XY
      // plane is the one shape measured against.
      inputs.AddGeneric("Shapes", "Sh", "Shapes for distance measurements.", Access.Twig).Set(Plane.WorldXY);
      inputs.AddFunction("Falloff", "Ff", "Distance falloff function.", Access.Item).Set(new IdentityFunction());
      inputs.AddGradient("Gradient", "Gr", "Visualisation gradient.", Access.Item).Set(StandardGradients.Logarithmic);
      inputs[0].Display = ObjectDisplay.Visible;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with analysis colours.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetITwig(1, out ITwig shapeTwig);
      access.GetItem(2, out Function function);
      access.GetItem(3, out Gradient gradient);

      // The field is built once per call and sampled at every vertex below.
      var field = new DistanceField(function, nearestOnly: false, shapeTwig.ToPearArray(ToArrayMethod.Always));
      // Accuracy 0 keeps the default analysis meshing for breps and surfaces, so the colours
      // resolve only as finely as that mesh.
      var mesh = DraftAngleShader.ShapeToMesh(shape, 0);

      // Starting at opposite infinities lets the first sample set both bounds; e.g. samples 2, 5,
      // 3 leave minimum 2 and maximum 5.
      var minimum = double.PositiveInfinity;
      var maximum = double.NegativeInfinity;

      var distances = new double[mesh.Vertices.Count];
      for (var i = 0; i < distances.Length; i++)
      {
        var distance = field.ScalarAt(mesh.Vertices[i]);
        distances[i] = distance;

        minimum = Math.Min(minimum, distance);
        maximum = Math.Max(maximum, distance);
      }

      // Remap gradient
      gradient = gradient.RemapAutomatic(minimum, maximum);
      // Set vertex colours
      var colours = new GdiColour[mesh.Vertices.Count];
      for (var i = 0; i < distances.Length; i++)
      {
        // Each vertex takes the colour at its own distance within the range the gradient was
        // remapped to.
        var colourEto = gradient.ColourAt(distances[i]);
        colours[i] = colourEto.ToGdi();
      }
      // The colours array is indexed like the vertices, one colour per vertex.
      mesh.VertexColors.SetColors(colours);

      access.SetItem(0, mesh);
    }
    #endregion
  }
}
