/*
 * Edits a subtraction function through two function arguments, the minuend A and the subtrahend B,
 * each with a slider from −10 to 10 at two decimals, and rebuilds the function from them.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using IReader = GrasshopperIO.IReader;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-f2a6-438f-b309-1ce874036b97")]
internal sealed class SubtractionFunctionUi : FunctionUi<SubtractionFunction>
{
  public SubtractionFunctionUi(SubtractionFunction function)
    : base(function, UI.Icon.AbstractIcon.FromName("Subtraction"))
  {
    Arguments.AddReferent(0, int.MinValue, new Nomen("A", "Minuend. Function to subtract from."), UiNumber.Standard(-10m, 10m, decimals: 2), function.F);
    Arguments.AddReferent(1, 0, new Nomen("B", "Subtrahend. Function to subtract."), UiNumber.Standard(-10m, 10m, decimals: 2), function.G);
  }

  public SubtractionFunctionUi(IReader reader)
    : base(reader)
  {
  }

  protected override SubtractionFunction CreateFromArguments()
  {
    // Argument 0 is passed first and argument 1 second, so the result is A minus B; swapping the
    // indices would reverse the sign of the result.
    return new(Arguments[0].ToFunction(), Arguments[1].ToFunction());
  }
}
