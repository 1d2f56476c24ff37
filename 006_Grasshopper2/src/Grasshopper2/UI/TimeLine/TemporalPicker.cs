using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TimeLine;

/// <summary>
/// An environment in which to select a single date-time.
/// </summary>
public class TemporalPicker {
  private DateTime _date;
  private RectangleF _frame = RectangleF.Empty;

  /// <summary>
  /// These three fields are captured in StartDrag so ContinueDrag can work from the press point
  /// instead of summing small moves.
  /// </summary>
  private PointF _mouseDown;
  private DateTime _dateDown;
  private TemporalStrip _stripDown;

  /// <summary>
  /// Represents a date-time picker with selected strip bars.
  /// </summary>
  /// <remarks>
  /// The initial date-time will be Now.
  /// </remarks>
  public TemporalPicker(params TemporalGranularity[] granularities)
  : this(DateTime.MinValue, DateTime.MaxValue, granularities) {
  }

  /// <summary>
  /// Represents a date-time picker with a lower and upper limit and selected strip bars.
  /// </summary>
  /// <remarks>
  /// The initial date-time will be Now.
  /// </remarks>
  /// <exception cref="ArgumentException">
  /// Thrown if <paramref name="lowerLimit"/> is not strictly less than
  /// <paramref name="upperLimit"/>.
  /// </exception>
  public TemporalPicker(
    DateTime lowerLimit,
    DateTime upperLimit,
    params TemporalGranularity[] granularities) {
    if (lowerLimit >= upperLimit) {
      throw new ArgumentException("Lower limit must be strictly earlier than the upper limit.");
    }

    LowerLimit = lowerLimit;
    UpperLimit = upperLimit;
    // The start date is clamped to the limits, so Now is replaced by the nearest limit when it
    // falls outside them.
    _date = new DateTime(DateTime.Now.Ticks.Clip(LowerLimit.Ticks, UpperLimit.Ticks));

    Font normalFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
    Font regularFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
    Font timeFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
    // Each granularity fills one property; a repeated entry just replaces its strip, and an
    // unlisted one leaves the property null.
    foreach (var gran in granularities) {
      switch (gran) {
        case TemporalGranularity.Year:
          Year = new YearStrip { Font = normalFont };
          break;

        case TemporalGranularity.Month:
          Month = new MonthStrip { Font = regularFont };
          break;

        case TemporalGranularity.Day:
          Day = new DayStrip { Font = regularFont };
          break;

        case TemporalGranularity.Hour:
          Hour = new HourStrip { Font = timeFont };
          break;

        case TemporalGranularity.Minute:
          Minute = new MinuteStrip { Font = timeFont };
          break;

        case TemporalGranularity.Second:
          Second = new SecondStrip { Font = timeFont };
          break;
      }
    }
  }

  /// <summary>
  /// The lower limit of dates to pick.
  /// </summary>
  public DateTime LowerLimit { get; }

  /// <summary>
  /// The upper limit of dates to pick.
  /// </summary>
  public DateTime UpperLimit { get; }

  /// <summary>
  /// The selected <see cref="DateTime"/>.
  /// </summary>
  public DateTime Date {
    get => _date;
    set {
      // Every assignment is clamped first, so Date always stays within LowerLimit and UpperLimit
      // and the event never reports a value outside them.
      value = new DateTime(value.Ticks.Clip(LowerLimit.Ticks, UpperLimit.Ticks));
      // DateChanged is raised only on a real change, so setting the same value, or one clamped to
      // the current value, is silent.
      if (value != _date) {
        var old = _date;
        _date = value;
        DateChanged?.Invoke(this, new(this, old, value));
      }
    }
  }

  /// <summary>
  /// Raised when the date has been changed.
  /// </summary>
  public event EventHandler<BeforeAfterEventArgs<TemporalPicker, DateTime>> DateChanged;

  /// <summary>
  /// Gets the <see cref="YearStrip"/> (if enabled; null otherwise).
  /// </summary>
  public YearStrip Year { get; }

  /// <summary>
  /// Gets the <see cref="MonthStrip"/> (if enabled; null otherwise).
  /// </summary>
  public MonthStrip Month { get; }

  /// <summary>
  /// Gets the <see cref="DayStrip"/> (if enabled; null otherwise).
  /// </summary>
  public DayStrip Day { get; }

