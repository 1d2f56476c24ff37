using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Create a colour from RGB channels.
/// </summary>
[IoId("00000000-6106-4e61-b01b-beb122f6af46")]
[Author("ObleDor")]
public sealed class ColourFromRgb : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromRgb() : base(new Nomen("Colour From RGB", "Create a colour from standard RGB channel values.", "Display", "Colour", 1, Rank.Vital)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromRgb(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // All three channels default to 1, so an unconnected component outputs white. Slider limits
    // bound only the UI, not wired-in values.
    inputs.AddNumber("Red Channel", "R", "Value of the red channel in the $[0,1]$ range.", new UiNumber(3, 1.0M, 0.0M, 1.0M));
    inputs.AddNumber("Green Channel", "G", "Value of the green channel in the $[0,1]$ range.", new UiNumber(3, 1.0M, 0.0M, 1.0M));
    inputs.AddNumber("Blue Channel", "B", "Value of the blue channel in the $[0,1]$ range.", new UiNumber(3, 1.0M, 0.0M, 1.0M));
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddColour("Colour", "Cl", "Colour from standard RGB channels.");
  }

  /// <summary>
  /// Gets the icon for this component.
  /// </summary>
  protected override IIcon IconInternal => StandardIcons.ColourModelRgb();

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    // Positions 0, 1 and 2 match the red, green and blue inputs in the order they were added.
    access.GetItem(0, out double a);
    access.GetItem(1, out double b);
    access.GetItem(2, out double c);

    // Channels are passed unclipped; any range handling is left to Colour.FromRgb.
    access.SetItem(0, Colour.FromRgb(a, b, c));
  }
}
