/*
 * Edits a constant function through one grip whose height is the constant, and gives exact
 * distance and projection for a horizontal line.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-660d-401c-93f7-3ba94479ecc0")]
  class ConstantFunctionUi : FunctionUi<ConstantFunction>
  {
    public ConstantFunctionUi(ConstantFunction function) : base(function, Icon.AbstractIcon.FromName("ConstantFunction"))
    {
      var vn = new Nomen("Base", "Base vertex controlling the constant value of the function.");
      // The grip is placed at x = 0. Its x has no effect, because only its height is read back.
      Arguments.AddVector(0, vn, new Point2d(0, function.Constant));
    }

    public ConstantFunctionUi(IReader reader) : base(reader) { }

    /// <summary>
    /// Only the grip's height is used, so dragging sideways leaves the function unchanged.
    /// </summary>
    protected override ConstantFunction CreateFromArguments() => new ConstantFunction(Arguments.FindVector(0).Location.Y);

    /// <summary>
    /// The distance to a horizontal line is the vertical gap. For example, locus (3, 5) with C = 2
    /// gives 3. The radius is not needed.
    /// </summary>
    public override double EstimateDistance(Point2d locus, double radius) => Math.Abs(locus.Y - Func.Constant);
    /// <summary>
    /// The nearest point lies straight above or below the locus: (3, 5) projects to (3, 2) when C =
    /// 2.
    /// </summary>
    public override Point2d EstimateProjection(Point2d locus, double radius) => new Point2d(locus.X, Func.Constant);
  }
}
