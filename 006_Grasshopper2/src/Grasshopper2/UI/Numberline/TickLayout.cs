using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;

using Grasshopper2.UI.Snap;



namespace Grasshopper2.UI.Numberline;

/// <summary>
/// Describes the layout of knot values over a 2D axis.
/// </summary>
public sealed class TickLayout {
    readonly Tick[] _ticks;

    /// <summary>
    /// Initializes a new <see cref="TickLayout"/>.
    /// </summary>
    /// <param name="ticks">Ticks.</param>
    /// <param name="axis">Axis.</param>
    /// <param name="t0">Value at axis start.</param>
    /// <param name="t1">Value at axis end.</param>
    public TickLayout(Tick[] ticks, LineF axis, decimal t0, decimal t1) {
      // Evaluate and Project use only X, so a slanted axis would map values to the wrong places. A
      // zero-length axis would divide by zero when projecting.
      if (axis.Start.Y != axis.End.Y) { throw new ArgumentException("Axis must be exactly horizontal."); }
      if (axis.Start.X == axis.End.X && ticks.Length > 0) { throw new ArgumentException("Axis may not be zero-length."); }
      Axis = axis;
      T0 = t0;
      T1 = t1;
      _ticks = ticks;

      float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
      foreach (var tick in ticks) {
        foreach (var box in new[] { tick.TickBox, tick.LabelBox }) {
          if (box.Width <= 0 && box.Height <= 0) { continue; }
          left = Math.Min(left, box.Left);
          top = Math.Min(top, box.Top);
          right = Math.Max(right, box.Right);
          bottom = Math.Max(bottom, box.Bottom);
        }
      }
      Bounds = left <= right ? new RectangleF(left, top, right - left, bottom - top) : RectangleF.Empty;
    }

    static readonly Dictionary<(string, float), SizeF> _labelSizes = new Dictionary<(string, float), SizeF>();
    sealed class TickCandidate {
      public TickCandidate(decimal value, PointF point, float crossing, float length) {
        Value = value;
        Point = point;
        Crossing = crossing;
        Length = length;
        Rank = int.MinValue;
      }
      public decimal Value { get; }
      public PointF Point { get; }
      public float Crossing { get; }
      public float Length { get; }
      public int Rank { get; set; }
      public string? Text { get; set; }
      public Font? Font { get; set; }
      public SizeF Size { get; set; }
    }

    /// <summary>
    /// Valuates the label opacity for a given tick. If the label is opaque, then regardless of tick spacing, labels with
    /// lower exponents will be rendered over it (on top of it in the Z-order).
    /// </summary>
    public delegate float LabelOpacity(int exponent, bool halfway, bool fits);

    /// <summary>
    /// Creates a layout from a graph domain and <see cref="Properties"/>. As the <see cref="Properties.TickStyle"/> and
    /// <see cref="Properties.LabelStyle"/> properties are taken into account, the resulting <see cref="Bounds"/> may not
    /// exactly match the <see cref="RectangleF"/> passed in.
    /// </summary>
    /// <param name="bounds">Bounds.</param>
    /// <param name="t0">Minimum of the numberline domain.</param>
    /// <param name="t1">Maximum of the numberline domain.</param>
    /// <param name="properties">Layout parameters.</param>
    /// <returns>A tick layout.</returns>
    public static TickLayout Create(RectangleF bounds, decimal t0, decimal t1, Properties properties) {
      // When ticks and labels all sit above the axis, or nothing is drawn, the axis goes along the
      // bottom edge so the marks stay inside the bounds. The mirrored case below uses the top
      // edge, and any mixed case uses the middle.
      if ((properties.TickStyle == Numberline.TickShape.None || properties.TickStyle == Numberline.TickShape.Above)
      && (properties.LabelStyle == LabelPlace.None || properties.LabelStyle == LabelPlace.Above)) {
        return Create(new LineF(bounds.BottomLeft, bounds.BottomRight), t0, t1, properties);
      }

      if ((properties.TickStyle == Numberline.TickShape.None || properties.TickStyle == Numberline.TickShape.Below)
      && (properties.LabelStyle == LabelPlace.None || properties.LabelStyle == LabelPlace.Below)) {
        return Create(new LineF(bounds.TopLeft, bounds.TopRight), t0, t1, properties);
      }

      return Create(new LineF(bounds.MiddleLeft, bounds.MiddleRight), t0, t1, properties);
    }

