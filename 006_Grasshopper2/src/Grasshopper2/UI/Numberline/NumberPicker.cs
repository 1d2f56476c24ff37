using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using System;
using System.Linq;

namespace Grasshopper2.UI.Numberline
{

/// <summary>
/// Interactive number line: `_centre` follows panning continuously, `_value` is the committed value
/// snapped to the tick grid, and `_scale` is value units per pixel.
/// </summary>
public sealed class NumberPicker : IResponsive
{
  public NumberPicker() : this(0) { }
  /// <summary>
  /// The default limits always contain the starting number, so a value beyond ±100000000 is not
  /// clamped on construction.
  /// </summary>
  public NumberPicker(decimal number) : this(new UiNumber(6, number, Math.Min(number, -100000000), Math.Max(number, 100000000))) { }
  public NumberPicker(decimal number, decimal scale) : this(number) => _scale = ClampScale(scale);
  public NumberPicker(UiNumber initial)
  {
    Limits = initial;
    // Initial span runs from the order of magnitude below value-1 to the one above value+1,
    // clipped to the limits, and is spread across the 100-pixel default width to give the starting
    // scale.
    var prev = Math.Max(initial.Lower, (initial.Value - 1).PrevOrderOfMagnitude());
    var next = Math.Min(initial.Upper, (initial.Value + 1).NextOrderOfMagnitude());
    // Values in 0..1 get the span 0..1 instead, so the starting scale there is 1/100 = 0.01 per
    // pixel.
    if (initial.Value >= 0 && initial.Value <= 1)
    {
      prev = Math.Max(initial.Lower, 0);
      next = Math.Min(initial.Upper, 1);
    }
    this._bounds = new RectangleF(0, 0, 100, 20);
    this._centre = initial.Value;
    this._value = initial.Value;
    this._scale = ClampScale((next - prev) / (decimal) _bounds.Width);
    this._lineColour = Colors.Crimson;
    this._backColour = Colors.Transparent;
    this._snapToTicks = true;
    this.ShowBalloon = true;
    this._responsive = new PickerResponsive(this);
  }

  public event EventHandler<NumberPickerEventArgs>? PickerValueChanged;
  public event EventHandler<NumberPickerEventArgs>? PickerDisplayChanged;
  private void OnValueChanged() => PickerValueChanged?.Invoke(this, new NumberPickerEventArgs(this));
  private void OnDisplayChanged() => PickerDisplayChanged?.Invoke(this, new NumberPickerEventArgs(this));

  public UiNumber Limits { get; }

  #region Value / Centre / Scale

  private decimal _value;
  public decimal Value => _value;
  public void SetValue(decimal value)
  {
    // The clamped value becomes both the centre and the value without snapping to ticks, so
    // keyboard steps land exactly on Value ± Quantum.
    value = ClampValue(value);
    _idleTimer?.Stop();
    // Resetting the blend to 0 cancels any running snap-back, so Draw shows the new centre at once
    // rather than easing in from `_snapFrom`.
    _snapBlend = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
    _centre = value;
    // PickerValueChanged fires only on a real change, but PickerDisplayChanged always fires so a
    // redraw happens even when clamped to the same value.
    if (value != _value)
    {
      this._value = value;
      OnValueChanged();
    }
    OnDisplayChanged();
  }

  private decimal _centre;
  public decimal Centre
  {
    get => _centre;
    set
    {
      // Setting the centre cancels any snap-back animation in progress, so dragging takes over
      // from a settling animation straight away.
      _centre = ClampValue(value);
      _snapBlend = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
      UpdateValue();
      OnDisplayChanged();
    }
  }

  private decimal _scale;
  public decimal Scale
  {
    get => _scale;
    set
    {
      this._scale = ClampScale(value);
      UpdateValue();
      OnDisplayChanged();
    }
  }

  // Exponential zoom: every 50 units of dy doubles the scale, independent of the _scale magnitude.
  public static decimal Zoom(decimal scale, float dy)
  {
    // Example: dy = 50 gives 2^1, doubling the scale; dy = -100 gives 2^-2, a quarter. The clip
    // keeps the double within decimal range before the cast.
    double exp = Math.Pow(2.0, dy / 50.0);
    exp = exp.Clip(1e-15, 1e+15);

    return ClampScale(scale * (decimal) exp);
  }

