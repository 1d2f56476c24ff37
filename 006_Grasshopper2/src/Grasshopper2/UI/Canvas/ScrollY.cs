/*
 * Vertical scroll bar along the right side of the target's scroll frame, mirroring ScrollX on the
 * Y axis. Rail gives the track, and Grip sizes and places the thumb from the content height and
 * the current offset. Draw renders a rounded line over a soft shadow faded with the inherited
 * animation. Dragging turns vertical mouse travel along the rail into an absolute scroll offset.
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

public sealed class ScrollY : ScrollBar {
  public ScrollY(Canvas canvas, INestedScroller target) : base(canvas, target) {
  }
  public override DrawingRectangle Rail {
    get {
      // The rail is 8 screen pixels wide, inside a frame inset by 1.5 screen pixels, scaled to
      // content units.
      var smallScreenPixel = Canvas.Projection.ZoomInverse;
      var frame = Target.ScrollFrame;
      frame = frame.AdjustSides(-1.5f * smallScreenPixel);
      return new DrawingRectangle(frame.Right - 8f * smallScreenPixel, frame.Top, 8f * smallScreenPixel, frame.Height);
    }
  }
  public override DrawingRectangle Grip {
    get {
      // An empty grip means nothing to draw: the offset is NaN, the rail is under one unit tall,
      // or the content is no taller than the rail.
      var offset = Target.ScrollOffsetY;
      if (float.IsNaN(offset)) {
        return DrawingRectangle.Empty;
      }
      var rail = Rail;
      if (rail.Height < 1f) {
        return DrawingRectangle.Empty;
      }
      var content = Target.ScrollContent.Height;
      if (content - rail.Height <= 0f) {
        return DrawingRectangle.Empty;
      }
      // Example: rail 200 tall and 8 wide, content 800 gives size 50 (minimum 24). Leeway is 150
      // and the offset range is 600, so offset 300 places the grip 75 below the rail's top.
      var size = rail.Height * rail.Height / content;
      size = Math.Max(size, rail.Width * 3f);
      var leeway = rail.Height - size;
      var position = offset / (content - rail.Height) * leeway;
      return new DrawingRectangle(rail.Left, rail.Top + position, rail.Width, size);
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
    // Ends are pulled in by the border so the round caps finish at the grip's top and bottom.
    var top = grip.MiddleTop.Move(0, border);
    var bottom = grip.MiddleBottom.Move(0, -border);
    // Five shadow strokes for w = 2..10, each wider and shifted downward by amounts scaled with w,
    // with alpha 0.03 * fade.
    for (var w = 2; w <= 10; w += 2) {
      using var pen = new global::Eto.Drawing.Pen(new global::Eto.Drawing.Color(0f, 0f, 0f, 0.03f * fade), 2f * border + smallScreenPixel * w) { LineCap = global::Eto.Drawing.PenLineCap.Round };
      context.Graphics.DrawLine(pen, top.Move(0, 0.25f * w * smallScreenPixel), bottom.Move(0, 0.5f * w * smallScreenPixel));
    }
    var style = skin.Shades[_atts.Owner];
    // The slider is drawn 2 pixels narrower in a contrasted colour over the edge pen, leaving a
    // one-pixel outline.
    using (var edge = new global::Eto.Drawing.Pen(style.Edge.WithA(fade), 2f * border))
    using (var slider = new global::Eto.Drawing.Pen(style.Edge.Contrast(0.8f).WithA(fade), 2f * border - 2f * smallScreenPixel)) {
      edge.LineCap = global::Eto.Drawing.PenLineCap.Round;
      slider.LineCap = global::Eto.Drawing.PenLineCap.Round;
      context.Graphics.DrawLine(edge, top, bottom);
      context.Graphics.DrawLine(slider, top, bottom);
    }
  }

  private global::Eto.Drawing.PointF _dragMouseDown;
  private float _dragOffsetDown;

  public override void BeginDragInternal(global::Eto.Drawing.PointF mouse) {
    _dragMouseDown = mouse;
    _dragOffsetDown = Target.ScrollOffsetY;
  }
  public override bool ContinueDragInternal(DrawingPoint mouse, out float amount) {
    // The delta is measured from the mouse-down point and added to the offset at drag start, so
    // each call sets an absolute position.
    var delta = mouse.Y - _dragMouseDown.Y;
    if (float.IsNaN(delta)) {
      amount = 0;
      return false;
    }
    var rail = Rail;
    var grip = Grip;
    var leeway = rail.Height - grip.Height;
    // Example: leeway 150, delta 30 gives ratio 0.2; content 800 and frame 200 give amount 120.
    var ratio = delta / leeway;
    amount = ratio * (Target.ScrollContent.Height - Target.ScrollFrame.Height);
    return Target.SmartScrollY(_dragOffsetDown + amount);
  }
}
