using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.UI.Typography;
using EtoDrawing = Eto.Drawing;
using EtoForms = Eto.Forms;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// The attributes of a <see cref="ScribbleObject"/>: its typeset, its layout and its painter, following the
  /// <strong>Layout/Draw</strong> model of <see cref="Attributes{T}"/>.
  /// </summary>
  /// <remarks>
  /// The typeset depends only on the contents, the fonts, the wrap width and the alignment. The placed text adds
  /// the pivot and the angle, so moving or rotating a scribble only replaces the placed text, not the typeset.
  /// A selected scribble shows a dashed frame with width grips at its left and right and a rotate grip at its
  /// top right corner.
  /// </remarks>
  public sealed class ScribbleAttributes : Attributes<ScribbleObject>, IResponsive, IMouseDwellAttributes, ICursorAwareAttributes
  {
    private const float FramePadding = 4.0f;        // local pixels of frame beyond the typeset's frame.
    private const float GripRadius = 5.0f;          // local pixels; a rotate grip's radius.
    private const float PillHalfWidth = 3.5f;       // local pixels, from the frame's axis to a gripped end.
    private const float PillHalfHeight = 7.0f;      // local pixels, from the frame's middle to a gripped end.
    private const float GripHitRadius = 7.0f;       // screen pixels, scaled by the inverse zoom.

    public ScribbleAttributes(ScribbleObject scribble)
      : base(scribble)
    {
      Responder = new ScribbleResponder(this);
    }

    public Responses Responder { get; }

    // State.
    private ScribbleTypeset _typeset;
    private ScribbleText _text;
    private float _unit = 1.0f; // The inverse zoom captured by the painter, used to size grip hit tests.

    /// <summary>
    /// Whether the grips are shown and respond to the mouse.
    /// </summary>
    private bool GripsVisible => Owner.Selected && Owner.Activity == ObjectActivity.Enabled;

    protected override void PivotMoved(global::Eto.Drawing.PointF oldPivot, global::Eto.Drawing.PointF newPivot)
    {
      base.PivotMoved(oldPivot, newPivot);
      _text = null;
    }

    public override void InvalidateLayout()
    {
      _typeset = null;
      _text = null;
    }

    /// <summary>
    /// Marks the placed text for replacement while keeping the typeset, for changes of the pivot or the angle.
    /// </summary>
    internal void InvalidatePlacement()
    {
      _text = null;
    }

    /// <summary>Pivots move in continuous world space.</summary>
    protected override bool IntegerPivot => false;

    /// <summary>
    /// Typesets the contents if needed, then places the typeset at the pivot and the angle and takes its bounds.
    /// </summary>
    public override void Layout(Shape shape)
    {
      if (_typeset == null)
      {
        // Changing the typeset always invalidates the placed text as well, since the placed text
        // is built from it.
        _typeset = new ScribbleTypeset(Owner.Text, Owner.CreateTypesetFonts(), Owner.WrapWidth, Owner.TextAlign);
        _text = null;
      }

      if (_text == null)
      {
        _text = new ScribbleText(_typeset, Pivot, Owner.TextAngle);
        // Bounds are taken only when the text is placed, so moving or rotating a scribble
        // refreshes them through the placed text.
        Bounds = _text.Bounds;
      }
    }

    /// <summary>
    /// The placed text, laying out first if there is none.
    /// </summary>
    private ScribbleText EnsureText()
    {
      if (_text == null)
        Layout(null);

      return _text;
    }

    /// <summary>
    /// The tilted boxes of the laid out lines.
    /// </summary>
    internal TiltBox[] LineBoxes => EnsureText().LineBoxes;

    /// <summary>
    /// The colour the text is drawn in within a skin, with a fallback where the scribble has no colour family.
    /// </summary>
    internal global::Eto.Drawing.Color ResolveTextColour(Skin skin, global::Eto.Drawing.Color fallback) =>
      ResolveFamily(Owner.TextColour, skin, fallback);

    /// <summary>
    /// The width the contents would take if they were not wrapped.
    /// </summary>
    internal float NaturalWidth
    {
      get
      {
        if (_typeset == null)
          Layout(null);

        return _typeset.NaturalWidth;
      }
    }

    public override bool Intersects(global::Eto.Drawing.RectangleF box)
    {
      // These tests use only text that has already been laid out; a scribble with no placed text
      // hits nothing.
      var text = _text;
      return text != null && text.Intersects(box);
    }

    public override bool IsCoincident(global::Eto.Drawing.PointF point)
    {
      var text = _text;
      if (text == null)
        return false;

      if (text.Contains(point))
        return true;

      return GripsVisible && GripAt(point) != ScribbleGrip.None;
    }

    public override bool IsContained(global::Eto.Drawing.RectangleF box)
    {
      var text = _text;
      return text != null && box.Contains(text.Bounds);
    }

    /// <summary>Only scribbles at a multiple of a quarter turn snap.</summary>
    public override bool Snappable => Owner.TextAngle % 90 == 0;

    public override bool ShowTooltipAt(global::Eto.Drawing.PointF point)
    {
      if (GripsVisible)
      {
        switch (GripAt(point))
        {
          case ScribbleGrip.Left:
          case ScribbleGrip.Right:
            UI.Tooltip.Frame.Show(Owner.Icon, "Wrap Width", "Drag to set the width at which the text wraps, or double click to type a width. The opposite edge stays where it is.", false, false);
            return true;

          case ScribbleGrip.Rotate:
            UI.Tooltip.Frame.Show(Owner.Icon, "Angle", "Drag to rotate the text about its centre. Hold Shift to snap to multiples of fifteen degrees.", false, false);
            return true;
        }
      }

      DefaultTooltipContent(point, out var icon, out var title, out var description, out _, out _, out _);
      description = description + Environment.NewLine + Environment.NewLine + "Double click to edit the contents. Select the scribble to reveal the width and rotation grips.";

      var lines = new List<LazyStrings>();
      foreach (var line in ArrayEx.Convert(StringExtensionMethods.SplitLines(Owner.Text), s => s.Trim()))
        lines.Add(new LazyStrings((LazyString)line, null));

      UI.Tooltip.Frame.Show(icon, title, description, lines.ToArray(), false, false);
      return true;
    }

    /// <summary>
    /// Draws the scribble within the shade of the skin. A selected scribble is drawn over its outline in the
    /// shade's text colour. Otherwise each box takes its explicit colour, or the math, code or text colour
    /// according to its traits.
    /// </summary>
    public override void Draw(Context context, Skin skin)
    {
      Layout(skin.Shape);
      // The inverse zoom is captured here for hit tests on the grips between draws.
      _unit = context.ZoomInverse;

      var text = _text;
      var scribble = Owner;
      var shade = skin.Shades[scribble];
      var selected = scribble.Selected;

      var textColour = ResolveFamily(scribble.TextColour, skin, shade.Text);
      var mathColour = ResolveFamily(scribble.MathColour, skin, textColour);
      var codeColour = ResolveFamily(scribble.CodeColour, skin, textColour);

      // A selected scribble is filled and outlined first, so the text is drawn over its outline.
      if (selected)
      {
        var outline = text.Outline;
        context.Graphics.FillPath(shade.Apex, outline);
        context.Graphics.DrawPath(shade.Edge, outline);
      }

      text.Draw(context.Graphics, box => selected
        ? shade.Text
        : box.Traits.HasFlag(TeXBoxTraits.ExplicitColour)
          ? box.Colour
          : box.Traits.HasFlag(TeXBoxTraits.Math)
            ? mathColour
            : box.Traits.HasFlag(TeXBoxTraits.Code)
              ? codeColour
              : textColour);

      DrawFrame(context, text, shade);
    }

    /// <summary>
    /// Settles what a family comes to in a skin: the fallback where there is no family, the light end of the
    /// family against a dark background and its dark end otherwise.
    /// </summary>
    private static global::Eto.Drawing.Color ResolveFamily(Grasshopper2.Eto.Drawing.OpenColor.Family family, Skin skin, global::Eto.Drawing.Color fallback) =>
      family is Grasshopper2.Eto.Drawing.OpenColor.Family.Flat
        ? fallback
        : skin.Canvas.Background.GetLuminance() < 0.3f
          ? Grasshopper2.Eto.Drawing.OpenColor.Create(family, 2)
          : Grasshopper2.Eto.Drawing.OpenColor.Create(family, 9);

    /// <summary>
    /// The constant-width dashed frame of the scribble, with handles at its left and right ends and a rotate grip
    /// at its top right corner. The handles are solid pills at the frame's middle height, the rotate grip is a
    /// solid circle. Every metric below is in local pixels and is scaled by the inverse zoom.
    /// </summary>
    private void DrawFrame(Context context, ScribbleText text, Shade shade)
    {
      // A hovered or dragged grip shows the frame at full weight, otherwise a selected scribble shows it faintly.
      var target = 0.0f;
      if (GripsVisible)
        target = _hover != ScribbleGrip.None || _drag != ScribbleGrip.None ? 1.0f : 0.4f;

      // A new animation target is set only when it differs from the current one, so an animation
      // that is already running is not restarted on every frame.
      if (!_fade.Value1.Equals(target))
        _fade += target;

      var alpha = context.Animate(_fade);
      // A frame that has faded out is not drawn at all.
      if (alpha < 0.01f)
        return;

      var size = context.ZoomInverse;
      var frame = LocalFrame(text);
      var edge = shade.Edge.WithA(shade.Edge.A * alpha);
      var apex = shade.Apex.WithA(shade.Apex.A * alpha);

      var corners = new[]
      {
        text.ToWorld(frame.TopLeft),
        text.ToWorld(frame.TopRight),
        text.ToWorld(frame.BottomRight),
        text.ToWorld(frame.BottomLeft)
      };

      using (var pen = new global::Eto.Drawing.Pen(edge, size))
      {
        pen.SetDash(new[] { 3.0f, 2.0f });
        context.Graphics.DrawPolygon(pen, corners);
      }

      foreach (var grip in new[] { ScribbleGrip.Left, ScribbleGrip.Right, ScribbleGrip.Rotate })
      {
        var local = GripLocal(grip, frame);
        var scale = _hover == grip ? 1.3f : 1.0f;

        if (grip == ScribbleGrip.Rotate)
        {
          var radius = GripRadius * size * scale;
          var centre = text.ToWorld(local);
          context.Graphics.FillCircle(edge, new CircleF(centre, radius));
          // The inner fill is one screen pixel smaller than the outer fill, leaving an
          // edge-coloured ring of that width.
          context.Graphics.FillCircle(apex, new CircleF(centre, radius - size));
        }
        else
        {
          var halfWidth = PillHalfWidth * size * scale;
          var halfHeight = PillHalfHeight * size * scale;
          context.Graphics.FillPolygon(edge, Pill(text, local, halfWidth, halfHeight));
          context.Graphics.FillPolygon(apex, Pill(text, local, halfWidth - size, halfHeight - size));
        }
      }
    }

    /// <summary>
    /// A stadium about a point in local space, of a half width and a half height, carried into the world point
    /// by point, so that it turns with the scribble.
    /// </summary>
    private static global::Eto.Drawing.PointF[] Pill(ScribbleText text, global::Eto.Drawing.PointF centre, float halfWidth, float halfHeight)
    {
      // The straight sides take up what is left of the half height after the round ends. For
      // example, a half width of 3.5 and a half height of 7 leave straight sides reaching 3.5
      // above and below the centre.
      var straight = Math.Max(0.0f, halfHeight - halfWidth);
      var points = new List<global::Eto.Drawing.PointF>(18);

      // The top arc runs from pi to zero over nine points, and the bottom arc from zero to pi,
      // which together close the outline in order.
      for (var i = 0; i <= 8; i++)
      {
        var theta = Math.PI * (1.0 - i / 8.0);
        points.Add(text.ToWorld(centre.Move((float)(halfWidth * Math.Cos(theta)), (float)(straight + halfWidth * Math.Sin(theta)))));
      }

      for (var i = 0; i <= 8; i++)
      {
        var theta = Math.PI * i / 8.0;
        points.Add(text.ToWorld(centre.Move((float)(halfWidth * Math.Cos(theta)), (float)(-straight - halfWidth * Math.Sin(theta)))));
      }

      return points.ToArray();
    }

    private enum ScribbleGrip
    {
      None = -1,
      Left,
      Right,
      Rotate
    }

    /// <summary>
    /// The place of a grip on the frame, in local space.
    /// </summary>
    private static global::Eto.Drawing.PointF GripLocal(ScribbleGrip grip, global::Eto.Drawing.RectangleF frame) => grip switch
    {
      ScribbleGrip.Left => new(frame.Left, frame.MiddleY),
      ScribbleGrip.Right => new(frame.Right, frame.MiddleY),
      ScribbleGrip.Rotate => new(frame.Right, frame.Top),
      _ => frame.Center
    };

    /// <summary>
    /// The dashed frame in local space: the typeset's frame with some padding around it.
    /// </summary>
    private static global::Eto.Drawing.RectangleF LocalFrame(ScribbleText text)
    {
      var frame = text.Typeset.Frame;
      frame.Inflate(FramePadding, FramePadding);
      return frame;
    }

    private ScribbleGrip GripAt(global::Eto.Drawing.PointF point)
    {
      var text = _text;
      if (text == null)
        return ScribbleGrip.None;

      var frame = LocalFrame(text);
      // The hit radius is in screen pixels, so it is scaled by the inverse zoom that the last draw
      // captured.
      var hit = GripHitRadius * _unit;

      // The rotate grip takes precedence where grips overlap.
      if (text.ToWorld(GripLocal(ScribbleGrip.Rotate, frame)).Distance(point) <= hit)
        return ScribbleGrip.Rotate;

      if (text.ToWorld(GripLocal(ScribbleGrip.Left, frame)).Distance(point) <= hit)
        return ScribbleGrip.Left;

      return text.ToWorld(GripLocal(ScribbleGrip.Right, frame)).Distance(point) <= hit
        ? ScribbleGrip.Right
        : ScribbleGrip.None;
    }

    /// <summary>
    /// Begins a drag on a grip, remembering the state before the drag and recording the undo.
    /// </summary>
    private void BeginDrag(ScribbleGrip grip, global::Eto.Drawing.PointF point)
    {
      var text = EnsureText();

      _drag = grip;
      _hover = grip;
      _dragStart = point;
      // The transform, its inverse and the frame are kept from the start of the drag because
      // ContinueDrag replaces the placed text, and with it the transform, on every step.
      _dragTransform = text.Transform;
      _dragInverse = global::Eto.Drawing.Matrix.Inverse(text.Transform);
      _dragFrame = text.Typeset.Frame;
      _dragPivot0 = Pivot;
      _dragWidth0 = Owner.WrapWidth;
      _dragAngle0 = Owner.TextAngle;

      if (grip == ScribbleGrip.Rotate)
      {
        // A rotation records only the angle; the pivot is unchanged since the text turns about it.
        Owner.AddUndoRecord(
          new Undo.VerbNoun("Rotate", "Scribble"),
          new Undo.Actions.PropertyAction(Owner, nameof(Owner.TextAngle), Undo.Effects.ExpireLayout, false));
        return;
      }

      // A resize records both the width and the pivot, because the pivot moves to keep the
      // opposite edge in place.
      Owner.Document?.Undo.Do(
        new Undo.VerbNoun("Resize", "Scribble"),
        new Undo.Action[]
        {
          new Undo.Actions.PropertyAction(Owner, nameof(Owner.WrapWidth), Undo.Effects.ExpireLayout, false),
          new Undo.Actions.PivotAction(Owner)
        });

      _resizer = CreateResizer(text, grip, point);
    }

    /// <summary>
    /// The snapping frame a width grip resizes through, or null where the scribble is not at a multiple of a
    /// quarter turn. The frame is the world rectangle around the frame corners, resized along whichever world
    /// axis the grip lies on, with the opposite edge fixed.
    /// </summary>
    private ResizingFrame CreateResizer(ScribbleText text, ScribbleGrip grip, global::Eto.Drawing.PointF point)
    {
      // Scribbles that are not at a multiple of a quarter turn have no axis-aligned frame, so
      // their width drags fall back to the unsnapped path in ContinueDrag.
      if (Owner.TextAngle % 90 != 0)
        return null;

      var left = float.MaxValue;
      var right = float.MinValue;
      var bottom = float.MaxValue;
      var top = float.MinValue;
      foreach (var corner in text.FrameCorners)
      {
        left = Math.Min(left, corner.X);
        right = Math.Max(right, corner.X);
        bottom = Math.Min(bottom, corner.Y);
        top = Math.Max(top, corner.Y);
      }

      var rectangle = global::Eto.Drawing.RectangleF.FromSides(left, bottom, right, top);

      var world = text.ToWorld(GripLocal(grip, LocalFrame(text)));
      var dx = world.X - rectangle.Center.X;
      var dy = world.Y - rectangle.Center.Y;
      // The grip lies along the world axis on which it is further from the rectangle's centre; at
      // a quarter turn the width grips sit on either the horizontal or the vertical axis.
      _resizerAlongX = Math.Abs(dx) > Math.Abs(dy);

      global::Eto.Drawing.SizeF minimum;
      global::Eto.Drawing.SizeF maximum;
      if (_resizerAlongX)
      {
        // The span across the grip's axis is pinned by giving the same minimum and maximum, so the
        // snapping frame only resizes along the width.
        minimum = new global::Eto.Drawing.SizeF(20.0f, rectangle.Height);
        maximum = new global::Eto.Drawing.SizeF(float.MaxValue, rectangle.Height);
      }
      else
      {
        minimum = new global::Eto.Drawing.SizeF(rectangle.Width, 20.0f);
        maximum = new global::Eto.Drawing.SizeF(rectangle.Width, float.MaxValue);
      }

      Document document = Owner.Document;
      // The scribble's own id is excluded so that it does not snap to itself.
      SnappingConstraints snapping = document == null ? null : SnappingConstraints.CreateFromDocument(document, new[] { Owner.InstanceId });

      var resizer = new ResizingFrame(
        rectangle,
        minimum,
        maximum,
        snapping,
        SnappingSettings.Current);

      resizer.Begin(
        point,
        _resizerAlongX && dx < 0.0f,
        !_resizerAlongX && dy < 0.0f,
        _resizerAlongX && dx > 0.0f,
        !_resizerAlongX && dy > 0.0f);

      return resizer;
    }

    /// <summary>
    /// Removes the snapping feedback from the canvas.
    /// </summary>
    private static void ClearSnapActions()
    {
      var canvas = Editor.Instance?.Canvas;
      if (canvas == null)
        return;

      canvas.SnapXAction = null;
      canvas.SnapYAction = null;
    }

    private void ContinueDrag(global::Eto.Drawing.PointF point, EtoForms.Keys modifiers)
    {
      switch (_drag)
      {
        case ScribbleGrip.Left:
        case ScribbleGrip.Right:
        {
          if (_resizer != null)
          {
            _resizer.Continue(point);
            var resized = _resizer.Resized;
            // With the frame at a quarter turn, the resized rectangle's extent along the grip's
            // world axis is the wrap width, and its centre is the new pivot; the typeset and
            // placed text must both be dropped because the width changed.
            Owner.WrapWidth = _resizerAlongX ? resized.Width : resized.Height;
            _typeset = null;
            Pivot = resized.Center;
            _text = null;
            Owner.OnLayoutChanged();
            return;
          }

          // Without snapping, the point is taken into the frame as it was when the drag began, and the
          // opposite edge of the frame stays where it was.
          var local = _dragInverse.TransformPoint(point);
          var left = _dragFrame.Left;
          var right = _dragFrame.Right;

          if (_drag == ScribbleGrip.Right)
            right = local.X - FramePadding;
          else
            left = local.X + FramePadding;

          var width = right - left;
          // The width never drops below 20 local pixels; the grip being dragged is the edge that
          // gives way, so the opposite edge still stays put. For example, with left at 0 and the
          // right grip dragged to 12, right becomes 20.
          if (width < 20.0f)
          {
            width = 20.0f;
            if (_drag == ScribbleGrip.Right)
              right = left + width;
            else
              left = right - width;
          }

          // The new pivot is the middle of the kept and moved edges, carried into the world at
          // local height zero, so the scribble grows about its fixed edge rather than about its
          // centre.
          var centre = _dragTransform.TransformPoint(new global::Eto.Drawing.PointF(0.5f * (left + right), 0.0f));
          Owner.WrapWidth = width;
          _typeset = null;
          Pivot = centre;
          _text = null;
          Owner.OnLayoutChanged();
          break;
        }

        case ScribbleGrip.Rotate:
        {
          var pivot = _dragPivot0;
          // The angle is measured about the pivot from the start of the drag and added to the
          // angle at that time, so the result does not accumulate rounding across steps. For
          // example, a start at 0 degrees from the pivot and a pointer now at 30 degrees adds 30
          // to the starting angle.
          var start = Math.Atan2(_dragStart.Y - pivot.Y, _dragStart.X - pivot.X);
          var now = Math.Atan2(point.Y - pivot.Y, point.X - pivot.X);
          var angle = _dragAngle0 + (now - start) * 180.0 / Math.PI;

          // Shift snaps to fifteen degree steps.
          int rounded;
          if (modifiers.HasFlag(EtoForms.Keys.Shift))
            rounded = 15 * (int)Math.Round(angle / 15.0);
          else
            rounded = (int)Math.Round(angle);

          // The angle is an integer, so small pointer motions often round to the same value and
          // need no new layout.
          if (Owner.TextAngle != rounded)
          {
            Owner.TextAngle = rounded;
            InvalidatePlacement();
            Owner.OnLayoutChanged();
          }

          break;
        }
      }
    }

    /// <summary>Releases a drag, leaving the change in place.</summary>
    private void EndDrag()
    {
      _drag = ScribbleGrip.None;
      _resizer = null;
      // The snap feedback is removed from the canvas when the drag ends.
      ClearSnapActions();
    }

    /// <summary>
    /// Opens an editor for the width of a scribble right beside the grip that was double clicked, pre-filled with
    /// the current width rounded off to a whole number.
    /// </summary>
    private void ShowWidthEditor(ScribbleGrip grip)
    {
      var canvas = Editor.Instance?.Canvas;
      if (canvas is null)
        return;

      var text = EnsureText();
      var transform = text.Transform;
      var frame0 = text.Typeset.Frame;
      var pivot0 = Pivot;
      var width0 = Owner.WrapWidth;
      var undoWidth = new Undo.Actions.PropertyAction(Owner, nameof(Owner.WrapWidth), Undo.Effects.ExpireLayout, false);
      var undoPivot = new Undo.Actions.PivotAction(Owner);
      var undoRecorded = false;

      void Apply(float width, global::Eto.Drawing.PointF pivot)
      {
        Owner.WrapWidth = width;
        _typeset = null;
        Pivot = pivot;
        _text = null;
        Owner.OnLayoutChanged();
      }

      // An unwrapped scribble shows its natural width so that typing it back gives the same lines.
      var initial = ((int)Math.Round(Owner.Wrapped ? Owner.WrapWidth : text.Typeset.NaturalWidth)).ToString(CultureInfo.InvariantCulture);

      var bounds = EtoDrawing.RectangleF.FromCenter(
        text.ToWorld(GripLocal(grip, LocalFrame(text))),
        new EtoDrawing.SizeF(60.0f, 20.0f));

      canvas.ShowInlineEditor(
        bounds,
        initial,
        input =>
        {
          var result = Interpret.Number(Fragments.Create(input, Fragmentation.Default));
          if (!result.Success)
            return result;

          // Typed widths below 20 are raised to 20, the same minimum as for dragging.
          var width = Math.Max((float)result.Value, 20.0f);

          // The opposite edge of the frame stays where it is.
          var left = frame0.Left;
          var right = frame0.Right;

          if (grip == ScribbleGrip.Right)
            right = left + width;
          else
            left = right - width;

          var centre = transform.TransformPoint(new global::Eto.Drawing.PointF(0.5f * (left + right), 0.0f));

          // The changes are recorded only when something would actually change with them: merely reaching
          // the editor should not add an entry to the undo stack.
          if (Owner.WrapWidth != width || Pivot != centre)
          {
            if (!undoRecorded)
            {
              Owner.Document?.Undo.Do(
                new Undo.VerbNoun("Resize", "Scribble"),
                new Undo.Action[] { undoWidth, undoPivot });
              undoRecorded = true;
            }

            Apply(width, centre);
          }

          return result;
        },
        () =>
        {
          // Puts back anything the live updates had already done.
          if (Owner.WrapWidth != width0 || Pivot != pivot0)
            Apply(width0, pivot0);
        });
    }

    /// <summary>Cancels a drag, putting every property back the way it was before the drag began.</summary>
    private void CancelDrag()
    {
      // The properties are set directly, without adding an undo record.
      switch (_drag)
      {
        case ScribbleGrip.Left:
        case ScribbleGrip.Right:
          Owner.WrapWidth = _dragWidth0;
          _typeset = null;
          Pivot = _dragPivot0;
          _text = null;
          break;

        case ScribbleGrip.Rotate:
          Owner.TextAngle = _dragAngle0;
          InvalidatePlacement();
          break;
      }

      _drag = ScribbleGrip.None;
      _resizer = null;
      ClearSnapActions();
      // The layout change is raised once, after the properties have been restored and the snap
      // lines cleared.
      Owner.OnLayoutChanged();
    }

    /// <summary>
    /// Tracks the grip under the resting pointer, or the dragged grip during a drag, and reports whether it changed.
    /// </summary>
    bool IMouseDwellAttributes.RespondToMouseDwell(global::Eto.Drawing.PointF control, global::Eto.Drawing.PointF content)
    {
      var grip = ScribbleGrip.None;
      // During a drag, the dragged grip stays the hovered one even when the pointer leaves it, so
      // the frame stays at full weight.
      if (_drag != ScribbleGrip.None)
        grip = _drag;
      else if (GripsVisible)
        grip = GripAt(content);

      if (_hover == grip)
        return false;

      _hover = grip;
      return true;
    }

    /// <summary>
    /// The cursor for the grip under the pointer: a resize cursor for the width grips and a crosshair for the
    /// rotate grip.
    /// </summary>
    EtoForms.Cursor ICursorAwareAttributes.CursorAt(global::Eto.Drawing.PointF point)
    {
      if (!GripsVisible)
        return null;

      switch (GripAt(point))
      {
        case ScribbleGrip.Left:
        case ScribbleGrip.Right:
          return ResizeCursor();
        case ScribbleGrip.Rotate:
          return EtoForms.Cursors.Crosshair;
        default:
          return null;
      }
    }

    /// <summary>
    /// The resize cursor closest to the direction of the width at the scribble's current angle.
    /// </summary>
    private EtoForms.Cursor ResizeCursor()
    {
      // The angle is folded into the range from -90 to 90, since a width direction and its
      // opposite take the same cursor.
      var angle = Maths.Wrap(Owner.TextAngle, -90, 90);
      var lean = Math.Abs(angle);

      if (lean < 22.5)
        return EtoForms.Cursors.SizeLeft;

      if (lean > 67.5)
        return EtoForms.Cursors.SizeTop;

      return angle <= 0
        ? EtoForms.Cursors.SizeTopRight
        : EtoForms.Cursors.SizeTopLeft;
    }

    // The state at the start of a drag.
    private global::Eto.Drawing.PointF _dragStart;
    private global::Eto.Drawing.IMatrix _dragTransform;
    private global::Eto.Drawing.IMatrix _dragInverse;
    private global::Eto.Drawing.RectangleF _dragFrame;
    private global::Eto.Drawing.PointF _dragPivot0;
    private float _dragWidth0;
    private int _dragAngle0;

    // A width drag's snapping frame, absent where the scribble is not at a multiple of a quarter turn.
    private ResizingFrame _resizer;
    private bool _resizerAlongX;

    private ScribbleGrip _hover = ScribbleGrip.None;
    private Animated<float> _fade = Animators.Finished(0.0f, Duration.Fast, Motion.Linear);
    private ScribbleGrip _drag = ScribbleGrip.None;

    /// <summary>
    /// The contents of a scribble together with its font, style, alignment, colour and angle toolbars, offered
    /// for editing in a dialog.
    /// </summary>
    private sealed class EditDialog : EtoForms.Dialog<bool>
    {
      public EditDialog(ScribbleObject scribble)
      {
        Title = "Edit Scribble";
        ShowInTaskbar = false;
        Resizable = true;
        Width = 300;
        Height = 560;

        Scribble = scribble ?? throw new ArgumentNullException(nameof(scribble));
        InitialText = scribble.Text;
        Text = InitialText;

        var area = new EtoForms.TextArea
        {
          Text = scribble.Text,
          Font = scribble.CreateFont(),
          Wrap = true,
          TextAlignment = ToEto(scribble.TextAlign)
        };

        // Each keystroke settles on the scribble itself, so the scribble is what the dialog's buttons keep or put
        // back. The text area follows changes of the alignment and the font made through the toolbars.
        area.TextChanged += (_, _) =>
        {
          Text = area.Text;
          // Each keystroke adds an undo record before the text is changed, so the record holds the
          // text as it was before the change.
          Scribble.AddUndoRecord("Scribble Text", new Undo.Actions.PropertyAction(Scribble, nameof(ScribbleObject.Text), Undo.Effects.ExpireLayout, true));
          Scribble.Text = area.Text;
          Scribble.Attributes.InvalidateLayout();
          Scribble.OnLayoutChanged();
        };

        scribble.CustomValues.ValueChanged += (_, e) =>
        {
          switch (e.Key)
          {
            case "ScribbleAlign":
              area.TextAlignment = ToEto(scribble.TextAlign);
              break;

            case "ScribbleFont":
            case "ScribbleFontStyle":
              area.Font = scribble.CreateFont();
              break;
          }
        };

        var fonts = new BarControl(scribble.CreateFontToolbar());
        var styles = new BarControl(scribble.CreateStyleToolbar());
        var alignment = new BarControl(scribble.CreateAlignmentToolbar());
        var (headings, explicitColours, mathCodeColours, prosePropertyColours) = scribble.CreateColourBars();

        var ok = new EtoForms.Button { Text = "OK" };
        var cancel = new EtoForms.Button { Text = "Cancel" };

        ok.Click += (_, _) => Close(true);
        cancel.Click += (_, _) =>
        {
          // Cancel restores only the text; toolbar changes made while the dialog was open stay in
          // place.
          Scribble.Text = InitialText;
          Scribble.Attributes.InvalidateLayout();
          Scribble.OnLayoutChanged();
          Close(false);
        };

        var buttons = new EtoForms.StackLayout
        {
          Orientation = EtoForms.Orientation.Horizontal,
          VerticalContentAlignment = EtoForms.VerticalAlignment.Stretch,
          Spacing = 5
        };
        buttons.Items.Add(new EtoForms.StackLayoutItem(cancel, true));
        buttons.Items.Add(new EtoForms.StackLayoutItem(ok, true));

        var layout = new EtoForms.StackLayout
        {
          Orientation = EtoForms.Orientation.Vertical,
          HorizontalContentAlignment = EtoForms.HorizontalAlignment.Stretch,
          Spacing = 5,
          Padding = 10
        };
        layout.Items.Add(new EtoForms.StackLayoutItem(fonts, false));
        layout.Items.Add(new EtoForms.StackLayoutItem(styles, false));
        layout.Items.Add(new EtoForms.StackLayoutItem(alignment, false));
        layout.Items.Add(new EtoForms.StackLayoutItem(area, true));
        layout.Items.Add(new EtoForms.StackLayoutItem(new BarControl(headings), false));
        layout.Items.Add(new EtoForms.StackLayoutItem(new BarControl(explicitColours), false));
        layout.Items.Add(new EtoForms.StackLayoutItem(new BarControl(mathCodeColours), false));
        layout.Items.Add(new EtoForms.StackLayoutItem(new BarControl(prosePropertyColours), false));
        layout.Items.Add(new EtoForms.StackLayoutItem(new BarControl(scribble.CreateAngleToolbar()), false));
        layout.Items.Add(new EtoForms.StackLayoutItem(buttons, false));

        Content = layout;
        DefaultButton = ok;
        AbortButton = cancel;
      }

      /// <summary>The text area alignment matching a scribble alignment.</summary>
      private static EtoForms.TextAlignment ToEto(ScribbleAlignment alignment) => alignment switch
      {
        ScribbleAlignment.Centre => EtoForms.TextAlignment.Center,
        ScribbleAlignment.Right => EtoForms.TextAlignment.Right,
        _ => EtoForms.TextAlignment.Left
      };

      /// <summary>The scribble whose text is edited.</summary>
      public ScribbleObject Scribble { get; }

      /// <summary>The text present when the dialog was invoked, put back if the dialog is cancelled.</summary>
      public string InitialText { get; }

      /// <summary>The text in the field at any time, which is what the scribble is set to as it is changed.</summary>
      public string Text { get; set; }
    }

    private sealed class ScribbleResponder : Responses
    {
      public ScribbleResponder(ScribbleAttributes atts)
        : base(CoordinateSystem.Content)
      {
        _atts = atts;
      }

      /// <summary>
      /// A drag that begins on one of the grips of a selected scribble is captured here.
      /// </summary>
      public override Response MouseDown(ResponseMouseArgs e)
      {
        // Only the primary button on a visible grip starts a grip drag; anything else falls
        // through to the default handling.
        if (e.Buttons == EtoForms.MouseButtons.Primary && _atts.GripsVisible)
        {
          var grip = _atts.GripAt(e.ContentLocation);

          if (grip != ScribbleGrip.None)
          {
            _atts.BeginDrag(grip, e.ContentLocation);
            return Response.Capture;
          }
        }

        return base.MouseDown(e);
      }

      public override Response MouseDrag(ResponseMouseArgs e)
      {
        if (e.Buttons == EtoForms.MouseButtons.Primary && _atts._drag != ScribbleGrip.None)
        {
          _atts.ContinueDrag(e.ContentLocation, e.Modifiers);
          return Response.Handled;
        }

        return base.MouseDrag(e);
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        if (e.Buttons == EtoForms.MouseButtons.Primary && _atts._drag != ScribbleGrip.None)
        {
          _atts.EndDrag();
          return Response.Release;
        }

        return base.MouseUp(e);
      }

      public override Response KeyDown(EtoForms.KeyEventArgs e)
      {
        if (e.Key == EtoForms.Keys.Escape && _atts._drag != ScribbleGrip.None)
        {
          // Escape puts back the properties from before the drag and releases the mouse capture.
          _atts.CancelDrag();
          e.Handled = true;
          return Response.Release;
        }

        // Toggles snapping to objects during a snapping drag.
        if (_atts._resizer != null && e.Modifiers == EtoForms.Keys.None && e.Key == EtoForms.Keys.S)
        {
          Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
          e.Handled = true;
          return Response.Handled;
        }

        return base.KeyDown(e);
      }

      public override Response MouseDoubleClick(ResponseMouseArgs e)
      {
        // Double clicking a width grip opens the width editor, double clicking the rotate grip does nothing,
        // anywhere else it opens the edit dialog.
        if (e.Buttons == EtoForms.MouseButtons.Primary)
        {
          if (_atts.GripsVisible)
            switch (_atts.GripAt(e.ContentLocation))
            {
              case ScribbleGrip.Left:
              case ScribbleGrip.Right:
                // The grip under the pointer is passed on, so the editor opens beside that grip
                // and keeps the opposite edge fixed.
                _atts.ShowWidthEditor(_atts.GripAt(e.ContentLocation));
                return Response.Handled;
              case ScribbleGrip.Rotate:
                return Response.Handled;
            }

          // Deselects, so that the scribble is displayed in its own colours while it is being edited.
          _atts.Owner.Selection = ObjectSelection.Unselected;
          new EditDialog(_atts.Owner).ShowModal();
          return Response.Handled;
        }

        return base.MouseDoubleClick(e);
      }

      public override Response Rotation(ResponseRotationArgs e)
      {
        // The accumulator is reset at the start of each gesture, so a fraction from an earlier
        // gesture is not carried over.
        if (e.IsNewGesture)
          _accumulator = 0;

        _accumulator += e.Rotation;
        // Trackpad rotation is accumulated and applied only in whole degrees; the fraction left
        // over is carried into the next event of the same gesture.
        var delta = (int)_accumulator;

        if (delta == 0)
          return Response.Handled;

        _accumulator -= delta;

        var scribble = _atts.Owner;
        scribble.AddUndoRecord("Rotate Scribble", new Undo.Actions.PropertyAction(scribble, nameof(ScribbleObject.TextAngle), Undo.Effects.ExpireLayout, true));
        scribble.TextAngle += delta;
        _atts.InvalidatePlacement();
        _atts.InvalidateDisplay();
        e.Invalidate();
        return Response.Handled;
      }

      private readonly ScribbleAttributes _atts;
      private float _accumulator;
    }
  }
}
