/*
 * Edits a LinearMapFunction through four point grips, for the source and target origin and unit,
 * plus a referent for the base function, and rebuilds the map from them.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-9589-4baa-a3ed-3f83a5241809")]
  internal sealed class LinearMapFunctionUi : FunctionUi<LinearMapFunction>
  {
    public LinearMapFunctionUi(LinearMapFunction function)
      : base(function, AbstractIcon.FromName("LinearMapFunction"))
    {
      var fnNomen = new Nomen("F", "Base function to transform.");
      var xyO = new Nomen("Source Origin", "Origin vertex for source space.");
      var xyU = new Nomen("Source Unit", "Unit vertex for source space.");
      var uvO = new Nomen("Target Origin", "Origin vertex for target space.");
      var uvU = new Nomen("Target Unit", "Unit vertex for target space.");

      Arguments.AddVector(0, xyO, function.Source0);
      // Each unit grip is given its origin's index, 0 or 2, and is drawn as a solid disc with the
      // BoxFromParent flourish, unlike the plain origin grips.
      Arguments.AddVector(1, 0, xyU, function.Source1, GripShape.SolidDisc, GripFlourish.BoxFromParent);
      Arguments.AddVector(2, uvO, function.Target0);
      Arguments.AddVector(3, 2, uvU, function.Target1, GripShape.SolidDisc, GripFlourish.BoxFromParent);
      Arguments.AddReferent(4, 0, fnNomen, UiNumber.Standard(-10, 10), function.F);
    }

    public LinearMapFunctionUi(IReader reader)
      : base(reader)
    {
    }

    protected override LinearMapFunction CreateFromArguments()
    {
      // Positions 0–4 follow the constructor's parameter order (source origin, source unit, target
      // origin, target unit, function). They must stay in step with the numbers used when adding
      // the arguments above.
      var xy0 = Arguments[0].ToVector();
      var xy1 = Arguments[1].ToVector();
      var uv0 = Arguments[2].ToVector();
      var uv1 = Arguments[3].ToVector();
      var f = Arguments[4].ToFunction();

      return new LinearMapFunction(xy0, xy1, uv0, uv1, f);
    }
  }
}
