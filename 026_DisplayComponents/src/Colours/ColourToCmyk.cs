using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the CMYK channel values of a colour.
/// </summary>
[IoId("00000000-a026-4a5b-b666-ebed2052b1b6")]
[Author("ObleDor")]
public sealed class ColourToCmyk : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToCmyk() : base(new Nomen("Colour To CMYK", "Compute the channel values of a colour using the CMYK colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToCmyk(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // Defaults to white, so an unconnected component reports white's CMYK values.
    inputs.AddColour("Colour", "Cl", "Colour to analyse.").Set(Colors.White);
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddNumber("Cyan Channel", "C", "Value of the cyan channel in the $[0,1]$ range.");
    outputs.AddNumber("Magenta Channel", "M", "Value of the magenta channel in the $[0,1]$ range.");
    outputs.AddNumber("Yellow Channel", "Y", "Value of the yellow channel in the $[0,1]$ range.");
    outputs.AddNumber("Key Channel", "K", "Value of the key channel in the $[0,1]$ range.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // CMYK has four channels, so indices 0 to 3 are valid here, unlike the three-channel spaces.
    a = a.WithSpace(Space.Cmyk);
    // Outputs are written by index in C, M, Y, K order, matching the output declaration.
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
    access.SetItem(3, a[3]);
  }
}