    /// <summary>
    /// Creates a layout from visual bounds and the domain range to partition. The <paramref name="bounds"/> exactly
    /// determine layout <see cref="Bounds"/>.
    /// </summary>
    /// <param name="axis">Location of the axis.</param>
    /// <param name="t0">Minimum of the numberline domain.</param>
    /// <param name="t1">Maximum of the numberline domain.</param>
    /// <param name="properties">Layout parameters.</param>
    /// <returns>A tick layout.</returns>
    public static TickLayout Create(LineF axis, decimal t0, decimal t1, Properties properties) {
      var width = axis.End.X - axis.Start.X;
      // Axes narrower than 2 px produce an empty layout instead of dividing by a tiny width.
      if (width < 2) { return new TickLayout(new Tick[0], axis, t0, t1); }

      var range = t1 - t0;
      // A range below 1e-9 cannot be partitioned into distinct ticks, so one full-strength tick is
      // placed at the axis middle.
      if (range < new decimal(1, 0, 0, false, 9)) {
        var paired = CreateTick(t0, axis.PointAt(0.5f), 1, 1, properties);
        return new TickLayout(new[] { paired }, axis, t0, t1);
      }

      var pow10 = SmallestTickExponent(range, width, properties.Spacing);
      // Pixel distance between neighbouring ticks at the chosen exponent. Example: 500 px width,
      // range 100 and pow10 1 give 50 px.
      var spacing = (float)(width * Math.Pow(10, pow10) / (double)range);

      // Fading ramps from 0 at the minimum spacing to 1 at three times it. Example: Spacing 10 and
      // a tick spacing of 20 px give a fading of 0.5.
      var fading = spacing.Map(properties.Spacing, properties.Spacing * 3, 0, 1);
      fading = fading.Clip(0, 1);

      // Finest ticks only start growing toward long-tick length once they are 7 to 10 times the
      // minimum spacing apart.
      var crossing = spacing.Map(properties.Spacing * 7, properties.Spacing * 10, 0, 1);
      crossing = crossing.Clip(0, 1);

      var ticks = new List<Tick>();
      foreach (var multiple in AllPowerMultiplesInRange(t0, t1, pow10)) {
        var pow10b = pow10;
        var multipleb = multiple;
        SimplifyPowerMultiple(ref pow10b, ref multipleb);
        var t = multipleb * (decimal)Math.Pow(10, pow10b);
        if (t < t0 || t > t1) { continue; }
        var t2 = (t - t0) / range;
        var x = ((1 - t2) * (decimal)axis.Start.X) + ((0 + t2) * (decimal)axis.End.X);
        var fading2 = (float)1;
        var crossing2 = (float)1;
        // Zero and any tick whose simplified exponent is above pow10 keep full opacity and length;
        // only ticks at the finest exponent fade and shrink.
        if (pow10b != 0 || multipleb != 0) {
          if (pow10b <= pow10) { fading2 = fading; crossing2 = crossing; }
        }
        // Drops ticks that would be almost invisible instead of drawing them with near-zero alpha.
        if (fading2 <= 0.005f) { continue; }

        ticks.Add(CreateTick(t, new PointF((float)x, axis.Start.Y), fading2, crossing2, properties));
      }

      return new TickLayout(ticks.ToArray(), axis, t0, t1);
    }

