/*
 * Converts one colour into the HSV space and writes its hue, saturation and brightness to three
 * number outputs, with white as the default input.
 */
using GrasshopperIO;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-a6b2-4669-880f-896e3160e236")]
  public sealed class ColourToHsv : Component
  {
    public ColourToHsv()
    : base(new Grasshopper.UI.Nomen("Colour To HSV", "Get the channel values of a colour using the HSV colour model.", "Display", "Analysis", 1, Grasshopper.UI.Rank.Low)) { }
    public ColourToHsv(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Hue Channel", "H", "Value of the hue channel in the (0, 360) range.", Access.Item);
      outputs.AddNumber("Saturation Channel", "S", "Value of the saturation channel in the (0, 1) range.", Access.Item);
      outputs.AddNumber("Brightness Channel", "V", "Value of the brightness channel in the (0, 1) range.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // Assigning the converted result back to col is what makes the indexer below return HSV
      // channels.
      col = col.WithSpace(ColourSpace.Hsv);

      // Channel 0 is the hue, whose output description gives a 0 to 360 range, while channels 1
      // and 2 are described in the 0 to 1 range, and the output order must match this channel
      // order.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
    }
  }
}
