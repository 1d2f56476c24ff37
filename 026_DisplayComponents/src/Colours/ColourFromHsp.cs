using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The ColourFromHsp component creates a colour from H*SP channel values.
  /// </summary>
  [IoId("00000000-bc21-4a1c-a266-c26f1900bcac"), Author("ObleDor")]
  public sealed class ColourFromHsp : Component
  {
    /// <summary>
    /// Rank.Obscure places this builder among the less prominent components.
    /// </summary>
    public ColourFromHsp() : base(new Nomen("Colour From HSP", "Create a colour from H*SP channel values.", "Display", "Colour", 1, Rank.Obscure))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromHsp(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the H*SP channel values.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The slider covers [0,360] in whole degrees. Wired values are not limited by these bounds.
      inputs.AddNumber("Hue Channel", "H*", "Value of the hue* channel in the $[0,360)$ range.", new UiNumber(0, 0, 0, 360));
      // Saturation and perceived luminance both default to 1, so the unwired result is a fully
      // saturated, full-brightness colour at hue 0.
      inputs.AddNumber("Saturation Channel", "S", "Value of the saturation channel in the $[0,1]$ range.", new UiNumber(3, 1, 0, 1));
      inputs.AddNumber("Luminance Channel", "P", "Value of the perceived luminance channel in the $[0,1]$ range.", new UiNumber(3, 1, 0, 1));
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddColour("Colour", "Cl", "Colour from H*SP channels.");

    /// <summary>
    /// Gets the icon for the component.
    /// </summary>
    protected override IIcon IconInternal => StandardIcons.ColourModelHsp();

    /// <summary>
    /// Processes the input data and sets the output colour based on the specified H*SP channel values.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double h);
      access.GetItem(1, out double s);
      access.GetItem(2, out double p);

      // The inputs go to FromHsp unchanged, so any wrapping or clamping is left to that method.
      access.SetItem(0, Colour.FromHsp(h, s, p));
    }
  }
}
