using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the H*SP channel values of a colour.
/// </summary>
[IoId("00000000-cf51-4cc5-a773-c56d80e3f889")]
[Author("ObleDor")]
public sealed class ColourToHsp : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToHsp() : base(new Nomen("Colour To H*SP", "Compute the channel values of a colour using the H*SP colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToHsp(IReader reader) : base(reader) { }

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
    outputs.AddNumber("Hue* Channel", "H", "Value of the hue* channel in the $[0,360)$ range.");
    outputs.AddNumber("Saturation Channel", "S", "Value of the saturation channel in the $[0,1]$ range.");
    outputs.AddNumber("Luminance Channel", "P", "Value of the perceived luminance channel in the $[0,1]$ range.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // The colour is converted into the H*SP space before indexing. Indices 0, 1 and 2 then hold
    // hue*, saturation and perceived luminance, in the output order.
    a = a.WithSpace(Space.Hsp);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