  /// <summary>Current exponent of the snap grid: a tick is shown at every multiple of 10^TickExponent that maps to at least
  /// 8 pixels on the numberline.</summary>
  public int TickExponent => TickExponentFor(_scale);

  /// <summary>The quantum of the picker's snap grid at the current scale (10^TickExponent). Arrow-key step size and what
  /// <see cref="Value"/> jumps to when <see cref="SnapToTicks"/> is on.</summary>
  public decimal Quantum => QuantumFor(_scale);

  /// <summary>Tick exponent for a given scale: the smallest power of 10 at which successive ticks are still >= 8 pixels apart.</summary>
  public static int TickExponentFor(decimal scale)
  {
    // Example: scale 0.01 per pixel needs a quantum of at least 0.08, so the exponent is -1 (0.1).
    // Past 10^20 the exponent stays at 20.
    decimal minimumQuantum = scale * (decimal) TickSpacing;
    for (var exponent = -20; exponent <= 20; exponent++)
    {
      if (PowerOfTen(exponent) >= minimumQuantum) return exponent;
    }
    return 20;
  }

  public static decimal QuantumFor(decimal scale) => PowerOfTen(TickExponentFor(scale));

  // Inverse of TickExponentFor: the scale at which ticks land exactly on the 8-pixel-spaced grid.
  internal static decimal ScaleForExponent(int exponent) => ClampScale(PowerOfTen(exponent) / (decimal) TickSpacing);

  #endregion

  #region Snap

  private bool _snapToTicks;
  public bool SnapToTicks
  {
    get => _snapToTicks;
    set
    {
      if (value == _snapToTicks) return;
      _snapToTicks = value;
      UpdateValue();
      SnapBack();
    }
  }

  // `_value` is the snapped (committed) value, following the rule: the tick closest to the centre, or the centre
  // itself when SnapToTicks is off. Panning moves `_centre` continuously, but `_value` only changes here.
  private void UpdateValue()
  {
    var value = _centre;
    if (_snapToTicks)
    {
      // Rounding can move outside the limits (e.g. upper 0.95 rounds to 1), so the rounded value
      // is clamped again.
      var clampedCentre = ClampValue(RoundToExponent(_centre, TickExponent));
      value = clampedCentre;
    }
    // With snapping on, `_value` changes only when the centre crosses into a different tick, so
    // panning raises PickerValueChanged once per tick, not per pixel.
    if (value == _value) return;
    this._value = value;
    OnValueChanged();
  }

  private decimal ClampValue(decimal value) => value.Clip(Limits.Lower, Limits.Upper);

  private static decimal ClampScale(decimal scale) => scale.Clip(1e-20m, 1e+12m);

  // Exact power of ten by repeated multiplication, avoiding the rounding errors of `System.Math.Pow`.
  private static decimal PowerOfTen(int exponent)
  {
    // Decimal carries at most 28 fractional digits, so the exponent is clipped to ±28 before the
    // loops run.
    exponent = exponent.Clip(-28, 28);
    decimal value = 1;
    for (int i = 0; i < exponent; i++) value *= 10;
    for (int i = 0; i > exponent; i--) value /= 10;
    return value;
  }

  // Rounds `value` to the nearest multiple of 10^exponent without going through Math.Pow. `decimal.Round(decimal, int)`
  // only accepts 0..28, so when exponent <= 0 we round to `-exponent` decimal places instead, which is the same thing in
  // decimal arithmetic; for exponent > 0 (coarse ticks) we do `Round(value / 10^exponent) * 10^exponent`.
  private static decimal RoundToExponent(decimal value, int exponent)
  {
    // Exponent 0 rounds to whole numbers; -3 rounds to three decimal places, i.e. a multiple of
    // 0.001.
    if (exponent <= 0) return decimal.Round(value, Math.Min(28, -exponent), MidpointRounding.AwayFromZero);

    var quantum = PowerOfTen(exponent);
    // Example: exponent 2 with 1250 gives Round(12.5) = 13, so 1300, with midpoints rounding away
    // from zero.
    return decimal.Round(value / quantum, MidpointRounding.AwayFromZero) * quantum;
  }

  // Fraction (0..1) of the way through the snap-back animation: 0 = `_snapFrom`, 1 = `_centre`.
  private Animated<float> _snapBlend = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
  private UITimer? _idleTimer;
  private decimal _snapFrom;

