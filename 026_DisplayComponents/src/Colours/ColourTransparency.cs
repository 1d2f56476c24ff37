using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Override or adjust the alpha channel of a colour.
/// </summary>
[IoId("00000000-db2f-463d-bbbf-cdb713203e83")]
[Author("ObleDor")]
public sealed class ColourTransparency : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourTransparency() : base(new Nomen("Modify Transparency", "Set or adjust the transparency of a colour.", "Display", "Colour", 3)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourTransparency(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // Both number inputs are optional, so an unset one leaves the alpha path below unchanged.
    inputs.AddColour("Colour", "Cl", "Colour to make more or less transparent.").Set(OpenColor.Yellow8);

    inputs.AddNumber("Transparency", "Tr", "Optional specific transparency, from fully transparent at zero to fully opaque at one.", new UiNumber(3, 0.5M, 0.0M, 1.0M), requirement: Requirement.MayBeMissing);
    inputs.AddNumber("Adjustment", "Ad", "Optional transparency adjustment factor. When specified, the colour's original transparency is multiplied by this factor.", new UiNumber(3, 1.0M, 0.0M, 5.0M), requirement: Requirement.MayBeMissing);
    // This clears the stored default of 0.5 on the Transparency input. That input then stays empty
    // unless the user sets or wires it, so the colour's own alpha is kept.
    inputs[1].PersistentDataWeak = default(ITree);
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddColour("Colour", "Cl", "Colour with adjusted transparency.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);

    // Alpha starts from the colour's own value and is overridden only when Transparency holds
    // data.
    double alpha = a.Alpha;
    if (access.GetItem(1, out double b))
      alpha = b;
    // The adjustment runs after any override, so it scales the new value. Transparency 0.5 with
    // adjustment 1.5 gives 0.75.
    if (access.GetItem(2, out double c))
      alpha *= c;

    // Clipping happens after both steps because the adjustment may go up to 5. An alpha of 0.4
    // times 5 is 2.0, which becomes fully opaque at 1.0.
    a = a.WithAlpha((float)alpha.Clip(0.0, 1.0));
    access.SetItem(0, a);
  }
}