  /// <summary>
  /// Gets the <see cref="HourStrip"/> (if enabled; null otherwise).
  /// </summary>
  public HourStrip Hour { get; }

  /// <summary>
  /// Gets the <see cref="MinuteStrip"/> (if enabled; null otherwise).
  /// </summary>
  public MinuteStrip Minute { get; }

  /// <summary>
  /// Gets the <see cref="SecondStrip"/> (if enabled; null otherwise).
  /// </summary>
  public SecondStrip Second { get; }

  /// <summary>
  /// Gets the ideal height of this picker, if switching strips to their ideal height.
  /// </summary>
  public int IdealHeight {
    get {
      // Each enabled strip counts 20 pixels; three strips give an ideal height of 60.
      var stripsH = 20;
      var ideal = 0;
      if (Year != null) {
        ideal += stripsH;
      }

      if (Month != null) {
        ideal += stripsH;
      }

      if (Day != null) {
        ideal += stripsH;
      }

      if (Hour != null) {
        ideal += stripsH;
      }

      if (Minute != null) {
        ideal += stripsH;
      }

      if (Second != null) {
        ideal += stripsH;
      }

      return ideal;
    }
  }

  /// <summary>
  /// The area in which this control will lay out its strips and draw.
  /// </summary>
  public RectangleF Frame {
    get => _frame;
    set {
      _frame = value;
      PerformLayout();
    }
  }

  private void PerformLayout() {
    var frame = Frame;
    // Layout waits until a non-empty frame is set, so strips keep their old Bounds until then.
    if (frame.IsEmpty) {
      return;
    }

    var count = 0;
    if (Year != null) {
      count++;
    }

    if (Month != null) {
      count++;
    }

    if (Day != null) {
      count++;
    }

    if (Hour != null) {
      count++;
    }

    if (Minute != null) {
      count++;
    }

    if (Second != null) {
      count++;
    }

    // With no strips count is zero and this float division gives infinity; StackStrip then places
    // nothing, since every strip is null.
    var stripH = frame.Height / count;

    var stripY = frame.Y;
    // Strips are stacked in fixed order Year to Second whatever the constructor order was, each
    // taking an equal share of the height.
    void StackStrip(TemporalStrip strip) {
      if (strip != null) {
        var stripBounds = new RectangleF(frame.X, stripY, frame.Width, stripH);
        strip.Bounds = stripBounds;
        stripY = stripBounds.Bottom;
      }
    }
    StackStrip(Year);
    StackStrip(Month);
    StackStrip(Day);
    StackStrip(Hour);
    StackStrip(Minute);
    StackStrip(Second);
  }

