/*
 * Shows a clip function's base function and its two limits as referent arguments and rebuilds the
 * clip from them. A is linked under F, and B under A.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-5d78-4dd8-a9db-203242297b4b")]
  sealed class ClipFunctionUi : FunctionUi<ClipFunction>
  {
    public ClipFunctionUi(ClipFunction function) : base(function, Icon.AbstractIcon.FromName("ClipFunction"))
    {
      var uiN = UiNumber.Standard(-10, 10, 0, 2);
      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function."), uiN, function.F);
      Arguments.AddReferent(1, 0, new Nomen("A", "First limit."), uiN, function.G);
      // The limits may be given in either order, because ClipFunction.Y sorts them.
      Arguments.AddReferent(2, 1, new Nomen("B", "Second limit."), uiN, function.H);
    }

    public ClipFunctionUi(IReader reader) : base(reader) { }

    /// <summary>
    /// The index order 0, 1, 2 maps to F, G, H; the limits are not sorted here.
    /// </summary>
    protected override ClipFunction CreateFromArguments() => new ClipFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Arguments[2].ToFunction());
  }
}