    /// <summary>
    /// Creates a layout from visual bounds, the domain range to partition, and a mapping of exponents to lengths.
    /// The <paramref name="bounds"/> exactly determine layout <see cref="Bounds"/>.
    /// </summary>
    /// <param name="axis">Location of the axis.</param>
    /// <param name="t0">Minimum of the numberline domain.</param>
    /// <param name="t1">Maximum of the numberline domain.</param>
    /// <param name="properties">Layout parameters.</param>
    /// <param name="finest">Exponent of finest ticks.</param>
    /// <param name="tickLength">Scales the length of exponents to lengths per <see cref="Properties"/>.</param>
    /// <param name="labelOpacity">Valuates exponents to opacities per <see cref="Properties"/>.</param>
    /// <returns>A tick layout.</returns>
    public static TickLayout Create(LineF axis, decimal t0, decimal t1, Properties properties, int finest,
    Func<int, float> tickLength, LabelOpacity labelOpacity) {
      var vislen = axis.End.X - axis.Start.X;
      var range = t1 - t0;
      if (vislen < 2 || range <= 0) { return new TickLayout(new Tick[0], axis, t0, t1); }

      var finestVisibleX = finest;
      // When the next finer exponent still has a visible length, candidates are also generated one
      // decade finer so those ticks appear unlabelled.
      if (tickLength(finest - 1) > 0.010f) { finestVisibleX = finest - 1; }

      var minRank = 2 * finest;
      var maxRank = 2 * (finest + 5);

      var fitLookup = new float[maxRank - minRank + 1];
      var lifetime = 0f;

      var candidates = new List<TickCandidate>();
      foreach (var multiple in AllPowerMultiplesInRange(t0, t1, finestVisibleX)) {
        var powerOfTen = finestVisibleX;
        var multiple2 = multiple;
        SimplifyPowerMultiple(ref powerOfTen, ref multiple2);
        var value = multiple2 * (decimal)Math.Pow(10, powerOfTen);
        if (value < t0 || value > t1) { continue; }
        // Zero gets the exponent just above the finest, so it is drawn as a long tick and is given
        // the coarsest rank.
        var unlabeled = powerOfTen == 0 && multiple2 == 0;
        var exponent = unlabeled ? finest + 1 : powerOfTen;

        var crossing = tickLength(exponent);
        // An exponent whose length policy returns zero or almost zero produces no tick at all, not
        // even a hidden one.
        if (crossing <= 0.01f) { continue; } // This exponent is hidden by policy

        var t = (value - t0) / range;
        var x = ((1 - t) * (decimal)axis.Start.X) + ((0 + t) * (decimal)axis.End.X);
        var point = new PointF((float)x, axis.Start.Y);
        var crossing2 = exponent > finest ? 1f : 0f;

        var candidate = new TickCandidate(value, point, crossing2, crossing);
        // Only ticks at or above the finest exponent get a rank, text and measured size. Ticks one
        // decade finer keep Rank at int.MinValue and never get a label.
        if (exponent >= finest) {
          var rank = maxRank;
          if (!unlabeled) {
            // Multiples ending in 5 get the odd rank just below the next exponent, so halfway
            // labels sit between full decades. Example: powerOfTen 0, multiple 5 gives rank 1,
            // while multiple 1 gives rank 0 and 10 (simplified to exponent 1) gives rank 2.
            rank = Math.Abs(multiple2 % 10) == 5 ? 2 * (powerOfTen + 1) - 1 : 2 * powerOfTen;
            rank = Math.Min(rank, maxRank);
          }
          candidate.Rank = rank;
          candidate.Text = FormatLabel(value);
          candidate.Font = new Font(properties.Font, LabelFontSize(crossing2, properties));
          candidate.Size = MeasureLabel(candidate.Font, candidate.Text);
          var fitIndex = rank - minRank;
          fitLookup[fitIndex] = Math.Max(fitLookup[fitIndex], candidate.Size.Width);
          lifetime = Math.Max(lifetime, candidate.Size.Height);
        }

        candidates.Add(candidate);
      }

      // Running max leftwards so each rank's width also covers all coarser ranks.
      for (var i = maxRank - minRank - 1; i >= 0; i--) {
        // Must run after every candidate has been measured, because the coarser widths it folds in
        // come from later ticks as well.
        fitLookup[i] = Math.Max(fitLookup[i], fitLookup[i + 1]);
      }

      // Boolean whether a rank fits on the axis.
      var halfLifetime = 0.5f * lifetime;
      // Reverses the rank encoding: even ranks are whole exponents, and odd ranks are halfway
      // steps of the next exponent up. Example: rank 3 decodes to exponent 2 with halfway true,
      // rank 4 to exponent 2 with halfway false.
      static (int, bool) DecodeRank(int rank) {
        var halfway = rank % 2 != 0;
        var exponent = halfway ? (rank + 1) / 2 : rank / 2;
        return (exponent, halfway);
      }

      var fits = new bool[maxRank - minRank + 1];
      for (var rank = minRank; rank <= maxRank; rank++) {
        var (exponent, halfway) = DecodeRank(rank);
        var spacing = (double)vislen * Math.Pow(10, exponent) / (double)range;
        if (halfway) { spacing *= 0.5; }
        var fitIndex = rank - minRank;
        // A rank fits when its on-screen spacing covers the widest label of that rank or any
        // coarser rank plus half the tallest label as a gap. The coarsest rank always counts as
        // fitting, so at least one label level can show.
        fits[fitIndex] = rank == maxRank || (spacing >= fitLookup[fitIndex] + halfLifetime);
      }

      var ticks = new Tick[candidates.Count];
      for (var i = 0; i < candidates.Count; i++) {
        var candidate = candidates[i];
        var tickWeight = candidate.Crossing >= 1.0 ? properties.LongTicks.Thickness : properties.ShortTicks.Thickness;
        var tickBox = TickShape(candidate.Point, candidate.Length, tickWeight, properties.TickStyle);
        var tickColour = TickColour(1, candidate.Crossing, properties);

        var labelOpacity2 = 0f;
        // Unranked candidates still have int.MinValue here, so the index into fits is only
        // computed for ranked ones.
        if (candidate.Rank >= minRank) {
          var (exponent, halfway) = DecodeRank(candidate.Rank);
          labelOpacity2 = labelOpacity(exponent, halfway, fits[candidate.Rank - minRank]);
        }

        // Nearly transparent labels are stored with no text or font, so drawing skips them.
        if (labelOpacity2 <= 0.01f) {
          ticks[i] = new Tick(candidate.Value, RectangleF.Empty, null, Colors.Transparent, null, tickBox, tickColour);
        } else {
          var labelColour = LabelColour(1, candidate.Crossing, properties);
          labelColour = labelColour.WithA(labelColour.A * labelOpacity2);
          var labelBox = LabelBounds(tickBox, candidate.Size, properties);
          ticks[i] = new Tick(candidate.Value, labelBox, candidate.Text!, labelColour, candidate.Font!, tickBox, tickColour);
        }
      }

      return new TickLayout(ticks, axis, t0, t1);
    }