  // Snap the centre onto the current tick grid now, without waiting to release the mouse.
  // Animates the centre towards `_value` rather than jumping, so the scene visibly settles onto the tick.
  public void SnapBack()
  {
    _idleTimer?.Stop();
    // Nothing to animate when the centre already sits on the committed value.
    if (_centre == _value) return;

    _snapFrom = _centre;
    _centre = _value;
    // Starting the blend at 1 and then aiming it at 0 makes Draw ease from `_snapFrom` back to
    // `_centre`, because `_centre` has already jumped to `_value`.
    _snapBlend = Animators.Finished(1f, Duration.Fast, Motion.EaseInOut);
    _snapBlend += 0;
    OnDisplayChanged();
  }

  // Snap the centre into place after a short delay with no further change - used after a wheel/drag so the UI
  // settles onto the tick grid without waiting on a mouse release (which can never arrive for wheel input).
  public void SnapBackWhenIdle()
  {
    // Without snapping the centre is already the value, so no settle is scheduled.
    if (!_snapToTicks) return;
    if (_idleTimer == null)
    {
      _idleTimer = new UITimer { Interval = 0.25 };
      // The timer fires only once per idle period; the handler stops it before snapping back.
      _idleTimer.Elapsed += (sender, e) => { _idleTimer.Stop(); SnapBack(); };
    }
    // Restarting on each call pushes the snap back until 0.25 s pass with no further call.
    _idleTimer.Stop();
    _idleTimer.Start();
  }

  #endregion

  #region Display

  private Color _lineColour;
  public Color LineColour
  {
    get => _lineColour;
    set
    {
      _lineColour = value;
      OnDisplayChanged();
    }
  }

  private Color _backColour;
  public Color BackColour
  {
    get => _backColour;
    set
    {
      this._backColour = value;
      OnDisplayChanged();
    }
  }

  public bool ShowBalloon { get; set; }

  private RectangleF _bounds;
  public RectangleF Bounds
  {
    get => _bounds;
    set
    {
      // Equal bounds return early so that resizing to the same rectangle raises no display event.
      if (_bounds.Equals(value)) return;
      _bounds = value;
      UpdateValue();
      OnDisplayChanged();
    }
  }

  private const float TickSpacing = 8f;
  private const float FinestTickLength = 3f;
  private const float CoarseTickLength = 6f;

  // Each tick class has its own length animation, lazily initialised at its target length the first time that
  // class is queried, and eased towards a new target whenever the finest tick class changes.
  private readonly System.Collections.Generic.Dictionary<int, Animated<float>> _tickLengths = new System.Collections.Generic.Dictionary<int, Animated<float>>();

  private float TickLength(int tickClass, int finest, Context context)
  {
    var target = CoarseTickLength;
    // Classes finer than the finest visible one shrink to zero length, the finest is short, and
    // every coarser class is long.
    if (tickClass < finest) target = 0;
    if (tickClass == finest) target = FinestTickLength;

    if (!_tickLengths.TryGetValue(tickClass, out var length))
    {
      length = Animators.Finished(target, Duration.Normal, Motion.EaseInOut);
      _tickLengths[tickClass] = length;
    }
    else if (!length.Value1.Equals(target))
    {
      length += target;
      _tickLengths[tickClass] = length;
    }
    return context.Animate(length);
  }

  // Same shape as the tick lengths above: label opacities are animated per `(exponent, halfway)` key, fading in when
  // the labels fit and out when they don't.
  private readonly System.Collections.Generic.Dictionary<(int exponent, bool halfway), Animated<float>> _labelOpacities = new System.Collections.Generic.Dictionary<(int exponent, bool halfway), Animated<float>>();

  private float LabelOpacity(int exponent, bool halfway, bool fits, Context context)
  {
    var target = fits ? 1f : 0;
    var key = (exponent, halfway);
    if (!_labelOpacities.TryGetValue(key, out var opacity))
    {
      opacity = Animators.Finished(target, Duration.Normal, Motion.EaseInOut);
      _labelOpacities[key] = opacity;
    }
    else if (!opacity.Value1.Equals(target))
    {
      opacity += target;
      _labelOpacities[key] = opacity;
    }
    return context.Animate(opacity);
  }

