/*
 * Converts one colour into the CIE L*a*b* space and writes its three channels to number outputs,
 * with white as the default input.
 */
using GrasshopperIO;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Types.Colour;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-576d-41dc-b9a9-0fbe8ea43add")]
  public sealed class ColourToLab : Component
  {
    public ColourToLab()
    : base(new Grasshopper.UI.Nomen("Colour To Lab", "Get the channel values of a colour using the L*a*b* colour model.", "Display", "Analysis", 1, Grasshopper.UI.Rank.Low)) { }
    public ColourToLab(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Luminance Channel", "L*", "Value of the luminance channel in the (0, 100) range.", Access.Item);
      outputs.AddNumber("A* Channel", "A*", "Value of the (green, red) opposition channel in the (-50, +50) range.", Access.Item);
      outputs.AddNumber("B* Channel", "B*", "Value of the (blue, yellow) opposition channel in the (-50, +50) range.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Colour col;
      access.GetItem(0, out col);
      // The converted colour replaces col, so the indices below read lightness, a* and b* rather
      // than the channels of the input's own space.
      col = col.WithSpace(ColourSpace.CieLab);

      // Outputs 0 to 2 take channels 0 to 2 directly, and the ranges printed in the output
      // descriptions are not enforced here.
      access.SetItem(0, col[0]);
      access.SetItem(1, col[1]);
      access.SetItem(2, col[2]);
    }
  }
}
