/*
 * Converts one colour into the CIE Yxy space and writes its three channels to number outputs, with
 * white as the default input.
 */
using GrasshopperIO;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-397c-48ab-85f1-e8bf1708388f")]
  public sealed class ColourToYxy : Component
  {
    public ColourToYxy()
    : base(new Grasshopper.UI.Nomen("Colour To Yxy", "Get the channel values of a colour using the Cie-Yxy colour model.", "Display", "Analysis", 1, Grasshopper.UI.Rank.Low)) { }
    public ColourToYxy(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Y Channel", "Y", "Value of the Y or luminance channel in the (0, 100) range.", Access.Item);
      outputs.AddNumber("x Channel", "x", "Value of the x channel in the (0, 1) range.", Access.Item);
      outputs.AddNumber("y Channel", "y", "Value of the y channel in the (0, 1) range.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // Once converted, channel 0 maps to the luminance output Y, and channels 1 and 2 map to the
      // x and y outputs declared in AddOutputs.
      col = col.WithSpace(ColourSpace.CieYxy);

      // The output order Y, x, y matches the declared outputs, where the luminance comes first,
      // and changing either order mismatches them.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
    }
  }
}
