/*
 * Edits a triangle wave with three grips: a base at the start of the unit, a ramp at its peak and
 * a frequency grip at its end that moves only horizontally. Grip positions are derived from A to E
 * here and turned back into parameters by TriangleFunction.FromPoints, so the two mappings must
 * stay inverse to each other.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using IReader = GrasshopperIO.IReader;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-0770-4ad4-8516-cee00640fb66")]
internal class TriangleFunctionUi : FunctionUi<TriangleFunction>
{
  public TriangleFunctionUi(TriangleFunction function)
    : base(function, AbstractIcon.FromName("TriangleWaveFunction"))
  {
    var baseNomen = new Nomen("Base", "Base vertex controlling the origin of the wave.");
    var rampNomen = new Nomen("Ramp", "Ramp vertex controlling the amplitude and tilt of the wave.");
    var frequencyNomen = new Nomen("Frequency", "Frequency vertex controlling the length of each wave unit.");

    var baseLocation = new Point2d(function.A, function.B);
    // The ramp sits at x = A + E·C, so FromPoints recovers the ratio (E·C)/C = E and the height D.
    var rampLocation = new Point2d(function.A + function.E * function.C, baseLocation.Y + function.D);
    var frequencyLocation = new Point2d(
        function.A + function.C, baseLocation.Y);
    Arguments.AddVector(0, baseNomen, baseLocation);
    // The ramp and frequency grips are both passed 0, the index of the base vector.
    Arguments.AddVector(1, 0, rampNomen, rampLocation, GripShape.SolidDisc, GripFlourish.BoxFromParent);
    Arguments.AddVector(2, 0, frequencyNomen, frequencyLocation, GripShape.SolidDisc, GripFlourish.HorizontalAxis)
        .Motion = GripMotion.Horizontal;
  }

  public TriangleFunctionUi(IReader reader)
    : base(reader)
  {
    // Reset the UI vector to move only along the x axis
    var arg = Arguments.FindVector(2);
    // The horizontal restriction from the other constructor is applied again after reading. If
    // vector 2 is not found, this step is skipped.
    if (arg != null) arg.Motion = GripMotion.Horizontal;
  }

  protected override TriangleFunction CreateFromArguments()
  {
    var baseArg = Arguments.FindVector(0);
    var rampArg = Arguments.FindVector(1);
    var frequencyArg = Arguments.FindVector(2);
    // Only the X of the frequency grip is used, and its Y is ignored.
    return TriangleFunction.FromPoints(
        baseArg.Location,
        rampArg.Location,
        frequencyArg.Location);
  }
}
