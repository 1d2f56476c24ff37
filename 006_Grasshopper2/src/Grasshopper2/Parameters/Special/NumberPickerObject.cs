/*
 * Exposes a numberline picker as a one-item double parameter. Each change to the picker's decimal
 * value is copied into PersistentData at path zero, and the solution is expired with a delay
 * unless an animation frame is being applied. The snap setting and line colour are forwarded to
 * the picker and stored alongside its value and scale. Undo swaps a stored value and snap state
 * with the live ones. The animation members capture value and scale as PickerState snapshots and
 * interpolate between them, with scale changing geometrically.
 */
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Numberline;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using System;
using Grasshopper2.Animation;
using Math = System.Math;
using Resources = Grasshopper2.Properties.Resources;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-3C03-40E6-806B-C682D7556857")]
  [Author("ObleDor")]
  public sealed class NumberPickerObject : Parameter<double>, ISolutionPriority, IAnimatableObject
  {
    #region Properties
    public NumberPicker InternalPicker { get; }
    public decimal InternalNumber => InternalPicker.Value;
    #endregion

    #region Constructors
    public NumberPickerObject()
      : this("num", 0d)
    { }

    public NumberPickerObject(string userName, double number)
      : base(
        new Nomen(name: "Numberline",
          info: "A number picker with a numberline.",
          chapter: "Params",
          section: "Input",
          slot: 0,
          rank: Rank.Obscure),
        Access.Item)
    {
      UserName = userName;
      // Persistent data holds a single item at path zero, and PickerValueChangedHandler keeps it
      // in step with the picker.
      PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, number);

      // The picker's limits reach 1e7 on either side of the starting number, so starting at 5
      // gives limits of -9999995 and 10000005.
      decimal intOffset = (decimal)(number - 1.0e7);
      decimal intUpper = (decimal)(number + 1.0e7);
      var uiNumber = new UiNumber(6, (decimal)number, intOffset, intUpper);
      InternalPicker = new NumberPicker(uiNumber);

      // Both constructors call this exactly once, after the picker exists, so that value changes
      // reach the data and display changes trigger a redraw.
      SubscribeToPicker();
    }

    protected override IAttributes CreateAttributes()
    {
      return new NumberPickerAttributes(this);
    }
    #endregion

    public global::Eto.Drawing.Color LineColour
    {
      get => InternalPicker.LineColour;
      set => InternalPicker.LineColour = value;
    }

    public bool SnapToTicks
    {
      get => InternalPicker.SnapToTicks;
      set => InternalPicker.SnapToTicks = value;
    }

    private void SubscribeToPicker()
    {
      InternalPicker.PickerValueChanged += PickerValueChangedHandler;
      // A display-only change redraws the object without expiring the solution.
      InternalPicker.PickerDisplayChanged += (_, _) =>
      {
        ExpireDisplay();
      };
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendSnapping(panel);
    }

    private void AppendSnapping(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("Numberline"))
      {
        var nomen = new Nomen(name: "Snap",
          info: "Round the value to the distance between the smallest visible ticks.");
        RadioToggle toggle = new(null, nomen, SnapToTicks, (snap) =>
        {
          // Choosing the state that is already set returns early, so it adds no undo record and
          // causes no redraw.
          if (snap == SnapToTicks) return;

          // The undo action is built before SnapToTicks changes, so it captures the old snap state
          // and value.
          AddUndoRecord(new VerbNoun(verb: "Toggle", noun: "Snapping"),
            new NumberPickerUndoAction(this));
          SnapToTicks = snap;
          ExpireDisplay();
        });
        
        panel.AddBar(false, toggle);
      }
    }

    private void PickerValueChangedHandler(object? sender, NumberPickerEventArgs e)
    {
      // The data is updated even during animation, so downstream reads see the animated value;
      // only the expiry below is skipped.
      PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, (double)e.Picker.Value);
      if (_animating) return;

      // An object that is not in a document skips expiry because of the null-conditional.
      Document?.Solution.DelayedExpire(this);
    }

    private PickerState CurrentState()
    {
      return new PickerState(InternalPicker.Value, InternalPicker.Scale);
    }

    #region (De)Serialisation
    public NumberPickerObject(IReader reader)
      : base(reader)
    {
      // The picker is rebuilt from the stored value alone. Scale is optional, and the colour falls
      // back to a GripColour item when no LineColour item exists.
      decimal number = reader.Decimal128("InternalNumber");
      InternalPicker = new NumberPicker(number);

      if (reader.HasItem("Scale"))
        InternalPicker.Scale = reader.Decimal128("Scale");

      if (reader.HasItem("LineColour"))
        LineColour = reader.EtoColor("LineColour");
      else
        LineColour = reader.EtoColor("GripColour");

      SnapToTicks = reader.Boolean("SnapToTicks");

      SubscribeToPicker();
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Boolean("SnapToTicks", SnapToTicks);
      writer.EtoColor("LineColour", LineColour);
      writer.Decimal128("InternalNumber", InternalNumber);
      writer.Decimal128("Scale", InternalPicker.Scale);
    }

    [IoId("0619cb88-5d28-487c-b241-6263924f3e6b")]
    internal sealed class PickerState : IObjectState, IStorable
    {
      public PickerState(decimal value, decimal scale)
      {
        Value = value;
        Scale = scale;
      }

      public PickerState(IReader reader)
      {
        Value = reader.Decimal128("Value");
        Scale = reader.Decimal128("Scale");
      }

      public void Store(IWriter writer)
      {
        writer.Decimal128("Value", Value);
        writer.Decimal128("Scale", Scale);
      }

      public decimal Value { get; }
      public decimal Scale { get; }

      /// <summary>
      /// Shows the value plus or minus the picker's quantum for this scale. Both parts are
      /// formatted to the digit count that TickExponentFor derives from the scale.
      /// </summary>
      public string Text
      {
        get
        {
          var digits = NumberPicker.TickExponentFor(Scale);
          var valueText = NumberPicker.FormatValue(Value, digits);
          var error = NumberPicker.QuantumFor(Scale);
          var errorText = NumberPicker.FormatValue(error, digits);
          return $"{valueText} ± {errorText}";
        }
      }

      public void Display(Context context, global::Eto.Drawing.RectangleF bounds, global::Eto.Drawing.Color background)
      {
        var content = background.Contrast(0.8f);

        context.Graphics.DrawAnchoredText(
          StandardFonts.Mono(FontSize.Normal, global::Eto.Drawing.FontStyle.None),
          content,
          Text,
          TextAnchor.CentreMiddle,
          bounds.Centre()
        );
      }

      public override string ToString() => Text;
    }

    [IoId("7b0d220e-fc4b-4aca-a433-00ad18e5fb6c")]
    [UiName("Numberline Value")]
    internal sealed class NumberPickerUndoAction : ObjectAction
    {
      /// <summary>
      /// The action captures value and snap when it is constructed, so callers create it before
      /// changing the picker.
      /// </summary>
      public NumberPickerUndoAction(NumberPickerObject picker)
        : base(picker.InstanceId, Effects.ExpireSolution)
      {
        Number = picker.InternalNumber;
        Snap = picker.SnapToTicks;
      }

      public NumberPickerUndoAction(IReader reader)
        : base(reader)
      {
        Number = reader.Decimal128("Number");
        Snap = reader.Boolean("Snap");
      }

      public override void Store(IWriter writer)
      {
        base.Store(writer);

        writer.Decimal128("Number", Number);
        writer.Boolean("Snap", Snap);
      }

      private decimal Number { get; set; }
      private bool Snap { get; set; }

      /// <summary>
      /// Applies the stored snap and value, then keeps the ones it replaced. The next call
      /// therefore reverses this one, which is why redo simply calls undo. A target that is not a
      /// NumberPickerObject is left untouched.
      /// </summary>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
      {
        if (obj is NumberPickerObject picker)
        {
          decimal oldValue = picker.InternalNumber;
          bool oldSnap = picker.SnapToTicks;
          picker.SnapToTicks = Snap;
          picker.InternalPicker.SetValue(Number);
          Number = oldValue;
          Snap = oldSnap;
        }
      }

      protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
      {
        PerformUndoInternal(doc, obj);
      }
    }
    #endregion

    bool IAnimatableObject.CanAnimate => true;

    long IAnimatableObject.SuggestedFrameCount(IObjectState start, IObjectState end)
    {
      return 0;
    }
    IObjectState IAnimatableObject.GetCurrentState(out IObjectState lowest, out IObjectState highest)
    {
      var picker = InternalPicker;
      // Gives the values at the visible edges. For example, value 10, scale 0.01 and width 200
      // give a span of 1, so lowest is 9 and highest is 11, each clipped to the picker limits.
      decimal span = picker.Scale * (decimal)picker.Bounds.Width / 2m;
      decimal lowerValue = (picker.Value - span).Clip(picker.Limits.Lower, picker.Limits.Upper);
      decimal upperValue = (picker.Value + span).Clip(picker.Limits.Lower, picker.Limits.Upper);
      lowest = new PickerState(lowerValue, picker.Scale);
      highest = new PickerState(upperValue, picker.Scale);
      return CurrentState();
    }

    IObjectState IAnimatableObject.Animate(IObjectState start, IObjectState end, long currentFrame, long totalFrames)
    {
      // Foreign state types leave the picker as it is and just report its current state.
      if (start is not PickerState first || end is not PickerState last)
        return CurrentState();
      // Frame 0 maps to 0 and the last frame maps to 1. For example, frame 2 of 5 gives 0.5. A
      // single-frame animation stays at the start state.
      double parameter = totalFrames > 1
        ? ((double)currentFrame / (totalFrames - 1)).Clip(0d, 1d)
        : 0d;
      Interpolate(first, last, parameter, out decimal value, out decimal scale);
      // The flag makes PickerValueChangedHandler update the data without expiring the solution.
      // The finally block clears it even if setting the picker throws.
      _animating = true;
      try
      {
        InternalPicker.Scale = scale;
        InternalPicker.SetValue(value);
        ExpireDisplay();
      }
      finally
      {
        _animating = false;
      }
      return CurrentState();
    }

    private bool _animating;

    /// <summary>
    /// Scale moves geometrically as first.Scale times ratio to the power of the parameter, and
    /// first.Scale must be non-zero for the ratio. Value advances by t, the matching fraction of
    /// that geometric path, so panning keeps pace with zooming. For example, scale 1 to 4 at
    /// parameter 0.5 gives scale 2 and t of one third, so a value going from 0 to 30 reaches 10.
    /// </summary>
    internal static void Interpolate(PickerState first, PickerState last, double parameter,
      out decimal value, out decimal scale)
    {
      // The endpoints are returned exactly, so they avoid the rounding of the double round trip.
      if (parameter <= 0.0)
      {
        value = first.Value;
        scale = first.Scale;
        return;
      }
      if (parameter >= 1.0)
      {
        value = last.Value;
        scale = last.Scale;
        return;
      }
      double ratio = (double)(last.Scale / first.Scale);
      double power = Math.Pow(ratio, parameter);
      scale = (decimal)((double)first.Scale * power);
      double t = parameter;
      // When the ratio is essentially 1, the formula would divide by almost zero, so t stays
      // linear.
      if (Math.Abs(ratio - 1.0) > 1e-9)
        t = (power - 1.0) / (ratio - 1.0);
      value = first.Value + (last.Value - first.Value) * (decimal)t;
    }
  }
}
