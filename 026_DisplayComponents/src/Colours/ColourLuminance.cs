using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Measure the luminance of a colour.
/// </summary>
[IoId("00000000-9538-466a-8577-2978b36d4d8c")]
[Author("ObleDor")]
public sealed class ColourLuminance : Component {

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourLuminance() : base(new Nomen("Colour Luminance", "Measure the luminance of a colour.", "Display", "Colour", 10)) { }

  /// <summary>
  /// Initialises a new instance.
  /// </summary>
  public ColourLuminance(IReader reader) : base(reader) { }

  /// <summary>
  /// Adds input parameters.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) {
    // An unconnected colour measures black, and CieY is the default metric.
    inputs.AddColour("Colour", "C", "Colour to measure.").Set(Colors.Black);
    // The integer input is bound to the LuminanceMetric enum, so its value is read back below as
    // that enum type.
    inputs.AddInteger("Metric", "M", "Luminance metric.").SetEnum(LuminanceMetric.HdtvGammaAdjusted);
  }

  /// <summary>
  /// Adds output parameters.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddNumber("Luminance", "L", "Luminance of colour according to given metric.");
  }

  /// <summary>
  /// Computes the generalised solution data.
  /// </summary>
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Colour a);
    access.GetItem(1, out LuminanceMetric b);

    // Conversion to an Eto colour comes first because GetLuminance is called on Eto.Drawing.Color.
    // The float result is widened to double for the number output.
    float lum = a.ToEto().GetLuminance(b);
    access.SetItem(0, (double)lum);
  }
}
