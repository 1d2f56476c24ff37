/*
 * Forwards mouse, key and nested pan/zoom input to the owner's internal number picker and turns
 * the value changes that result into undo records. Each gesture holds one pending undo action,
 * created on a capturing mouse down, on each key down, or at the start of a pan or zoom. After
 * every step, RecordUndo compares the number before and after and submits the pending action the
 * first time they differ. It then clears the action, so the rest of that gesture adds no more
 * records. Drawing clips the picker to its bounds but draws its balloon unclipped.
 */
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class NumberPickerAttributes : UserInputAttributes<NumberPickerObject>, INestedNavigation
  {
    public NumberPickerAttributes(NumberPickerObject owner) : base(owner, 1) { }

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      Owner.InternalPicker.Bounds = newBounds;
    }

    /// <summary>
    /// Record a single undo step for an in-progress drag/drag session.
    /// Finalises <paramref name="pending"/> to null once it has been turned into an undo record.
    /// </summary>
    private void RecordUndo(decimal before, ref NumberPickerObject.NumberPickerUndoAction pending, string verb)
    {
      // Null means this gesture has already been recorded, or the mouse down did not capture.
      if (pending is null) { return; }
      // An unchanged number keeps the action pending for a later step. For example, a drag
      // reporting 5, 5, 5.2, 5.4 from a start of 5 records one "Drag" step at 5.2 and nothing
      // after.
      if (before == Owner.InternalNumber) { return; }
      Owner.AddUndoRecord(new Undo.VerbNoun(verb, "Numberline"), pending);
      pending = null;
    }

    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) { return Response.Ignored; }

      // Clears any action left by an earlier drag, since mouse up does not clear it.
      _dragAction = null;
      Response response = Owner.InternalPicker.Responder.MouseDown(e);
      // Created only when the picker takes capture, so uncaptured drags record nothing.
      if (response == Response.Capture) { _dragAction = new NumberPickerObject.NumberPickerUndoAction(Owner); }
      return response;
    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) { return Response.Ignored; }

      decimal before = Owner.InternalNumber;
      Response response = Owner.InternalPicker.Responder.MouseDrag(e);
      RecordUndo(before, ref _dragAction, "Drag");
      return response;
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) { return Response.Ignored; }
      return Owner.InternalPicker.Responder.MouseUp(e);
    }

    protected override void HostMouseOver(ResponseMouseArgs e)
    {
      Owner.InternalPicker.Responder.MouseOver(e);
    }

    protected override void HostMouseLeave()
    {
      Owner.InternalPicker.Responder.MouseLeave();
    }

    protected override Response HostKeyDown(KeyEventArgs e)
    {
      decimal before = Owner.InternalNumber;
      // A fresh action per key press, so each press that changes the number becomes its own
      // "Nudge" step.
      NumberPickerObject.NumberPickerUndoAction pending = new NumberPickerObject.NumberPickerUndoAction(Owner);
      Response response = Owner.InternalPicker.Responder.KeyDown(e);
      RecordUndo(before, ref pending, "Nudge");
      return response;
    }

    protected override Response HostKeyUp(KeyEventArgs e) => Owner.InternalPicker.Responder.KeyUp(e);

    private NumberPickerObject.NumberPickerUndoAction _dragAction;

    /// <summary>
    /// Only horizontal panning and zooming are claimed, limited to the hosting bounds.
    /// </summary>
    MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal | MotionType.Zoom;

    RectangleF INestedNavigation.MotionBoundary => HostingBounds;

    /// <summary>Capture pan/zoom state so every incremental pan/zoom step can be
    /// merged into a single undo record on the owner.</summary>
    private sealed class NavigationState
    {
      public decimal Centre;
      public decimal Scale;
      public NumberPickerObject.NumberPickerUndoAction Undo;
    }

    /// <summary>
    /// Centre and Scale are taken at gesture start, and each continue call works from these, so dx
    /// and factor are treated as totals since the start rather than increments.
    /// </summary>
    private NavigationState BeginNavigation() => new NavigationState
    {
      Centre = Owner.InternalPicker.Centre,
      Scale = Owner.InternalPicker.Scale,
      Undo = new NumberPickerObject.NumberPickerUndoAction(Owner),
    };

    bool INestedNavigation.BeginPan(PointF from, out object state)
    {
      state = BeginNavigation();
      return true;
    }

    bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
    {
      NavigationState s = (NavigationState)state;
      decimal before = Owner.InternalNumber;
      // Scale acts as number units per unit of dx. For example, a start centre of 10, a scale of
      // 0.5 and dx 4 give a centre of 8.
      Owner.InternalPicker.Centre = s.Centre - (decimal)dx * s.Scale;
      Owner.InternalPicker.SnapBackWhenIdle();
      // Records only if panning changed the picker's number.
      RecordUndo(before, ref s.Undo, "Pan");
      return true;
    }

    bool INestedNavigation.BeginZoom(PointF from, out object state)
    {
      state = BeginNavigation();
      return true;
    }

    bool INestedNavigation.ContinueZoom(PointF from, float factor, object state)
    {
      NavigationState s = (NavigationState)state;
      decimal before = Owner.InternalNumber;
      // Zoom starts from the start scale each time, not the previous step's scale.
      Owner.InternalPicker.Scale = UI.Numberline.NumberPicker.Zoom(s.Scale, factor);
      Owner.InternalPicker.SnapBackWhenIdle();
      RecordUndo(before, ref s.Undo, "Zoom");
      return true;
    }

    protected override bool DrawOnTop => true;

    protected override void DrawHostedControl(Eto.Drawing.Context context, Skin skin, RectangleF bounds)
    {
      context.Graphics.SetClip(bounds);
      // The background is made transparent on every draw before the picker paints.
      Owner.InternalPicker.BackColour = Colors.Transparent;
      Owner.InternalPicker.Draw(context);
      context.Graphics.ResetClip();
      // Drawn after the clip is reset so the balloon can extend beyond the hosting bounds, edged
      // in the skin's shade for this owner.
      Owner.InternalPicker.DrawBalloon(context, skin.Shades[Owner].Edge);
    }
  }
}