    /// <summary>
    /// Formats a decimal using a custom number format appropriate to numberlines.
    /// </summary>
    /// <param name="value">Value to format.</param>
    /// <returns>Formatted string.</returns>
    public static string FormatLabel(decimal value) {
      var standard = value.ToString("#,0.########");

      if (Math.Abs(value) < 100000) { return standard; }

      var magnitudes = new[] { "k", "M", "G", "T" };
      var value2 = value;
      for (var i = 0; i < magnitudes.Length; i++) {
        value2 /= 1000;
        // Stops at the first suffix that brings the value below 1000. T is used for anything
        // larger, even when the value stays 1000 or more.
        if (Math.Abs(value2) < 1000 || i == magnitudes.Length - 1) {
          var str = value2.ToString("0.########") + magnitudes[i];
          // The suffixed form is used only when it is shorter than the grouped form. Example:
          // 1,500,000 becomes 1.5M.
          return str.Length >= standard.Length ? standard : str;
        }
      }

      return standard;
    }

    public static int SmallestTickExponent(decimal range, float width, float spacing) {
      if (width < 2 || range <= 0 || spacing <= 0) { return 0; }
      var approxCount = width / spacing;
      const double Epsilon = 1E-9;
      // Rounds up so ticks are never closer than the requested spacing. The epsilon keeps exact
      // powers of ten from being bumped up by floating error. Example: range 100, width 500,
      // spacing 50 gives log10(10) = 1, so the result is 1.
      return (int)Math.Ceiling(Math.Log10((double)range / approxCount) - Epsilon);
    }

    static SizeF MeasureLabel(Font font, string text) {
      var key = (text, font.Size);
      lock (_labelSizes) {
        if (_labelSizes.TryGetValue(key, out var size)) { return size; }
        // Clears the whole cache once it grows past 4096 entries so memory stays bounded. The lock
        // covers both the lookup and the insert because the dictionary is static and shared.
        if (_labelSizes.Count > 4096) { _labelSizes.Clear(); }
        size = font.MeasureString(text);
        _labelSizes[key] = size;
        return size;
      }
    }

    static IEnumerable<long> AllPowerMultiplesInRange(decimal t0, decimal t1, int pow10) {
      var unit = (decimal)Math.Pow(10, pow10);
      // Starts at the truncated multiple of t0, which may lie below t0 for negative values; the
      // loop skips those and yields only multiples whose value lies inside [t0, t1]. Example: t0 =
      // -2.5, pow10 = 0 gives a first multiple of -2, so -3 is never tried.
      var multiple = (long)(t0 / unit);
      while (true) {
        var value = multiple * unit;
        if (value > t1) { break; }
        if (value >= t0) { yield return multiple; }
        multiple++;
      }
    }

