/*
 * Maps a base function into a new frame in which Origin is where the inner (0, 0) lands. The
 * distance from Origin to Handle is a uniform scale, Factor, applied to both axes. Only that
 * distance matters; the direction from Origin to Handle is never used. Y, Poles and Holes convert
 * x inward with (x − Origin.X) / Factor and map inner results back out with Origin.X + x′·Factor.
 * Only Origin and Handle are serialized; Factor is recomputed whenever an instance is built. A
 * zero Factor makes Y return NaN, Poles return null and Holes report the whole queried interval.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-a971-4e38-9b65-bab481e626cc")]
public sealed class MoveFunction : FunctionF<Function>
{
  private static readonly Nomen _nomen = new("Move", "A uniform linear mapping from one coordinate system into another.", "Operators", "Maps", 0, Rank.Important);

  /// <summary>
  /// With Origin (0, 0) and Handle (1, 0), Factor is 1, so the default is cos x unchanged.
  /// </summary>
  public MoveFunction() : this(new Point2d(0.0, 0.0), new Point2d(1.0, 0.0), new CosineFunction()) { }
  public MoveFunction(Point2d origin, Point2d handle, Function f) : base(_nomen, f)
  {
    Origin = origin;
    Handle = handle;

    var deltaX = origin.X - handle.X;
    var deltaY = origin.Y - handle.Y;
    // Factor is the Euclidean distance between the two points. For example, Origin (0, 0) and
    // Handle (3, 4) give 5. It can never be negative.
    Factor = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
  }
  public MoveFunction(IReader reader) : base(reader)
  {
    // A missing item leaves that point at the struct default (0, 0). If both are missing, Factor
    // is 0 and Y yields NaN everywhere.
    if (reader.HasItem("Origin")) Origin = reader.Point2d("Origin");
    if (reader.HasItem("Handle")) Handle = reader.Point2d("Handle");
    Factor = Origin.DistanceTo(Handle);
  }
  public override void Store(IWriter writer)
  {
    writer.Point2d("Origin", Origin);
    writer.Point2d("Handle", Handle);
    base.Store(writer);
  }

  public override FunctionUi Ui => new MoveFunctionUi(this);
  public Point2d Origin { get; }
  public Point2d Handle { get; }
  double Factor { get; }
  /// <summary>
  /// Unlike Y, this does not check Factor; a zero Factor collapses the domain onto Origin here.
  /// </summary>
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    F.DomainEstimate(out x0, out x1, out y0, out y1);

    // x is mapped as in ToOuter, matching how Poles and Holes map back; y
    // is scaled outward from Origin.Y.
    x0 = Origin.X + x0 * Factor;
    x1 = Origin.X + x1 * Factor;
    // For example, an inner y range of [−1, 1] with Origin.Y = 1 and Factor = 2 becomes [−1, 3].
    y0 = Origin.Y + y0 * Factor;
    y1 = Origin.Y + y1 * Factor;
  }
  public override double Y(double x)
  {
    // For example, with Origin (2, 1) and Factor 2, x = 4 maps to inner x 1, and the result is 1 +
    // F(1)·2.
    return Factor <= 0.0 ? double.NaN : Origin.Y + F.Y((x - Origin.X) / Factor) * Factor;
  }
  /// <summary>
  /// ToInner and ToOuter are inverses for any positive Factor, and Y inlines the same inward
  /// mapping.
  /// </summary>
  private double ToInner(double x) => (x - Origin.X) / Factor;
  private double ToOuter(double xʹ) => Origin.X + xʹ * Factor;
  public override Pole[] Poles(double x0, double x1)
  {
    // This guard keeps ToInner from dividing by zero; a Factor of zero is the only way to pass it.
    if (Factor <= 0.0)
      return null;

    var arr = F.Poles(ToInner(x0), ToInner(x1));
    if (arr is not null)
    {
      for (int i = 0; i < arr.Length; i++)
        arr[i] = new Pole(ToOuter(arr[i].Location), ToOuter(arr[i].Domain0), ToOuter(arr[i].Domain1));
    }
    return arr;
  }
  public override Interval[] Holes(double x0, double x1)
  {
    if (Factor <= 0.0)
      return [new Interval(x0, x1)];

    var arr = F.Holes(ToInner(x0), ToInner(x1));
    if (arr is not null)
    {
      for (int i = 0; i < arr.Length; i++)
        arr[i] = new Interval(ToOuter(arr[i].Min), ToOuter(arr[i].Max));
    }
    return arr;
  }
}

[IoId("00000000-efca-4e3e-8421-7a277fe07a26")]
internal sealed class MoveFunctionUi : FunctionUi<MoveFunction>
{
  public MoveFunctionUi(MoveFunction function) : base(function, UI.Icon.AbstractIcon.FromName("MoveFunction"))
  {
    var funcNomen = new Nomen("F", "Base function to transform.");

    var originNomen = new Nomen("Source Origin", "Origin vertex for source space.");
    var unitNomen = new Nomen("Source Unit", "Unit vertex for source space.");

    // The argument order is origin at 0, handle at 1 and function at 2, and CreateFromArguments
    // reads them in that order.
    Arguments.AddVector(0, originNomen, function.Origin);
    Arguments.AddVector(1, 0, unitNomen, function.Handle, GripShape.SolidArrow, GripFlourish.CircleAroundParent);

    Arguments.AddReferent(2, 0, funcNomen, UiNumber.Standard(-10.0m, 10.0m), function.F);
  }
  public MoveFunctionUi(IReader reader) : base(reader) { }

  protected override MoveFunction? CreateFromArguments() =>
    new(Arguments[0].ToVector(), Arguments[1].ToVector(), Arguments[2].ToFunction());
}