  /// <summary>
  /// Begin a potential panning operation.
  /// </summary>
  public bool StartDrag(PointF mouse) {
    // The date and mouse point are recorded even on a miss, but ContinueDrag ignores them while
    // _stripDown is null.
    _dateDown = Date;
    _mouseDown = mouse;
    _stripDown = null;
    if (Year != null) {
      if (Year.Bounds.Contains(mouse)) {
        _stripDown = Year;
        return true;
      }
    }

    if (Month != null) {
      if (Month.Bounds.Contains(mouse)) {
        _stripDown = Month;
        return true;
      }
    }

    if (Day != null) {
      if (Day.Bounds.Contains(mouse)) {
        _stripDown = Day;
        return true;
      }
    }

    if (Hour != null) {
      if (Hour.Bounds.Contains(mouse)) {
        _stripDown = Hour;
        return true;
      }
    }

    if (Minute != null) {
      if (Minute.Bounds.Contains(mouse)) {
        _stripDown = Minute;
        return true;
      }
    }

    if (Second != null) {
      if (Second.Bounds.Contains(mouse)) {
        _stripDown = Second;
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Continue a potential panning operation.
  /// Return false if no panning operation is happening.
  /// </summary>
  public bool ContinueDrag(PointF mouse, bool smooth) {
    if (_stripDown != null) {
      var deltaX = _mouseDown.X - mouse.X;
      // Dragging right moves to an earlier date: the offset is press X minus current X, times the
      // strip's ticks per pixel. With 1,000,000 ticks per pixel, a 30 pixel drag right moves
      // 30,000,000 ticks back.
      long deltaT = (long)(deltaX * _stripDown.TimePerPixel.Ticks);
      // Going through the Date setter clamps the result to the limits and raises DateChanged.
      Date = _dateDown + new TimeSpan(deltaT);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Respond to a key event provided the strips are panning.
  /// Return false if no panning operation is happening.
  /// </summary>
  public bool KeyDuringDrag(KeyEventArgs e) {
    return false;
  }

  /// <summary>
  /// End a potential panning operation.
  /// </summary>
  public bool EndDrag() {
    if (_stripDown != null) {
      _stripDown = null;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Draw the picker's strips and marker.
  /// </summary>
  /// <remarks>
  /// You don't have to call this; if the picker is inside a time shader
  /// then <see cref="TemporalShader.Draw(Context, Rectangle, PaintEventType)"/> will call this.
  /// </remarks>
  public void Draw(Context context, Color text) {
    if (Year != null) {
      DrawStrip(context, Year, text);
    }
    if (Month != null) {
      DrawStrip(context, Month, text);
    }
    if (Day != null) {
      DrawStrip(context, Day, text);
    }
    if (Hour != null) {
      DrawStrip(context, Hour, text);
    }
    if (Minute != null) {
      DrawStrip(context, Minute, text);
    }
    if (Second != null) {
      DrawStrip(context, Second, text);
    }

    // The marker is drawn last so it sits on top of every strip and callout.
    DrawMarker(context, OpenColor.Red9);
  }

  private void DrawStrip(Context context, TemporalStrip strip, Color text) {
    const int sep = 2;
    var stripY = strip.Bounds.MiddleY;

    // The arrays start at 32 entries and double as needed, so any number of visible items fits.
    float[] lefts = new float[32];
    float[] rights = new float[32];
    int visible = 0;
    foreach (var label in strip.GetVisibleItems(Date)) {
      var labelSize = strip.Font.MeasureString(label.Label);
      var labelX = 0.5f * label.X0 + 0.5f * label.X1 - labelSize.Width / 2;
      var labelY = stripY - labelSize.Height / 2;

      // The item spanning the frame's middle x, where the marker line is, gets the highlighted
      // callout behind its label.
      if (label.X0 <= Frame.MiddleX && label.X1 > Frame.MiddleX) {
        // Draw a special callout gamut.
        float fudge = -2;
        var area = RectangleF
          .FromSides(label.X0, strip.Bounds.Top, label.X1, strip.Bounds.Bottom)
          .AdjustSides(0, fudge);
        using var path = area.ToRoundedRectangle(2);
        context.Graphics.FillPath(OpenColor.Blue3, path);
        context.Graphics.DrawPath(OpenColor.Blue8, path);
      }

      if (visible >= lefts.Length) {
        Array.Resize(ref lefts, lefts.Length * 2);
        Array.Resize(ref rights, rights.Length * 2);
      }

      lefts[visible] = labelX;
      rights[visible] = labelX + labelSize.Width;
      visible++;

      context.Graphics.DrawText(strip.Font, text, labelX, labelY, label.Label);
    }

    // GetVisibleItems yields backwards items first and then forwards ones, so labels are sorted by
    // left edge before drawing the joining lines between neighbours.
    Array.Sort(lefts, rights, 0, visible);
    for (int i = 0; i < visible - 1; i++) {
      context.Graphics.DrawLine(
        text.WithA(0.2f), rights[i] + sep, stripY, lefts[i + 1] - sep, stripY);
    }
  }

  private void DrawMarker(Context context, Color colour) {
    {
      // Rounding to a whole pixel and offsetting by half a pixel lines up the soft shadow lines
      // with pixel centres.
      int x = (int)Math.Round(Frame.MiddleX);
      float y0 = Frame.Top;
      float y1 = Frame.Bottom;
      context.Graphics.DrawLine(Color.FromArgb(0, 0, 0, 20), 3, new LineF(x + 0.5f, y0, x + 0.5f, y1));
      context.Graphics.DrawLine(Color.FromArgb(0, 0, 0, 40), 1, new LineF(x + 0.5f, y0, x + 0.5f, y1));
      context.Graphics.DrawLine(colour, 0.7f, new LineF(x, y0, x, y1));
    }
  }
}
