using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using static Grasshopper2.UI.Icon.StandardIcons;
using Rhino.Geometry;
using Grasshopper2.Eto;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;
using System.Numerics;
using global::Eto.Drawing;
using eto = global::Eto;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Defines the behaviour of <see cref="Types.Functions.Function"/>.
/// </summary>
public sealed class FunctionTypeAssistant : TypeAssistant<Function>
{
  /// <summary>
  /// Creates a new instance.
  /// </summary>
  public FunctionTypeAssistant() : base("function") { }

  /// <inheritdoc/>
  public override IIcon Icon { get; } = StandardIcons.Parameters.Function;

  /// <inheritdoc/>
  public override bool Same(Function? a, Function? b)
  {
    if (ReferenceEquals(a, b)) return true;
    if (a is null || b is null) return false;
    return string.Equals(a.Notation, b.Notation, StringComparison.Ordinal);
  }

  /// <inheritdoc/>
  public override int Sort(Function? a, Function? b)
  {
    // Null sorts before any function, and two nulls compare equal through the reference check.
    if (ReferenceEquals(a, b)) return 0;
    if (a is null) return -1;
    if (b is null) return +1;

    // Functions are ordered by their values at the eleven integer points 0 to 10, so two functions
    // that agree there fall back to comparing notation.
    for (int x = 0; x <= 10; x++)
    {
      int c = a.Y(x).CompareTo(b.Y(x));
      if (c is not 0)
        return c;
    }

    // Ties on all sampled values are broken by notation, so distinct notations never compare equal
    // unless the text matches.
    return a.Notation.CompareTo(b.Notation);
  }

  /// <inheritdoc/>
  public override Text Text(Function instance) => "f(x):" + instance;

  /// <inheritdoc/>
  public override Function Copy(Function instance) =>
    //As functions are immutable, no need to copy.
    instance;

  /// <inheritdoc/>
  public override IValueDisplay Show(Pear<Function>? pear) =>
    pear is null ? base.Show(pear) : new FunctionDisplay(pear);

  private sealed class FunctionDisplay : IValueDisplay
  {
    private readonly Function? _function;
    private readonly eto.Drawing.Color _colour;
    private FrameF _frame;

    public FunctionDisplay(Pear<Function>? pear)
    {
      // A null pear or null item gives a display that only draws a null placeholder, on a nominal
      // frame of -5..5 by -1..2.
      _function = pear?.Item;

      if (_function is null)
        _frame = new FrameF(new(0, 0, 100, 50), -5, 5, -1, 2);
      else
      {
        EstimateFrame(_function, out double x0, out double x1, out double y0, out double y1);
        _frame = new FrameF(new(0, 0, 100, 50), x0, x1, y0, y1);
      }

      _colour = eto.Drawing.Colors.Crimson;

      // A graph tint in the metadata overrides the default crimson curve colour.
      if (pear.HasMeta() && pear.Meta.Get(Data.Meta.StandardNames.Display.GraphTint, out eto.Drawing.Color colour))
        _colour = colour;
    }

    public DisplayHeight Height => DisplayHeight.Medium;

    public void Draw(
      Context context,
      eto.Drawing.Font font,
      eto.Drawing.Color background,
      ValueDisplayFrame frame)
    {
      if (_function is null)
      {
        context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8f), "Null function");
        return;
      }

      // The frame is rebuilt only when the drawing area changes, keeping the estimated domain and
      // range.
      if (_frame.Boundary != frame.Outer)
        _frame = _frame.WithBoundary(frame.Outer);

      var grid = OrthoGrid.DefaultTight;
      grid.Setup(_frame.Boundary, (_frame.X.Min, _frame.X.Max), (_frame.Y.Min, _frame.Y.Max));
      grid.Draw(context, GridElements.Axes | GridElements.Lines);

      using (var pen = new eto.Drawing.Pen(_colour, 2f)
      {
        LineCap = eto.Drawing.PenLineCap.Round,
        LineJoin = eto.Drawing.PenLineJoin.Round
      })
        context.Graphics.DrawFunction(pen, _frame, _function, (int)_frame.Boundary.Width);

      DrawDomainLabels(context.Graphics, background);

