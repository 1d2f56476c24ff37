using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the Yxy channel values of a colour.
/// </summary>
[IoId("00000000-397c-48ab-85f1-e8bf1708388f")]
[Author("ObleDor")]
public sealed class ColourToYxy : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToYxy() : base(new Nomen("Colour To Yxy", "Compute the channel values of a colour using the Cie-Yxy colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToYxy(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // Defaults to white when nothing is connected.
    inputs.AddColour("Colour", "Cl", "Colour to analyse.").Set(Colors.White);
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddNumber("Y Channel", "Y", "Value of the Y or luminance channel in the $[0,100]$ range.");
    outputs.AddNumber("x Channel", "x", "Value of the x channel in the $[0,1]$ range.");
    outputs.AddNumber("y Channel", "y", "Value of the y channel in the $[0,1]$ range.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // After conversion, index 0 is luminance Y and indices 1 and 2 are chromaticity x and y,
    // matching the output order.
    a = a.WithSpace(Space.Yxy);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
