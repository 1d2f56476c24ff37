/*
 * Converts one colour into the CIE XYZ space and writes its X, Y and Z channels to three number
 * outputs, with white as the default input.
 */
using GrasshopperIO;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-c953-4b18-8455-a8c937dbda7d")]
  public sealed class ColourToXyz : Component
  {
    public ColourToXyz()
    : base(new Grasshopper.UI.Nomen("Colour To XYZ", "Get the channel values of a colour using the CIE XYZ colour model.", "Display", "Analysis", 1, Grasshopper.UI.Rank.Low)) { }
    public ColourToXyz(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("X Channel", "X", "Value of the X imaginary channel.", Access.Item);
      outputs.AddNumber("Y Channel", "Y", "Value of the Y imaginary channel.", Access.Item);
      outputs.AddNumber("Z Channel", "Z", "Value of the Z imaginary channel.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // The converted colour replaces col, so the indexer reads XYZ channels instead of the
      // input's own ones.
      col = col.WithSpace(ColourSpace.XYZ);

      // No range is stated for these outputs, and the values are passed on unchanged in X, Y, Z
      // order.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
    }
  }
}
