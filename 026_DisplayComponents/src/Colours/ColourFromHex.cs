using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The ColourFromHex component creates a colour from a hexadecimal RGB(A) integer or three byte-accuracy channels.
  /// </summary>
  [IoId("00000000-cf78-40a0-b6ad-ad0684b8c1bb"), Author("ObleDor")]
  public sealed class ColourFromHex : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Colour placement.
    /// </summary>
    public ColourFromHex() : base(new Nomen("Colour From Hex", "Create a colour from a hexadecimal RGB(A) integer, or three byte-accuracy channels.", "Display", "Colour", 1))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromHex(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the red, green, blue channels or a hexadecimal colour descriptor.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Red", "R", "Optional red channel byte value.", access: Access.Item, requirement: Requirement.MayBeMissing);
      
      inputs.AddInteger("Green", "G", "Optional blue channel byte value.", access: Access.Item, requirement: Requirement.MayBeMissing);
      
      inputs.AddInteger("Blue", "B", "Optional green channel byte value.", access: Access.Item, requirement: Requirement.MayBeMissing);

      // No input has a default, so each counts as set only when the user supplies it.
      inputs.AddText("Hex", "X", "Optional hexadecimal colour descriptor.", access: Access.Item, requirement: Requirement.MayBeMissing);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    => outputs.AddColour("Colour", "Cl", "Colour from byte-accuracy channel data.");

    /// <summary>
    /// Processes the input data and sets the output colour based on the specified red, green, blue channels or hexadecimal colour descriptor.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      // The returned flags record whether each optional input actually holds data, and they decide
      // which path is taken below.
      bool hasr = access.GetItem(0, out int r);
      bool hasg = access.GetItem(1, out int g);
      bool hasb = access.GetItem(2, out int b);
      bool hasx = access.GetItem(3, out string x);
      
      // A complete R, G, B triple takes priority over the hex text.
      if (hasr && hasg && hasb)
      {
        if (hasx)
          access.AddWarning("Superfluous Input", "When the R, G, and B channels have been set, the X input is ignored.");

        // Each channel is brought into the byte range before use, so out-of-range values do not
        // throw in FromArgb.
        access.RectifyDomain(ref r, (0, 255), "red channel");
        access.RectifyDomain(ref g, (0, 255), "green channel");
        access.RectifyDomain(ref b, (0, 255), "blue channel");

        // Alpha is always 255, so this path never produces transparency.
        var c = Color.FromArgb(r, g, b, 255);
        access.SetItem(0, Colour.FromEto(c));
        return;
      }

      // A partial triple is ignored with a warning, and the code falls through to the hex text.
      if (hasr || hasg || hasb)
        access.AddWarning("Insufficient Inputs", "R, G, and B inputs are ignored unless they are all set.");

      if (hasx)
      {
        // Color.TryParse accepts the textual forms that Eto understands. Any alpha it parses is
        // kept.
        if(Color.TryParse(x, out var c))
          access.SetItem(0, Colour.FromEto(c));
        else
          access.AddError("Invalid Input", "The hex input text is incorrectly formatted.");

        return;
      }

      // This is reached only when neither a full triple nor any hex text is present.
      access.AddError("Insufficient Input", "Either the (R,B,G) or the Hex inputs must be set.");
      return;
    }
  }
}