    static void SimplifyPowerMultiple(ref int powerOfTen, ref long multiple) {
      // Zero has no natural exponent, so it is forced to exponent 0 and multiple 0; callers check
      // for that exact pair to treat zero specially.
      if (multiple == 0) { powerOfTen = 0; return; }
      // Moves trailing zeros into the exponent so each value is filed under its coarsest power of
      // ten. Example: exponent -1 with multiple 30 becomes exponent 1 with multiple 3, meaning 3.0
      // is treated as a units tick.
      while (multiple % 10 == 0) { multiple /= 10; powerOfTen++; }
    }

    static Tick CreateTick(decimal t, PointF point, float fading, float crossing, Properties properties) {
      var tickBox = TickShape(point, crossing, properties);
      var tickColour = TickColour(fading, crossing, properties);

      var labelText = FormatLabel(t);
      var labelFont = new Font(properties.Font, LabelFontSize(crossing, properties)).WithResolutionIndependentText();
      var labelColour = LabelColour(fading, crossing, properties);
      var labelSize = labelFont.MeasureString(labelText);
      var labelBox = LabelBounds(tickBox, labelSize, properties);
      return new Tick(t, labelBox, labelText, labelColour, labelFont, tickBox, tickColour);
    }

    static float LabelFontSize(float crossing, Properties properties) {
      float size;
      if (crossing <= 0) { size = properties.ShortLabels.Size; }
      else if (crossing >= 1) { size = properties.LongLabels.Size; }
      else {
        size = ((1 - crossing) * properties.ShortLabels.Size) + ((0 + crossing) * properties.LongLabels.Size);
      }
      // Font size never goes below 6, whatever the label properties say.
      return Math.Max(size, 6);
    }

    static Color TickColour(float fading, float crossing, Properties properties) {
      Color color;
      if (crossing <= 0.0) { color = properties.ShortTicks.Colour; }
      else if (crossing >= 1.0) { color = properties.LongTicks.Colour; }
      else { color = properties.ShortTicks.Colour.MoveTo(properties.LongTicks.Colour, crossing); }
      if (fading < 1.0) { color = color.WithA(color.A * fading); }
      return color;
    }

    static Color LabelColour(float fading, float crossing, Properties properties) {
      Color color;
      if (crossing <= 0.0) { color = properties.ShortLabels.Colour; }
      else if (crossing >= 1.0) { color = properties.LongLabels.Colour; }
      else { color = properties.ShortLabels.Colour.MoveTo(properties.LongLabels.Colour, crossing); }
      if (fading < 1.0) { color = color.WithA(color.A * fading); }
      return color;
    }

    static RectangleF TickShape(PointF point, float crossing, Properties properties) {
      // Length and thickness blend linearly from the short-tick to the long-tick settings as
      // crossing goes from 0 to 1.
      var length = ((1 - crossing) * properties.ShortTicks.Length) + ((0 + crossing) * properties.LongTicks.Length);
      var thickness =
      ((1f - crossing) * properties.ShortTicks.Thickness) + ((0f + crossing) * properties.LongTicks.Thickness);
      return TickShape(point, length, thickness, properties.TickStyle);
    }

    static RectangleF TickShape(PointF point, float length, float thickness, TickShape style) {
      switch (style) {
        default: return new RectangleF(point, SizeF.Empty);
        case Numberline.TickShape.None: return new RectangleF(point, SizeF.Empty);
        case Numberline.TickShape.Dots: return RectangleF.FromCenter(point, new SizeF(length / 2, length / 2));
        case Numberline.TickShape.Above: return new RectangleF(point.X - thickness / 2, point.Y - length, thickness, length);
        case Numberline.TickShape.Below: return new RectangleF(point.X - thickness / 2, point.Y, thickness, length);
        case Numberline.TickShape.Crossing: return new RectangleF(point.X - thickness / 2, point.Y - length, thickness, 2 * length);
      }
    }

