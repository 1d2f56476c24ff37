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
  /// The ColourFromHsv component creates a colour from HSV channel values.
  /// </summary>
  [IoId("00000000-2f2f-4738-b195-91b4f3091271"), Author("ObleDor")]
  public sealed class ColourFromHsv : Component
  {

    /// <summary>
    /// Rank.Obscure places this builder among the less prominent components.
    /// </summary>
    public ColourFromHsv() : base(new Nomen("Colour From HSV", "Create a colour from HSV channel values.", "Display", "Colour", 1, Rank.Obscure))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromHsv(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the HSV channel values.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The slider covers [0,360] in whole degrees. Wired values are not limited by these bounds.
      inputs.AddNumber("Hue Channel", "H", "Value of the hue channel in the $[0,360)$ range.", new UiNumber(0, 0, 0, 360));
      // Saturation and value both default to 1, so the unwired result is a fully saturated,
      // full-brightness colour at hue 0.
      inputs.AddNumber("Saturation Channel", "S", "Value of the saturation channel in the $[0,1]$ range.", new UiNumber(3, 1, 0, 1));
      inputs.AddNumber("Value Channel", "V", "Value of the value channel in the $[0,1]$ range.", new UiNumber(3, 1, 0, 1));
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddColour("Colour", "Cl", "Colour from HSV channels.");

    /// <summary>
    /// Gets the icon for the component.
    /// </summary>
    protected override IIcon IconInternal => StandardIcons.ColourModelHsv();

    /// <summary>
    /// Processes the input data and sets the output colour based on the specified HSV channel values.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double h);
      access.GetItem(1, out double s);
      access.GetItem(2, out double v);

      // The inputs go to FromHsv unchanged, so any wrapping or clamping is left to that method.
      access.SetItem(0, Colour.FromHsv(h, s, v));
    }
  }
}