      context.Graphics.DrawInsideShadow(
        frame.Outer,
        ShadowEdge.Top | ShadowEdge.Bottom,
        ShadowSize.Narrow,
        0.8f);
    }

    /// <summary>
    /// Labels two round values near either end of the domain along the lower edge.
    /// </summary>
    private void DrawDomainLabels(eto.Drawing.Graphics graphics, eto.Drawing.Color background)
    {
      double x0 = _frame.X.Min;
      double x1 = _frame.X.Max;
      double range = x1 - x0;

      // A zero, negative or non-finite domain gives no sensible label positions, so labels are
      // skipped.
      if (double.IsNaN(range) || double.IsInfinity(range) || range < 1e-12)
        return;

      // Each label aims 10% in from its end and may move 8% of the range to find a rounder value;
      // for a domain of 0 to 10 that means 1 within reach 0.8, which is already round.
      double t0 = Nicest(x0 + 0.1 * range, 0.08 * range);
      double t1 = Nicest(x1 - 0.1 * range, 0.08 * range);

      // On a very narrow domain both targets can round to the same value, which would print one
      // label twice.
      if (t0.Equals(t1))
        return;

      var font = StandardFonts.Sans(FontSize.Small);

      DrawDomainLabel(graphics, font, background, t0);
      DrawDomainLabel(graphics, font, background, t1);
    }

    /// <summary>
    /// Draws one value label as a chip, with a tail pointing down to its location on the lower edge.
    /// </summary>
    private void DrawDomainLabel(eto.Drawing.Graphics graphics, eto.Drawing.Font font, eto.Drawing.Color background, double value)
    {
      PointF site = _frame.ToBoundary(new Point2d(value, _frame.Y.Min));

      string text = NumberFormat.Minimal.Format(value);
      var size = graphics.MeasureString(font, text);

      float w = size.Width + 6;
      float h = size.Height + 2;

      // The chip sits just above the lower edge, kept inside the boundary.

      var cage = _frame.Boundary;
      float x = site.X - 0.5f * w;
      // Clamping right first and then left means a chip wider than the boundary ends up pinned to
      // the left edge.
      x = Math.Min(x, cage.Right - w - 1);
      x = Math.Max(x, cage.Left + 1);

      var chip = new RectangleF(x, site.Y - 3 - h, w, h);

      // Where the tail leaves the chip's lower edge, clamped to the chip.

      float a = Math.Max(site.X - 3, chip.Left);
      float b = Math.Min(site.X + 3, chip.Right);

      // The lower corner radii, limited so they don't run into the tail.

      float hookLeft = (a - chip.Left).Clip(0, 2);
      float hookRight = (chip.Right - b).Clip(0, 2);

      using (var path = new eto.Drawing.GraphicsPath())
      {
        if (hookLeft > 0.5f)
          path.AddArcLowerLeft(chip, hookLeft, true);
        else
          path.AddLines(chip.BottomLeft);

        path.AddArcUpperLeft(chip, 2, true);
        path.AddArcUpperRight(chip, 2, true);

        if (hookRight > 0.5f)
          path.AddArcLowerRight(chip, hookRight, true);
        else
          path.AddLines(chip.BottomRight);

        // And the tail, down to the labelled location.

        path.AddLines(
          new eto.Drawing.PointF(b, chip.Bottom),
          site,
          new eto.Drawing.PointF(a, chip.Bottom));

        path.CloseFigure();

        graphics.FillPath(background.Contrast(0.8f), path);
      }

      graphics.DrawText(font, background,
        chip.Left + 0.5f * (chip.Width - size.Width),
        chip.Top + 0.5f * (chip.Height - size.Height),
        text);
    }
  }

  /// <summary>
  /// The power-of-ten factors tried in <see cref="Nicest(double,double)"/>, coarsest first.
  /// </summary>
  private static readonly double[] _niceFactors = { 1, 0.5, 0.2 };

  /// <summary>
  /// Estimates a display frame for a function by sampling it across its estimated domain.
  /// </summary>
  internal static void EstimateFrame(Function function, out double x0, out double x1, out double y0, out double y1)
  {
    // Only the horizontal part of the domain estimate is used; the vertical range is found by
    // sampling.
    function.DomainEstimate(out x0, out x1, out _, out _);

    // A function whose domain is unknown, or pathological, gets a nominal domain.

    if (double.IsNaN(x0) || double.IsInfinity(x0)
      || double.IsNaN(x1) || double.IsInfinity(x1) || x1 <= x0)
    {
      x0 = -1;
      x1 = +1;
    }

    // Sample the function, skipping failed and non-finite values.

    const int probes = 256;

    var spine = new List<double>(probes);

    for (int i = 0; i < probes; i++)
    {
      // The samples include both ends, since i runs to probes - 1; with -1..1 the step is 2/255.
      double x = x0 + (x1 - x0) * i / (probes - 1);

      double y;

      // Any exception from evaluating the function drops that sample rather than aborting the
      // estimate.
      try { y = function.Y(x); }
      catch { continue; }

      if (!double.IsNaN(y) && !double.IsInfinity(y))
        spine.Add(y);
    }

    // A function with no finite sample anywhere gets a nominal range of -1..1.
    if (spine.Count == 0)
    {
      y0 = -1;
      y1 = +1;
      return;
    }

    spine.Sort();

    double p10 = Percentile(spine, 0.1);
    double p90 = Percentile(spine, 0.9);
    double p50 = Percentile(spine, 0.5);

    double spread = p90 - p10;

    // The tolerance scales with the median but never below an absolute 1e-9, so values near zero
    // are still judged relative to 1.
    if (spread < 1e-9 * Math.Max(1, Math.Abs(p50)))
    {
      // Constant, or so nearly: use the full range of samples.

      y0 = spine[0];
      y1 = spine[spine.Count - 1];
    }
    else
    {
      // Values more than six spreads from the median are treated as outliers.

      double low = p50 - 6 * spread;
      double high = p50 + 6 * spread;

      // At least the median lies inside the bounds, so these starting values are always replaced.
      y0 = double.MaxValue;
      y1 = double.MinValue;

      foreach (double y in spine)
      {
        if (y >= low && y <= high)
        {
          if (y < y0) y0 = y;
          if (y > y1) y1 = y;
        }
      }
    }

    // If the lowest value is at most a quarter of the span above zero, the range is extended down
    // to zero; for 0.1..1.1 the span is 1, so 0.1 snaps to 0.
    double span = y1 - y0;

    // Snap to the axis when the curve runs nearly to it, as a unit sine does to y=0.

    if (y0 > 0 && y0 <= 0.25 * span)
      y0 = 0;
    else if (y1 < 0 && -y1 <= 0.25 * span)
      y1 = 0;

    span = y1 - y0;

    if (span < 1e-9 * Math.Max(1, Math.Abs(y0)))
    {
      // Entirely flat: pad around the level.

      double step = Math.Max(1, 0.5 * Math.Abs(y0));

      y0 -= step;
      y1 += step;
    }
    else
    {
      y0 -= 0.1 * span;       // and finally a touch of room for the display to breathe in.
      y1 += 0.1 * span;
    }
  }

  /// <summary>
  /// The nicest value within reach of <paramref name="value"/>, by which is meant the fewest significant figures which do not stray further than <paramref name="reach"/> from it.
  /// </summary>
  internal static double Nicest(double value, double reach)
  {
    // A zero, negative or NaN reach cannot be satisfied by rounding, so the value is returned as
    // is.
    if (double.IsNaN(value) || double.IsInfinity(value) || double.IsNaN(reach) || reach <= 0)
      return value;

    // Starts one power of ten above the magnitude of the value plus reach, so the first candidates
    // round coarsely, often to zero when zero lies within reach.
    int top = (int)Math.Ceiling(Math.Log10(Math.Abs(value) + reach)) + 1;

    // Sixteen decades are tried, from coarse to fine; if none lands within reach the value is
    // returned unchanged.
    for (int p = top; p > top - 16; p--)
    foreach (double factor in _niceFactors)
    {
      double nice = factor * Math.Pow(10, p);
      double n = Math.Round(value / nice) * nice;

      if (Math.Abs(n - value) <= reach)
        return n;
    }

    return value;
  }

  private static double Percentile(List<double> sorted, double t)
  {
    // Linear interpolation between neighbouring sorted samples; with 256 samples, t = 0.1 gives
    // position 25.5, halfway between items 25 and 26. The list must be sorted and not empty.
    double position = t * (sorted.Count - 1);
    int i = (int)position;

    if (i >= sorted.Count - 1)
      return sorted[sorted.Count - 1];

    double f = position - i;

    return sorted[i] + f * (sorted[i + 1] - sorted[i]);
  }

  /// <inheritdoc/>
  public override bool Write(IWriter writer, Name location, Function instance)
  {
    writer.Storable(location, instance);

    return true;
  }

  /// <inheritdoc/>
  public override bool Read(IReader reader, Name location, out Function? instance)
  {
    instance = reader.Storable<Function>(location);

    // Reading fails when nothing storable is found at the location.
    return instance is not null;
  }

  /// <inheritdoc/>
  public override bool Test(Function instance, out string? invalidReason)
  {
    // Only scalar functions are checked, since a NaN or infinite value in A makes them invalid
    // everywhere; all other functions pass.
    if (instance is ScalarFunction sf)
    {
      if (double.IsNaN(sf.A))
      {
        invalidReason = "Function is NaN everywhere.";
        return false;
      }
      if (double.IsInfinity(sf.A))
      {
        invalidReason = "Function is infinite everywhere.";
        return false;
      }
    }
    invalidReason = null;
    return true;
  }

  /// <inheritdoc/>
  public override string DescribePrimary(Pear<Function> pear) =>
    pear.Item.Notation;

  /// <inheritdoc/>
  public override string? DescribeSecondary(Pear<Function> pear) =>
    pear.Item.Nomen.Name;

  /// <inheritdoc/>
  public override string Format(Function instance) =>
    instance.Notation;

  /// <inheritdoc/>
  public override Result<Function> Parse(string constructor, string text, Pear<Function>? existing)
  {
    Fragments fragments = Fragments.Create(text);

    var result = Interpret.Function(fragments);

    if (result.Success)
      return result;          // it's a declarative function

    // Otherwise, any numeric expression gives a constant function.

    var exp = Interpret.NumericExpression(fragments);

    if (exp.Success)
    {
      switch (exp.Value!)
      {
        case double d:
          return exp.WithValue((Function)new ConstantFunction(d));

        case BigInteger b:
          return exp.WithValue((Function)new ConstantFunction((double)b));

        case Angle a:
          return exp.WithValue((Function)new ConstantFunction(a.Radians));
      }
    }

    // When neither reading succeeds, the function parse result is returned, so its error is the
    // one reported.
    return result;
  }
}