    static RectangleF LabelBounds(RectangleF tick, SizeF size, Properties properties) {
      PointF location;
      switch (properties.LabelStyle) {
        default: return RectangleF.Empty;
        case LabelPlace.None: return RectangleF.Empty;
        case LabelPlace.Above: location = new PointF(tick.MiddleX - size.Width / 2, tick.Top - size.Height); break;
        case LabelPlace.Below: location = new PointF(tick.MiddleX - size.Width / 2, tick.Bottom); break;
      }
      return new RectangleF(location, size);
    }

    /// <summary>
    /// Gets the domain minimum.
    /// </summary>
    public decimal T0 { get; }

    /// <summary>
    /// Gets the domain maximum.
    /// </summary>
    public decimal T1 { get; }

    /// <summary>
    /// The layout axis.
    /// </summary>
    public LineF Axis { get; }

    /// <summary>
    /// Gets the exact area containing all visible parts of the layout.
    /// </summary>
    public RectangleF Bounds { get; }

    /// <summary>
    /// Gets the number of ticks in the layout.
    /// </summary>
    public int TickCount => _ticks.Length;

    /// <summary>
    /// Gets a tick by zero-based index.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <returns>A tick.</returns>
    public Tick this[int index] => _ticks[index];

    /// <summary>
    /// Retains a subset of the ticks interior to the given knot parameters.
    /// </summary>
    /// <param name="lower">Minimum parameter.</param>
    /// <param name="upper">Maximum parameter.</param>
    /// <returns>A reduced layout.</returns>
    public TickLayout Clip(decimal lower, decimal upper) {
      Maths.Sort(ref lower, ref upper);
      var ticks = _ticks.RemoveAll(tick => tick.Value < lower || tick.Value > upper);
      if (ticks.Length == _ticks.Length) { return this; }
      return new TickLayout(ticks, Axis, T0, T1);
    }

    /// <summary>
    /// Maps a knot to a planar coordinate.
    /// </summary>
    /// <param name="t">A knot in the layout's interval of parameters.</param>
    /// <returns>A point.</returns>
    public PointF Evaluate(decimal t) {
      t = (t - T0) / (T1 - T0);
      return Axis.PointAt((float)t);
    }

    /// <summary>
    /// Projects a planar coordinate onto the layout parameters.
    /// </summary>
    /// <param name="p">A point.</param>
    /// <returns>A knot in the layout's interval of parameters.</returns>
    public decimal Project(PointF p) {
      var t = (p.X - Axis.Start.X) / (Axis.End.X - Axis.Start.X);
      return T0 + (decimal)t * (T1 - T0);
    }

    /// <summary>
    /// Generates a generic <see cref="SnapSpace"/> which will respect snapping to tick values.
    /// </summary>
    /// <returns>A snap space.</returns>
    public SnapSpace ToSnapSpace() {
      var xs = _ticks.Convert(t => t.Value);
      Array.Sort(xs);
      if (xs.Length < 1) { return SnapSpace.Create(x => x, null); }
      // A single tick attracts values only when they lie within 1024 representable doubles of it;
      // otherwise the value passes through unchanged.
      if (xs.Length < 2) { return SnapSpace.Create(x => x.NumbersBetween((double)xs[0]) < 1024ul ? (double)xs[0] : x, null); }
      var spacingOrigin = (double)xs[0];
      // Assumes the ticks are evenly spaced and uses the average gap as the snapping step.
      var spacingStep = ((double)xs.Last() - spacingOrigin) / (xs.Length - 1);
      return SnapSpace.Create(x => {
        var number = Math.Round((x - spacingOrigin) / spacingStep);
        var value2 = spacingOrigin + number * spacingStep;
        // Rounds the snapped value to a few more decimals than the step needs, which removes
        // floating error from origin + n * step.
        if (spacingStep >= 0.99) { return Math.Round(value2, 4); }
        if (spacingStep >= 0.099) { return Math.Round(value2, 5); }
        if (spacingStep >= 0.0099) { return Math.Round(value2, 6); }
        if (spacingStep >= 0.00099) { return Math.Round(value2, 7); }
        if (spacingStep >= 0.000099) { return Math.Round(value2, 8); }
        return Math.Round(value2, 12);
      }, null);
    }

