/*
 * Horizontal scroll bar along the bottom of the target's scroll frame. Rail gives the track, and
 * Grip sizes and places the thumb from the content width and the current offset. Draw renders the
 * grip as a rounded line over a soft shadow, with opacity taken from the inherited fade. Dragging
 * turns horizontal mouse travel along the rail into an absolute scroll offset.
 */
using Grasshopper2.Doc;
using System;
using DrawingRectangle = Eto.Drawing.RectangleF;
using DrawingPoint = Eto.Drawing.PointF;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.Canvas;

public sealed class ScrollX : ScrollBar {
  public ScrollX(Canvas canvas, INestedScroller target) : base(canvas, target) {
  }
  public override DrawingRectangle Rail {
    get {
      // The rail is 8 screen pixels tall, inside a frame inset by 1.5 screen pixels, scaled to
      // content units.
      var smallScreenPixel = Canvas.Projection.ZoomInverse;
      var frame = Target.ScrollFrame;
      frame = frame.AdjustSides(-1.5f * smallScreenPixel);
      return new DrawingRectangle(frame.Left, frame.Bottom - 8f * smallScreenPixel, frame.Width, 8f * smallScreenPixel);
    }
  }
  public override DrawingRectangle Grip {
    get {
      // An empty grip means nothing to draw: the offset is NaN, the rail is under one unit wide,
      // or the content fits within the rail.
      var offset = Target.ScrollOffsetX;
      if (float.IsNaN(offset)) {
        return DrawingRectangle.Empty;
      }
      var rail = Rail;
      if (rail.Width < 1f) {
        return DrawingRectangle.Empty;
      }
      var content = Target.ScrollContent.Width;
      if (rail.Width >= content) {
        return DrawingRectangle.Empty;
      }
      // Example: rail 100 wide and 8 tall, content 400 gives size 25 (minimum 24). Leeway is 75
      // and the offset range is 300, so offset 150 places the grip 37.5 from the rail's left.
      var size = rail.Width * rail.Width / content;
      size = Math.Max(size, rail.Height * 3f);
      var leeway = rail.Width - size;
      var position = offset / (content - rail.Width) * leeway;
      return new DrawingRectangle(rail.Left + position, rail.Top, size, rail.Height);
    }
  }

  public override void Draw(Context context, Skin skin) {
    var grip = Grip;
    if (grip.IsEmpty) {
      return;
    }
    var smallScreenPixel = Canvas.Projection.ZoomInverse;
    var border = 4f * smallScreenPixel;
    var fade = context.Animate(_fade);
    // Ends are pulled in by the border so the round caps, 2 * border wide, finish at the grip's
    // edges.
    var left = grip.MiddleLeft.Move(border, 0);
    var right = grip.MiddleRight.Move(-border, 0);
    // Five strokes for w = 2..10, each wider and shifted lower by 0.25 * w pixels with alpha 0.03
    // * fade, stack into a soft shadow.
    for (var w = 2; w <= 10; w += 2) {
      using var pen = new global::Eto.Drawing.Pen(new global::Eto.Drawing.Color(0f, 0f, 0f, 0.03f * fade), 2f * border + smallScreenPixel * w) { LineCap = global::Eto.Drawing.PenLineCap.Round };
      context.Graphics.DrawLine(pen, left.Move(0, 0.25f * w * smallScreenPixel), right.Move(0, 0.25f * w * smallScreenPixel));
    }
    var style = skin.Shades[_atts.Owner];
    // The slider is drawn 2 pixels narrower in a contrasted colour over the edge pen, leaving a
    // one-pixel outline.
    using (var edge = new global::Eto.Drawing.Pen(style.Edge.WithA(fade), 2f * border))
    using (var slider = new global::Eto.Drawing.Pen(style.Edge.Contrast(0.8f).WithA(fade), 2f * border - 2f * smallScreenPixel)) {
      edge.LineCap = global::Eto.Drawing.PenLineCap.Round;
      slider.LineCap = global::Eto.Drawing.PenLineCap.Round;
      context.Graphics.DrawLine(edge, left, right);
      context.Graphics.DrawLine(slider, left, right);
    }
  }


  private global::Eto.Drawing.PointF _dragMouseDown;
  private float _dragOffsetDown;

  public override void BeginDragInternal(global::Eto.Drawing.PointF mouse) {
    _dragMouseDown = mouse;
    _dragOffsetDown = Target.ScrollOffsetX;
  }
  public override bool ContinueDragInternal(DrawingPoint mouse, out float amount) {
    var delta = mouse.X - _dragMouseDown.X;
    if (float.IsNaN(delta)) {
      amount = 0;
      return false;
    }
    var rail = Rail;
    var grip = Grip;
    var leeway = rail.Width - grip.Width;
    // The delta is measured from the mouse-down point and added to the offset at drag start, so
    // each call sets an absolute position. Example: leeway 75, delta 30 gives ratio 0.4; content
    // 400 and frame 100 give amount 120.
    var ratio = (delta / leeway).Clip(-1, 1);
    amount = ratio * (Target.ScrollContent.Width - Target.ScrollFrame.Width);
    return Target.SmartScrollX(_dragOffsetDown + amount);
  }
}
