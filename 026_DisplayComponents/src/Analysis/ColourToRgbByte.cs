/*
 * Turns one colour into an Eto colour and outputs its red, green and blue channels as integers
 * plus a hexadecimal text descriptor. The displayed name is Colour To Hex, although the class is
 * called ColourToRgbByte.
 */
using GrasshopperIO;
using Grasshopper.Components;
using Grasshopper.Parameters;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-cceb-49e1-bb48-31bde9343cd0")]
  public sealed class ColourToRgbByte : Component
  {
    public ColourToRgbByte()
    : base(new Grasshopper.UI.Nomen("Colour To Hex", "Get the hexadecimal description and byte channel values of a colour using the sRGB colour model.", "Display", "Analysis", 1)) { }
    public ColourToRgbByte(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("Colour", "Cl", "Colour to analyse.", Access.Item).Set(Eto.Drawing.Colors.White);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Red Channel", "Ri", "Value of the red channel in the (0, 255) range.", Access.Item);
      outputs.AddInteger("Green Channel", "Gi", "Value of the green channel in the (0, 255) range.", Access.Item);
      outputs.AddInteger("Blue Channel", "Bi", "Value of the blue channel in the (0, 255) range.", Access.Item);
      outputs.AddText("Hex Descriptor", "Hx", "HTML compliant hexadecimal descriptor of the colour.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Grasshopper.Types.Colour.Colour col;
      access.GetItem(0, out col);
      // No WithSpace call is made here, and the Eto conversion alone supplies both the byte
      // channels and the hex text.
      var c = col.ToEto();

      access.SetItem(0, c.Rb);
      access.SetItem(1, c.Gb);
      access.SetItem(2, c.Bb);
      // ToHex is called with false, and its text goes to the fourth output.
      access.SetItem(3, c.ToHex(false));
    }
  }
}
