using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Eto.Drawing;

namespace DisplayComponents.Colours;


/// <summary>
/// Compute the L*a*b* channel values of a colour.
/// </summary>
[IoId("00000000-576d-41dc-b9a9-0fbe8ea43add")]
[Author("ObleDor")]
public sealed class ColourToLab : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToLab() : base(new Nomen("Colour To Lab", "Compute the channel values of a colour using the L*a*b* colour model.", "Display", "Colour", 2)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourToLab(IReader reader) : base(reader) { }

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
    outputs.AddNumber("Luminance Channel", "L*", "Value of the luminance channel in the $[0,100]$ range.");
    // a* and b* have no clamp, so saturated colours can report values beyond ±50.
    outputs.AddNumber("A* Channel", "A*", "Value of the (green, red) opposition channel. Nominally within $[-50,+50]$, though saturated colours exceed that.");
    outputs.AddNumber("B* Channel", "B*", "Value of the (blue, yellow) opposition channel. Nominally within $[-50,+50]$, though saturated colours exceed that.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // After conversion to Lab, the indices map to L*, a* and b* in output order.
    a = a.WithSpace(Space.Lab);
    access.SetItem(0, a[0]);
    access.SetItem(1, a[1]);
    access.SetItem(2, a[2]);
  }
}
