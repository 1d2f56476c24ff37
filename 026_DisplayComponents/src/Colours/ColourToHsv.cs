using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the HSV channel values of a colour.
/// </summary>
[IoId("00000000-a6b2-4669-880f-896e3160e236")]
[Author("ObleDor")]
public sealed class ColourToHsv : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToHsv() : base(new Nomen("Colour To HSV", "Compute the channel values of a colour using the HSV colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToHsv(IReader reader) : base(reader) { }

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
    outputs.AddNumber("Hue Channel", "H", "Value of the hue channel in the $[0,360)$ range.");
    outputs.AddNumber("Saturation Channel", "S", "Value of the saturation channel in the $[0,1]$ range.");
    outputs.AddNumber("Brightness Channel", "V", "Value of the brightness channel in the $[0,1]$ range.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // After conversion to HSV, indices 0, 1 and 2 are hue, saturation and brightness. Hue lies in
    // [0,360), not [0,1].
    a = a.WithSpace(Space.Hsv);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
