/*
 * Mirrors a base function about the vertical line x = Plane, so Y(x) = F(2·Plane − x). Plane is
 * written to and read from the "Plane" item, and the base data is stored after it. Poles, Holes,
 * Asymptotes and DomainEstimate all take results from their base implementations and pass the x
 * values through Reflect. Reflect is its own inverse, so the same mapping serves both the query
 * and the result. The editor shows a grip whose X is Plane and draws a vertical axis at that
 * position.
 */
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-2f5c-4f44-b74d-f9e80860d0a8")]
public sealed class MirrorFunction : FunctionF<Function>
{
  private static readonly Nomen _nomen = new("Mirror", "Mirror a function horizontally.", "Operators", "Maps", 0, Rank.Important);

  public MirrorFunction() : this(new LinearFunction(1.0, 0.0), 0.0) { }
  public MirrorFunction(Function f, double plane) : base(_nomen, f)
  {
    Plane = plane;
  }
  public MirrorFunction(IReader reader) : base(reader)
  {
    Plane = reader.Number64("Plane");
  }

  public override void Store(IWriter writer)
  {
    writer.Number64("Plane", Plane);
    base.Store(writer);
  }

  public override FunctionUi Ui => new MirrorFunctionUi(this);
  public override string Notation => $"Mirror({F.Notation}, {Plane})";
  public double Plane { get; }
  /// <summary>
  /// Returns 2·Plane − x. For example, with Plane = 1, x = 3 maps to −1. Applying it twice returns
  /// the original x.
  /// </summary>
  double Reflect(double x) => Plane + (Plane - x);
  public override double Y(double x) => F.Y(Reflect(x));
  public override Pole[] Poles(double x0, double x1)
  {
    // Get poles of base function
    var arr = base.Poles(Reflect(x0), Reflect(x1));
    if (arr is not null)
    {
      for (int i = 0; i < arr.Length; i++)
        arr[i] = new Pole(Reflect(arr[i].Domain1), Reflect(arr[i].Domain0));
    }
    return (arr);
  }
  public override Line[] Asymptotes()
  {
    // Get asymptotes of base function
    var arr = base.Asymptotes();
    if (arr is not null)
    {
      for (int i = 0; i < arr.Length; i++)
      {
        var line = arr[i];
        // Only the x ends move; a horizontal mirror leaves the y values unchanged.
        line.FromX = Reflect(line.FromX);
        line.ToX = Reflect(line.ToX);
        arr[i] = line;
      }
    }
    return (arr);
  }
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    base.DomainEstimate(out x0, out x1, out y0, out y1);
    x0 = Reflect(x0);
    x1 = Reflect(x1);
  }
  public override Interval[] Holes(double x0, double x1)
  {
    // Get holes of base function
    var arr = base.Holes(Reflect(x0), Reflect(x1));
    if (arr is not null)
    {
      for (int i = 0; i < arr.Length; i++)
        arr[i] = new Interval(Reflect(arr[i].Max), Reflect(arr[i].Min));
    }
    return arr;
  }
}

/// <summary>
/// A <see cref="FunctionUi"/> interface for <see cref="MirrorFunction"/>.
/// </summary>
[IoId("00000000-6e17-4b8d-ab05-fd1bbf10adc9")]
internal sealed class MirrorFunctionUi : FunctionUi<MirrorFunction>
{
  public MirrorFunctionUi(MirrorFunction function) : base(function, UI.Icon.AbstractIcon.FromName("MirrorFunction"))
  {
    // The grip sits at (Plane, 0), and only its X is read back as the plane.
    Arguments.AddVector(0, int.MinValue, new Nomen("Plane", "Mirror plane."), new Point2d(function.Plane, 0.0), GripShape.OpenDisc, GripFlourish.None);
    Arguments.AddReferent(1, 0, new Nomen("F", "Base function"), UiNumber.Standard(-10.0m, 10.0m), function.F);
  }
  public MirrorFunctionUi(IReader reader) : base(reader) { }

  /// <summary>
  /// The argument indices are the reverse of the constructor's order: index 1 is the function and
  /// index 0 is the plane.
  /// </summary>
  protected override MirrorFunction? CreateFromArguments() => new(Arguments[1].ToFunction(), Arguments[0].ToVector().X);

  protected override void BeforeDrawGraphSegments(FunctionGraphics graphics)
  {
    // Draws the mirror line at Plane before the graph segments are drawn.
    graphics.DrawVerticalAxis(new Point2d(Func.Plane, 0.0), TintFor(graphics.Background));
  }
}
