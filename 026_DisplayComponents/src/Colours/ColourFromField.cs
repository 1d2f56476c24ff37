using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The ColourFromField component creates a colour out of a scalar field value, mapped onto a specified gradient.
  /// </summary>
  [IoId("00000000-8055-4425-bb11-41e06b899fb1"), Author("ObleDor")]
  public sealed class ColourFromField : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Colour placement.
    /// </summary>
    public ColourFromField() : base(new Nomen("Colour From Field", "Create a colour out of a scalar field value, mapped onto a gradient.", "Display", "Colour", 3))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromField(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the point, scalar field, and gradient.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      var p1 = inputs.AddPoint("Point", "Pt", "Field measurement location.");
      p1.Set(Point3d.Origin);

      var p = inputs.AddField("Scalar Field", "Fl", "Scalar field to measure.");
      // The default field is the constant 0.0, so without input every point samples the gradient
      // at 0.
      p.Set(0.0);

      var p2 = inputs.AddGradient("Gradient", "Gr", "Colour gradient sampled using the field measurement.");
      p2.Set(StandardGradients.Matter);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    => outputs.AddColour("Colour", "Cl", "Gradient colour at the measured field value.");

    /// <summary>
    /// Processes the input data and sets the output colour based on the scalar field value and the specified gradient.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d pt);
      access.GetItem(1, out Field fi);
      access.GetItem(2, out Gradient g);

      // When the gradient's mapping has automatic bounds, a warning is raised. The colour is still
      // produced.
      if (g.Mapping.HasAutomaticBounds)
        access.AddAutoGradientWarning();

      // The field is sampled at the point, and that scalar is used directly as the gradient
      // parameter.
      var t = fi.ScalarAt(pt);
      // The boolean result of ColourAt is discarded, so c is output as it is left by the call.
      g.ColourAt(t, out var c);
      access.SetItem(0, c);
    }
  }
}
