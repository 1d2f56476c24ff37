using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the XYZ channel values of a colour.
/// </summary>
[IoId("00000000-c953-4b18-8455-a8c937dbda7d")]
[Author("ObleDor")]
public sealed class ColourToXyz : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToXyz() : base(new Nomen("Colour To XYZ", "Compute the channel values of a colour using the CIE XYZ colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToXyz(IReader reader) : base(reader) { }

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
    outputs.AddNumber("X Channel", "X", "Value of the Xarvine imaginary colour channel.");
    outputs.AddNumber("Y Channel", "Y", "Value of the Yimber imaginary colour channel.");
    outputs.AddNumber("Z Channel", "Z", "Value of the Zorn imaginary colour channel.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // Channels are indexed after conversion to XYZ, in X, Y, Z output order.
    a = a.WithSpace(Space.Xyz);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
