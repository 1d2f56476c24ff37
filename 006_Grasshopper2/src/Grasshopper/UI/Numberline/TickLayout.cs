/*
 * Lays out ticks and labels along a horizontal number line that maps the decimal domain T0..T1
 * onto an axis. Create picks a power-of-ten step from the preferred pixel spacing in Properties
 * and places one tick at each multiple of it in range. As on-screen spacing grows, it fades in the
 * finer ticks and blends them toward the long-tick styles. The layout never changes after
 * construction: it can be clipped to a sub-range, convert between values and points, build
 * snapping functions from its tick values, and draw itself.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Numberline;
using Grasshopper.UI.Snap;
using Grasshopper.UI.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Grasshopper.UI.Numberline {

  public sealed class TickLayout {

    #region [Constructors]

    /// <summary>
    /// Create adds ticks in ascending value order, and ToInfiniteSnapSpace takes its step from that
    /// order.
    /// </summary>
    private readonly Tick[] _ticks;

    public TickLayout(Tick[] ticks, LineF axis, decimal t0, decimal t1)
    {
      // Uses exact float comparison, so any vertical offset between the ends is rejected; a
      // zero-length axis is allowed only when there are no ticks.
      if (!axis.Start.Y.Equals(axis.End.Y))
        throw new ArgumentException("Axis must be exactly horizontal.");
      if (axis.Start.X.Equals(axis.End.X) && ticks.Length > 0)
        throw new ArgumentException("Axis may not be zero-length.");

      this.Axis  = axis;
      this.T0    = t0;
      this.T1    = t1;
      _ticks = ticks;

      // Starting from inverted extremes means that if no box contributes, left stays above right
      // and Bounds becomes empty.
      float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
      foreach (var tick in ticks)
      {
        foreach (var box in new[] { tick.TickBox, tick.LabelBox })
        {
          // Boxes with neither width nor height, such as TickShape's default result and
          // LabelBounds' empty result, are left out; a box that is flat in only one direction
          // still counts.
          if (box.Width <= 0 && box.Height <= 0)
            continue;
          left = Math.Min(left, box.Left);
          top = Math.Min(top, box.Top);
          right = Math.Max(right, box.Right);
          bottom = Math.Max(bottom, box.Bottom);
        }
      }
      this.Bounds = left <= right ? new RectangleF(left, top, right - left, bottom - top) : RectangleF.Empty;
    }

    /// <summary>
    /// Ticks and labels both Above or Auto use the bottom edge, so they extend upward into the
    /// rectangle. Both Below use the top edge, and any other mix uses the middle line; Auto with
    /// Auto therefore takes the bottom edge.
    /// </summary>
    public static TickLayout Create(RectangleF bounds, decimal t0, decimal t1, Properties properties)
    {
      if (properties.TickStyle == Grasshopper.UI.Numberline.TickShape.Auto || properties.TickStyle == Grasshopper.UI.Numberline.TickShape.Above)
      {
        if (properties.LabelStyle == LabelPlace.Auto || properties.LabelStyle == LabelPlace.Above)
        {
          return Create(new LineF(bounds.BottomLeft, bounds.BottomRight), t0, t1, properties);
        }
      }

      if (properties.TickStyle == Grasshopper.UI.Numberline.TickShape.Auto || properties.TickStyle == Grasshopper.UI.Numberline.TickShape.Below)
      {
        if (properties.LabelStyle == LabelPlace.Auto || properties.LabelStyle == LabelPlace.Below)
        {
          return Create(new LineF(bounds.TopLeft, bounds.TopRight), t0, t1, properties);
        }
      }

      return Create(new LineF(bounds.MiddleLeft, bounds.MiddleRight), t0, t1, properties);
    }

    public static TickLayout Create(LineF axis, decimal t0, decimal t1, Properties properties)
    {
      var length = axis.End.X - axis.Start.X;
      // Axes shorter than two units get no ticks at all.
      if (length < 2.0f)
        return new TickLayout(new Tick[0], axis, t0, t1);

      var tspace = t1 - t0;

      // A near-empty or reversed domain, where t1 is not more than about 1e-9 above t0, gets one
      // full-strength tick for t0 at the axis midpoint.
      if (tspace < 0.000000001m)
      {
        var t00 = CreateTick(t0, axis.PointAt(0.50f), 1.00f, 1.00f, properties);
        return new TickLayout(new Tick[1] { t00 }, axis, t0, t1);
      }

      // available is how many ticks fit at the preferred spacing, and pow0 is the smallest power
      // of ten whose step keeps at least that spacing. For a 500-unit axis, spacing 50 and domain
      // 0..37: available = 10, log10(3.7) ≈ 0.57, so pow0 = 1 and ticks fall every 10.
      var available = length / properties.Spacing;
      var pow0 = (int) Math.Ceiling(Math.Log10((double) tspace / (double) available));

      // Actual on-axis distance between consecutive 10^pow0 ticks; in the example 500 × 10 / 37 ≈
      // 135.1.
      var preciseSpacing = (float) ((double) length * Math.Pow(10.0, pow0) / (double) tspace);

      // This is the expected spacing of 1st order ticks.
      var fading = preciseSpacing.Map(properties.Spacing, properties.Spacing * 3, 0.00f, 1.00f);
      fading = fading.Clip(0.00f, 1.00f);

      // This is the expected spacing of 2nd order ticks.
      var crossing = preciseSpacing.Map(properties.Spacing * 7, properties.Spacing * 10, 0.00f, 1.00f);
      // Maps preciseSpacing from seven to ten times the preferred spacing onto 0..1; finer ticks
      // use it to blend from short to long tick and label styles.
      crossing = crossing.Clip(0.00f, 1.00f);

      var ticks = new List<Tick>();
      foreach (var multiple in AllPowerMultiplesInRange(t0, t1, pow0))
      {
        var power = pow0;
        var mul = multiple;
        
        // Trailing zeros move from the multiple into the power, so multiple 40 at pow0 = 0 becomes
        // 4 × 10^1, and 0 becomes 0 × 10^0.
        SimplifyPowerMultiple(ref power, ref mul);

        var tick_value = mul * (decimal) Math.Pow(10.0, power);
        // The value is rebuilt through a double power of ten, so it is range-checked again.
        if (tick_value < t0 || tick_value > t1)
          continue;

        var fraction = (tick_value - t0) / tspace;
        var x_value = (1m - fraction) * (decimal) axis.Start.X + (0m + fraction) * (decimal) axis.End.X;

        var fade0 = 1.00f;
        var fade1 = 1.00f;

        // Simplification never lowers the power, so only nonzero multiples not divisible by ten
        // keep power == pow0 and take the fading and crossing values. Zero and multiples of ten
        // stay at full strength: with pow0 = 1, 40 fades, while 100 and 0 do not.
        if (power != 0 || mul != 0)
        {
          if (power <= pow0)
          {
            fade0 = fading;
            fade1 = crossing;
          }
        }

        // Ticks faded to near invisibility are dropped instead of laid out.
        if (fade0 <= 0.005f)
          continue;

        var tick = CreateTick(tick_value, new PointF((float) x_value, axis.Start.Y), fade0, fade1, properties);
        ticks.Add(tick);
      }

      return new TickLayout(ticks.ToArray(), axis, t0, t1);
    }

    static IEnumerable<long> AllPowerMultiplesInRange(decimal t0, decimal t1, int pow10)
    {
      var unit = (decimal) Math.Pow(10.0, pow10);
      // Truncation toward zero starts at or below t0 for positive values and at or above it for
      // negative ones. Either way no multiple inside t0..t1 is skipped, and any below t0 are
      // filtered by the loop.
      var multiple = (long) (t0 / unit);

      while (true)
      {
        var t = ((decimal) multiple) * unit;
        if (t > t1)
          yield break;

        if (t >= t0)
          yield return multiple;

        multiple++;
      }
    }

    static void SimplifyPowerMultiple(ref int powerOfTen, ref long multiple)
    {
      if (multiple == 0L)
      {
        powerOfTen = 0;
        return;
      }

      while (multiple % 10L == 0L)
      {
        multiple /= 10L;
        powerOfTen += 1;
      }

    }

    static Tick CreateTick(decimal t, PointF point, float fading, float crossing, Properties properties)
    {
      var tickshape = TickShape(point, crossing, properties);

      var tcol = TickColour(fading, crossing, properties);
      // Labels use group separators and up to eight decimals, so 12345.5 shows as 12,345.5 with
      // the current culture's separators.
      var label = t.ToString("#,0.########");
      var lfont = new Font(properties.Font, LabelFontSize(crossing, properties), FontStyle.None, FontDecoration.None);
      var lcol = LabelColour(fading, crossing, properties);

      var lsize = lfont.MeasureString(label);
      var labox = LabelBounds(tickshape, lsize, properties);

      return new Tick(t, labox, label, lcol, lfont, tickshape, tcol);
    }

    /// <summary>
    /// Blends the short and long label sizes by crossing and never returns less than 6; sizes 8 and
    /// 12 at crossing 0.25 give 0.75 × 8 + 0.25 × 12 = 9.
    /// </summary>
    static float LabelFontSize(float crossing, Properties properties)
    {
      float sz;
      if (crossing <= 0.00f)
        sz = properties.ShortLabels.Size;
      else if (crossing >= 1.00f)
        sz = properties.LongLabels.Size;
      else
        sz = (1.00f - crossing) * properties.ShortLabels.Size + (0.00f + crossing) * properties.LongLabels.Size;

      return Math.Max(sz, 6.00f);
    }

    /// <summary>
    /// Moves from the short toward the long tick colour by crossing, then scales alpha by fading,
    /// so a half-faded tick keeps half of its blended alpha.
    /// </summary>
    static Color TickColour(float fading, float crossing, Properties properties)
    {
      Color tc;
      if (crossing <= 0.00f)
        tc = properties.ShortTicks.Colour;
      else if (crossing >= 1.00f)
        tc = properties.LongTicks.Colour;
      else
        tc = properties.ShortTicks.Colour.MoveTo(properties.LongTicks.Colour, crossing);

      if (fading < 1.00f)
        tc = tc.WithA(tc.A * fading);

      return tc;
    }

    /// <summary>
    /// Same blend and alpha rule as TickColour, applied to the label colours.
    /// </summary>
    static Color LabelColour(float fading, float crossing, Properties properties)
    {
      Color lc;
      if (crossing <= 0.00f)
        lc = properties.ShortLabels.Colour;
      else if (crossing >= 1.00f)
        lc = properties.LongLabels.Colour;
      else
        lc = properties.ShortLabels.Colour.MoveTo(properties.LongLabels.Colour, crossing);

      if (fading < 1.00f)
        lc = lc.WithA(lc.A * fading);

      return lc;
    }

    /// <summary>
    /// Length and thickness blend linearly between short and long ticks by crossing. Dots get a
    /// square half the length wide centred on the point; Above spans the length upward from the
    /// axis, Below downward, and Crossing both ways. Any other style gives an empty box at the
    /// point.
    /// </summary>
    static RectangleF TickShape(PointF point, float crossing, Properties properties)
    {
      var fullsz = (1.00f - crossing) * properties.ShortTicks.Length + (0.00f + crossing) * properties.LongTicks.Length;
      var width0 = (1.00f - crossing) * properties.ShortTicks.Thickness + (0.00f + crossing) * properties.LongTicks.Thickness;

      switch (properties.TickStyle)
      {
        case Grasshopper.UI.Numberline.TickShape.Dots:
          return RectangleF.FromCenter(point, new SizeF(fullsz / 2.00f, fullsz / 2.00f));
        case Grasshopper.UI.Numberline.TickShape.Above:
          return new RectangleF(point.X - width0 / 2.00f, point.Y - fullsz, width0, fullsz);
        case Grasshopper.UI.Numberline.TickShape.Below:
          return new RectangleF(point.X - width0 / 2.00f, point.Y, width0, fullsz);
        case Grasshopper.UI.Numberline.TickShape.Crossing:
          return new RectangleF(point.X - width0 / 2.00f, point.Y - fullsz, width0, 2.00f * fullsz);
        default:
          return new RectangleF(point, SizeF.Empty);
      }
    }

    /// <summary>
    /// Labels are centred horizontally on the tick and placed just outside its top or bottom edge;
    /// styles other than Above and Below get no label box.
    /// </summary>
    static RectangleF LabelBounds(RectangleF tick, SizeF size, Properties properties)
    {
      PointF point;

      switch (properties.LabelStyle)
      {
        case LabelPlace.Above:
          point = new PointF(tick.MiddleX - size.Width / 2.00f, tick.Top - size.Height);
          break;
        case LabelPlace.Below:
          point = new PointF(tick.MiddleX - size.Width / 2.00f, tick.Bottom);
          break;
        default:
          return RectangleF.Empty;
      }

      return new RectangleF(point, size);
    }

    #endregion

    #region [Properties]

    public decimal T0 { get; }
    public decimal T1 { get; }

    public LineF Axis { get; }

    public RectangleF Bounds { get; }

    public int TickCount => _ticks.Length;

    public Tick this[int index] => _ticks[index];

    #endregion

    #region [Methods]

    /// <summary>
    /// Drops ticks outside lower..upper, inclusive and in either order, but keeps the axis and
    /// domain, so values still map to the same points. When nothing is removed, the same instance
    /// is returned.
    /// </summary>
    public TickLayout Clip(decimal lower, decimal upper)
    {
      Maths.Sort(ref lower, ref upper);

      var clipped = _ticks.RemoveAll(tick => tick.Value < lower || tick.Value > upper);
      if (clipped.Length == _ticks.Length)
        return this;

      return new TickLayout(clipped, Axis, T0, T1);
    }

    /// <summary>
    /// Maps a value by its fraction of T0..T1; T0 = 0, T1 = 40 and t = 10 give fraction 0.25.
    /// Decimal division throws when T1 equals T0.
    /// </summary>
    public PointF Evaluate(decimal t)
    {
      t = (t - T0) / (T1 - T0);
      return Axis.PointAt((float) t);
    }

    /// <summary>
    /// Inverse of Evaluate using only the x coordinate; the y of p is ignored.
    /// </summary>
    public decimal Project(PointF p)
    {
      var fraction = (p.X - Axis.Start.X) / (Axis.End.X - Axis.Start.X);
      return T0 + ((decimal) fraction) * (T1 - T0);
    }

    /// <summary>
    /// With no ticks the input is returned unchanged, and with one tick values are pulled to it.
    /// With more ticks, even spacing from the first to the last is assumed, and values round to the
    /// nearest step, also beyond the tick range.
    /// </summary>
    public SnapSpace ToSnapSpace()
    {
      var xs = _ticks.Convert(t => t.Value);
      Array.Sort(xs);

      if (xs.Length < 1)
        return SnapSpace.Create((double x) => x);

      if (xs.Length < 2)
        return SnapSpace.Create((double x) => x.NumbersBetween((double) xs[0]) >= 1024ul ? x : (double) xs[0]);

      var spacingOrigin = (double) xs[0];
      // Ticks 0, 10, 20, 30, 40 give origin 0 and step 40 / 4 = 10, so x = 23 rounds to n = 2 and
      // snaps to 20.
      var spacingStep   = ((double) xs.Last() - spacingOrigin) / (xs.Length - 1);

      return SnapSpace.Create((double x) =>
      {
        var n = Math.Round((x - spacingOrigin) / spacingStep);
        var v = spacingOrigin + n * spacingStep;

        // The final rounding trims floating-point noise from origin + n × step and keeps more
        // decimals the smaller the step; a step of 0.1 rounds to five decimals.
        if (spacingStep >= 0.99) return Math.Round(v, 4);
        if (spacingStep >= 0.099) return Math.Round(v, 5);
        if (spacingStep >= 0.0099) return Math.Round(v, 6);
        if (spacingStep >= 0.00099) return Math.Round(v, 7);
        if (spacingStep >= 9.900000000000001e-05) return Math.Round(v, 8);

        return Math.Round(v, 12);
      });
    }

    public SnapSpace ToInfiniteSnapSpace(int division = 1)
    {
      // Fewer than two ticks define no step, so fall back to the finite snap space.
      if (_ticks.Length < 2)
        return ToSnapSpace();
      // Both start at the maximum. With ticks in ascending order, the first value becomes t0 and
      // each later one only competes for t1, so step is the gap between the two lowest ticks.
      var t0 = decimal.MaxValue;
      var t1 = decimal.MaxValue;

      foreach (var t in _ticks)
      {
        if (t.Value < t0)
          t0 = t.Value;
        else
          t1 = Math.Min(t1, t.Value);
      }

      // division splits one tick gap into finer snap steps; a gap of 0.5 with division 5 gives
      // 0.1.
      var step = t1 - t0;
      if (division > 1)
        step /= (decimal) division;

      // Steps matching a power of ten from 1 down to 0.00001 round by decimal digits instead of
      // dividing and multiplying by the step; step 0.1 snaps 2.37 to 2.4.
      if (Math.Abs(step - decimal.One) < 0.000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x));

      if (Math.Abs(step - 0.1m) < 0.0000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x, 1));

      if (Math.Abs(step - 0.01m) < 0.00000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x, 2));

      if (Math.Abs(step - 0.001m) < 0.000000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x, 3));

      if (Math.Abs(step - 0.0001m) < 0.0000000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x, 4));

      if (Math.Abs(step - 0.00001m) < 0.00000000000000001m)
        return SnapSpace.Create((double x) => Math.Round(x, 5));

      // Other steps snap to the nearest multiple of step counted from zero; step 20 sends 33 to
      // 40, since 33 / 20 = 1.65 rounds to 2.
      return SnapSpace.Create((double x) => Math.Round(x / (double) step) * (double) step);
    }

    /// <summary>
    /// Draws the optional axis line, then every tick, then every label, so labels paint over ticks.
    /// A colour override receives the tick value and supplies the colour, while the stored alpha,
    /// which carries the fading, is kept.
    /// </summary>
    public void Draw(Graphics graphics, Pen axisPen = null, Func<decimal, Color> tickColour = null, Func<decimal, Color> labelColour = null)
    {
      if (axisPen != null)
        graphics.DrawLine(axisPen, Axis);

      DrawTicks(graphics, tickColour);
      DrawLabels(graphics, labelColour);
    }

    private void DrawTicks(Graphics graphics, Func<decimal, Color> colourOverride)
    {
      for (int i = 0; i < _ticks.Length; i++)
      {
        var tick = _ticks[i];

        // Near-transparent ticks are skipped before any override, so an override cannot bring a
        // faded tick back.
        if (tick.TickColour.A < 0.01f)
          continue;

        var tc = tick.TickColour;
        if (colourOverride != null)
          tc = colourOverride(tick.Value).WithA(tick.TickColour.A);

        if (tick.CircularTick)
        {
          graphics.FillEllipse(tc, tick.TickBox);
          continue;
        }

        // Pen width equals the box width, and butt caps keep the stroke from running past the
        // box's top and bottom.
        using (var pen = new Pen(tc, tick.TickBox.Width))
        {
          pen.LineCap = PenLineCap.Butt;
          graphics.DrawLine(pen, tick.TickBox.MiddleTop, tick.TickBox.MiddleBottom);
        }
      }
    }

    private void DrawLabels(Graphics graphics, Func<decimal, Color> colourOverride)
    {
      for (int i = 0; i < _ticks.Length; i++)
      {
        var tick = _ticks[i];

        if (tick.LabelColour.A < 0.01f)
          continue;

        var lc = tick.LabelColour;
        if (colourOverride != null)
          lc = colourOverride(tick.Value).WithA(tick.LabelColour.A);

        // Labels with blank text or no font are skipped even when their colour is visible.
        if (String.IsNullOrWhiteSpace(tick.LabelText) || tick.LabelFont == null)
          continue;

        graphics.DrawText(tick.LabelFont, lc, tick.LabelBox.Location, tick.LabelText);
      }
    }

    #endregion
  }
}
