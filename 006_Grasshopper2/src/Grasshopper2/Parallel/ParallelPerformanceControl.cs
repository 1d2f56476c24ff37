/*
 * Benchmarks how a chosen workload scales with thread count and draws the result as an animated
 * bar chart, with one column per thread count from one up to two to six more than the logical core
 * count. Each floating button starts a background task that runs BeginMeasurementCycle. That
 * method cancels any earlier run, clears every Measurement, and then, in each of 32 cycles, times
 * the workload at every thread count in turn, so all columns fill in together. Measurement keeps
 * the timings and animates their mean and standard deviation. Each draw builds bar rectangles from
 * those values, then paints regions, axes, bars, progress and labels, and hovering over a bar
 * shows a statistics tooltip.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Tooltip;
using MathNet.Numerics.Statistics;
using Rhino.Geometry;
using Box = Rhino.Geometry.Box;

namespace Grasshopper2.Parallel;

public sealed class ParallelPerformanceControl : FlexControl
{
  /// <summary>
  /// Number of full passes over all thread counts; a run that is not cancelled leaves this many
  /// timings in each Measurement.
  /// </summary>
  private const int Cycles = 32;
  /// <summary>
  /// Both counts are one-based degrees, so count - 1 is the index of their column; they mark the
  /// Balanced and Logical Cores columns, shade the regions and choose the tooltip notes.
  /// </summary>
  private readonly int _logical = Settings.LogicalCores;
  private readonly int _physical = Settings.BalancedCores;
  /// <summary>
  /// Source for the run in progress; each new run replaces and cancels it, and unload or Escape
  /// cancels it.
  /// </summary>
  private CancellationTokenSource? _cancellation;
  /// <summary>
  /// Index i holds the timings for degree i + 1.
  /// </summary>
  private readonly Measurement[] _measurements;

  public ParallelPerformanceControl()
  {
    AllowPan = false;
    AllowZoom = false;
    // Adds between two and six columns beyond the logical count, using half the logical count when
    // that falls in range. E.g. 8 logical cores give 8 + 4 = 12 columns, 2 give 2 + 2 = 4, and 16
    // give 16 + 6 = 22.
    Degrees = _logical + Math.Min(6, Math.Max(2, _logical / 2));
    _measurements = new Measurement[Degrees];
    for (var i = 0; i < _measurements.Length; i++) { _measurements[i] = new Measurement(i + 1); }
    Draw += DrawHandler;
    MouseDwell += DwellHandler;
    // Starts the arithmetic benchmark as soon as the control has loaded.
    LoadComplete += (_, _) => ArithmeticClick(null, null);
    UnLoad += (_, _) => _cancellation?.Cancel();
    KeyDown += (_, e) =>
    {
      // Escape clears the progress fields by hand, because a cancelled BeginMeasurementCycle
      // returns without clearing them itself.
      if (e.Key == Keys.Escape)
      {
        _cancellation?.Cancel();
        CurrentProcess = null;
        CurrentCycle = 0;
        CurrentDegree = 0;
        Invalidate();
      }
    };
  }

  public int Degrees { get; }
  private int CurrentCycle { get; set; }
  private int CurrentDegree { get; set; }
  private string? CurrentProcess { get; set; }

  /// <summary>
  /// Runs on a background task. Each run keeps its own token source in a local, so cancelling the
  /// previous source through the field stops only that earlier run. The earlier run notices the
  /// cancellation after its current Measure call and returns.
  /// </summary>
  private void BeginMeasurementCycle(string name, Action<int> action, int iterations)
  {
    var cancellation = new CancellationTokenSource();
    _cancellation?.Cancel();
    _cancellation = cancellation;
    // Clearing every measurement first makes bars from an earlier workload vanish; layout then
    // draws them as bottom strips until new timings arrive.
    foreach (var measurement in _measurements)
    {
      measurement.Reset();
    }

    var tracker = new ParallelPerformanceTracker(action);
    // Cycles form the outer loop and thread counts the inner one, so each cycle adds one sample to
    // every column instead of finishing one column before starting the next.
    for (var cycle = 1; cycle <= Cycles; cycle++)
    {
      CurrentProcess = name;
      CurrentCycle = cycle;
      for (var degree = 1; degree <= Degrees; degree++)
      {
        CurrentDegree = degree;
        // InvalidateSafe is used because this runs off the UI thread; the redraw moves the
        // progress marker to the degree about to be timed.
        this.InvalidateSafe();
        try
        {
          var duration = tracker.Measure(iterations, degree, cancellation.Token);
          // A run cancelled during Measure discards that timing and returns, leaving the progress
          // fields for Escape or the next run to overwrite.
          if (cancellation.IsCancellationRequested) { return; }
          _measurements[degree - 1].AddMeasuredDuration(duration);
          this.InvalidateSafe();
        }
        catch (Exception e)
        {
          Rhino.RhinoApp.WriteLine(e.Message);
          return;
        }
      }
    }
    // Clearing these hides the progress text, and since no degree is 0, the marker ring disappears
    // as well.
    CurrentProcess = null;
    CurrentCycle = 0;
    CurrentDegree = 0;
    this.InvalidateSafe();
  }

  protected override void CreateFloatingButtons()
  {
    // The five arrays and the handler list are parallel: entry i of each describes the same
    // button.
    var colours = new[]
    {
      OpenColor.Family.Lime, OpenColor.Family.Teal,
      OpenColor.Family.Cyan, OpenColor.Family.Blue,
      OpenColor.Family.Indigo
    };
    var labels = new[] { "A", "B", "C", "D", "E" };
    var texts = new[]
    {
      "Decimal Arithmetic",
      "Factorial Arithmetic",
      "Point Tesselations",
      "Solid Booleans",
      "Curve Offsets"
    };
    var descriptions = new[]
    {
      "Analyse the scalability of floating point arithmetic.",
      "Analyse the scalability of big-integer arithmetic.",
      "Analyse the scalability of two-dimensional tesselations.",
      "Analyse the scalability of solid unions of boxes.",
      "Analyse the scalability of curve offset operations."
    };
    FloatingButtonHandler[] handlers =
    [
      ArithmeticClick, FactorialClick,
      TesselationClick, BooleanClick,
      CurveClick
    ];
    // Buttons are added from last to first, E down to A.
    for (var i = texts.Length - 1; i >= 0; i--)
    {
      // The icon letter uses shade 8 of the colour family, and the button itself uses shade 4.
      var icon = StandardIcons.Text(labels[i],
        (Kel)OpenColor.Create(colours[i], 8), 0.8f);
      FloatingButtons.Add(FloatingPosition.TopRight,
        texts[i], descriptions[i],
        OpenColor.Create(colours[i], 4), icon,
        handlers[i]);
    }
  }

  /// <summary>
  /// Like the other click handlers, this queues the benchmark on the thread pool and returns
  /// Handled at once. The task is not awaited and is stopped only through the token source.
  /// </summary>
  private Response ArithmeticClick(FloatingButton? button, MouseEventArgs? e)
  {
    _ = Task.Run(() =>
    {
      BeginMeasurementCycle("Arithmetic", i =>
      {
        // Each call does 100,000 rounds of cosine, power, scaling and shifting on a double seeded
        // with the integer argument; the result is discarded, so only the time counts.
        double ΣX = i;
        for (var j = 0; j < 1000 * 1000 / 10; j++)
        {
          ΣX = Math.Cos(ΣX);
          ΣX /= Math.Pow(ΣX, 2.4);
          ΣX *= 3.5;
          ΣX += 0.5;
        }
      }, 1000);
    });
    return Response.Handled;
  }

  private Response BooleanClick(FloatingButton? button, MouseEventArgs? e)
  {
    _ = Task.Run(() =>
    {
      BeginMeasurementCycle("Solid Boolean", _ =>
      {
        // Two cubes of side 6 that overlap in the cube from -1 to 1 on each axis are united at
        // 0.001 tolerance; every Brep is disposed so repeated calls release their geometry.
        var box0 = new Box(Plane.WorldXY,
          new Interval(-5, 1), new Interval(-5, 1), new Interval(-5, 1)).ToBrep();
        var box1 = new Box(Plane.WorldXY,
          new Interval(-1, 5), new Interval(-1, 5), new Interval(-1, 5)).ToBrep();
        var boolean = Brep.CreateBooleanUnion([box0, box1], 0.001);
        box0.Dispose();
        box1.Dispose();
        foreach (var brep in boolean) { brep.Dispose(); }
      }, 200);
    });
    return Response.Handled;
  }

  private Response CurveClick(FloatingButton? button, MouseEventArgs? e)
  {
    _ = Task.Run(() =>
    {
      BeginMeasurementCycle("Curve Offset", _ =>
      {
        // Thirteen points trace a closed plus-shaped outline, with the last point repeating the
        // first; they are interpolated as a degree 3 curve and offset 0.2 units in world XY with
        // round corners.
        var points = new[]
        {
          new Point3d(0, 2, 0),
          new Point3d(2, 2, 0),
          new Point3d(2, 0, 0),
          new Point3d(4, 0, 0),
          new Point3d(4, 2, 0),
          new Point3d(6, 2, 0),
          new Point3d(6, 4, 0),
          new Point3d(4, 4, 0),
          new Point3d(4, 6, 0),
          new Point3d(2, 6, 0),
          new Point3d(2, 4, 0),
          new Point3d(0, 4, 0),
          new Point3d(0, 2, 0)
        };
        var curve = Curve.CreateInterpolatedCurve(points, 3);
        var offset = curve.Offset(Plane.WorldXY,
          0.2, 0.01, CurveOffsetCornerStyle.Round);
        curve.Dispose();
        // Offset can give null, and its entries are also null-checked before disposal.
        if (offset is null) { return; }
        foreach (var o in offset) { o?.Dispose(); }
      }, 64);
    });
    return Response.Handled;
  }

  private Response TesselationClick(FloatingButton? button, MouseEventArgs? e)
  {
    _ = Task.Run(() =>
    {
      BeginMeasurementCycle("Tesselation", _ =>
      {
        // A thousand points spread over the unit disc are placed at z = 0 and tessellated in the
        // world XY plane.
        Maths.PseudoRandom.FibonacciUnitDisc(1000, out var x, out var y);
        var points = new Point3d[x.Length];
        for (var i = 0; i < x.Length; i++) { points[i] = new Point3d(x[i], y[i], 0); }
        var mesh = Mesh.CreateFromTessellation(points, null, Plane.WorldXY, false);
        mesh.Dispose();
      }, 496);
    });
    return Response.Handled;
  }

  private Response FactorialClick(FloatingButton? button, MouseEventArgs? e)
  {
    _ = Task.Run(() =>
    {
      // Computes the factorial of 5000, passing CancellationToken.None so the workload itself
      // cannot be cancelled.
      BeginMeasurementCycle("Factorial", _ => Maths.Factorial(5000, CancellationToken.None), 496);
    });
    return Response.Handled;
  }

  #region Measurements

  /// <summary>
  /// Collects the timings for one thread count and exposes their running mean and standard
  /// deviation as animated values, along with the bar rectangles last laid out for them.
  /// </summary>
  private sealed class Measurement
  {
    public Measurement(int degree) { Degree = degree; }
    private readonly List<double> _durations = [];
    /// <summary>
    /// Starts finished at zero; layout reads ValueNow, while tooltips and bar colours read Value1.
    /// </summary>
    public Animated<double> Duration =
      Animators.Finished(0.0, Grasshopper2.UI.Animation.Duration.Normal, Motion.Linear);
    public Animated<double> Deviation =
      Animators.Finished(00.0, Grasshopper2.UI.Animation.Duration.Normal, Motion.Linear);
    public int Degree { get; }
    public RectangleF DurationBar { get; set; }
    public RectangleF DeviationBar { get; set; }
    public int MeasurementCount => _durations.Count;

    public void AddMeasuredDuration(TimeSpan duration)
    {
      var seconds = duration.TotalSeconds;
      _durations.Add(seconds);
      // A standard deviation needs at least two samples, so the first timing sets the mean
      // directly and the deviation to zero.
      if (_durations.Count == 1)
      {
        Duration += seconds;
        Deviation += 0.0;
      }
      else
      {
        // Mean and deviation are recomputed over the whole list each time; e.g. timings of 1.0 s
        // and 1.2 s give a mean of 1.1 s.
        var (μX, σX) = ArrayStatistics.MeanStandardDeviation(_durations.ToArray());
        Duration += μX;
        Deviation += σX;
      }
    }

    public void Reset()
    {
      _durations.Clear();
      // Fresh animated values finished at zero replace the old ones, rather than the old ones
      // being retargeted.
      Duration = Animators.Finished(0.0, Grasshopper2.UI.Animation.Duration.Normal, Motion.Linear);
      Deviation = Animators.Finished(00.0, Grasshopper2.UI.Animation.Duration.Normal, Motion.Linear);
    }
  }

  #endregion

  #region UX

  /// <summary>
  /// Finds the first timed column whose duration or deviation bar contains the hover point and
  /// shows a tooltip for it; columns without timings are skipped.
  /// </summary>
  private void DwellHandler(object? sender, MouseDwellEventArgs e)
  {
    foreach (var measurement in _measurements)
    {
      if (measurement.MeasurementCount == 0) { continue; }
      var width = measurement.DurationBar;
      if (!width.Contains(e.ContentPoint))
      {
        width = measurement.DeviationBar;
        if (!width.Contains(e.ContentPoint)) { continue; }
      }

      var plural = measurement.Degree == 1 ? "thread" : "threads";
      var name = $"Statistics for {measurement.Degree} {plural}.";
      var text = $"It takes on average {measurement.Duration.Value1:0.00} seconds " +
                 "to complete this " +
                 "computation using " +
                 $"{measurement.Degree.ToEnglishNumeral(" ").ToLower()} {plural}.";

      // Gives the gap as a rounded percentage of the slower time and reports gaps under 4% as
      // comparable. E.g. 0.6 s against 1.0 s gives 100 - 60 = 40% faster, while 1.0 s against 0.97
      // s gives 100 - 97 = 3%, so comparable.
      string Comparison(double time0, double time1)
      {
        if (time0 < time1)
        {
          var percentage = 100.0 - Math.Round(100.0 * (time0 / time1)).Clip(0.0, 100.0);
          if (percentage < 4.0) { return "comparable to"; }
          return $"{percentage}% faster than";
        }
        else
        {
          var percentage = 100.0 - Math.Round(100.0 * (time1 / time0)).Clip(0.0, 100.0);
          if (percentage < 4.0) { return "comparable to"; }
          return $"{percentage}% slower than";
        }
      }

      // Degree 2 is compared only with one thread, and higher degrees are also compared with the
      // column to their left at index Degree - 2; a single thread gets no comparison.
      if (measurement.Degree == 2)
      {
        text += $" Which is {Comparison(measurement.Duration.Value1, _measurements[0].Duration.Value1)} a single-threaded computation.";
      }
      else if (measurement.Degree > 2)
      {
        text += $" Which is {Comparison(measurement.Duration.Value1, _measurements[measurement.Degree - 2].Duration.Value1)} " +
                "one fewer thread, and " +
                $"{Comparison(measurement.Duration.Value1, _measurements[0].Duration.Value1)} a single-threaded computation.";
      }

      // Only the first matching note is added, so when the physical and logical counts are equal
      // the Balanced note wins; degrees below the physical count get no note.
      if (measurement.Degree == _physical)
      {
        text += $"{Environment.NewLine}{Environment.NewLine}";
        text += "One thread per physical processor is generally speaking a sensible amount " +
                "to use for multi-threading. The 'Balanced' option in the Grasshopper threading settings " +
                "reverts to this thread count.";
      }
      else if (measurement.Degree == _logical)
      {
        text += $"{Environment.NewLine}{Environment.NewLine}";
        text += "One thread per logical processor represents the maximum meaningful amount " +
                "use for multi-threading. The 'Intense' option in the Grasshopper threading settings " +
                "reverts to this thread count.";
      }
      else if (measurement.Degree > _logical)
      {
        text += $"{Environment.NewLine}{Environment.NewLine}";
        text += "Threads in excess of the logical processor count are almost certainly pointless, " +
                "as they compete with other threads for the same computational resources.";
      }
      else if (measurement.Degree > _physical && measurement.Degree < _logical)
      {
        text += $"{Environment.NewLine}{Environment.NewLine}";
        text += "Thread counts falling between the physical and logical processor counts will suffer " +
                "from significantly diminished returns computationally.";
      }

      // Leaving the loop after the first hit means at most one tooltip is shown per dwell.
      Frame.Show(null, name, text);
      break;
    }
  }

  private RectangleF ChartBox { get; set; }
  private RectangleF BarBox { get; set; }
  private RectangleF XAxisBox { get; set; }
  private RectangleF YAxisBox { get; set; }

  /// <summary>
  /// After each side of the visible frame is adjusted by -4 pixels, the left 40 pixels go to the y
  /// axis, the bottom 20 of the rest go to the x axis, and the remainder holds the bars.
  /// </summary>
  private void Layout(Context context)
  {
    ChartBox = VisibleFrame;
    ChartBox = ChartBox.AdjustSides(-4);
    ChartBox.SplitHorizontal(ChartBox.Left + 40, out var yAxisStrip, out var restStrip);
    YAxisBox = yAxisStrip;

    restStrip.SplitVertical(restStrip.Bottom - 20, out var barStrip, out var xAxisStrip);
    BarBox = barStrip;
    XAxisBox = xAxisStrip;

    LayoutBars(context);
  }

  #region Bars

  /// <summary>
  /// Rebuilds every bar rectangle on each draw: StackBars places the columns, Range finds the
  /// animated extent, and each bar is then scaled against 110% of the slowest mean plus deviation.
  /// </summary>
  private void LayoutBars(Context context)
  {
    StackBars();
    Range(context, out var fastest, out var slowest);
    // With no timed columns, fastest stays at infinity and slowest at zero, and equal extents give
    // no scale either; in both cases every bar becomes a 5-pixel strip at the bottom with an empty
    // deviation bar.
    if (fastest >= slowest)
    {
      foreach (var measurement in _measurements)
      {
        var width = measurement.DurationBar;
        measurement.DurationBar = RectangleF.FromSides(width.Left,
          width.Bottom - 5, width.Right, width.Bottom);
        measurement.DeviationBar = RectangleF.FromSides(width.Left,
          width.Bottom - 5, width.Right, width.Bottom - 5);
      }

      return;
    }

    var y0 = BarBox.Bottom;
    var y1 = BarBox.Top;
    var limit = slowest * 1.10;
    // Reserve a margin at the top of the plot area.
    // This way the slowest bar doesn't reach the label,
    // and the slowest label isn't clipped by the frame.
    float Y(double x)
    {
      // Maps 0 s to the bottom of BarBox and limit to its top, clipping values outside that range.
      // E.g. slowest 2.0 s gives a limit of 2.2 s, so a 1.1 s value lands halfway up.
      var t = (float)(x / limit).Clip(0.0, 1.0);
      return (1f - t) * y0 + t * y1;
    }

    for (var i = 0; i < _measurements.Length; i++)
    {
      var measurement = _measurements[i];
      var width = measurement.DurationBar;
      // Columns not yet timed in this run get the same bottom strip as an empty chart.
      if (measurement.MeasurementCount == 0)
      {
        measurement.DurationBar = RectangleF.FromSides(width.Left,
          width.Bottom - 5, width.Right, width.Bottom);
        measurement.DeviationBar = RectangleF.FromSides(width.Left,
          width.Bottom - 5, width.Right, width.Bottom - 5);
        continue;
      }

      // The deviation bar spans from mean plus one deviation down to mean minus one, and the
      // duration bar fills from there to the bottom, so the two stack without overlapping.
      var yDeviation0 = Y(measurement.Duration.ValueNow + 1 * measurement.Deviation.ValueNow);
      var yDeviation1 = Y(measurement.Duration.ValueNow - 1 * measurement.Deviation.ValueNow);
      measurement.DeviationBar = RectangleF.FromSides(width.Left,
        yDeviation0, width.Right, yDeviation1);
      measurement.DurationBar = RectangleF.FromSides(width.Left, yDeviation1, width.Right, width.Bottom);
    }
  }

  /// <summary>
  /// Divides BarBox into Degrees equal columns with a 1-pixel gap on each side; e.g. 600 pixels
  /// over 12 columns give 50-pixel slots and 48-pixel bars. Deviation bars start with zero height
  /// at the top.
  /// </summary>
  private void StackBars()
  {
    for (var i = 0; i < _measurements.Length; i++)
    {
      var xLeft = BarBox.PointAt((i + 0.0f) / Degrees, 0.0f).X + 1;
      var xRight = BarBox.PointAt((i + 1.0f) / Degrees, 0.0f).X - 1;
      _measurements[i].DurationBar = RectangleF.FromSides(xLeft, BarBox.Top, xRight, BarBox.Bottom);
      _measurements[i].DeviationBar = RectangleF.FromSides(xLeft, BarBox.Top, xRight, BarBox.Top);
    }
  }

  /// <summary>
  /// Reads the animated values through the context rather than the targets, so the scale eases
  /// along with the bars; only timed columns count.
  /// </summary>
  private void Range(Context context, out double fastest, out double slowest)
  {
    fastest = double.PositiveInfinity;
    slowest = 0.0;
    for (var i = 0; i < _measurements.Length; i++)
    {
      if (_measurements[i].MeasurementCount == 0) { continue; }
      var duration = context.Animate(_measurements[i].Duration);
      var deviation = context.Animate(_measurements[i].Deviation);
      fastest = Math.Min(fastest, duration - deviation);
      slowest = Math.Max(slowest, duration + deviation);
    }
  }

  #endregion

  /// <summary>
  /// Layout runs first because every drawing step reads the bar rectangles, and regions are painted
  /// before everything else so the bars and labels sit on top of them.
  /// </summary>
  private void DrawHandler(object? sender, ControlDrawEventArgs e)
  {
    Layout(e.Graphics.ContentContext);
    var g = e.Graphics.Content;
    DrawRegions(g);
    DrawXAxis(g);
    DrawYAxis(g);
    DrawBars(g);
    DrawProgress(g);
    DrawLabels(g);
  }

  /// <summary>
  /// Hatches two bands down to the bottom of BarBox. A weak band runs from just right of the
  /// Balanced column to just right of the Logical Cores column, and a stronger band runs from there
  /// to the right edge of the control; the +2 carries each edge past the column's 1-pixel gap.
  /// </summary>
  private void DrawRegions(Graphics g)
  {
    // NB: This code colour fills no-man's land.

    var xpLeft = _measurements[_physical - 1].DeviationBar.Right + 2;
    var xpRight = _measurements[_logical - 1].DeviationBar.Right + 2;
    var width = Width;
    var physical = RectangleF.FromSides(xpLeft, 0, xpRight, BarBox.Bottom);
    var excess = RectangleF.FromSides(xpRight, 0, width, BarBox.Bottom);
    g.FillMotif(physical, MotifFlavour.Lines, MotifStrength.Weak, SystemColors.ControlText.WithA(0.05f));
    g.FillMotif(excess, MotifFlavour.Lines, MotifStrength.Medium, SystemColors.ControlText.WithA(0.05f));
  }

  private void DrawXAxis(Graphics g)
  {
    g.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal), SystemColors.ControlText,
      "Number of threads →", XAxisBox, TextAlignment.Center);
  }

  /// <summary>
  /// Scales only from the single-thread column. The axis runs from that bar's bottom to the middle
  /// of its deviation bar, which is its mean, so a tick at s seconds sits at fraction s / mean
  /// along it, and larger values fall above the mean.
  /// </summary>
  private void DrawYAxis(Graphics g)
  {
    var best = _measurements[0];
    if (best.MeasurementCount == 0) { return; }
    var axis = new LineF(best.DurationBar.Left - 6,
      best.DurationBar.Bottom, best.DurationBar.Left - 6,
      best.DeviationBar.MiddleY);
    var font = StandardFonts.Mono(FontSize.Small);

    var slowest = best.Duration.ValueNow;
    // The tick step is the order of magnitude below the mean; if that step is at least half the
    // mean, it drops one more step so that at least two ticks fit below the mean.
    var value = slowest.PrevOrderOfMagnitude();
    if (value >= 0.5 * slowest) { value = (0.99 * value).PrevOrderOfMagnitude(); }

    // NB: Draw a vertical axis, and tick marks, with labels on the left;
    //     Draw dashed lines across the plot width at each tick.
    var ticks = new List<PointF>(16);

    void DrawLabel(string text, float y)
    {
      ticks.Add(new PointF(axis.X0, y));
      g.DrawAnchoredText(font, SystemColors.ControlText, text, TextAnchor.CentreRight,
        new PointF(axis.X0 - 2, y - 2));
    }

    DrawLabel("base", axis.Y0);
    // Ticks stop 20 pixels below the top of the axis strip, and any tick less than 16 pixels above
    // the previous one is skipped so labels stay apart.
    for (var i = 1; i < 100; i++)
    {
      var seconds = i * (float)value;
      var p = axis.PointAt(seconds / (float)slowest);
      if (p.Y < YAxisBox.Top + 20) { break; }
      if (p.Y > ticks.Last().Y - 16) { continue; }
      DrawLabel($"{seconds:0.0###}s", p.Y);
    }

    var a = ticks.Count - 1;
    g.DrawLines(SystemColors.ControlText,
      ticks[0], ticks[0].Move(4, 0), ticks[a].Move(4, 0), ticks[a]);
    for (var i = 1; i < a; i++) { g.DrawLine(SystemColors.ControlText, ticks[i], ticks[i].Move(4, 0)); }
    using var dash = new Pen(SystemColors.ControlText.WithA(0.15f), 1);
    dash.SetDash([2, 2]);
    for (var i = 1; i <= a; i++)
    {
      g.DrawLine(dash, BarBox.Left + 2, ticks[i].Y, BarBox.Right, ticks[i].Y);
    }
  }

  /// <summary>
  /// The colour range spans the target means of the timed columns, starting from the single-thread
  /// column, and each bar is coloured on that gradient by its current animated mean.
  /// </summary>
  private void DrawBars(Graphics g)
  {
    var fastest = _measurements[0].Duration.Value1;
    var slowest = _measurements[0].Duration.Value1;
    for (var i = 1; i < _measurements.Length; i++)
    {
      if (_measurements[i].MeasurementCount <= 0) { continue; }
      fastest = Math.Min(fastest, _measurements[i].Duration.Value1);
      slowest = Math.Max(slowest, _measurements[i].Duration.Value1);
    }

    var gradient = StandardGradients.Matter.Remap(fastest, slowest);
    for (var i = 0; i < _measurements.Length; i++)
    {
      var measurement = _measurements[i];
      if (measurement.MeasurementCount == 0) { continue; }
      var duration = measurement.DurationBar;
      var deviation = measurement.DeviationBar;
      var colour = gradient.ColourAt(measurement.Duration.ValueNow);
      var lighter = colour.Desaturate(0.4f, LuminanceMetric.YCbCrGammaAdjusted).Lighten(0.4f);
      g.FillRectangle(colour, duration);
      g.FillRectangle(lighter, deviation);
      g.DrawRectangle(colour.Darken(0.3f), RectangleF.Union(duration, deviation));
      var font = StandardFonts.Mono(FontSize.Small);
      // The thread count is written inside the bottom of each duration bar, 3 pixels up.
      var point = duration.MiddleBottom.Move(0, -3);
      g.DrawAnchoredText(font, colour.Contrast(0.5f), measurement.Degree.ToString(),
        TextAnchor.LowerMiddle, point);

      if (measurement.Degree == CurrentDegree) { DrawProgressMarker(g, measurement, colour); }
    }
  }

  /// <summary>
  /// Uses the duration bar alone, or joined with the deviation bar when it is shorter than it is
  /// wide, and skips the 5-pixel ring if the result is still shorter than wide.
  /// </summary>
  private void DrawProgressMarker(Graphics g, Measurement measurement, Color colour)
  {
    var width = measurement.DurationBar;
    if (width.Height < width.Width)
    {
      width.Union(measurement.DeviationBar);
    }

    if (width.Height < width.Width) { return; }
    using var pen = new Pen(colour.Contrast(0.05f), 3);
    g.DrawCircle(pen, new CircleF(width.Center, 5));
  }

  /// <summary>
  /// A label appears only once its column has a timing, and Logical Cores is skipped when it is the
  /// same column as Balanced.
  /// </summary>
  private void DrawLabels(Graphics g)
  {
    var physical = _measurements[_physical - 1];
    var logical = _measurements[_logical - 1];
    if (physical.MeasurementCount > 0)
    {
      DrawLabel(g, "Balanced", physical.DeviationBar.MiddleTop);
    }

    if (logical.MeasurementCount > 0 && _physical != _logical)
    {
      DrawLabel(g, "Logical Cores", logical.DeviationBar.MiddleTop);
    }
  }

  /// <summary>
  /// Draws a downward arrow ending 3 pixels above point, with the text above the arrow. The shaft
  /// is 30 pixels long unless that would pass the midpoint between point and the top of BarBox;
  /// e.g. with point at y 100 and BarBox.Y at 80, the shaft starts at y 90.
  /// </summary>
  private void DrawLabel(Graphics g, string text, PointF point)
  {
    var p0 = new PointF(point.X,
      Math.Max(point.Y - 30, 0.5f * point.Y + 0.5f * BarBox.Y));
    var p1 = point.Move(0, -3);
    var colour = SystemColors.ControlText.MoveTo(SystemColors.ControlBackground, 0.25f, true);
    using (var pen = new Pen(colour, 2))
    {
      g.DrawLine(pen, p0, p1);
      g.DrawLines(pen, p1.Move(-5, -5), p1, p1.Move(5, -5));
    }

    g.DrawAnchoredText(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), colour, text,
      TextAnchor.LowerMiddle, p0.Move(0, -3));
  }

  /// <summary>
  /// Each field is read once because the measuring task writes them off the UI thread; nothing is
  /// drawn while no run is in progress.
  /// </summary>
  private void DrawProgress(Graphics g)
  {
    var process = CurrentProcess;
    var cycle = CurrentCycle;
    if (string.IsNullOrWhiteSpace(process) || cycle == 0) { return; }
    var font = StandardFonts.Mono(FontSize.Small);
    var colour = SystemColors.ControlText.WithA(0.5f);
    g.DrawAnchoredText(font, colour, $"{process}: {cycle}/{Cycles}",
      TextAnchor.UpperLeft, ChartBox.TopLeft);
  }

  #endregion
}
