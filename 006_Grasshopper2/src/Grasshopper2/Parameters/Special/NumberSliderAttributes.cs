/*
 * Canvas attributes that host the owner's slider control. They pass bounds and input events to the
 * slider's responder and wrap value changes in undo records. For a drag, an undo snapshot is taken
 * at mouse down only if the slider captures the mouse. That snapshot is registered on the first
 * drag step that actually changes the value, then dropped. Double-click opens an inline text
 * editor, and rotation gestures shift the slider's normalised position. Each draw copies the
 * owner's grip settings onto the slider before drawing it.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using Grasshopper2.Animation;
using Math = System.Math;

namespace Grasshopper2.Parameters.Special
{
  public sealed class NumberSliderAttributes : UserInputAttributes<NumberSliderObject>
  {
    /// <summary>
    /// Holds a snapshot waiting to be registered. It is null when no drag is active or when the
    /// drag has already been recorded.
    /// </summary>
    private NumberSliderObject.SliderNumberUndoAction? _dragAction;
    /// <summary>
    /// These hold the normalised position at the start of a rotation gesture and the degrees
    /// accumulated since then.
    /// </summary>
    private decimal _rotationAnchor;
    private decimal _rotationAccumulator;

    public NumberSliderAttributes(NumberSliderObject owner)
      : base(owner, 1) { }

    public override int MinimumHostingWidth
    {
      get
      {
        // For example, a grip width of 40 gives 90, which is raised to 100, while 70.2 gives
        // 120.2, which rounds up to 121.
        float wanted = Owner.InternalSlider.ImpliedGripSize.Width + 50;
        return Math.Max(100, (int)Math.Ceiling(wanted));
      }
    }

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      Owner.InternalSlider.Bounds = newBounds;
    }

    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      _dragAction = null;
      var response = Owner.InternalSlider.Responder.MouseDown(e);
      if (response == Response.Capture)
      {
        _dragAction = new NumberSliderObject.SliderNumberUndoAction(Owner);
      }
      return response;
    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      var initialNumber = Owner.InternalNumber;
      var response = Owner.InternalSlider.Responder.MouseDrag(e);
      var finalNumber = Owner.InternalNumber;
      // The record is added only once the value really changes, and clearing it keeps later steps
      // of the same drag from adding more.
      if (_dragAction is not null && initialNumber.Value != finalNumber.Value)
      {
        Owner.AddUndoRecord(new VerbNoun("Drag", "Slider"), _dragAction);
        _dragAction = null;
      }
      return response;
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      // A click without movement drops the unused snapshot, so it leaves no undo record.
      _dragAction = null;
      return Owner.InternalSlider.Responder.MouseUp(e);
    }

    protected override Response HostKeyDown(KeyEventArgs e)
    {
      return Owner.InternalSlider.Responder.KeyDown(e);
    }

    protected override Response HostKeyUp(KeyEventArgs e)
    {
      return Owner.InternalSlider.Responder.KeyUp(e);
    }

    protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
    {
      if (Editor.Instance?.Canvas is not Canvas canvas) return Response.Ignored;

      var number = Owner.InternalNumber;
      var originalValue = number.Value;
      // The snapshot is taken before any edit and registered at most once per editor session,
      // guarded by undoRecorded.
      var undoSnapshot = new NumberSliderObject.SliderNumberUndoAction(Owner);
      var undoRecorded = false;
      var initialText = number.FormatValue(originalValue);

      // Text that fails to parse returns the failure and leaves the value alone. The second
      // callback restores the value the editor opened with, if it differs.
      canvas.ShowInlineEditor(Stack[3], initialText,
        text =>
        {
          var result = Parsing.Interpret.Number(Parsing.Fragments.Create(
            text,
            Parsing.Fragmentation.Default));
          if (!result.Success) return result;

          var newValue = (decimal)result.Value;
          if (Owner.InternalNumber.Value != newValue)
          {
            Owner.InternalSlider.Values.Assign(newValue);
            if (!undoRecorded)
            {
              Owner.AddUndoRecord(new VerbNoun("Edit", "Slider"), undoSnapshot);
              undoRecorded = true;
            }
          }
          return result;
        },
        () =>
        {
          if (Owner.InternalNumber.Value != originalValue)
          {
            Owner.InternalSlider.Values.Assign(originalValue);
          }
        });
      return Response.Handled;
    }

    protected override Response HostRotation(ResponseRotationArgs e)
    {
      // Rotations below 0.0001 are ignored.
      if (Math.Abs(e.Rotation) < 0.0001f) return Response.Ignored;

      var limits = Owner.InternalSlider.Limits;
      // A new gesture resets the accumulator and anchors on the current position, so rotation is
      // measured from where the gesture began.
      if (e.IsNewGesture)
      {
        _rotationAccumulator = 0m;
        _rotationAnchor = limits.NormalisedValue;
      }

      _rotationAccumulator += (decimal)e.Rotation;
      // 180 degrees spans the whole normalised range. For example, an anchor of 0.25 plus 45
      // degrees gives 0.5.
      decimal newNormalised = _rotationAccumulator / 180m;
      limits = limits.WithNormalisedValue(_rotationAnchor + newNormalised);
      // Each rotation event adds its own record, built before SetLimits so that it holds the
      // previous value.
      Owner.AddUndoRecord(new VerbNoun("Rotate", "Slider"), new NumberSliderObject.SliderNumberUndoAction(Owner));
      Owner.InternalSlider.SetLimits(limits);
      e.Invalidate();
      return Response.Handled;
    }

    protected override bool DrawOnTop => true;

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // The background and rail are hidden, and the owner's grip settings are reapplied on every
      // draw, so changes on the owner appear without separate syncing.
      Owner.InternalSlider.BackColour = Colors.Transparent;
      Owner.InternalSlider.RailDisplay = UI.Slider.SliderRailDisplay.None;
      Owner.InternalSlider.GripColour = Owner.GripColour;
      Owner.InternalSlider.GripDisplay = Owner.GripDisplay;
      Owner.InternalSlider.SlabThickness = skin.Shape.Thickness;
      Owner.InternalSlider.Draw(context);
    }
  }
}