  // Drop lazily created animations whose tick class or exponent has moved well away from the finest one.
  private void PruneAnimations(int finest)
  {
    var tickClassesToRemove = new System.Collections.Generic.List<int>();
    foreach (var tickClass in _tickLengths.Keys)
    {
      // Tick classes more than 4 away, or label exponents more than 8 away, are discarded; if they
      // come back into view they are recreated at their target length with no fade.
      if (Math.Abs(tickClass - finest) > 4) tickClassesToRemove.Add(tickClass);
    }
    foreach (var tickClass in tickClassesToRemove) _tickLengths.Remove(tickClass);

    var labelKeysToRemove = new System.Collections.Generic.List<(int exponent, bool halfway)>();
    foreach (var key in _labelOpacities.Keys)
    {
      if (Math.Abs(key.exponent - finest) > 8) labelKeysToRemove.Add(key);
    }
    foreach (var key in labelKeysToRemove) _labelOpacities.Remove(key);
  }

  private LineF Axis => new LineF(_bounds.BottomLeft, _bounds.BottomRight);

  /// <summary>Controls whether the balloon floating at the centre will display</summary>
  private void ShowBalloonNow(bool show)
  {
    // Adding 1 or 0 sets the balloon scale target, so it grows in or shrinks away over the Fast
    // duration.
    _balloon += show ? 1 : 0;
    OnDisplayChanged();
  }

  private Animated<float> _balloon = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);

  #endregion

  #region Flex

  private readonly PickerResponsive _responsive;
  public Responses Responder => _responsive;

  private sealed class PickerResponsive : Responses
  {
    public PickerResponsive(NumberPicker owner) : base(CoordinateSystem.Content) { Owner = owner; }
    private readonly NumberPicker Owner;
    private Mode _mode = Mode.None;
    private bool _hover;
    private PointF DownPoint; private decimal DownCentre; private decimal DownScale;
    private enum Mode { None, Pan, Zoom }

