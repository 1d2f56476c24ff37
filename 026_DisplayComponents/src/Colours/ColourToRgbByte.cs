using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the byte RGB channel values and hexadecimal descriptor of a colour.
/// </summary>
[IoId("00000000-cceb-49e1-bb48-31bde9343cd0")]
[Author("ObleDor")]
public sealed class ColourToRgbByte : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToRgbByte() : base(new Nomen("Colour To Hex", "Compute the hexadecimal description and byte channel values of a colour using the standard RGB colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToRgbByte(IReader reader) : base(reader) { }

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
    outputs.AddInteger("Red Channel", "Ri", "Value of the red channel in the $[0,255]$ range.");
    outputs.AddInteger("Green Channel", "Gi", "Value of the green channel in the $[0,255]$ range.");
    outputs.AddInteger("Blue Channel", "Bi", "Value of the blue channel in the $[0,255]$ range.");
    outputs.AddText("Hex Descriptor", "Hx", "HTML compliant hexadecimal descriptor of the colour.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // Byte channels and hex come from the Eto colour rather than from the Colour channels. Each
    // channel is therefore an integer from 0 to 255.
    Eto.Drawing.Color col = a.ToEto();
    access.SetItem(0, col.Rb);
    access.SetItem(1, col.Gb);
    access.SetItem(2, col.Bb);
    // The descriptor is produced by Eto's ToHex, called with false.
    access.SetItem(3, col.ToHex(false));
  }
}
