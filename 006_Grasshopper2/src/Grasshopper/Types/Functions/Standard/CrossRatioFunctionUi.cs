/*
 * Shows a cross-ratio function's four inputs as referent arguments and rebuilds the function from
 * them. Each argument is linked under the one before it: G under F, H under G, and J under H.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-ca7d-45ae-b5fb-fa2f6abc7d85")]
  sealed class CrossRatioFunctionUi : FunctionUi<CrossRatioFunction>
  {
    public CrossRatioFunctionUi(CrossRatioFunction function) : base(function, Icon.AbstractIcon.FromName("CrossRatioFunction"))
    {
      var uiN = UiNumber.Standard(-10, 10, 0, 2);

      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First function."), uiN, function.F);
      Arguments.AddReferent(1, 0, new Nomen("G", "Second function."), uiN, function.G);
      Arguments.AddReferent(2, 1, new Nomen("H", "Third function."), uiN, function.H);
      Arguments.AddReferent(3, 2, new Nomen("J", "Fourth function."), uiN, function.J);
    }

    public CrossRatioFunctionUi(IReader reader) : base(reader) { }

    /// <summary>
    /// Indices 0 to 3 map in order to F, G, H, J, matching the argument order of Maths.CrossRatio.
    /// </summary>
    protected override CrossRatioFunction CreateFromArguments() => new CrossRatioFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Arguments[2].ToFunction(), Arguments[3].ToFunction());
  }
}
