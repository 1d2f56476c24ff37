/*
 * Lets a user edit a threshold function with one draggable point whose X is the threshold and
 * whose Y is the constant, plus a context-menu check for which side of the threshold is zero. The
 * zero-side flag lives in this UI rather than in the argument list, so it is stored and read
 * separately and passed in when CreateFromArguments rebuilds the function. The graph is a
 * hand-built polyline instead of sampled points, because the jump is not continuous.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Microsoft.CodeAnalysis;
using Rhino.Collections;
using Rhino.Geometry;
using System.Collections.Generic;
using Eto.Forms;
using EtoForms = Eto.Forms;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;
using Grasshopper2.Eto.Forms;

namespace Grasshopper2.Types.Functions.Standard;

[GrasshopperIO.IoId("00000000-6ab6-495f-a729-19cb0e3319b5")]
internal sealed class ThresholdFunctionUi : FunctionUi<ThresholdFunction>
{
  private bool _zeroBefore;

  public ThresholdFunctionUi(ThresholdFunction function)
    : base(function, UI.Icon.AbstractIcon.FromName("ThresholdFunction"))
  {
    _zeroBefore = function.ZeroBefore;
    Arguments.AddVector(0, null, new Point2d(function.Threshold, function.Constant));
  }

  public ThresholdFunctionUi(IReader reader)
    : base(reader)
  {
    _zeroBefore = reader.Boolean("ZeroBefore");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    // Written after the base data under "ZeroBefore", the same key the reader constructor reads
    // back.
    writer.Boolean("ZeroBefore", _zeroBefore);
  }

  protected override ThresholdFunction CreateFromArguments()
  {
    var arg = Arguments.FindVector(0);
    return new(arg.Location.X, arg.Location.Y, _zeroBefore);
  }

  public override void PopulateMenu(
      ContextMenu menu, Point2d coordinate, Argument parameter)
  {
    menu.AddItem(Cmd.CreateCheck(
        "Zero Before Threshold",
        "Function equals zero at all x-values to the left of the threshold.",
        _zeroBefore,
        (_, __) => ToggleZero()));
    base.PopulateMenu(menu, coordinate, parameter);
  }

  private void ToggleZero()
  {
    // The flag is flipped before OnFunctionChanged, so the change notification sees the new side.
    _zeroBefore = !_zeroBefore;
    OnFunctionChanged();
  }

  protected override bool AssumeContinuous => false;

  protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
  {
    var func = Func;
    var xmin = graphics.Frame.X.Min;
    var xmax = graphics.Frame.X.Max;
    var thr = func.Threshold;

    // Example: ZeroBefore true, constant 2, threshold 1 and a frame from x = 0 to 4 give the
    // points (0,0), (1,0), (1,2), (4,2). A threshold left of the frame leaves only the constant
    // line.
    if (thr < xmin)
    {
      var y = func.ZeroBefore ? func.Constant : 0;
      yield return [new Point2d(xmin, y), new Point2d(xmax, y)];
    }
    else if (thr > xmax)
    {
      var y = func.ZeroBefore ? 0 : func.Constant;
      yield return [new Point2d(xmin, y), new Point2d(xmax, y)];
    }
    else
    {
      var ylo = func.ZeroBefore ? 0 : func.Constant;
      var yhi = func.ZeroBefore ? func.Constant : 0;
      yield return [
          new Point2d(xmin, ylo),
          new Point2d(thr, ylo),
          new Point2d(thr, yhi),
          new Point2d(xmax, yhi),
      ];
    }
  }
}
