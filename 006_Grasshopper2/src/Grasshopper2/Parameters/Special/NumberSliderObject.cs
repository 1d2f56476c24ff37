/*
 * Exposes a single number as a parameter. Its persistent data is one double at Path.Zero, kept in
 * step with an internal Slider whose value-changed event rewrites that data and schedules a
 * delayed solution expiry. The input panel adds two groups of controls: display controls for grip
 * shape, colour and format, and domain controls for decimals and the lower and upper limits.
 * Animation moves the slider tick by tick between two SliderState values and suppresses solution
 * expiry while it writes. Storage keeps the colour, the grip shape, the limits-plus-value number
 * and any non-default format, and each undo action swaps its stored state with the live one so
 * that undo and redo share one code path.
 */
using System;
using System.Linq;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Animation;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special {
  /// <summary>
  /// A number slider parameter
  /// </summary>
  [IoId("00000000-984C-4141-AB95-3491434E7569")]
  [Author("AlexK")]
  public sealed class NumberSliderObject : Parameter<double>, ISolutionPriority, IAnimatableObject {
    /// <summary>
    /// Creates an instance
    /// </summary>
    public NumberSliderObject()
        : this("num", new UiNumber(3, 0.5m, 0m, 1m)) { }

    /// <summary>
    /// Creates a new instance
    /// </summary>
    public NumberSliderObject(string userName, UiNumber number)
        : base(new Nomen("Slider", "Number slider.", "Params", "Input", 0, Rank.Vital), Access.Item) {
      // The default constructor passes UiNumber(3, 0.5m, 0m, 1m), which by the (decimals, value,
      // lower, upper) order used in SetDecimals means three decimals, value 0.5 and range 0 to 1.
      UserName = userName;
      GripColour = Colors.Crimson;
      GripDisplay = GripShape.Label;
      // Persistent data is seeded from the number before the slider exists, so the parameter
      // carries a value even before the slider first raises its value-changed event.
      PersistentData = Tree<double>.Empty.Add(Path.Zero, (double)number.Value);
      InternalSlider = new Slider(number);
      // Every slider value change goes through SliderValueChangedHandler, which replaces the
      // persistent data and expires the solution.
      InternalSlider.SliderValueChanged += SliderValueChangedHandler;
      InternalSlider.SliderDisplayChanged += (sender, e) => ExpireDisplay();
    }

    /// <summary>
    /// Creates new attributes
    /// </summary>
    protected override IAttributes CreateAttributes() => new NumberSliderAttributes(this);

    /// <summary>
    /// Internal slider
    /// </summary>
    public Slider InternalSlider { get; }

    /// <summary>
    /// Internal number limit
    /// </summary>
    public UiNumber InternalNumber => InternalSlider.Limits.WithValue(InternalSlider.Values.Average);

    /// <summary>
    /// Get or set the grip display value
    /// </summary>
    public GripShape GripDisplay { get; set; }

    /// <summary>
    /// Get or set the grip colour
    /// </summary>
    public Color GripColour { get; set; }

    /// <summary>
    /// Get or set the grip format
    /// </summary>
    public string GripFormat {
      // The null-conditional lets the getter return null instead of throwing whenever
      // InternalSlider is null.
      get => InternalSlider?.Format;
      set {
        // A null or empty format is normalised to "{0}", which Store treats as the default and
        // does not write.
        if (string.IsNullOrEmpty(value)) value = "{0}";
        if (InternalSlider != null) InternalSlider.Format = value;
      }
    }

    /// <summary>
    /// Implements <see cref="Parameter.AppendToInputPanel(InputPanel)"/>.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel) {
      // The panel sections appear in this order: name, display, then domain.
      AppendUserNameInput(panel);
      AppendGripFields(panel);
      AppendAccuracy(panel);
    }

    private void AppendGripFields(InputPanel panel) {
      // This flag is captured by SetDisplayMode, so only the first shape change in one panel
      // session records a style undo snapshot, and a single undo returns to the shape held before
      // the panel opened.
      bool undoRecorded = false;
      using (panel.BeginCategory("Display")) {
        var barIcon = AbstractIcon.FromName("SliderBarMode");
        var gripIcon = AbstractIcon.FromName("SliderGripMode");
        var knobIcon = AbstractIcon.FromName("SliderKnobMode");

        // A radio toggle also calls back when it switches off, so only the "on" call changes the
        // shape.
        var bar = new RadioToggle(barIcon, "Shape.Shape.Bar//Draw a bar from the left edge to the value.", GripDisplay == GripShape.Bar, onoff => {
          if (onoff) SetDisplayMode(GripShape.Bar);
        });
        var grip = new RadioToggle(gripIcon, "Shape.Shape.Label//Draw a label around the value.", GripDisplay == GripShape.Label, onoff => {
          if (onoff) SetDisplayMode(GripShape.Label);
        });
        var knob = new RadioToggle(knobIcon, "Shape.Shape.Knob//Draw a small dot without value.", GripDisplay == GripShape.Knob, onoff => {
          if (onoff) SetDisplayMode(GripShape.Knob);
        });

        bar.OnColour = knob.OnColour = grip.OnColour = OpenColor.Gray4;
        panel.AddBar(false, bar, grip, knob);

        var colourPicker = new PushButton(AbstractIcon.FromName("SliderGripColour"), "Display.Display.Colour//Set the colour of the slider grip.", () => {
          ColourPickerControl.Show(GripColour, PickerLayout.Default, c => {
            GripColour = c;
            ExpireDisplay();
          });
        });
        colourPicker.SetSizeLimits(48, 500);

        // Each '|' in the tooltip becomes a line break, listing the four format placeholders; the
        // field starts at the current format, or at "{0}" when none is set.
        var formatTextField = new TextField(null, "Display.Display.Format//Set the grip text format.|{0} = Standard Formatting|{1} = Percentile Formatting|{2} = Numeric Value|{3} = Normalised Value".Replace("|", Environment.NewLine), GripFormat ?? "{0}") {
          Placeholder = "Grip Format"
        };
        // Every keystroke writes GripFormat, and clearing the field falls back to "{0}" through
        // the setter.
        formatTextField.TextChanged += (sender, text) => {
          GripFormat = text;
          ExpireDisplay();
        };

        panel.AddBar(false, formatTextField, new Spacer("Display.Display.Colour//Set the colour of the slider grip.", 5, 5), colourPicker);
      }

      // Records the undo snapshot before changing GripDisplay, so the snapshot holds the old
      // shape.
      void SetDisplayMode(GripShape shape) {
        if (!undoRecorded) {
          undoRecorded = true;
          AddUndoRecord(new VerbNoun("Style", "Slider"), new SliderStyleUndoAction(this));
        }
        GripDisplay = shape;
        ExpireDisplay();
      }
    }

    private void AppendAccuracy(InputPanel panel) {
      bool undoRecorded = false;
      // Every later domain edit is computed from this snapshot, taken when the panel opened, plus
      // the user-entered overrides below; each override stays null until its control is used.
      var immutableNumber = InternalNumber;
      int? userDecimals = null;
      decimal? userLower = null;
      decimal? userUpper = null;
      // The first domain edit captures the full limits before they change, and later edits in the
      // same session add no further records.
      void RecordUndoLater() {
        if (undoRecorded) return;

        undoRecorded = true;
        AddUndoRecord(new VerbNoun("Adjust", "Slider"), new SliderLimitsUndoAction(this));
      }

      using (panel.BeginCategory("Domain")) {
        #region Toolbar for Tick Accuracies

        var toolbar = new Bar();
        // These are declared ahead of the toolbars because SetDecimals, which is wired to the
        // decimal toggles, writes into both fields.
        TextField textLower = null;
        TextField textUpper = null;

        var iconN  = StandardIcons.Text("N" , SpecialColour.Foreground, 1f, true, false);
        var icon1  = StandardIcons.Text(".1", SpecialColour.Foreground, 1f, true, false);
        var icon01 = StandardIcons.Text(".01", SpecialColour.Foreground, 1f, true, false);
        var icon001 = StandardIcons.Text(".001", SpecialColour.Foreground, 1f, true, false);
        var icon0001 = StandardIcons.Text(".0001", SpecialColour.Foreground, 1f, true, false);

        // Each toggle starts checked when its digit count equals the snapshot's Decimals.
        toolbar.AddRadioToggle(iconN, "Digits.Digits.Integer//Limit the slider to whole numbers.", immutableNumber.Decimals == 0, b => SetDecimals(b, 0));
        toolbar.AddSpacer("Digits.Digits.Space", 5, 5);
        toolbar.AddRadioToggle(icon1, "Digits.Digits.Tenths//Limit the slider to a single decimal place.", immutableNumber.Decimals == 1, b => SetDecimals(b, 1));
        toolbar.AddRadioToggle(icon01, "Digits.Digits.Hundreths//Limit the slider to two decimal places.", immutableNumber.Decimals == 2, b => SetDecimals(b, 2));
        toolbar.AddRadioToggle(icon001, "Digits.Digits.Thousandths//Limit the slider to three decimal places.", immutableNumber.Decimals == 3, b => SetDecimals(b, 3));
        toolbar.AddRadioToggle(icon0001, "Digits.Digits.Tenthousandths//Limit the slider to four decimal places.", immutableNumber.Decimals == 4, b => SetDecimals(b, 4));

        panel.Add(new BarControl(toolbar));
        #endregion

        panel.AddSpace(6);

        #region Toolbar for Lower Slider Limits
        toolbar = new Bar();

        // Needed to hide the label, so we avoid duplicates
        toolbar.Style = toolbar.Style.WithoutCategories();
        textLower = toolbar.AddTextField(null, new Nomen("Lower Limit", "Modify the lower limit of the slider."), immutableNumber.FormatValue(immutableNumber.Lower), "lower");
        panel.Add(new BarControl(toolbar));
        #endregion

        #region Toolbar for Upper Slider Limits
        toolbar = new Bar();

        // Needed to hide the label, so we avoid duplicates
        toolbar.Style = toolbar.Style.WithoutCategories();
        textUpper = toolbar.AddTextField(null, new Nomen("Upper Limit", "Modify the upper limit of the slider."), immutableNumber.FormatValue(immutableNumber.Upper), "upper");
        panel.Add(new BarControl(toolbar));
        #endregion

        textLower.Prefix = "min";
        textUpper.Prefix = "max";
        // A field accepts text only if Maths.Parse can read it as a number.
        textLower.Validator = text => Maths.Parse(text, out double ignored);
        textUpper.Validator = text => Maths.Parse(text, out double ignored);

        // Writing one field from code raises its TextChanged event. Without this guard,
        // SetLowerText or SetUpperText would treat the written text as user input and set
        // userLower or userUpper.
        bool writingBack = false;

        textLower.TextChanged += (sender, text) => SetLowerText(text);
        textUpper.TextChanged += (sender, text) => SetUpperText(text);

        // Keeps the range at least DefaultEpsilon(decimals) wide. If only the upper limit was
        // typed, the lower limit moves down; otherwise the upper limit moves up. For example, with
        // no typed values and lower = upper = 5, upper becomes 5 + DefaultEpsilon(decimals).
        void SetDecimals(bool arg, int decimals) {
          if (arg) {
            RecordUndoLater();
            userDecimals = decimals;
            decimal lower = userLower ?? immutableNumber.Lower;
            decimal upper = userUpper ?? immutableNumber.Upper;
            if (!userLower.HasValue && userUpper.HasValue) {
              lower = System.Math.Min(lower, upper - UiNumber.DefaultEpsilon(decimals));
            } else {
              upper = System.Math.Max(upper, lower + UiNumber.DefaultEpsilon(decimals));
            }
            var newNumber = new UiNumber(decimals, immutableNumber.Value, lower, upper);
            InternalSlider.SetLimits(newNumber);
            // Only fields the user has not typed in are rewritten, so typed text stays as entered.
            if (!userLower.HasValue) SetText(textLower, newNumber.FormatValue(newNumber.Lower));
            if (!userUpper.HasValue) SetText(textUpper, newNumber.FormatValue(newNumber.Upper));
          }
        }
        // The typed lower value is kept, and the upper limit is pushed to at least lower plus one
        // epsilon. For example, with upper 1, typing 3 sets upper to 3 + epsilon and shows it in
        // the upper field, while userUpper keeps whatever the user typed earlier.
        void SetLowerText(string text) {
          if (!writingBack && Maths.Parse(text, out double value)) {
            RecordUndoLater();
            userLower = (decimal)value;
            decimal lower = userLower.Value;
            decimal upper = Math.Max(userUpper ?? immutableNumber.Upper, lower + UiNumber.DefaultEpsilon(userDecimals ?? immutableNumber.Decimals));
            var newNumber = new UiNumber(userDecimals ?? immutableNumber.Decimals, immutableNumber.Value, lower, upper);
            InternalSlider.SetLimits(newNumber);
            SetText(textUpper, newNumber.FormatValue(newNumber.Upper));
          }
        }
        // Mirrors SetLowerText: the typed upper value is kept, and the lower limit is pulled down
        // to at most upper minus one epsilon and written back to the lower field.
        void SetUpperText(string text) {
          if (!writingBack && Maths.Parse(text, out double value)) {
            RecordUndoLater();
            userUpper = (decimal)value;
            decimal upper = userUpper.Value;
            decimal lower = Math.Min(userLower ?? immutableNumber.Lower, upper - UiNumber.DefaultEpsilon(userDecimals ?? immutableNumber.Decimals));
            var newNumber = new UiNumber(userDecimals ?? immutableNumber.Decimals, immutableNumber.Value, lower, upper);
            InternalSlider.SetLimits(newNumber);
            SetText(textLower, newNumber.FormatValue(newNumber.Lower));
          }
        }
        // The finally block clears writingBack even if SetText throws, so later user edits are not
        // ignored.
        void SetText(TextField field, string text) {
          writingBack = true;
          try {
            field.SetText(text);
          } finally {
            writingBack = false;
          }
        }
      }

    }
    #region Events/Actions
    /// <summary>
    /// Slider values are averaged into the single stored item. While Animate is running the expiry
    /// is skipped, and otherwise a delayed expiry is requested only when the object belongs to a
    /// document.
    /// </summary>
    private void SliderValueChangedHandler(object sender, SliderEventArgs e) {
      PersistentData = Tree<double>.Empty.Add(Path.Zero, (double)e.Slider.Values.Average);
      if (_animating) return;
      Document?.Solution.DelayedExpire(this);
    }
    #endregion
    #region Animation
    /// <summary>
    /// Animation needs at least two ticks to move between.
    /// </summary>
    bool IAnimatableObject.CanAnimate => InternalSlider != null && InternalNumber.Ticks > 1;
    /// <summary>
    /// When both states are SliderStates, the frame count is the tick distance plus one so that
    /// both endpoints get a frame: from tick 2 to tick 7 gives 6 frames. Otherwise the full tick
    /// count is suggested.
    /// </summary>
    long IAnimatableObject.SuggestedFrameCount(IObjectState start, IObjectState end) {
      var srcNumber = InternalNumber;
      //Number entered elsewhere ?
      if (!(start is SliderState && end is SliderState)) return srcNumber.Ticks;

      //Work out distance between them state
      var diffValue = srcNumber.WithValue(((SliderState)start).Value).Tick;
      var targetValue = srcNumber.WithValue(((SliderState)end).Value).Tick;
      return (long)(Math.Abs(targetValue - diffValue)) + 1;
    }
    /// <summary>
    /// Reports the limits as the lowest and highest states, each paired with its formatted text.
    /// </summary>
    IObjectState IAnimatableObject.GetCurrentState(out IObjectState lowest, out IObjectState highest) {
      var num = InternalNumber;
      lowest = new SliderState(num.Lower, InternalSlider.FormatValue(num.Lower));
      highest = new SliderState(num.Upper, InternalSlider.FormatValue(num.Upper));

      return new SliderState(num.Value, InternalSlider.FormatValue(num.Value));
    }
    /// <summary>
    /// Maps a frame to a tick by linear interpolation: frame 0 gives the start tick and frame
    /// totalFrames−1 gives the target. For example, start 0, target 10, six frames and frame 3 give
    /// 3/5 = 0.6, which is tick 6. States that are not SliderStates return the current value
    /// unchanged.
    /// </summary>
    IObjectState IAnimatableObject.Animate(IObjectState start, IObjectState end, long currentFrame, long totalFrames) {
      var initialNumber = InternalNumber;
      if (!(start is SliderState && end is SliderState)) return new SliderState(initialNumber.Value, InternalSlider.FormatValue(initialNumber.Value));

      //Get the ticks that both values are at
      var oldNumberTick = initialNumber.WithValue(((SliderState)start).Value).Tick;
      var targetTick = initialNumber.WithValue(((SliderState)end).Value).Tick;

      var currentTick = oldNumberTick;
      // When totalFrames is 1 or less, the start tick is kept, which also avoids dividing by zero
      // in totalFrames − 1.
      if (targetTick != oldNumberTick && totalFrames > 1) {
        //work out percentage
        double percentage = ((double)currentFrame / (totalFrames - 1)).Clip(0, 1);

        //multiply steps by frame total
        currentTick = oldNumberTick + (long)Math.Round(percentage * (targetTick - oldNumberTick));
      }
      var targetNumber = initialNumber.WithIndexedValue(currentTick);

      //prevents changing back to document
      _animating = true;
      // Values.Assign raises SliderValueChanged, and the handler sees _animating and skips
      // solution expiry. The data and display are then refreshed here, and the finally block
      // always clears the flag.
      try {
        InternalSlider.Values.Assign(targetNumber.Value);
        PersistentData = Tree<double>.Empty.Add(Path.Zero, (double)targetNumber.Value);
        ExpireDisplay();
      } finally { _animating = false; }
      return new SliderState(targetNumber.Value, InternalSlider.FormatValue(targetNumber.Value));
    }
    [IoId("00000000-4d2e-4a39-9a1c-7c0c51a3e1b6")]
    internal sealed class SliderState : IObjectState, IStorable {
      public SliderState(decimal value, string format) {
        Value = value;
        // Format must not be null, because Display draws it and ToString returns it.
        Format = format ?? throw new ArgumentNullException(nameof(format));
      }
      public void Store(IWriter writer) {
        writer.Decimal128("Value", Value);
        writer.String("Format", Format);
      }
      public SliderState(IReader reader) {
        Value = reader.Decimal128("Value");
        Format = reader.String("Format");
      }

      public decimal Value { get; }
      public string Format { get; }

      public void Display(Context context, RectangleF bounds, Color background) {
        // The text colour is chosen to contrast with whatever background it is drawn on.
        var fgColour = background.Contrast(0.8f);
        context.Graphics.DrawAnchoredText(StandardFonts.Mono(), fgColour, Format, TextAnchor.CentreMiddle, bounds.Centre());
      }
      public override string ToString() => Format;
    }
    bool _animating;
    #endregion
    /// <summary>
    /// Read constructor
    /// </summary>
    public NumberSliderObject(IReader reader) : base(reader) {
      // Limits, decimals and value are all read from the single "InternalNumber" node written by
      // Store.
      var number = reader.Storable<UiNumber>("InternalNumber");
      InternalSlider = new Slider(number);
      InternalSlider.SliderValueChanged += SliderValueChangedHandler;
      InternalSlider.SliderDisplayChanged += (sender, e) => ExpireDisplay();
      // GripFormat is optional because Store omits it when the format is "{0}"; without it the
      // slider keeps its own format.
      if (reader.HasItem("GripFormat")) InternalSlider.Format = reader.String("GripFormat");

      GripColour = reader.EtoColor("GripColour");
      GripDisplay = (GripShape)reader.Integer32("GripDisplay");
    }
    /// <summary>
    /// Stores the object
    /// </summary>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.EtoColor("GripColour", GripColour);
      writer.Integer32("GripDisplay", (int)GripDisplay);
      writer.Storable("InternalNumber", InternalNumber);
      // A format equal to "{0}" is not written, matching the optional read in the read
      // constructor.
      if (!string.Equals("{0}", GripFormat)) writer.String("GripFormat", InternalSlider.Format);
    }

    #region Sub Types
    /// <summary>
    /// Stores only the slider value, not its limits.
    /// </summary>
    [IoId("00000000-1410-4fbd-b1a8-583f0bceedf0")]
    [UiName("Slider Value")]
    internal sealed class SliderNumberUndoAction : ObjectAction {
      public SliderNumberUndoAction(NumberSliderObject slider)
          : base(slider.InstanceId, Effects.ExpireSolution) {
        Number = slider.InternalNumber.Value;
      }

      /// <summary>
      /// Reads either a plain decimal item or a stored UiNumber node under "Number", taking the
      /// value from the node.
      /// </summary>
      public SliderNumberUndoAction(IReader reader) : base(reader) {
        if (reader.HasItem("Number")) {
          Number = reader.Decimal128("Number");
        } else if (reader.HasNode("Number")) {
          var number = reader.Storable<UiNumber>("Number");
          Number = number.Value;
        }
      }

      public override void Store(IWriter writer) {
        base.Store(writer);
        writer.Decimal128("Number", Number);
      }

      #region Properties
      private decimal Number { get; set; }
      #endregion

      protected override void PerformRedoInternal(Document doc, IDocumentObject obj) => PerformUndoInternal(doc, obj);
      /// <summary>
      /// Swaps state: the stored value is applied within the current limits, and the value it
      /// replaced is kept, so calling this again (as redo does) reverses it.
      /// </summary>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj) {
        if (obj is NumberSliderObject s) {
          var rev = s.InternalNumber.Value;
          s.InternalSlider.SetLimits(s.InternalNumber.WithValue(Number));
          Number = rev;
        }
      }

      /// <summary>
      /// Reports that it extends another value action only when that action has the same Id.
      /// </summary>
      public override bool Extends(Grasshopper2.Undo.Action action) => action is SliderNumberUndoAction a && Id == a.Id;
    }
    /// <summary>
    /// Stores the entire UiNumber (decimals, limits and value) so that one undo reverts every
    /// domain edit made in a panel session.
    /// </summary>
    [IoId("00000000-9b82-4d00-a086-62e6dd3dd663")]
    [UiName("Slider Limits")]
    internal sealed class SliderLimitsUndoAction : ObjectAction {
      public SliderLimitsUndoAction(NumberSliderObject slider)
          : base(slider.InstanceId, Effects.ExpireSolution) {
        Limits = slider.InternalNumber;
      }

      public SliderLimitsUndoAction(IReader reader) : base(reader) {
        Limits = reader.Storable<UiNumber>("Limits");
      }

      public override void Store(IWriter writer) {
        base.Store(writer);
        writer.Storable("Limits", Limits);
      }

      #region Properties
      private UiNumber Limits { get; set; }
      #endregion

      protected override void PerformRedoInternal(Document doc, IDocumentObject obj) => PerformUndoInternal(doc, obj);
      /// <summary>
      /// Swaps state the same way as the value action, applying the stored limits and keeping the
      /// replaced ones for redo.
      /// </summary>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj) {
        if (obj is NumberSliderObject s) {
          var rev = s.InternalNumber;
          s.InternalSlider.SetLimits(Limits);
          Limits = rev;
        }
      }
    }
    /// <summary>
    /// Uses ExpireLayout rather than ExpireSolution because colour, format and shape only change
    /// appearance.
    /// </summary>
    [IoId("00000000-5cdf-4d1e-b7e7-1636abbf50b9")]
    [UiName("Slider Style")]
    internal sealed class SliderStyleUndoAction : ObjectAction {
      public SliderStyleUndoAction(NumberSliderObject slider)
          : base(slider.InstanceId, Effects.ExpireLayout) {
        Colour = slider.GripColour;
        Format = slider.GripFormat;
        Shape = slider.GripDisplay;
      }
      public SliderStyleUndoAction(IReader reader) : base(reader) {
        Colour = reader.EtoColor("Colour");
        Format = reader.String("Format");
        Shape = (GripShape)reader.Integer32("Shape");
      }

      public override void Store(IWriter writer) {
        base.Store(writer);
        writer.EtoColor("Colour", Colour);
        // A null format is written as an empty string; applying it on undo turns it back into
        // "{0}" through the GripFormat setter.
        writer.String("Format", Format ?? string.Empty);
        writer.Integer32("Shape", (int)Shape);
      }

      #region Properties
      private Color Colour { get; set; }
      private string Format { get; set; }
      private GripShape Shape { get; set; }
      #endregion

      protected override void PerformRedoInternal(Document doc, IDocumentObject obj) => PerformUndoInternal(doc, obj);
      /// <summary>
      /// Each tuple swaps the stored and live values in one step, so the same method serves both
      /// undo and redo.
      /// </summary>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj) {
        if (obj is NumberSliderObject s) {
          (s.GripColour, Colour) = (Colour, s.GripColour);
          (s.GripFormat, Format) = (Format, s.GripFormat);
          (s.GripDisplay, Shape) = (Shape, s.GripDisplay);
        }
      }

      /// <summary>
      /// Reports that it extends another style action only when that action has the same Id.
      /// </summary>
      public override bool Extends(Grasshopper2.Undo.Action action) => action is SliderStyleUndoAction a && Id == a.Id;
    }
    #endregion
  }
  /// <summary>
  /// Container for mapping info for param input menu
  /// </summary>
  internal sealed class MappingLine {
    /// <summary>
    /// A null text becomes empty, so Text and ToString never return null.
    /// </summary>
    public MappingLine(string text) {
      Text = text ?? string.Empty;
    }

    public string Text { get; }

    public override string ToString() => Text;
  }
}
