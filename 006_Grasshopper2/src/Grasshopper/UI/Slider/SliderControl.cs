/*
 * Hosts one Slider inside a FlexControl and passes mouse moves, redraws and value changes between
 * them. Assigning Slider unhooks the previous slider's registration and events, hooks the new one
 * and raises SliderValueChanged for it. Drawing shows a disabled motif, a "None" label when no
 * slider is set, or hands the drawing to the slider. ShowForm puts a new slider in a topmost
 * transient window and reports each change to a callback, restoring the initial value on Escape.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Slider
{
  public sealed class SliderControl : FlexControl
  {
    private Slider _slider;

    public SliderControl()
      : this(new UiNumber(2, 0, 0, 1))
    {
    }

    /// <summary>
    /// The chained constructor runs first and assigns _slider, so these colours apply to the new
    /// slider; a slider passed in directly keeps its own colours.
    /// </summary>
    public SliderControl(UiNumber number)
      : this(new Slider(number))
    {
      _slider.BackColour = SystemColors.Control;
      _slider.GripColour = SystemColors.ControlText;
    }

    public SliderControl(Slider slider)
    {
      base.BackgroundColor = SystemColors.Control;
      Slider = slider ?? throw new ArgumentNullException(nameof(slider));
      // Panning, zooming, window selection, the content boundary and scrollbars are all switched
      // off.
      AllowPan = AllowZoom = AutoWindowSelect = DrawContentBoundary = DrawScrollbars = false;
      IntegerOrigin = true;
      Draw += OnDraw;
      MouseMove += OnMouseMove;
      MouseDown += OnMouseDown;
      EnabledChanged += delegate
      {
        Invalidate();
      };
      SizeChanged += delegate
      {
        // The slider only takes new bounds when the adjusted area is wider and taller than 1, so a
        // collapsed control keeps the slider's last bounds.
        var bounds = InnerBounds.AdjustSides(0.0f, 0.0f, -1.0f, -1.0f);
        if (bounds.Width > 1.0 && bounds.Height > 1.0)
        {
          Slider.Bounds = bounds;
        }
      };
    }

    protected override void OnShown(EventArgs e)
    {
      // Fixes the height to 21 before the base handling of the shown event runs.
      Height = 21;
      base.OnShown(e);
    }

    public event EventHandler<SliderEventArgs> SliderValueChanged;

    public Slider Slider
    {
      get { return _slider; }
      set
      {
        // Assigning the same slider does nothing, so no event is raised twice.
        if (_slider == value)
          return;
        if (_slider != null)
        {
          UnregisterIResponsive(_slider);
          _slider.SliderValueChanged -= OnSliderValueChanged;
          _slider.SliderDisplayChanged -= OnSliderDisplayChanged;
        }
        _slider = value;
        if (_slider != null)
        {
          RegisterIResponsive(_slider, CoordinateSystem.Control);
          _slider.SliderValueChanged += OnSliderValueChanged;
          _slider.SliderDisplayChanged += OnSliderDisplayChanged;
        }
        // The SliderEventArgs constructor throws on null, so no value change is raised when the
        // slider is detached.
        if (_slider != null)
        {
          var args = new SliderEventArgs(_slider);
          SliderValueChanged?.Invoke(this, args);
        }
        Invalidate();
      }
    }

    public UiNumber Limits
    {
      get { return _slider?.Limits; }
    }

    public Plurality<decimal> Values
    {
      get { return _slider?.Values; }
    }

    /// <summary>
    /// Returns false only when no slider is attached; otherwise the value goes to the slider's
    /// values, whose change events reach this control through OnSliderValueChanged.
    /// </summary>
    public bool TrySetValue(decimal value)
    {
      var sld = _slider;
      if (sld == null)
      {
        return false;
      }
      sld.Values.Assign(value);
      return true;
    }

    private void OnSliderValueChanged(object sender, SliderEventArgs e)
    {
      SliderValueChanged?.Invoke(this, e);
      Invalidate();
    }

    private void OnSliderDisplayChanged(object sender, SliderEventArgs e)
    {
      Invalidate();
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      // A right click with more than one value opens a menu listing every value, each formatted by
      // the slider's limits and each reported as enabled.
      if (e.Buttons == MouseButtons.Alternate)
      {
        var sld = _slider;
        if (sld != null && sld.Values.State == PluralityState.Plural)
        {
          var cm = new ContextMenu();
          sld.Values.AppendToMenu(cm.Items,
            (value) => { return true; },
            (value) => { return sld.Limits.FormatValue(value); });
          ContextMenu = cm;
          e.Handled = true;
        }
      }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      var sld = _slider;
      if (sld == null)
      {
        return;
      }
      sld.RespondToMouseMove(e);
      // With several values, a check runs one second later to reset grip states if the pointer has
      // left.
      if (sld.Values.State == PluralityState.Plural)
      {
        this.DelayedInvoke(TimeSpan.FromMilliseconds(1000), MouseMoveTimerCallback);
      }
    }

    private void MouseMoveTimerCallback()
    {
      // When the pointer is still inside the inner bounds, grip states are left alone.
      var location = PointFromScreen(Mouse.Position);
      if (InnerBounds.Contains(location, 0f))
      {
        return;
      }
      var sld = _slider;
      if (sld == null)
      {
        return;
      }
      bool changed = sld.Layout.RevertToDefaultAmbiguity();
      if (changed)
      {
        Invalidate();
      }
    }

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      // Disabled state is special.
      if (!Enabled)
      {
        e.Graphics.Control.DrawDisabledMotif(this);
        return;
      }

      e.Graphics.Content.Clear(BackgroundColor);
      var slider = _slider;
      if (slider == null)
      {
        var at = new PointF(Width * 0.5f, Height * 0.5f);
        var con = Fonts.Cursive(10f, FontStyle.None, FontDecoration.None);
        var col = BackgroundColor.Contrast(0.5f);
        e.Graphics.Content.DrawCenteredText(at, con, col, "None");
      }
      else
      {
        var bounds = InnerBounds;
        // An inner area narrower or shorter than 1 stays blank after clearing.
        if (bounds.Width < 1.0f || bounds.Height < 1.0f)
        {
          return;
        }
        var cont = Context.CreateFromControl(e.Graphics);
        slider.Draw(cont);
      }
    }

    /// <summary>
    /// A null format becomes "{0}" and a null title becomes "Number"; the callback receives the
    /// average of the slider's values on every change.
    /// </summary>
    public static void ShowForm(string title, UiNumber initial, GripShape gripShape, Color gripColour, string gripFormat,
      NonLinearTicks nonLinearity = null, RectangleF? source = null, Action<decimal> changed = null)
    {
      var slider = new Slider(initial, nonLinearity) {GripDisplay = gripShape, GripColour = gripColour};
      slider.Format = gripFormat ?? "{0}";
      var ctrl = new SliderControl(slider) {Padding = 4};
      var form = new TransientForm(ctrl, title ?? "Number", new Size(300, 30)) {Topmost = true, SourceBox = source};
      slider.SliderValueChanged += delegate (object sender, SliderEventArgs args) { changed?.Invoke(args.Slider.Values.Average); };
      ctrl.KeyDown += (_, keys) =>
      {
        switch (keys.Key)
        {
          // Enter closes and keeps the current value; Escape first sends the initial value to the
          // callback, then closes.
          case Keys.Enter:
            form.Close();
            break;
          case Keys.Escape:
            changed?.Invoke(initial.Value);
            form.Close();
            break;
        }
      };
      form.Show();
    }
  }

  public sealed class SliderEventArgs : EventArgs
  {
    public SliderEventArgs(Slider slider)
    {
      Slider = slider ?? throw new ArgumentNullException(nameof(slider));
    }

    public Slider Slider { get; }
  }
}
