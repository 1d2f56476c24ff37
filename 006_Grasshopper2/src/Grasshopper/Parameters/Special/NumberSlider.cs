/*
 * Exposes a slider as an input parameter holding one double. The attributes pass the bounds and
 * all mouse and key events to InternalSlider. Before each draw they copy the owner's grip colour
 * and shape onto the slider, with a transparent back and no rail. The input panel adds the user
 * name, a Display bar for grip shape and colour, a Domain bar for decimal places, and two text
 * fields for the limits. Each domain edit reads the current InternalNumber, derives a new UiNumber
 * and applies it through SetLimits. Slider value changes write the average as a double into
 * persistent data and schedule a delayed solution expiry.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI.Widget;
using GrasshopperIO;
using System;

namespace Grasshopper.Parameters.Special
{
  public sealed class NumberSliderAttributes : UserInputAttributes<NumberSliderObject>
  {
    public NumberSliderAttributes(NumberSliderObject owner) : base(owner, 1)
    {
    }
    public override int MinimumHostingWidth
    {
      get
      {
        // The minimum width is the grip width plus 50, rounded up and never below 100. For
        // example, a grip 62.3 wide gives 113, and a grip 30 wide gives 100.
        float width = this.Owner.InternalSlider.ImpliedGripSize.Width + 50;
        return Math.Max(100, (int)Math.Ceiling(width));
      }
    }

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      this.Owner.InternalSlider.Bounds = newBounds;
    }
    protected override Response HostMouseDown(MouseEventArgs e)
    {
      // Unlike the number picker, events from every mouse button are forwarded.
      return this.Owner.InternalSlider.RespondToMouseDown(e);
    }
    protected override Response HostMouseMove(MouseEventArgs e)
    {
      return this.Owner.InternalSlider.RespondToMouseMove(e);
    }
    protected override Response HostMouseUp(MouseEventArgs e)
    {
      return this.Owner.InternalSlider.RespondToMouseUp(e);
    }
    protected override Response HostKeyDown(KeyEventArgs e)
    {
      return this.Owner.InternalSlider.RespondToKeyDown(e);
    }
    protected override Response HostKeyUp(KeyEventArgs e)
    {
      return this.Owner.InternalSlider.RespondToKeyUp(e);
    }

    protected override bool DrawOnTop => true;

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // Grip colour and shape live on the owner and are copied on every draw, so panel edits
      // appear at the next redraw.
      this.Owner.InternalSlider.BackColour = Colors.Transparent;
      this.Owner.InternalSlider.RailDisplay = SliderRailDisplay.None;
      this.Owner.InternalSlider.GripColour = this.Owner.GripColour;
      this.Owner.InternalSlider.GripDisplay = this.Owner.GripDisplay;

      this.Owner.InternalSlider.Draw(context);
    }
  }


  /// <summary>The unique ID number for the 
  /// <see cref="NumberSliderObject"/> class.</summary>
  [IoId("00000000-984C-4141-AB95-3491434E7569")]
  public sealed class NumberSliderObject : Parameter<double>, ISolutionPriority
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberSliderObject"/> class.
    /// </summary>
    public NumberSliderObject() : this("num",
      new UiNumber(3, 0.5m, 0m, 1m))
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberSliderObject"/> class.
    /// </summary>
    public NumberSliderObject(string userName, UiNumber number) : base(new Nomen(
      "Slider", "Number slider.", "Params", "Input", 0, UI.Rank.Vital, null), Parameters.Access.Item)
    {
      this.UserName = userName;

      // Persistent data is seeded from the number's value before the slider exists.
      this.PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, (double)number.Value);

      this.GripColour = Colors.Crimson;
      this.GripDisplay = GripShape.Label;
      this.InternalSlider = new Slider(number);
      // Only value changes touch persistent data and the solution; display changes just redraw.
      this.InternalSlider.SliderValueChanged += this.SliderValueChangedHandler;
      this.InternalSlider.SliderDisplayChanged += (sender, e) => this.ExpireDisplay();
    }

    protected override IAttributes CreateAttributes()
    {
      return new NumberSliderAttributes(this);
    }

    public Slider InternalSlider { get; }
    /// <summary>
    /// Combines the slider's current limits with its live averaged value, so saved and edited
    /// numbers reflect the current position.
    /// </summary>
    public UiNumber InternalNumber => this.InternalSlider.Limits.WithValue(this.InternalSlider.Values.Average);
    public GripShape GripDisplay { get; set; }
    public Color GripColour { get; set; }

    public override void AppendToInputPanel(InputPanel panel)
    {
      this.AppendUserNameInput(panel);
      this.AppendGripDisplay(panel);
      this.AppendAccuracy(panel);
    }
    private void AppendGripDisplay(InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var bar = new Bar();

        bar.AddPushOption(AbstractIcon.FromName("SliderBarMode"),
          "Grip.Grip.Bar//Draw a bar from the left edge to the value.", this.GripDisplay == GripShape.Bar,
          arg =>
          {
            // The shape changes only when the option is switched on, but the display is expired
            // either way.
            if (arg)
            {
              this.GripDisplay = GripShape.Bar;
            }
            this.ExpireDisplay();
          });
        bar.AddPushOption(AbstractIcon.FromName("SliderGripMode"),
          "Grip.Grip.Label//Draw a label around the value.", this.GripDisplay == GripShape.Label,
          arg =>
          {
            if (arg)
            {
              this.GripDisplay = GripShape.Label;
            }
            this.ExpireDisplay();
          });
        bar.AddPushOption(AbstractIcon.FromName("SliderKnobMode"),
          "Grip.Grip.Knob//Draw a small dot without value.", this.GripDisplay == GripShape.Knob,
          arg =>
          {
            if (arg)
            {
              this.GripDisplay = GripShape.Knob;
            }
            this.ExpireDisplay();
          });
        bar.AddSpacer(null, null);
        bar.AddSpacer("Colour.Colour.Spacer", 0, 0);
        bar.AddPushButton(null, "Colour.Colour.Colour//Set the colour of the slider grip.", () =>
        {
          // The picked colour is stored on the owner and reaches the slider through
          // DrawHostedControl after the display expires.
          ColourPickerControl.Show(this.GripColour, PickerLayout.Default, newColour =>
          {
            this.GripColour = newColour;
            this.ExpireDisplay();
          });
        });
        bar.AddSpacer("Colour.Colour.Spacer", 0, 0);

        panel.Add(new BarControl(bar));
      }
    }
    private void AppendAccuracy(InputPanel panel)
    {
      using (panel.BeginCategory("Domain"))
      {
        var bar = new Bar();
        IIcon noDecimal = StandardIcons.Text("N", SpecialColour.Foreground);
        IIcon decimalOne = StandardIcons.Text(".1", SpecialColour.Foreground);
        IIcon decimalTwo = StandardIcons.Text(".01", SpecialColour.Foreground);
        IIcon decimalThree = StandardIcons.Text(".001", SpecialColour.Foreground);
        IIcon decimalFour = StandardIcons.Text(".0001", SpecialColour.Foreground);

        // This snapshot sets the initial button states and text only; the edit callbacks re-read
        // InternalNumber when they run.
        UiNumber number = this.InternalNumber;

        // Add five RadioOptions to arrange a mutually-exclusive set of values
        bar.AddPushOption(noDecimal,
          "Digits.Digits.Integer//Limit the slider to whole numbers.", number.Decimals == 0,
          arg => this.bis(arg, 0));
        bar.AddSpacer("Digits.Digits.Space", 5, 5);
        bar.AddPushOption(decimalOne,
          "Digits.Digits.Tenths//Limit the slider to a single decimal place.", number.Decimals == 1,
          arg => this.bis(arg, 1));
        var two = bar.AddPushOption(decimalTwo,
          "Digits.Digits.Hundreths//Limit the slider to two decimal places.", number.Decimals == 2,
          arg => this.bis(arg, 2));
        var three = bar.AddPushOption(decimalThree,
          "Digits.Digits.Thousandths//Limit the slider to three decimal places.", number.Decimals == 3,
          arg => this.bis(arg, 3));
        var four = bar.AddPushOption(decimalFour,
          "Digits.Digits.Tenthousandths//Limit the slider to four decimal places.", number.Decimals == 4,
          arg => this.bis(arg, 4));
        // The wider labels of the later options get maximum widths two, three and four times the
        // original.
        two.SetSizeLimits(two.MinimumWidth, two.MaximumWidth * 2);
        three.SetSizeLimits(three.MinimumWidth, three.MaximumWidth * 3);
        four.SetSizeLimits(four.MinimumWidth, four.MaximumWidth * 4);

        panel.Add(new BarControl(bar));

        panel.AddText(number.FormatValue(number.Lower), text =>
        {
          // Text that fails to parse is ignored and the limits stay unchanged.
          if (Maths.Parse(text, out double val))
          {
            // Normalize
            UiNumber nextNum = this.InternalNumber;
            decimal lo = (decimal)val, up = nextNum.Upper;
            // The new lower limit is rounded with the current number's rounding before it is used.
            lo = nextNum.RoundValue(lo);
            // This keeps the range non-empty by pushing the upper limit above the new lower one.
            // For example, with limits 0 to 1 and an Epsilon of 0.001, typing 5 gives limits 5 to
            // 5.001.
            up = Math.Max(up, lo + nextNum.Epsilon);

            // Mutate
            nextNum = nextNum.WithLimits(lo, up);
            this.InternalSlider.SetLimits(nextNum);
          }
        }, "Modify the lower limit of the slider.");
        panel.AddText(number.FormatValue(number.Upper), text =>
        {
          if (Maths.Parse(text, out double val))
          {
            // Normalize
            UiNumber nextNum = this.InternalNumber;
            decimal lo = nextNum.Lower, up = (decimal)val;
            up = nextNum.RoundValue(up);
            // This is the same guard from the other side. With limits 0 to 1 and an Epsilon of
            // 0.001, typing -2 gives limits -2.001 to -2.
            lo = Math.Min(lo, up - nextNum.Epsilon);

            // Mutate
            nextNum = nextNum.WithLimits(lo, up);
            this.InternalSlider.SetLimits(nextNum);
          }
        }, "Modify the upper limit of the slider.");
      }
    }
    private void SliderValueChangedHandler(object sender, SliderEventArgs e)
    {
      // The decimal average is converted to double and replaces the persistent data as a single
      // item at path zero.
      this.PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, (double)e.Slider.Values.Average);

      // Mutate Document
      this.Document?.Solution.DelayedExpire(this);
    }

    public NumberSliderObject(IReader reader) : base(reader)
    {
      this.GripColour = reader.EtoColor("GripColour");
      // The grip shape is stored as its integer value and cast back here.
      this.GripDisplay = (GripShape)reader.Integer32("GripDisplay");

      // The stored UiNumber carries limits, decimals and value, so the slider is rebuilt from it
      // alone.
      var number = reader.Storable<UiNumber>("InternalNumber");
      this.InternalSlider = new Slider(number);
      this.InternalSlider.SliderValueChanged += this.SliderValueChangedHandler;
      this.InternalSlider.SliderDisplayChanged += (sender, e) => this.ExpireDisplay();
    }
    public override void Store(IWriter writer)
    {
      // Save our parent
      base.Store(writer);

      writer.EtoColor("GripColour", this.GripColour);
      // Writes the shape as an integer, matching the cast in the reading constructor.
      writer.Integer32("GripDisplay", (int)this.GripDisplay);
      writer.Storable("InternalNumber", this.InternalNumber);
    }

    /// <summary>
    /// Applies the chosen number of decimal places only when its option is switched on; switching
    /// an option off does nothing.
    /// </summary>
    void bis(bool arg, int decimals)
    {
      if (arg)
      {
        UiNumber nextNum = this.InternalNumber;
        nextNum = nextNum.WithDecimals(decimals);
        // SetLimits applies the whole updated UiNumber, which now carries the new decimal setting.
        this.InternalSlider.SetLimits(nextNum);
      }
    }
  }
}
