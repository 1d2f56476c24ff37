/*
 * Reads a colour and a luminance metric index, converts the colour to an Eto colour and outputs
 * its luminance under the chosen metric. Black is the default colour and Perceived is the default
 * metric.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;
using GrasshopperIO;
using Grasshopper.Extensions;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-9538-466a-8577-2978b36d4d8c")]
  public sealed class ColourLuminance : Component
  {
    public ColourLuminance()
    : base(new Grasshopper.UI.Nomen("Colour Luminance", "Measure the luminance of a colour.", "Display", "Analysis")) { }
    public ColourLuminance(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "C", "Colour to measure.", Access.Item).Set(Eto.Drawing.Colors.Black);
      inputs.AddInteger("Metric", "M", "Luminance metric.", Access.Item).SetEnum(LuminanceMetric.Perceived);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Luminance", "L", "Luminance of colour according to given metric.", Access.Item);
    }
    
    protected override void Process(IDataAccess access)
    {
      Grasshopper.Types.Colour.Colour col;
      access.GetItem(0, out col);

      int lum;
      access.GetItem(1, out lum);
      // Perceived is both the default on the input and the fallback passed to RectifyEnum, so
      // these two values agree.
      access.RectifyEnum(ref lum, LuminanceMetric.Perceived, "metric", "luminance metric");
      var metric = (LuminanceMetric)lum;

      // The luminance is cast to double before it is written to the number output.
      access.SetItem(0, (double)col.ToEto().GetLuminance(metric));
    }
  }
}
