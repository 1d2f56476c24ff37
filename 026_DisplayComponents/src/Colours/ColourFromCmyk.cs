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
  /// The ColourFromCmyk component creates a colour out of CMYK channel values.
  /// </summary>
  [IoId("00000000-93b6-4e50-b02b-081484c5b6e4"), Author("ObleDor")]
  public sealed class ColourFromCmyk : Component
  {
    /// <summary>
    /// Rank.Obscure places this builder among the less prominent components.
    /// </summary>
    public ColourFromCmyk() : base(new Nomen("Colour From CMYK", "Create a colour out of CMYK channel values.", "Display", "Colour", 1, Rank.Obscure))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromCmyk(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the CMYK channel values.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The UiNumber bounds only shape the slider, within [0,1] and starting at 0. Wired values
      // outside that range are passed on unchanged.
      inputs.AddNumber("Cyan Channel", "C", "Value of the cyan channel in the $[0,1]$ range.", new UiNumber(3, 0, 0, 1));
      inputs.AddNumber("Magenta Channel", "M", "Value of the magenta channel in the $[0,1]$ range.", new UiNumber(3, 0, 0, 1));
      inputs.AddNumber("Yellow Channel", "Y", "Value of the yellow channel in the $[0,1]$ range.", new UiNumber(3, 0, 0, 1));
      inputs.AddNumber("Key Channel", "K", "Value of the key channel in the $[0,1]$ range.", new UiNumber(3, 0, 0, 1));
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddColour("Colour", "Cl", "Colour from CMYK channels.");

    /// <summary>
    /// Gets the icon for the component.
    /// </summary>
    protected override IIcon IconInternal => StandardIcons.ColourModelCmy();

    /// <summary>
    /// Processes the input data and sets the output colour based on the specified CMYK channel values.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double c);
      access.GetItem(1, out double m);
      access.GetItem(2, out double y);
      // All four channels default to 0 and are read without checking the returned flags.
      access.GetItem(3, out double k);
            
      // The value is handed straight to FromCmyk, so any range handling is left to that method.
      access.SetItem(0, Colour.FromCmyk(c, m, y, k));
    }
  }
}
