/*
 * Edits a ConstantFunction with one grip placed at x=0 and at the constant's height.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-660d-401c-93f7-3ba94479ecc0")]
class ConstantFunctionUi : FunctionUi<ConstantFunction>
{
  public ConstantFunctionUi(ConstantFunction function) : base(function, AbstractIcon.FromName(nameof(ConstantFunction)))
  {
    var nomen = new Nomen("Base", "Base vertex controlling the constant value of the function.");
    Arguments.AddVector(0, nomen, new Point2d(0.0, function.Constant));
  }

  public ConstantFunctionUi(IReader reader) : base(reader)
  {
  }

  protected override ConstantFunction CreateFromArguments()
  {
    var argBase = Arguments.FindVector(0);
    // Only the grip's Y is read, so horizontal dragging does not change the function.
    return new ConstantFunction(argBase.Location.Y);
  }

  /// <summary>
  /// For a horizontal line the distance is just the vertical gap, and the projection drops the
  /// point straight onto the line.
  /// </summary>
  public override double EstimateDistance(Point2d locus, double radius) => Math.Abs(locus.Y - Func.Constant);

  public override Point2d EstimateProjection(Point2d locus, double radius) => new(locus.X, Func.Constant);
}
