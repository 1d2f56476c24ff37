using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Create a colour from Cie-Yxy channels.
/// </summary>
[IoId("00000000-84d0-408c-9c3f-c07256765e8a")]
[Author("ObleDor")]
public sealed class ColourFromYxy : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromYxy() : base(new Nomen("Colour From Yxy", "Create a colour from Cie-Yxy channel values.", "Display", "Colour", 1)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromYxy(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // Y luminance uses a 0 to 100 scale while x and y are chromaticity coordinates in 0 to 1. The
    // defaults of 50 and 0.33, 0.33 give a mid-grey near the neutral point.
    inputs.AddNumber("Y Channel", "Y", "Value of the luminance Y channel in the $[0,100]$ range.", new UiNumber(1, 50.0M, 0.0M, 100.0M));
    inputs.AddNumber("x Channel", "x", "Value of the  x channel in the $[0,1]$ range.", new UiNumber(3, 0.33M, 0.0M, 1.0M));
    inputs.AddNumber("y Channel", "y", "Value of the  y channel in the $[0,1]$ range.", new UiNumber(3, 0.33M, 0.0M, 1.0M));
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddColour("Colour", "Cl", "Colour from Cie-XYZ channels.");
  }

  /// <summary>
  /// Gets the icon for this component.
  /// </summary>
  protected override IIcon IconInternal => StandardIcons.ColourModelYxy();

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    // Read order is Y, x, y, matching the order FromYxy receives them.
    access.GetItem(0, out double a);
    access.GetItem(1, out double b);
    access.GetItem(2, out double c);

    // Values are passed unclipped.
    access.SetItem(0, Colour.FromYxy(a, b, c));
  }
}
