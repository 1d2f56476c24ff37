using System;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using GrasshopperIO;

using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// User interface for a blur function.
///
/// The blur amount is a scalar argument alongside the knot vectors. It is
/// read back through <see cref="BlurFunction.Blur" />.
/// </summary>
[IoId("00000000-b1c0-4a10-9f21-0a1b2c3d4e60")]
sealed class BlurFunctionUi : FunctionUi<BlurFunction>
{
  static readonly Nomen BlurNomen = new Nomen(
    "Blur",
    "Blur amount $[0,1]$. Drag the slider, or link another function to drive it.");

  // The index of the blur argument; the knots use non-negative indices.
  const int BlurIndex = -1;

  /// <summary>Creates a new instance of the user interface.</summary>
  public BlurFunctionUi(BlurFunction function)
    : base(function, AbstractIcon.FromName(nameof(BlurFunction)))
  {
    var blur = function.Blur;
    // A constant blur is converted to a scalar so the UI shows a slider for it.
    if (blur is ConstantFunction cf)
    {
      // scalar so it shows as a slider.
      blur = new ScalarFunction(cf.Constant);
    }

    // The blur argument sits at the negative index and the knots at 0 and above, so the two never
    // collide.
    Arguments.AddReferent(
      BlurIndex,
      int.MinValue,
      BlurNomen,
      new UiNumber(3, 0m, 0m, 1m),
      blur);

    // Knot indices follow the sorted sample order.
    int index = 0;
    foreach (var p in function.Samples)
      Arguments.AddVector(index++, null, p);
  }

  /// <summary>
  /// Serialisation constructor.
  /// </summary>
  public BlurFunctionUi(IReader reader)
    : base(reader)
  { }

  /// <inheritdoc />
  protected override BlurFunction CreateFromArguments()
  {
    var vectors = new List<Point2d>();
    foreach (var v in Arguments.AllVectors)
      vectors.Add(v.Location);

    var blurArg = Arguments.FindScalar(BlurIndex);
    // A missing blur argument falls back to 0, which is the exact polyline.
    var blur = blurArg?.ToFunction() ?? new ScalarFunction(0);
    return new BlurFunction(vectors, blur);
  }

  /// <inheritdoc />
  protected override bool VariableArguments => true;

  /// <inheritdoc />
  protected override bool CanRemoveVector(VectorArgument v) => Arguments.VectorCount > 2;

  /// <inheritdoc />
  public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
  {
    actualLocation = location;
    // Inserts land on the current curve, so adding a knot leaves its shape unchanged at that x.
    // Outside the domain Y is NaN and the insert is refused.
    double y = Func.Y(location.X);
    if (double.IsNaN(y))
      return false;
    actualLocation = new Point2d(location.X, y);
    return true;
  }

  /// <inheritdoc />
  protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
  {
    var blur = Func;
    // The graph is drawn only where the view frame and the function domain overlap.
    double xmin = Math.Max(graphics.Frame.X.Min, blur.MinimumX);
    double xmax = Math.Min(graphics.Frame.X.Max, blur.MaximumX);
    if (xmax <= xmin)
      yield break;

    // Sample at a density that follows the frame width, and at every knot.
    int width = Math.Max(2, (int)Math.Ceiling(graphics.Frame.Boundary.Width));
    // The sample count follows the pixel width, clamped to 64..1024. For example, a 300-pixel
    // frame gives 301 evenly spaced x values.
    int density = Math.Max(64, Math.Min(1024, width));

    // A sorted set merges the knot positions into the samples in order, dropping duplicates, so
    // the polyline corners are drawn exactly.
    var xs = new System.Collections.Generic.SortedSet<double>();
    for (int i = 0; i <= density; i++)
      xs.Add(xmin + (xmax - xmin) * i / density);

    foreach (var p in blur.Samples)
      if (p.X > xmin && p.X < xmax)
        xs.Add(p.X);

    var tmp = new List<Point2d>(xs.Count);
    foreach (var x in xs)
    {
      double y = blur.Y(x);
      if (!double.IsNaN(y))
        tmp.Add(new Point2d(x, y));
    }
    yield return tmp.ToArray();
  }
}
