using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using MathNet.Numerics.Statistics;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
  /// <summary>
  /// Displays parallelisation performance data according to the threading settings on the current system.
  /// </summary>
  public sealed class ParallelPerformanceControl : FlexControl
  {
    #region Fields
    readonly int _logical = Settings.LogicalCores;
    readonly int _physical = Settings.PhysicalCores;
    readonly Measurement[] _measurements;
    CancellationTokenSource _cancellation; const int Cycles = 32;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new <see cref="ParallelPerformanceControl"/>.
    /// </summary>
    public ParallelPerformanceControl()
    {
      AllowPan = false;
      AllowZoom = false;
      // Measures every thread count from 1 up past the logical core count, with between 2 and 6
      // extra degrees. For example, 8 logical cores give 8 + Min(6, Max(2, 4)) = 12 degrees, and 2
      // logical cores give 2 + 2 = 4.
      Degrees = _logical + Math.Min(6, Math.Max(2, _logical / 2));
      _measurements = new Measurement[Degrees];
      // Measurement i holds degree i + 1, so a thread count n is always looked up as
      // _measurements[n - 1].
      for (int i = 0; i < _measurements.Length; i++) _measurements[i] = new Measurement(i + 1);

      Draw += DrawHandler;
      MouseHover += HoverHandler;
      // Starts the arithmetic workload as soon as the control loads, so the chart is never empty
      // for long.
      LoadComplete += (_, __) => ArithmeticClick(null, null);
      // Stops any running measurement loop when the control unloads, so the background task does
      // not keep invalidating a control that is gone.
      UnLoad += (_, __) => _cancellation?.Cancel();
      KeyDown += (_, e) =>
      {
        // Only the H key is handled. It cancels the run and clears the progress state but keeps
        // the bars collected so far.
        if (e.Key != Keys.H) return;
        _cancellation?.Cancel();
        CurrentProcess = null;
        CurrentCycle = 0;
        CurrentDegree = 0;
        Invalidate();
      };
    }
    #endregion
    #region Properties
    /// <summary>
    /// The number of degrees on which measurements are taken.
    /// </summary>
    public int Degrees { get; }
    /// <summary>
    /// The number of the cycle that is presently being measured.
    /// </summary>
    int CurrentCycle { get; set; }
    /// <summary>
    /// The presently measured degree of multi-threading.
    /// </summary>
    int CurrentDegree { get; set; }
    /// <summary>
    /// The name of the process that is presently being measured.
    /// </summary>
    string CurrentProcess { get; set; }
    #endregion
    #region Methods
    /// <summary>
    /// Measures a computation over all cycles and degrees of multi-threading.
    /// </summary>
    /// <param name="name">The name of the process being measured.</param>
    /// <param name="action">The computation to be measured.</param>
    /// <param name="iterations">The number of iterations per measurement.</param>
    void BeginMeasurementCycle(string name, Action<int> action, int iterations)
    {
      // Cancel any existing measurements.
      var cancellation = new CancellationTokenSource(); _cancellation?.Cancel(); _cancellation = cancellation;
      // Clear all the measurements taken up to this point.
      for (int i = 0; i < _measurements.Length; i++) _measurements[i].Reset();
      // A tracker for measuring performance with low bias.
      var tracker = new ParallelPerformanceTracker(action);
      // Loop over the cycles.
      for (int cycle = 1; cycle <= Cycles; cycle++)
      {
        // Update animation status.
        CurrentProcess = name;
        // CurrentProcess, CurrentCycle and CurrentDegree are written from the worker task and read
        // by DrawProgress and DrawBars on the UI thread, so drawing can see a half-updated status.
        CurrentCycle = cycle;
        // Loop over degrees to measure.
        for (int degree = 1; degree <= Degrees; degree++)
        {
          // Update animation status.
          CurrentDegree = degree;
          // Called from a background task, so invalidation must go through InvalidateSafe rather
          // than Invalidate.
          this.InvalidateSafe();
          // Take a measurement.
          try
          {
            // The same tracker is reused across all cycles and degrees. Cycling through every
            // degree once per cycle, rather than finishing one degree at a time, spreads slow
            // drift over all bars evenly.
            var duration = tracker.Measure(iterations, degree, cancellation.Token);
            // A newer run or unload has replaced this one. Returning without clearing the status
            // leaves it to the run that cancelled this one, and the stale duration is never
            // recorded.
            if (cancellation.IsCancellationRequested) return;
            _measurements[degree - 1].AddMeasuredDuration(duration);
            this.InvalidateSafe();
          }
          catch (Exception e)
          {
            // Any failure in the workload or tracker ends the whole run and leaves the animation
            // status as it was.
            RhinoApp.WriteLine(e.Message);
            return;
          }
        }
      }
      // Clear the animation status.
      CurrentProcess = null;
      // CurrentCycle of zero is what DrawProgress uses to hide the progress text.
      CurrentCycle = 0;
      CurrentDegree = 0;
      this.InvalidateSafe();
    }
    /// <inheritdoc/>
    protected override void CreateFloatingButtons()
    {
      // Define colours.
      var colours = new[] { OpenColor.Family.Lime, OpenColor.Family.Teal, OpenColor.Family.Cyan, OpenColor.Family.Blue, OpenColor.Family.Indigo };
      // Define captions.
      var icons = new[] { "A", "B", "C", "D", "E" };
      // labels, captions, icons, colours and callbacks are parallel arrays and must keep the same
      // length and order.
      var labels = new[] { "Decimal Arithmetic", "Factorial Arithmetic", "Point Tesselations", "Solid Booleans", "Curve Offsets" };
      var captions = new[] { "Analyse the scalability of floating point arithmetic.", "Analyse the scalability of big-integer arithmetic.", "Analyse the scalability of two-dimensional tesselations.", "Analyse the scalability of solid unions of boxes.", "Analyse the scalability of curve offset operations." };
      // Define callbacks.
      var callbacks = new FloatingButtonHandler[] { ArithmeticClick, FactorialClick, TesselationClick, BooleanClick, CurveClick };
      // Create buttons.
      for (int i = labels.Length - 1; i >= 0; i--)
      {
        // Buttons are added in reverse so that, stacked at the top right, they show in the order
        // the arrays list them.
        var icon = StandardIcons.Text(icons[i], OpenColor.Create(colours[i], 8), 0.8F);
        FloatingButtons.Add(FloatingPosition.TopRight, labels[i], captions[i], OpenColor.Create(colours[i], 4), icon, callbacks[i]);
      }
    }
    Response ArithmeticClick(FloatingButton button, MouseEventArgs e)
    {
      // Runs on the thread pool because BeginMeasurementCycle blocks until all 32 cycles finish or
      // are cancelled. The returned task is not observed.
      Task.Run(() => BeginMeasurementCycle("Arithmetic", (i) =>
      {
        double t = i;
        // Each call does 100000 rounds of trigonometric and power operations seeded by i, so the
        // work is pure CPU with no shared state.
        for (int j = 0; j < 100000; j++) { t = Math.Cos(t); t /= Math.Pow(t, 2.4); t *= 3.5; t += 0.5; }
      }, 1000));
      return Response.Handled;
    }
    Response FactorialClick(FloatingButton button, MouseEventArgs e)
    {
      // The factorial result is discarded. Only the time taken to compute it is of interest.
      Task.Run(() => BeginMeasurementCycle("Factorial", (i) => Maths.Factorial(5000), 496));
      return Response.Handled;
    }
    Response BooleanClick(FloatingButton button, MouseEventArgs e)
    {
      Task.Run(() => BeginMeasurementCycle("Solid Boolean", (i) =>
      {
        // Two 6-unit boxes overlapping in a 2-unit cube give a union that always has a real
        // intersection to compute.
        var g0 = new Box(Plane.WorldXY, new Interval(-5, 1), new Interval(-5, 1), new Interval(-5, 1)).ToBrep();
        var g1 = new Box(Plane.WorldXY, new Interval(-1, 5), new Interval(-1, 5), new Interval(-1, 5)).ToBrep();
        var ms = Brep.CreateBooleanUnion(new[] { g0, g1 }, 0.001);
        g0.Dispose();
        g1.Dispose();
        // The union result is disposed item by item, along with the inputs, so repeated iterations
        // do not pile up native geometry.
        foreach (var m in ms) m.Dispose();
      }, 200));
      return Response.Handled;
    }
    Response CurveClick(FloatingButton button, MouseEventArgs e)
    {
      Task.Run(() => BeginMeasurementCycle("Curve Offset", (i) =>
      {
        var c = Curve.CreateInterpolatedCurve(new[]
        {
          new Point3d(0, 2, 0), new Point3d(2, 2, 0), new Point3d(2, 0, 0),
          new Point3d(4, 0, 0), new Point3d(4, 2, 0), new Point3d(6, 2, 0),
          new Point3d(6, 4, 0), new Point3d(4, 4, 0), new Point3d(4, 6, 0),
          new Point3d(2, 6, 0), new Point3d(2, 4, 0), new Point3d(0, 4, 0),
          new Point3d(0, 2, 0)
        }, 3);
        var x = c.Offset(Plane.WorldXY, 0.2, 0.01, CurveOffsetCornerStyle.Round);
        c.Dispose();
        // Offset may return null or null entries, so both are guarded before disposal.
        if (x is not null) foreach (var y in x) y?.Dispose();
      }, 64));
      return Response.Handled;
    }
    Response TesselationClick(FloatingButton button, MouseEventArgs e)
    {
      Task.Run(() => BeginMeasurementCycle("Tesselation", (i) =>
      {
        Maths.PseudoRandom.FibonacciUnitDisc(1000, out var x, out var y);
        var q = new Point3d[x.Length];
        for (int j = 0; j < x.Length; j++) q[j] = new Point3d(x[j], y[j], 0.0);
        // The tessellation mesh is disposed straight away, because only the time to build it
        // matters.
        Mesh.CreateFromTessellation(q, null, Plane.WorldXY, false).Dispose();
      }, 496));
      return Response.Handled;
    }
    /// <summary>
    /// Shows a tooltip describing the measurement under the mouse.
    /// </summary>
    void HoverHandler(object sender, MouseHoverEventArgs e)
    {
      // Helper function for describing comparative computation times.
      string Comparison(double time0, double time1)
      {
        // Percentages compare the two times as a ratio of the slower one. For example, 0.6s
        // against 1.0s gives 100 - 60 = 40% faster, and 1.0s against 0.6s gives 40% slower.
        if (time0 < time1)
        {
          double faster = 100.0 - Math.Round(100.0 * (time0 / time1)).Clip(0.0, 100.0);
          // Differences under 4% are reported as comparable so that measurement noise is not
          // presented as a gain or loss.
          if (faster < 4.0) return "comparable to";
          else return $"{faster}% faster than";
        }
        else
        {
          double slower = 100.0 - Math.Round(100.0 * (time1 / time0)).Clip(0.0, 100.0);
          if (slower < 4.0) return "comparable to";
          else return $"{slower}% slower than";
        }
      }
      // Check for a hover event over a measurement.
      foreach (var measurement in _measurements)
      {
        // Bars without data are skipped, since their rectangles are only placeholders.
        if (measurement.MeasurementCount == 0) continue; bool fail;
        // A hit on either the solid duration part or the paler deviation part of a bar counts.
        fail = !measurement.DurationBar.Contains(e.ContentPoint);
        fail = fail && !measurement.DeviationBar.Contains(e.ContentPoint);
        if (fail) continue;
        // Describe the time taken to complete this number of threads.
        var threads = measurement.Degree.ToString();
        var heading = $"Statistics for {threads} {(measurement.Degree == 1 ? "thread" : "threads")}.";
        var details = $"It takes on average {measurement.Duration.Value1:0.00} seconds to complete this "
          + $"computation using {measurement.Degree.ToEnglishNumeral(" ").ToLower()} "
          + $"{(measurement.Degree == 1 ? "thread" : "threads")}.";
        // Describe the time relative to the next lower degree.
        if (measurement.Degree == 2) details += $" Which is {Comparison(measurement.Duration.Value1, _measurements[0].Duration.Value1)} a single-threaded computation.";
        else if (measurement.Degree > 2) details += $" Which is {Comparison(measurement.Duration.Value1, _measurements[measurement.Degree - 2].Duration.Value1)} one fewer thread, and {Comparison(measurement.Duration.Value1, _measurements[0].Duration.Value1)} a single-threaded computation.";
        // Following details describe the statistics.
        if (measurement.Degree == _physical)
        {
          details += Environment.NewLine + Environment.NewLine;
          details += $"One thread per physical processor is generally speaking a sensible amount to use for multi-threading. The 'Balanced' option in the Grasshopper threading settings reverts to this thread count.";
        }
        else if (measurement.Degree == _logical)
        {
          details += Environment.NewLine + Environment.NewLine;
          details += $"One thread per logical processor represents the maximum meaningful amount use for multi-threading. The 'Intense' option in the Grasshopper threading settings reverts to this thread count.";
        }
        else if (measurement.Degree > _logical)
        {
          details += Environment.NewLine + Environment.NewLine;
          details += $"Threads in excess of the logical processor count are almost certainly pointless, as they compete with other threads for the same computational resources.";
        }
        else if (measurement.Degree > _physical && measurement.Degree < _logical)
        {
          details += Environment.NewLine + Environment.NewLine;
          details += $"Thread counts falling between the physical and logical processor counts will suffer from significantly diminished returns computationally.";
        }
        // Only the first bar under the mouse gets a tooltip.
        Frame.Show(null, heading, details, false, false);
        return;
      }
    }
    /// <summary>
    /// The frame within which chart should be drawn.
    /// </summary>
    RectangleF ChartBox { get; set; }
    /// <summary>
    /// The frame within which bars should be placed.
    /// </summary>
    RectangleF BarBox { get; set; }
    /// <summary>
    /// The frame within which the <c>x</c>-axis label should be placed.
    /// </summary>
    RectangleF XAxisBox { get; set; }
    /// <summary>
    /// The frame within which labels for the <c>y</c>-axis furniture should be placed.
    /// </summary>
    RectangleF YAxisBox { get; set; }
    /// <summary>
    /// Places boxes for regions of interest.
    /// </summary>
    /// <param name="context"></param>
    void Layout(Context context)
    {
      // Define nested regions.
      ChartBox = VisibleFrame.AdjustSides(-4.0F);
      // This reserves a 40-pixel strip on the left for Y-axis labels and a 20-pixel strip at the
      // bottom for the X-axis caption.
      ChartBox.SplitHorizontal(ChartBox.Left + 40.0F, out var y, out var b);
      YAxisBox = y;
      b.SplitVertical(b.Bottom - 20.0F, out var bar, out var x);
      BarBox = bar;
      XAxisBox = x;
      // Define boxes for bars.
      LayoutBars(context);
    }
    /// <summary>
    /// Places boxes for bars.
    /// </summary>
    void LayoutBars(Context context)
    {
      // Position bars.
      StackBars();
      // Obtain maximum ranges.
      Range(context, out var fastest, out var slowest);
      #region Fallback
      // When no bar has data, fastest stays at +infinity, and with one zero-deviation reading the
      // range collapses. Either way bars fall back to 5-pixel stubs so the height mapping never
      // divides by a zero or inverted range.
      if (fastest >= slowest)
      {
        for (int i = 0; i < _measurements.Length; i++)
        {
          var estimated = _measurements[i].DurationBar;
          _measurements[i].DurationBar = RectangleF.FromSides(estimated.Left, estimated.Bottom - 5.0F, estimated.Right, estimated.Bottom);
          _measurements[i].DeviationBar = RectangleF.FromSides(estimated.Left, estimated.Bottom - 5.0F, estimated.Right, estimated.Bottom - 5.0F);
        }
        return;
      }
      #endregion
      // Create function for converting from times to vertical heights.
      float y0 = BarBox.Bottom;
      float y1 = BarBox.Top;
      // Scaling to 110% of the highest mean plus deviation leaves headroom above the tallest bar.
      var limit = slowest * 1.1; // Apply padding.
      float Y(double x)
      {
        // Maps a time to a vertical position between the bottom and top of BarBox. For example,
        // with limit 2.2s, 1.1s lands halfway up, and negative or larger values are clamped to the
        // edges.
        var x1 = (float) (x / limit).Clip(0.0, 1.0);
        return (1 - x1) * y0 + x1 * y1;
      }
      // Set positions from times.
      for (int i = 0; i < _measurements.Length; i++)
      {
        var measurement = _measurements[i];
        var estimated = measurement.DurationBar;
        if (measurement.MeasurementCount == 0)
        {
          measurement.DurationBar = RectangleF.FromSides(estimated.Left, estimated.Bottom - 5.0F, estimated.Right, estimated.Bottom);
          measurement.DeviationBar = RectangleF.FromSides(estimated.Left, estimated.Bottom - 5.0F, estimated.Right, estimated.Bottom - 5.0F);
        }
        else
        {
          // The deviation band covers mean ± one standard deviation, and the solid bar runs from
          // the lower band edge down to the baseline.
          float y2 = Y(measurement.Duration.ValueNow + 1 * measurement.Deviation.ValueNow); // upper bound
          float y3 = Y(measurement.Duration.ValueNow - 1 * measurement.Deviation.ValueNow); // lower bound
          measurement.DeviationBar = RectangleF.FromSides(estimated.Left, y2, estimated.Right, y3);
          measurement.DurationBar = RectangleF.FromSides(estimated.Left, y3, estimated.Right, estimated.Bottom);
        }
      }
    }
    /// <summary>
    /// Creates boxes for bars.
    /// </summary>
    void StackBars()
    {
      // The 1-pixel pad on each side leaves a 2-pixel gap between neighbouring bars.
      var pad = 1.0F;
      for (int i = 0; i < _measurements.Length; i++)
      {
        // Each degree gets an equal 1/Degrees share of the BarBox width.
        var a = BarBox.PointAt((i + 0.0F) / Degrees, 0.0F).X + pad;
        var b = BarBox.PointAt((i + 1.0F) / Degrees, 0.0F).X - pad;
        _measurements[i].DurationBar = RectangleF.FromSides(a, BarBox.Top, b, BarBox.Bottom);
        _measurements[i].DeviationBar = RectangleF.FromSides(a, BarBox.Top, b, BarBox.Top);
      }
    }
    /// <summary>
    /// Obtains the maximum range for the measurement.
    /// </summary>
    /// <param name="fastest"></param>
    /// <param name="slowest"></param>
    void Range(Context context, out double fastest, out double slowest)
    {
      fastest = double.PositiveInfinity;
      slowest = 0.0;
      for (int i = 0; i < _measurements.Length; i++)
      {
        if (_measurements[i].MeasurementCount == 0) continue;
        // Uses the animated in-between values, so the vertical scale eases along with the bars
        // instead of jumping.
        var duration = context.Animate(_measurements[i].Duration);
        var deviation = context.Animate(_measurements[i].Deviation);
        fastest = Math.Min(fastest, duration - deviation);
        slowest = Math.Max(slowest, duration + deviation);
      }
    }
    /// <summary>
    /// Draws the chart.
    /// </summary>
    void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // Layout must run first, because every drawing step reads the bar and box rectangles it
      // sets.
      Layout(e.Graphics.ContentContext);
      DrawRegions(e.Graphics.Content);
      DrawXAxis(e.Graphics.Content);
      DrawYAxis(e.Graphics.Content);
      DrawBars(e.Graphics.Content);
      DrawProgress(e.Graphics.Content);
      DrawLabels(e.Graphics.Content);
    }
    /// <summary>
    /// Draws the background and general assistance.
    /// </summary>
    /// <param name="g"></param>
    void DrawRegions(Eto.Drawing.Graphics g)
    {
      // Create regions.
      var x0 = _measurements[_physical - 1].DeviationBar.Right + 2.0F;
      var x1 = _measurements[_logical - 1].DeviationBar.Right + 2.0F;
      var x2 = Width;
      var r1 = RectangleF.FromSides(x0, 0.0F, x1, BarBox.Bottom);
      var r2 = RectangleF.FromSides(x1, 0.0F, x2, BarBox.Bottom);
      // Draw regions.
      g.FillMotif(r1, MotifFlavour.Lines, MotifStrength.Weak, SystemColors.ControlText.WithA(0.05F));
      g.FillMotif(r2, MotifFlavour.Lines, MotifStrength.Medium, SystemColors.ControlText.WithA(0.05F));
    }
    /// <summary>
    /// Draws the horizontal axis.
    /// </summary>
    /// <param name="g"></param>
    void DrawXAxis(Eto.Drawing.Graphics g)
    {
      g.DrawTextInFrame(StandardFonts.Sans(), SystemColors.ControlText, "Number of threads →", XAxisBox, TextAlignment.Center);
    }
    /// <summary>
    /// Draws the vertical axis.
    /// </summary>
    /// <param name="g"></param>
    void DrawYAxis(Eto.Drawing.Graphics g)
    {
      // Do absolutely nothing when there are no measurements.
      var measurement = _measurements[0];
      if (measurement.MeasurementCount == 0) return;
      // Define vertical axis.
      var axis = new LineF(measurement.DurationBar.Left - 6.0F, measurement.DurationBar.Bottom, measurement.DurationBar.Left - 6.0F, measurement.DeviationBar.MiddleY);
      var font = StandardFonts.Mono(FontSize.Small);
      // Label ticks.
      var precise = measurement.Duration.ValueNow;
      // Tick spacing is a power of ten below the single-thread mean. If one step would already
      // reach half the mean, the next lower magnitude is used so that at least two ticks fit.
      var delta = precise.PrevOrderOfMagnitude();
      if (delta >= 0.5 * precise) delta = (0.99 * delta).PrevOrderOfMagnitude(); // Ensure at least two order of magnitude, if feasible.
      var ticks = new List<PointF>(16);
      void DrawLabel(string text, float y)
      {
        ticks.Add(new PointF(axis.X0, y));
        g.DrawAnchoredText(font, SystemColors.ControlText, text, TextAnchor.CentreRight, new PointF(axis.X0 - 2, y - 2));
      }
      DrawLabel("base", axis.Y0);
      for (int i = 1; i < 100; i++)
      {
        var label = i * (float) delta;
        var point = axis.PointAt(label / (float) precise);
        if (point.Y < YAxisBox.Top + 20.0F) break; // Too close to the top of the control... I reckon.
        // A tick is only labelled if it sits at least 16 pixels above the previous one, so crowded
        // labels are skipped while the count keeps climbing.
        if (point.Y > ticks.Last().Y - 16.0F) continue; // Don't place overlapping labels...?
        DrawLabel($"{label:0.0###}s", point.Y);
      }
      // Draw axis.
      var z = ticks.Count - 1;
      // Draws a bracket from the base tick to the topmost tick. This needs at least the base
      // entry, which always exists.
      g.DrawLines(SystemColors.ControlText, new[] { ticks[0], ticks[0].Move(4.0F, 0.0F), ticks[z].Move(4.0F, 0.0F), ticks[z] });
      for (int i = 1; i < z; i++) g.DrawLine(SystemColors.ControlText, ticks[i], ticks[i].Move(4.0F, 0.0F));
      using var pen = new Pen(SystemColors.ControlText.WithA(0.15F), 1.0F); pen.SetDash(new[] { 2.0F, 2.0F });
      for (int i = 1; i <= z; i++) g.DrawLine(pen, BarBox.Left + 2.0F, ticks[i].Y, BarBox.Right, ticks[i].Y);
    }
    /// <summary>
    /// Draws bars.
    /// </summary>
    /// <param name="g"></param>
    void DrawBars(Eto.Drawing.Graphics g)
    {
      // Find minimum and maximum times.
      double fastest = _measurements[0].Duration.Value1;
      double slowest = _measurements[0].Duration.Value1;
      for (int i = 1; i < _measurements.Length; i++) if (_measurements[i].MeasurementCount > 0)
      {
        fastest = Math.Min(fastest, _measurements[i].Duration.Value1);
        slowest = Math.Max(slowest, _measurements[i].Duration.Value1);
      }
      // Colours run along the gradient from the fastest to the slowest mean, but are sampled at
      // the animated value below.
      var gradient = StandardGradients.Matter.Remap(fastest, slowest);
      // Draw for each bar.
      for (int i = 0; i < _measurements.Length; i++)
      {
        var measurement = _measurements[i];
        if (measurement.MeasurementCount == 0) continue;
        // Swatches.
        var colour = gradient.ColourAt(measurement.Duration.ValueNow);
        var colour1 = colour.Desaturate(0.4F, LuminanceMetric.YCbCrGammaAdjusted).Lighten(0.4F);
        g.FillRectangle(colour, measurement.DurationBar);
        g.FillRectangle(colour1, measurement.DeviationBar);
        g.DrawRectangle(colour.Darken(0.3F), RectangleF.Union(measurement.DurationBar, measurement.DeviationBar));
        // Labels.
        var font = StandardFonts.Mono(FontSize.Small);
        var point = measurement.DurationBar.MiddleBottom.Move(0.0F, -3.0F);
        g.DrawAnchoredText(font, colour.Contrast(0.5F), measurement.Degree.ToString(), TextAnchor.LowerMiddle, point);
        // Measurement progress.
        if (measurement.Degree == CurrentDegree) DrawProgressMarker(g, measurement, colour);
      }
    }
    /// <summary>
    /// Draws an animated marker to indicate that this bar is being measured.
    /// </summary>
    /// <param name="g"></param>
    /// <param name="measurement"></param>
    void DrawProgressMarker(Eto.Drawing.Graphics g, Measurement measurement, Eto.Drawing.Color colour)
    {
      var frame = measurement.DurationBar;
      // A bar too short to hold the marker borrows the deviation band's height. If the union is
      // still wider than tall, no marker is drawn.
      if (frame.Height < frame.Width) frame.Union(measurement.DeviationBar);
      if (frame.Height < frame.Width) return;
      using var pen2 = new Pen(colour.Contrast(0.05F), 3.0F);
      g.DrawCircle(pen2, new CircleF(frame.Center, 5.0F));
    }
    /// <summary>
    /// Draws text labels in positions of interest.
    /// </summary>
    /// <param name="g"></param>
    void DrawLabels(Eto.Drawing.Graphics g)
    {
      var balanced = _measurements[_physical - 1];
      var logical = _measurements[_logical - 1];
      if (balanced.MeasurementCount > 0) DrawLabel(g, "Balanced", balanced.DeviationBar.MiddleTop);
      // The logical-cores label is skipped when it would land on the same bar as "Balanced".
      if (logical.MeasurementCount > 0 && _physical != _logical) DrawLabel(g, "Logical Cores", logical.DeviationBar.MiddleTop);
    }
    /// <summary>
    /// Draws text labels in positions of interest.
    /// </summary>
    /// <param name="g"></param>
    /// <param name="text"></param>
    /// <param name="point"></param>
    void DrawLabel(Eto.Drawing.Graphics g, string text, PointF point)
    {
      // The label rises 30 pixels above the bar, but never more than halfway to the top of BarBox,
      // so it stays inside the chart on tall bars.
      var pointL = new PointF(point.X, Math.Max(point.Y - 30.0F, 0.5F * point.Y + 0.5F * BarBox.Y));
      var pointR = point.Move(0.0F, -3.0F);
      var colour = SystemColors.ControlText.MoveTo(SystemColors.ControlBackground, 0.25F, true);
      using (var pen = new Pen(colour, 2.0F))
      {
        g.DrawLine(pen, pointL, pointR);
        g.DrawLines(pen, new[] { pointR.Move(-5.0F, -5.0F), pointR, pointR.Move(5.0F, -5.0F) });
      }
      g.DrawAnchoredText(StandardFonts.Sans(style: FontStyle.Italic), colour, text, TextAnchor.LowerMiddle, pointL.Move(0.0F, -3.0F));
    }
    /// <summary>
    /// Draws text indicating computational progress.
    /// </summary>
    /// <param name="g"></param>
    void DrawProgress(Eto.Drawing.Graphics g)
    {
      // Avoid drawing when there is no animation in progress.
      var process = CurrentProcess;
      var cycle = CurrentCycle;
      // Both values are read once into locals because the worker task may clear them while this
      // draws.
      if (string.IsNullOrWhiteSpace(process) || cycle == 0) return;
      // Define style of text.
      var font = StandardFonts.Mono(FontSize.Small);
      var colour = SystemColors.ControlText.WithA(0.5F);
      // Draw text.
      g.DrawAnchoredText(font, colour, $"{process}: {cycle}/{Cycles}", TextAnchor.UpperLeft, ChartBox.TopLeft);
    }
    #endregion
    /// <summary>
    /// Provides statistical distributions of measurements.
    /// </summary>
    /// <param name="degree">The degree of multi-threading measured.</param>
    private sealed class Measurement(int degree)
    {
      #region Fields
      readonly List<double> _durations = new List<double>();
      /// <summary>
      /// Animated values let each new mean or deviation ease in from the previous one. Value1 is
      /// the target value and ValueNow is the current in-between value.
      /// </summary>
      public Animated<double> Duration = Animators.Finished(0.0, Grasshopper.UI.Animation.Duration.Normal, Motion.Linear);
      public Animated<double> Deviation = Animators.Finished(0.0, Grasshopper.UI.Animation.Duration.Normal, Motion.Linear);
      #endregion
      #region Properties
      /// <summary>
      /// The degree of multi-threading measured.
      /// </summary>
      public int Degree { get; } = degree;
      /// <summary>
      /// The frame within which the duration distribution is projected.
      /// </summary>
      public RectangleF DurationBar { get; set; }
      /// <summary>
      /// The frame within which the deviation distribution is projected.
      /// </summary>
      public RectangleF DeviationBar { get; set; }
      /// <summary>
      /// The total number of measurements collected.
      /// </summary>
      public int MeasurementCount => _durations.Count;
      #endregion
      #region Methods
      /// <summary>
      /// Adds a measurement.
      /// </summary>
      /// <param name="duration"></param>
      public void AddMeasuredDuration(TimeSpan duration)
      {
        var u = duration.TotalSeconds;
        _durations.Add(u);
        // A single sample has no spread, so the deviation is set to zero instead of being
        // computed.
        if (_durations.Count == 1)
        {
          Duration += u;
          Deviation += 0.0;
        }
        else
        {
          // Recomputes the mean and standard deviation from every sample so far, so each new point
          // costs time in proportion to the sample count (at most 32).
          var (e, d) = ArrayStatistics.MeanStandardDeviation(_durations.ToArray());
          Duration += e;
          Deviation += d;
        }
      }
      /// <summary>
      /// Clear the measurements.
      /// </summary>
      public void Reset()
      {
        _durations.Clear();
        // Replaces the animations instead of adding to them, so a new run starts from zero without
        // easing down from the old values.
        Duration = Animators.Finished(0.0, Grasshopper.UI.Animation.Duration.Normal, Motion.Linear);
        Deviation = Animators.Finished(0.0, Grasshopper.UI.Animation.Duration.Normal, Motion.Linear);
      }
      #endregion
    }
  }
}
