/*
 * Wraps a numberline picker as a single-number input parameter. The attributes pass the hosting
 * bounds, primary-button mouse events and all key events to the owner's InternalPicker. Through
 * nested navigation, horizontal pans and zooms inside the hosting bounds move the picker's visible
 * limits. When the picker reports a value change, the handler writes the average of its values as
 * a double into persistent data and schedules a delayed solution expiry. Display changes only
 * expire the display. Store writes the snap flag, grip colour and averaged number, and the reading
 * constructor rebuilds the picker from that number.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Numberline;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Widget;
using GrasshopperIO;
using System;

namespace Grasshopper.Parameters.Special
{
  internal sealed class NumberPickerAttributes : UserInputAttributes<NumberPickerObject>, INestedNavigation
  {
    public NumberPickerAttributes(NumberPickerObject owner) : base(owner, 2)
    {
    }

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      // Keeps the picker's layout in step with the area the attributes host, so its hit-testing
      // and drawing use the same rectangle.
      this.Owner.InternalPicker.Bounds = newBounds;
    }
    protected override Response HostMouseDown(MouseEventArgs e)
    {
      // Only primary-button events reach the picker; others are reported as Ignored to the caller.
      Response response = (e.Buttons == MouseButtons.Primary) ?
        this.Owner.InternalPicker.RespondToMouseDown(e) : Response.Ignored;
      return response;
    }
    protected override Response HostMouseMove(MouseEventArgs e)
    {
      Response response = (e.Buttons == MouseButtons.Primary) ?
        this.Owner.InternalPicker.RespondToMouseMove(e) : Response.Ignored;
      return response;
    }
    protected override Response HostMouseUp(MouseEventArgs e)
    {
      Response response = (e.Buttons == MouseButtons.Primary) ?
        this.Owner.InternalPicker.RespondToMouseUp(e) : Response.Ignored;
      return response;
    }
    protected override Response HostKeyDown(KeyEventArgs e)
    {
      // Key events are forwarded regardless of any mouse state.
      return this.Owner.InternalPicker.RespondToKeyDown(e);
    }
    protected override Response HostKeyUp(KeyEventArgs e)
    {
      return this.Owner.InternalPicker.RespondToKeyUp(e);
    }

    /// <summary>
    /// Only horizontal panning and zooming are offered; vertical panning is not claimed by this
    /// control.
    /// </summary>
    public MotionType MotionTypes => MotionType.PanHorizontal | MotionType.Zoom;
    public RectangleF MotionBoundary => this.HostingBounds;

    public bool BeginPan(PointF from, out object state)
    {
      // The state is the picker's limits at the start of the gesture, and each ContinuePan
      // recomputes from this snapshot rather than from the current limits.
      state = this.Owner.InternalPicker.VisualLimits;
      return true;
    }
    public bool ContinuePan(PointF from, float dx, float dy, object state)
    {
      // The cast must match the tuple stored by BeginPan; any other state object would throw here.
      var oldValue = ((decimal Lower, decimal Upper))state;
      // Only dx is used, so the vertical part of the drag has no effect on the limits.
      var scrolled = new TrackF(from, from.Move(dx, 0));
      this.Owner.InternalPicker.VisualLimits = Movement.HorizontalLimitPan(this.HostingBounds, scrolled, oldValue);
      return true;
    }
    public bool BeginZoom(PointF from, out object state)
    {
      state = this.Owner.InternalPicker.VisualLimits;
      return true;
    }
    public bool ContinueZoom(PointF from, float factor, object state)
    {
      var oldValue = ((decimal Lower, decimal Upper))state;
      // The zoom factor travels to LimitZoom as the vertical offset of the track's end point.
      var scrolled = new TrackF(from, from.Move(0, factor));
      this.Owner.InternalPicker.VisualLimits = Movement.LimitZoom(this.HostingBounds, scrolled, oldValue);
      return true;
    }

    protected override bool DrawOnTop => false;

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      context.Graphics.SetClip(bounds);
      // The picker's background is made transparent so it paints nothing behind the numberline
      // inside the hosted area.
      this.Owner.InternalPicker.BackColour = Colors.Transparent;
      this.Owner.InternalPicker.Draw(context);
      context.Graphics.ResetClip();
    }
  }

  /// <summary>The unique ID number for the 
  /// <see cref="NumberPickerObject"/> class.</summary>
  [IoId("00000000-3C03-40E6-806B-C682D7556857")]
  public sealed class NumberPickerObject : Parameter<double>, ISolutionPriority
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberPickerObject"/> class.
    /// </summary>
    public NumberPickerObject() : this("num", 0.0)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberPickerObject"/> class.
    /// </summary>
    public NumberPickerObject(string userName, double number) : base(new Nomen(
      "Numberline", "A number picker with a numberline.", "Params", "Input", 0, UI.Rank.Obscure, null), Parameters.Access.Item)
    {
      this.UserName = userName;

      // Persistent data is seeded directly from the argument; the change handler is not yet
      // attached.
      this.PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, number);

      // The initial visible range spans ten million either side of the starting value; for
      // example, 3.0 gives limits -9999997 to 10000003.
      decimal lowerDefault = (decimal)(number - 1e7), upperDefault = (decimal)(number + 1e7);
      this.InternalPicker = new NumberPicker(new UiNumber(6, (decimal)number, lowerDefault, upperDefault))
      {
        ShowBalloon = true,
        GripColour = Colors.Crimson,
        SnapToTicks = true
      };
      // Value changes update the data and the solution, while display changes only trigger a
      // redraw.
      this.InternalPicker.PickerValueChanged += this.PickerValueChangedHandler;
      this.InternalPicker.PickerDisplayChanged += (sender, e) => this.ExpireDisplay();
    }

    protected override IAttributes CreateAttributes()
    {
      return new NumberPickerAttributes(this);
    }

    public NumberPicker InternalPicker { get; }
    /// <summary>
    /// The average of the picker's values; with a single value this is that value itself.
    /// </summary>
    public decimal InternalNumber => this.InternalPicker.Values.Average;

    public Color GripColour
    {
      get => this.InternalPicker.GripColour;
      set => this.InternalPicker.GripColour = value;
    }
    public bool SnapToTicks
    {
      get => this.InternalPicker.SnapToTicks;
      set => this.InternalPicker.SnapToTicks = value;
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      this.AppendUserNameInput(panel);
    }

    private void PickerValueChangedHandler(object sender, NumberPickerEventArgs e)
    {
      // The decimal average is converted to double for the parameter's data type.
      this.PersistentData = Data.Tree<double>.Empty.Add(Data.Path.Zero, (double)e.Picker.Values.Average);

      // Mutate Document
      this.Document?.Solution.DelayedExpire(this);
    }

    public NumberPickerObject(IReader reader) : base(reader)
    {
      // Only the number is restored; the picker is built through its decimal constructor, without
      // the ten-million limits the other constructor passes.
      decimal value = reader.Decimal128("InternalNumber");
      this.InternalPicker = new NumberPicker(value);

      // These setters forward to InternalPicker, so the picker must be created before they run.
      this.GripColour = reader.EtoColor("GripColour");
      this.SnapToTicks = reader.Boolean("SnapToTicks");

      this.InternalPicker.PickerValueChanged += this.PickerValueChangedHandler;
      this.InternalPicker.PickerDisplayChanged += (sender, e) => this.ExpireDisplay();
    }
    public override void Store(IWriter writer)
    {
      // Save our parent
      base.Store(writer);

      // The keys here must match the ones read in the reading constructor.
      writer.Boolean("SnapToTicks", this.SnapToTicks);
      writer.EtoColor("GripColour", this.GripColour);
      writer.Decimal128("InternalNumber", this.InternalNumber);
    }
  }
}
