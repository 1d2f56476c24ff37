/*
 * Exposes a LimitFunction's three functions as editable referent arguments and rebuilds the
 * function from them.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-d456-4523-b80d-e332224bce01")]
  internal sealed class LimitFunctionUi : FunctionUi<LimitFunction>
  {
    public LimitFunctionUi(LimitFunction a)
      :
        base(a, AbstractIcon.FromName("ClipFunction"))
    {

      Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function."), UiNumber.Standard(-10, 10), a.F);
      Arguments.AddReferent(1, 0, new Nomen("A", "First limit."), UiNumber.Standard(-10, 10), a.G);
      Arguments.AddReferent(2, 1, new Nomen("B", "Second limit."), UiNumber.Standard(-10, 10), a.H);
    }

    public LimitFunctionUi(IReader reader)
      : base(reader)
    {
    }

    protected override LimitFunction CreateFromArguments()
    {
      // Positions 0, 1 and 2 are the numbers given in the constructor, mapping back to F, the
      // first limit and the second limit. Changing one set of numbers without the other would swap
      // their roles.
      var f = Arguments[0].ToFunction();
      var g = Arguments[1].ToFunction();
      var h = Arguments[2].ToFunction();

      return new LimitFunction(f, g, h);
    }
  }
}
