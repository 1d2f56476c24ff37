using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-9058-48f9-833f-b974a5f9abde")]
  class CosineFunctionUi : FunctionUi<CosineFunction>
  {
    /// <summary>
    /// This constant is not used by this editor.
    /// </summary>
    const float BezierToCosineOffset = 0.364250f;
    public CosineFunctionUi(CosineFunction function) : base(function, Icon.AbstractIcon.FromName("CosineFunction"))
    {
      var origin = new Nomen("Base", "Base vertex controlling the origin of the cosine wave.");
      var vh = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the cosine wave.");

      // The base handle marks the crest at x = B/D. The unit handle marks the trough, which
      // FromPoints turns back into amplitude and frequency.
      // A zero frequency has no period, so both handles share x = 0.
      var d = function.D.Equals(0.0) ? double.PositiveInfinity : function.D;
      var v = new Point2d(function.B / d, function.C + function.A);
      var h = new Point2d((function.B + Constants.Pi) / d, function.C - function.A);

      Arguments.AddVector(0, origin, v);
      Arguments.AddVector(1, 0, vh, h, GripShape.SolidDisc, GripFlourish.BoxFromParent);
    }

    public CosineFunctionUi(IReader reader) : base(reader) { }

    protected override CosineFunction CreateFromArguments()
    {
      var v = Arguments.FindVector(0);
      var h = Arguments.FindVector(1);
      return CosineFunction.FromPoints(v.Location, h.Location);
    }
  }
}
