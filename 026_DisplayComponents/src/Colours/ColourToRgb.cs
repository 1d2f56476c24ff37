using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the RGB channel values of a colour.
/// </summary>
[IoId("00000000-221b-4a84-93c2-e7f5f3297ebe")]
[Author("ObleDor")]
public sealed class ColourToRgb : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToRgb() : base(new Nomen("Colour To RGB", "Compute the channel values of a colour using the standard RGB colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToRgb(IReader reader) : base(reader) { }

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
    outputs.AddNumber("Red Channel", "R", "Value of the red channel.");
    outputs.AddNumber("Green Channel", "G", "Value of the green channel.");
    outputs.AddNumber("Blue Channel", "B", "Value of the blue channel.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // The channels are read after conversion to the RGB space. This keeps the outputs correct for
    // colours stored in any other space.
    a = a.WithSpace(Space.Rgb);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
