/*
 * Defines a periodic square wave and its graph UI. A and B are the x values of two vertices that
 * set the period start and length, C and D are the two y levels, and E is the ratio of each period
 * spent at C. Y places x within its period via Maths.IntegralAndFractional and picks C or D; the
 * derivative is zero and the integral is built as a triangle wave plus a line. The UI maps two
 * vertices and a ratio scalar onto these values and draws the wave as one polyline of steps across
 * the visible frame.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Math = System.Math;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-17A0-4852-B3DC-0B2C284FB2C5")]
public class BlockWaveFunction : FunctionABCDE
{
  internal static readonly Nomen _nomen = new("Square Wave", "A periodic alternation between two $y$ values.", "Functions", "Periodic", 2, UI.Rank.Obscure);
  public BlockWaveFunction() : this(new Point2d(0, 0), new Point2d(2, 1), 0.5)
  { }

  public BlockWaveFunction(Double x0, Double x1, Double ratio, Double y0, Double y1) : base(_nomen, x0, x1, y0, y1, ratio)
  { }

  public BlockWaveFunction(Point2d basePoint, Point2d unitPoint, Double ratio) : this(basePoint.X, unitPoint.X, ratio, basePoint.Y, unitPoint.Y)
  { }

  public BlockWaveFunction(IReader reader) : base(reader)
  { }

  public override FunctionUi Ui => new BlockFunctionUi(this);

  public override void DomainEstimate(out Double x0, out Double x1, out Double y0, out Double y1)
  {
    var width = Math.Abs(B - A);
    // A NaN or near-zero period would give an empty window, so a width of 1 is used instead; with
    // A=0 and B=2 the window runs from -3 to 5.
    if (Double.IsNaN(width) || width < 1.0E-12) width = 1.0;

    var center = 0.5 * (A + B);
    x0 = center - 2.0 * width;
    x1 = center + 2.0 * width;

    AutoCoDomain(x0, x1, out y0, out y1, 100);
  }

  public override Double Y(Double x)
  {
    // Disregard everything trivial!
    if (E >= 1) return C;
    // With a ratio at or below zero the wave never reaches C, so D is returned for every x without
    // locating the period.
    if (E <= 0) return D;

    Maths.IntegralAndFractional(A, B, x, out Int64 _, out Double xfrac);
    return (xfrac <= E) ? C : D;
  }

  protected override Function EmitDerivative() => 0d;

  protected override Function EmitIntegral()
  {
    // Generate a triangle wave and a line.
    // Add line to triangle.
    var p = (1 - E) * A + E * B;
    // p is the x where the level switches within the period starting at A; p_dx and dp_x are the
    // areas under the C and D parts, and their sum over B-A is the average slope of the integral.
    var p_dx = (p - A) * C;
    var dp_x = (B - p) * D;
    var slope = (p_dx + dp_x) / (B - A);
    var intercept = p_dx - slope * (p - A);
    var triangle = new TriangleFunction(A, 0, B - A, intercept, E);
    // The line rises at the average value and is zero at A, while the triangle adds the periodic
    // deviation; A=0, B=2, E=0.5, C=0, D=1 give p=1, slope 0.5 and intercept -0.5.
    var line = new LinearFunction(slope, -slope * A);
    return triangle + line;
  }
}

[IoId("00000000-c7e5-41d4-94ba-6ce50c0096be")]
internal class BlockFunctionUi : FunctionUi<BlockWaveFunction>
{
  public BlockFunctionUi(BlockWaveFunction function) : base(function, AbstractIcon.FromName("BlockWaveFunction"))
  {
    var a = new Nomen("Base", "Base vertex controlling the origin of the wave.");
    var b = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the wave.");
    var c = new Nomen("Ratio", "Ration where the wave switches from low to high.");

    var A = new Point2d(function.A, function.C);
    var B = new Point2d(function.B, function.D);

    Arguments.AddVector(0, a, A);
    Arguments.AddVector(1, 0, b, B, GripShape.OpenDisc, GripFlourish.BoxFromParent);
    Arguments.AddScalar(2, 0, c, new(3, (decimal)function.E, 0, 1)).CanBeReferenced = false;
  }

  public BlockFunctionUi(IReader reader) : base(reader)
  { }

  protected override BlockWaveFunction CreateFromArguments()
  {
    var vector0 = Arguments.FindVector(0);
    var vector1 = Arguments.FindVector(1);
    var scalar = Arguments.FindScalar(2);
    return new BlockWaveFunction(vector0.Location, vector1.Location, scalar.ToScalar());
  }

  protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
  {
    var F = Func;
    var x0 = graphics.Frame.X.Min;
    var x1 = graphics.Frame.X.Max;
    var a = F.A;
    var b = F.B;
    var r0 = F.C;
    var r1 = F.D;
    var t = F.E;

    if (t <= 0) { yield return new Point2d[] { new(x0, r1), new(x1, r1) }; yield break; }
    if (t >= 1) { yield return new Point2d[] { new(x0, r0), new(x1, r0) }; yield break; }
    // Swapping the vertices also swaps the levels and flips the ratio, so the drawing always steps
    // forward in x from a.
    if (a > b) { Maths.Swap(ref a, ref b); Maths.Swap(ref r0, ref r1); t = 1 - t; }
    var f = b - a; // wave wavelength.
    // A zero-width period makes Y return the first level everywhere.
    if (f <= 0) { yield return new Point2d[] { new(x0, r0), new(x1, r0) }; yield break; }
    var l = new List<Point2d>();
    // Starting one period before the one that contains x0 and stopping after the first period that
    // ends past x1 covers the whole frame; the Int32.MaxValue bound only limits the loop.
    Maths.IntegralAndFractional(a, b, x0, out var i, out var _);
    for (var n = -1; n < Int32.MaxValue; n++) // Loop a countless number of times...
    {
      var k = i + n;
      var x = a + f * k;
      var z = x + f * t;
      var w = x + f;
      // Each period adds four points: level r0 from x to the switch at z = x + f*t, then level r1
      // from z to w, where the next period starts.
      l.Add(new(x, r0));
      l.Add(new(z, r0));
      l.Add(new(z, r1));
      l.Add(new(w, r1));
      if (w > x1) break;
    }
    yield return l.ToArray();
  }
}
