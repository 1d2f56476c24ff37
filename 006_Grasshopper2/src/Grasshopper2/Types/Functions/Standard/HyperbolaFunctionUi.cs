/*
 * Edits a hyperbola with three grips: an origin, plus asymptote and intersect grips drawn as lines
 * from it. The function is rebuilt from their locations through the three-point constructor.
 */
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-6fcf-4344-81ce-b11974414405")]
  class HyperbolaFunctionUi : FunctionUi<HyperbolaFunction>
  {
    public HyperbolaFunctionUi(HyperbolaFunction function) : base(function, AbstractIcon.FromName(nameof(HyperbolaFunction)))
    {
      var o = new Nomen("Origin", "Origin vertex controlling the symmetric centre of the hyperbola.");
      var a = new Nomen("Asymptote", "Asymptote vertex controlling the non-vertical asymptote direction.");
      var i = new Nomen("Intersect", "Intersection vertex controlling the shape of the hyperbola.");
      Arguments.AddVector(0, o, function.Origin);
      Arguments.AddVector(1, 0, a, function.Asymptote, GripShape.OpenArrow, GripFlourish.LineFromParent);
      Arguments.AddVector(2, 0, i, function.Intersect, GripShape.SolidDisc, GripFlourish.LineFromParent);
    }

    public HyperbolaFunctionUi(IReader reader) : base(reader) { }

    protected override HyperbolaFunction CreateFromArguments()
    {
      var a0 = Arguments.FindVector(0);
      var a1 = Arguments.FindVector(1);
      var i = Arguments.FindVector(2);
      // Putting the asymptote grip straight above or below the origin produces an all-NaN
      // function.
      return new HyperbolaFunction(a0.Location, a1.Location, i.Location);
    }

    /// <summary>
    /// The function is reported as not continuous, since the curve has a pole at the origin's x.
    /// </summary>
    protected override bool AssumeContinuous => false;
  }
}