    public override void MouseOver(ResponseMouseArgs e) { _hover = true; Owner.ShowBalloonNow(true); }
    /// <summary>
    /// While a drag is in progress the balloon stays visible even after the pointer leaves; MouseUp
    /// hides it later if the pointer is no longer over the picker.
    /// </summary>
    public override void MouseLeave() { _hover = false; if (_mode == Mode.None) { Owner.ShowBalloonNow(false); } }
    public override Response MouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary && e.Buttons != MouseButtons.Alternate) return Response.Ignored;
      // The centre and scale at mouse-down are stored so drag offsets apply to them rather than
      // accumulating, and so Esc can restore them.
      DownPoint = e.ContentLocation; DownCentre = Owner.Centre; DownScale = Owner.Scale;
      // Zoom needs Control alone; any other combination of modifiers pans.
      _mode = Keyboard.Modifiers == Keys.Control ? Mode.Zoom : Mode.Pan;
      Owner.ShowBalloonNow(true);
      return Response.Capture;
    }
    public override Response MouseDrag(ResponseMouseArgs e)
    {
      switch (_mode)
      {
        case Mode.Pan:
          var dx = e.ContentLocation.X - DownPoint.X;
          // Dragging right moves the centre down: every pixel of dx shifts it by the scale
          // captured at mouse-down.
          Owner.Centre = DownCentre - (decimal) dx * DownScale;
          return Response.Handled;
        case Mode.Zoom:
          var dy = e.ContentLocation.Y - DownPoint.Y;
          Owner.Scale = Zoom(DownScale, dy);
          return Response.Handled;
        default: return Response.Ignored;
      }
    }

    public override Response MouseUp(ResponseMouseArgs e)
    {
      if (_mode == Mode.None) return Response.Ignored;
      _mode = Mode.None;
      Owner.SnapBack();
      Owner.ShowBalloonNow(_hover);
      return Response.Release;
    }

    // Esc cancels an in-progress mouse zoom/pan drag and restores the scale and centre from when the mouse went down.
    public override Response KeyDown(KeyEventArgs e)
    {
      if (e.Key == Keys.Escape && _mode != Mode.None)
      {
        _mode = Mode.None;
        Owner.Scale = DownScale;
        Owner.Centre = DownCentre;
        Owner.ShowBalloonNow(_hover);
        return Response.Release;
      }
      // Arrow keys are ignored during a drag so they can't fight the mouse-driven centre.
      if (_mode != Mode.None) return Response.Ignored;
      int direction;
      switch (e.Key)
      {
        case Keys.Minus:
        case Keys.Down:
        case Keys.Left:
          direction = -1;
          break;
        case Keys.Up:
        case Keys.Right:
        case Keys.Plus:
          direction = 1;
          break;
        default: return Response.Ignored;
      }
      // Each step moves by one quantum of the current grid, so the step size follows the zoom
      // level.
      Owner.SetValue(Owner.Value + direction * Owner.Quantum);
      return Response.Handled;
    }
  }
  #endregion

  public void Draw(Context context)
  {
    var graphics = context.Graphics;
    if (_backColour.A > 0f) graphics.FillRectangle(_backColour, _bounds);

    var blend = context.Animate(_snapBlend);
    // Draws the interpolated centre so the line slides during a snap-back, while `_centre` already
    // holds the final position.
    var drawnCentre = _centre + (_snapFrom - _centre) * (decimal) blend;

    /// distance between balloon and the furthest point on the line
    var plus_minus = (_scale * (decimal) _bounds.Width) / 2;
    var axis = Axis;

    var properties = Properties.Default.WithSpacing(8);
    properties = properties.WithTickShape(TickShape.Above).WithLabelPlace(LabelPlace.Above).WithTickProperties(new TickProperties(3, properties.ShortTicks.Thickness, properties.ShortTicks.Colour), new TickProperties(6, properties.LongTicks.Thickness, properties.LongTicks.Colour));

    var finest = TickExponent;

    // Resolve the tick-length animations around the finest tick class up front, then drop the stale ones.
    TickLength(finest - 1, finest, context);
    TickLength(finest, finest, context);
    TickLength(finest + 1, finest, context);
    PruneAnimations(finest);

    var layout = TickLayout.Create(axis, drawnCentre - plus_minus, drawnCentre + plus_minus, properties, finest, tickClass => TickLength(tickClass, finest, context), (exponent, halfway, fits) => LabelOpacity(exponent, halfway, fits, context));
    // Ticks are clipped only when a limit exists, so they don't extend past the valid range.
    if (Limits.HasLowerLimit || Limits.HasUpperLimit) layout = layout.Clip(Limits.Lower, Limits.Upper);
    layout.Draw(graphics);

    // The centre marker, drawn over the ticks at the axis midpoint.
    var centreX = _bounds.MiddleX;
    var centreMarkerLine = new LineF(new PointF(centreX, _bounds.Top + 0.5f), new PointF(centreX, _bounds.Bottom - 0.5f));
    // A dark under-stroke half a pixel wider on each side: keeps the centre marker legible over a pale theme where
    // `LineColour` would otherwise read as a faint line among fainter ticks.
    using (var under = new Pen(new Color(0, 0, 0, 0.1f), 1.5f)) graphics.DrawLine(under, centreMarkerLine);
    using (var stroke = new Pen(_lineColour, 0.5f)) graphics.DrawLine(stroke, centreMarkerLine);
  }

  public void DrawBalloon(Context context, Color fill)
  {
    if (!ShowBalloon) return;
    if (context.Control == null) return;

    var scale = context.Animate(_balloon);
    // A balloon that is almost fully scaled out is skipped instead of being drawn at near-zero
    // size.
    if (scale < 0.001) return;
    var graphics = context.Graphics;
    using (graphics.SaveTransformState())
    {
      graphics.TranslateTransform(_bounds.MiddleX, _bounds.Top + 2);
      // ZoomInverse keeps the balloon at a fixed screen size whatever the canvas zoom is.
      graphics.ScaleTransform(context.ZoomInverse * scale);
      graphics.DrawSolidBalloon(BalloonText(), fill, fill.Contrast(0.8f));
    }
  }

  private string BalloonText() => FormatValue(_value);

  /// <summary>
  /// Formats <paramref name="value"/> with exactly as many decimal places as the picker's current tick grid distinguishes
  /// (its <see cref="TickExponent"/>): none once integer ticks show, three at 0.001, etc.
  /// </summary>
  public string FormatValue(decimal value)
  {
    if (!_snapToTicks) return value.ToString("F8");   // no grid to speak of, so a fixed eight decimal places
    return FormatValue(value, TickExponent);
  }

  /// <summary>
  /// Formats <paramref name="value"/> with exactly as many decimal places as tick exponent <paramref name="exponent"/>
  /// distinguishes (negative for sub-integer ticks): none once <paramref name="exponent"/> is <c>0</c> or above showing
  /// integer ticks, three at 0.001, etc.
  /// </summary>
  public static string FormatValue(decimal value, int exponent) => exponent >= 0 ? value.ToString("0") : value.ToString("F" + (-exponent));
}
}
