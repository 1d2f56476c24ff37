/*
 * Converts one colour into the sRGB space and sends its red, green and blue channel values to
 * three number outputs, with white as the default input.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;
using GrasshopperIO;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-221b-4a84-93c2-e7f5f3297ebe")]
  public sealed class ColourToRgb : Component
  {
    public ColourToRgb()
    : base(new Grasshopper.UI.Nomen("Colour To RGB", "Get the channel values of a colour using the sRGB colour model.", "Display", "Analysis", 1)) { }
    public ColourToRgb(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Red Channel", "R", "Value of the red channel.", Access.Item);
      outputs.AddNumber("Green Channel", "G", "Value of the green channel.", Access.Item);
      outputs.AddNumber("Blue Channel", "B", "Value of the blue channel.", Access.Item);
    }
    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // Conversion to sRGB comes first, so the indexer returns red, green and blue whatever space
      // the input colour was in.
      col = col.WithSpace(ColourSpace.sRGB);

      // The channel values are written as numbers without any scaling, while integer byte channels
      // come from ColourToRgbByte.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
    }
  }
}
