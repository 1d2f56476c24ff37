using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace DisplayComponents.Colours;


/// <summary>
/// Create a colour from Cie-L*a*b* channels.
/// </summary>
[IoId("00000000-616e-41ec-b8d0-36c8c9403e20")]
[Author("ObleDor")]
public sealed class ColourFromLab : Component {

    /// <summary>
    /// Initialises a new instance.
    /// </summary>
    public ColourFromLab() : base(new Nomen("Colour From Lab", "Create a colour from Cie-L*a*b* channel values.", "Display", "Colour", 1)) { }

    /// <summary>
    /// Initialises a new instance.
    /// </summary>
    public ColourFromLab(IReader reader) : base(reader) { }

    /// <summary>
    /// Adds input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) {
      // UiNumber's first argument sets the displayed decimals, then default, minimum and maximum.
      // L* uses one decimal over a 0 to 100 span, so the default of 50 sits at mid lightness.
      inputs.AddNumber("L* Channel", "L*", "Value of the L* channel in the $[0,100]$ range.", new UiNumber(1, 50.0M, 0.0M, 100.0M));
      inputs.AddNumber("a* Channel", "a*", "Value of the a* channel in the $[-50,+50]$ range.", new UiNumber(1, 25.0M, -50.0M, 50.0M));
      inputs.AddNumber("b* Channel", "b*", "Value of the b* channel in the $[-50,+50]$ range.", new UiNumber(1, 50.0M, -50.0M, 50.0M));
    }

    /// <summary>
    /// Adds output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddColour("Colour", "Cl", "Colour from Cie-L*a*b* channels.");
    }

    /// <summary>
    /// Gets the icon for this component.
    /// </summary>
    protected override IIcon IconInternal => StandardIcons.ColourModelLab();

    /// <summary>
    /// Computes the generalised solution data.
    /// </summary>
    protected override void Process(IDataAccess access) {
      // Inputs are read by position, so a, b and c are L*, a* and b* in the order they were added
      // above. Reordering the inputs silently swaps channels.
      access.GetItem(0, out double a);
      access.GetItem(1, out double b);
      access.GetItem(2, out double c);

      // No clipping is done here, so values outside the slider limits reach Colour.FromLab as they
      // are.
      access.SetItem(0, Colour.FromLab(a, b, c));
    }
  }