    /// <summary>
    /// Generates a generic <see cref="SnapSpace"/> which will respect snapping to tick values.
    /// </summary>
    /// <returns>A snap space.</returns>
    public SnapSpace ToInfiniteSnapSpace(int division = 1) {
      // Fewer than two ticks define no step, so fall back to the finite snap space.
      if (_ticks.Length < 2) { return ToSnapSpace(); }
      var lower = decimal.MaxValue;
      var upper = decimal.MaxValue;
      // The first tick seeds lower; after that, any tick not below the current lower only competes
      // for upper.
      foreach (var tick in _ticks) {
        if (tick.Value < lower) { lower = tick.Value; }
        else { upper = Math.Min(upper, tick.Value); }
      }
      var step = upper - lower;
      if (division > 1) { step /= division; }
      // Steps within a tiny tolerance of 1, 0.1, down to 0.00001, snap by decimal rounding so the
      // results come out exact.
      if (Math.Abs(step - decimal.One) < new decimal(1, 0, 0, false, 12)) {
        return SnapSpace.Create(x => Math.Round(x), null);
      }
      if (Math.Abs(step - new decimal(1, 0, 0, false, 1)) < new decimal(1, 0, 0, false, 13)) {
        return SnapSpace.Create(x => Math.Round(x, 1), null);
      }
      if (Math.Abs(step - new decimal(1, 0, 0, false, 2)) < new decimal(1, 0, 0, false, 14)) {
        return SnapSpace.Create(x => Math.Round(x, 2), null);
      }
      if (Math.Abs(step - new decimal(1, 0, 0, false, 3)) < new decimal(1, 0, 0, false, 15)) {
        return SnapSpace.Create(x => Math.Round(x, 3), null);
      }
      if (Math.Abs(step - new decimal(1, 0, 0, false, 4)) < new decimal(1, 0, 0, false, 16)) {
        return SnapSpace.Create(x => Math.Round(x, 4), null);
      }
      if (Math.Abs(step - new decimal(1, 0, 0, false, 5)) < new decimal(1, 0, 0, false, 17)) {
        return SnapSpace.Create(x => Math.Round(x, 5), null);
      }
      return SnapSpace.Create(x => Math.Round(x / (double)step) * (double)step, null);
    }

    /// <summary>
    /// Render the layout to a graphics buffer.
    /// </summary>
    /// <param name="graphics">Destination.</param>
    /// <param name="axisPen">Leave null to not draw the axis.</param>
    /// <param name="tickColour">Given a numeric value and the tick colour, computes a colour.</param>
    /// <param name="labelColour">Given a numeric value and the label colour, computes a colour.</param>
    public void Draw(Graphics graphics,
                     Pen? axisPen = null,
                     Func<decimal, Color>? tickColour = null,
                     Func<decimal, Color>? labelColour = null) {
      if (axisPen is not null) { graphics.DrawLine(axisPen, Axis); }
      DrawTicks(graphics, tickColour);
      DrawLabels(graphics, labelColour);
    }

    void DrawTicks(Graphics graphics, Func<decimal, Color>? colourOverride) {
      for (var i = 0; i < _ticks.Length; i++) {
        var tick = _ticks[i];
        // Tick and label alpha below 0.01 is treated as invisible. An override colour keeps the
        // stored alpha, so fading still applies.
        if (tick.TickColour.A < 0.01f) { continue; }
        var color = tick.TickColour;
        if (colourOverride is not null) { color = colourOverride(tick.Value).WithA(tick.TickColour.A); }
        if (tick.CircularTick) {
          graphics.FillEllipse(color, tick.TickBox);
        } else {
          // The pen width is the box width, and the stroke runs down the box centre line, so its
          // rounded caps extend a little past the box.
          using var pen = new Pen(color, tick.TickBox.Width) { LineCap = PenLineCap.Round };
          graphics.DrawLine(pen, tick.TickBox.MiddleTop, tick.TickBox.MiddleBottom);
        }
      }
    }

    void DrawLabels(Graphics graphics, Func<decimal, Color>? colourOverride) {
      for (var i = 0; i < _ticks.Length; i++) {
        var tick = _ticks[i];
        if (tick.LabelColour.A < 0.01f) { continue; }
        var colour = tick.LabelColour;
        if (colourOverride is not null) { colour = colourOverride(tick.Value).WithA(tick.LabelColour.A); }
        // Ticks built without a label have no text or font, so they are skipped here even when
        // their colour is visible.
        if (string.IsNullOrWhiteSpace(tick.LabelText) || tick.LabelFont is null) { continue; }
        graphics.DrawText(tick.LabelFont, colour, tick.LabelBox.Location, tick.LabelText);
      }
    }
  }
