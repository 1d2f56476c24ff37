using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Create a colour from Cie-XYZ channels.
/// </summary>
[IoId("00000000-555e-4fdf-974b-7c86864685a1")]
[Author("ObleDor")]
public sealed class ColourFromXyz : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromXyz() : base(new Nomen("Colour From XYZ", "Create a colour from Cie-XYZ channel values.", "Display", "Colour", 1)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourFromXyz(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // The slider maximum for each channel is the D65 reference white component, so the largest
    // slider values reach that white point. The descriptions print the same limits with three
    // decimals.
    inputs.AddNumber("X Channel", "X", $"Value of the Xarvine channel in the (0, {ColourConversions.XLimit: 0.000}) range.", new UiNumber(3, 0.0M, 0.0M, (decimal) ColourConversions.XLimit));
    inputs.AddNumber("Y Channel", "Y", $"Value of the Yimber channel in the (0, {ColourConversions.YLimit:0.000}) range.", new UiNumber(3, 0.0M, 0.0M, (decimal) ColourConversions.YLimit));
    inputs.AddNumber("Z Channel", "Z", $"Value of the Zorn channel in the (0, {ColourConversions.ZLimit:0.000}) range.", new UiNumber(3, 0.0M, 0.0M, (decimal) ColourConversions.ZLimit));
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
  protected override IIcon IconInternal => StandardIcons.ColourModelXyz();

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out double a);
    access.GetItem(1, out double b);
    access.GetItem(2, out double c);

    // Unlike the other constructors, XYZ input is clamped to between zero and the D65 white before
    // conversion. A wired X of 2.0 becomes ColourConversions.XLimit, and negatives become 0.
    a = a.Clip(0.0, ColourConversions.XLimit);
    b = b.Clip(0.0, ColourConversions.YLimit);
    c = c.Clip(0.0, ColourConversions.ZLimit);
    // Channel order a, b, c is X, Y, Z, matching the input order.
    access.SetItem(0, Colour.FromXyz(a, b, c));
  }
}
