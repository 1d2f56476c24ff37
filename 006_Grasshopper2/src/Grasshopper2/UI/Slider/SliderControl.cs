/*
 * Hosts one Slider inside a FlexControl with panning, zooming, scrollbars and window selection
 * turned off, passes mouse input to the slider's responder, draws through the slider, and
 * re-raises the slider's value events as its own. The Slider setter manages subscriptions: it
 * unhooks the old slider's handlers and responder registration before hooking up the new one, so
 * only the current slider reaches listeners. ShowForm puts a new slider inside a floating
 * transient form for quick number entry.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using System;

namespace Grasshopper2.UI.Slider
{
  public sealed class SliderControl : FlexControl
  {
    private Slider _slider;

    public SliderControl() : this(new UiNumber(2, 0, 0, 1)) { }

    /// <summary>
    /// The back and grip colours are set only when the slider is built here from a UiNumber; a
    /// slider passed in directly keeps its own colours.
    /// </summary>
    public SliderControl(UiNumber number) : this(new Slider(number))
    {
      _slider.BackColour = OsColours.WindowBackground;
      _slider.GripColour = OpenColor.Red8;
    }

    public SliderControl(Slider slider)
    {
      BackgroundColor = SystemColors.Control;
      // Assigning through the property rather than the field runs the subscription logic of the
      // setter.
      Slider = slider ?? throw new ArgumentNullException(nameof(slider));

      AllowPan = false;
      AllowZoom = false;
      AutoWindowSelect = false;
      DrawScrollbars = false;
      DrawContentBoundary = false;
      IntegerOrigin = true;

      Draw += OnDraw;
      MouseMove += OnMouseMove;
      MouseDown += OnMouseDown;
      EnabledChanged += (_, _) => Invalidate();
      SizeChanged += (_, _) =>
      {
        // The slider's bounds follow the inner bounds less one pixel on the right and bottom;
        // results of 1 pixel or less are ignored, so the slider keeps its previous bounds.
        var bounds = InnerBounds.AdjustSides(0, 0, -1, -1);
        if (bounds.Width > 1 && bounds.Height > 1)
          Slider.Bounds = bounds;
      };
    }

    protected override void OnShown(EventArgs e)
    {
      // The height is reset to 21 every time the control is shown.
      Height = 21;
      base.OnShown(e);
    }

    public event EventHandler<SliderEventArgs> SliderValueChanged;

    public Slider Slider
    {
      get => _slider;
      set
      {
        // Reassigning the same instance does nothing, so it raises no value event and triggers no
        // redraw.
        if (ReferenceEquals(_slider, value)) return;

        if (_slider is not null)
        {
          UnregisterIResponsive(_slider);
          _slider.SliderValueChanged -= OnSliderValueChanged;
          _slider.SliderDisplayChanged -= OnSliderDisplayChanged;
        }

        _slider = value;

        if (_slider is not null)
        {
          RegisterIResponsive(_slider);
          _slider.SliderValueChanged += OnSliderValueChanged;
          _slider.SliderDisplayChanged += OnSliderDisplayChanged;
        }

        // Raised on every swap to a slider so listeners pick up the new slider's values;
        // SliderEventArgs throws on null, so no value change is raised when the slider is detached.
        if (_slider is not null)
        {
          SliderEventArgs arg = new(_slider);
          SliderValueChanged?.Invoke(this, arg);
        }
        Invalidate();
      }
    }

    public UiNumber Limits => _slider?.Limits;

    public Plurality<decimal> Values => _slider?.Values;

    /// <summary>
    /// Returns false only when there is no slider; otherwise the value is handed to Values.Assign.
    /// </summary>
    public bool TrySetValue(decimal value)
    {
      var slider = _slider;
      if (slider is null)
        return false;

      slider.Values.Assign(value);
      return true;
    }

    private void OnSliderValueChanged(object sender, SliderEventArgs e)
    {
      SliderValueChanged?.Invoke(this, e);
      Invalidate();
    }

    private void OnSliderDisplayChanged(object sender, SliderEventArgs e) => Invalidate();

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      // A right click opens a menu of the values, formatted by the slider limits, only when the
      // slider holds several values; with a single value the event is left unhandled.
      if (e.Buttons is MouseButtons.Alternate)
      {
        var slider = _slider;
        if (slider is not null)
        {
          var multi = slider.Values.State is PluralityState.Plural;
          if (multi)
          {
            var menu = new ContextMenu();
            slider.Values.AppendToMenu(
              menu.Items,
              _ => true,
              arg => slider.Limits.FormatValue(arg),
              null,
              null);
            ContextMenu = menu;
            e.Handled = true;
          }
        }
      }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      var slider = _slider;
      if (slider is null)
        return;

      var args = new ResponseMouseArgs(e, this);
      // Any held button counts as a drag; moves with no button held count as hover.
      if (e.Buttons is not MouseButtons.None)
        slider.Responder.MouseDrag(args);
      else
        slider.Responder.MouseOver(args);
    }

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      // A disabled control draws only its disabled motif; EnabledChanged invalidates so the look
      // switches at once.
      if (!Enabled)
      {
        e.Graphics.Control.DrawDisabledMotif(this);
        return;
      }

      e.Graphics.Content.Clear(OsColours.WindowBackground);

      var slider = _slider;
      if (slider is null)
      {
        // Without a slider the text "None" is centred in a colour that contrasts with the
        // background.
        e.Graphics.Content.DrawCenteredText(
           new PointF(Width * 0.5f, Height * 0.5f),
          StandardFonts.Script(),
           BackgroundColor.Contrast(0.5f),
          "None");
        return;
      }

      var sliderBounds = InnerBounds;
      // Areas under one pixel in either direction are left blank after the clear.
      if (sliderBounds.Width < 1 || sliderBounds.Height < 1)
        return;

      var context = Context.CreateFromControl(e.Graphics);
      slider.Draw(context);
    }

    // Public static methods

    public static void ShowForm(string title,
      UiNumber initial,
      GripShape gripShape,
      Color gripColour,
      string gripFormat,
      NonLinearTicks nonLinearity = null,
      RectangleF? source = null,
      Action<decimal> changed = null)
    {
      var slider = new Slider(initial, nonLinearity)
      {
        GripDisplay = gripShape,
        GripColour = gripColour,
      };
      // A null format falls back to "{0}" and a null title to "Number".
      slider.Format = gripFormat ?? "{0}";
      var control = new SliderControl(slider)
      {
        Padding = 4,
      };
      Size? size = new Size(300, 30);
      var form = new TransientForm(control, title ?? "Number", size)
      {
        Topmost = true,
        SourceBox = source,
      };
      // Each change reports the average of the slider's values to the callback.
      slider.SliderValueChanged += (_, args) => changed?.Invoke(args.Slider.Values.Average);
      control.KeyDown += (_, keys) =>
      {
        switch (keys.Key)
        {
          // Enter closes the form and keeps the last reported value; Escape first reports the
          // initial value, so the caller can undo the changes.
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
}
