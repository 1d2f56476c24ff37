using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The AdjustColourSpace component allows users to change the colour space of a given colour.
  /// </summary>
  [IoId("00000000-9608-42de-a9b4-370714950abe"), Author("ObleDor")]
  public sealed class AdjustColourSpace : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Colour placement.
    /// </summary>
    public AdjustColourSpace() : base(new Nomen("Change Colour Space", "Change the space a colour is defined in.", "Display", "Colour", 10))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public AdjustColourSpace(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the colour and the target colour space.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {      
      var p = inputs.AddColour("Colour", "Cl", "Colour to transform.");
      // The default is defined in HSP so that the default Rgb target actually performs a
      // conversion.
      p.Set(Colour.FromHsp(60, 0.5, 0.5));
      inputs.AddEnum("Space", "Sp", "Colour space for redefining the colour. This may cause the colour to change slightly due to gamut incompatibilities.", Space.Rgb);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the transformed colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    => outputs.AddColour("Colour", "Cl", "Transformed colour.");

    /// <summary>
    /// Processes the input data and sets the output colour by changing its colour space.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Colour colour);
      access.GetItem(1, out Space space);
      // Conversion into a smaller gamut may shift the colour, so the output is not guaranteed to
      // convert back to the exact input.
      access.SetItem(0, colour.WithSpace(space));
    }
  }
}
