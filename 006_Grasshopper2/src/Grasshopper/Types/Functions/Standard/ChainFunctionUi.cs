/*
 * Shows a chain function's two inner functions as editable referent arguments and rebuilds the
 * chain from them. F sits at index 0 and G at index 1.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-61c9-4ff4-a358-8b3996d8be8f")]
  sealed class ChainFunctionUi : FunctionUi<ChainFunction>
  {
    public ChainFunctionUi(ChainFunction function) : base(function, Icon.AbstractIcon.FromName("ChainFunction"))
    {
      var uiN = UiNumber.Standard(-10, 10, 0, 2);

      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Primary, outer function."), uiN, function.F);
      // The second number is the index this argument hangs from, as the radius grips in the bump
      // UI use their bump's index. G is placed under F.
      Arguments.AddReferent(1, 0, new Nomen("G", "Secondary, inner function."), uiN, function.G);
    }

    public ChainFunctionUi(IReader reader) : base(reader) { }

    /// <summary>
    /// Index 0 is always F (outer) and index 1 is always G (inner); swapping them would change the
    /// composition.
    /// </summary>
    protected override ChainFunction CreateFromArguments() => new ChainFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
  }
}
