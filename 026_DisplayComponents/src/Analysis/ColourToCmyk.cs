/*
 * Converts one colour into the CMYK space and sends its four channel values to four number
 * outputs, with white as the default input.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;
using GrasshopperIO;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{

  [IoId("00000000-a026-4a5b-b666-ebed2052b1b6")]
  public sealed class ColourToCmyk : Component
  {
    public ColourToCmyk()
    : base(new Grasshopper.UI.Nomen("Colour To CMYK", "Get the channel values of a colour using the CMYK colour model.", "Display", "Analysis", 1, Grasshopper.UI.Rank.Low)) { }
    public ColourToCmyk(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Cyan Channel", "C", "Value of the cyan channel in the (0, 1) range.", Access.Item);
      outputs.AddNumber("Magenta Channel", "M", "Value of the magenta channel in the (0, 1) range.", Access.Item);
      outputs.AddNumber("Yellow Channel", "Y", "Value of the yellow channel in the (0, 1) range.", Access.Item);
      outputs.AddNumber("Key Channel", "K", "Value of the key channel in the (0, 1) range.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // WithSpace returns the converted colour, and that result replaces col, so the indexer below
      // reads CMYK channels whatever space the input colour arrived in.
      col = col.WithSpace(ColourSpace.Cmyk);

      // Indices 0 to 3 give cyan, magenta, yellow and key, in the same order as the outputs
      // declared in AddOutputs, and reordering either one breaks this mapping.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
      access.SetItem(3, col[3]);
    }
  }
}
