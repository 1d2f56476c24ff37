/*
 * Draws a fading, bracket-cornered outline around a rectangle on the canvas, with animated values
 * for fade, pan and zoom. The constructor starts the fade as finished at 0, then calls Show, Pan
 * and Zoom, so every animated field holds a value before any other call. Show and Hide change the
 * fade target only when it differs and report whether they did, and Completed reports true once a
 * hide has finished. Pan and Zoom pass their raw offsets through a logistic curve before storing
 * them, and Recentre adds 0 to all three.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.Canvas
{
  internal sealed class NavigationOverlay
  {
    private Animated<float> _fade;
    private Animated<float> _dx;
    private Animated<float> _dy;
    private Animated<float> _dz;
    /// <summary>
    /// Each deviation sets the curve height to twice its value and the steepness to its reciprocal,
    /// and is then subtracted from the curve's output.
    /// </summary>
    private const int PanDeviation = 30;
    private const int ZoomDeviation = 20;
    private const float Margin = 8f;
    private const float CornerSize = 5f;

    public NavigationOverlay(RectangleF frame)
    {
      Frame = frame;
      _fade = Animators.Finished(0f, Duration.Fast, Motion.Linear);
      Show();
      Pan(0f, 0f);
      Zoom(0f);
    }

    public RectangleF Frame { get; }

    public bool Hide()
    {
      // Value1 is compared against the hidden value 0, so a repeated Hide returns false and leaves
      // the animation unchanged.
      if (_fade.Value1.Equals(0))
        return false;
      _fade += 0f;
      return true;
    }

    public bool Show()
    {
      if (_fade.Value1.Equals(1))
        return false;
      _fade += 1f;
      return true;
    }

    public void Pan(float dx, float dy)
    {
      // With PanDeviation 30, the curve runs at height 60 and steepness 1/30, and subtracting 30
      // shifts its output down so that it is centred on zero.
      dx = (float)Maths.Logistic(dx, 2 * PanDeviation, 1.0 / PanDeviation, 0.0) - PanDeviation;
      dy = (float)Maths.Logistic(dy, 2 * PanDeviation, 1.0 / PanDeviation, 0.0) - PanDeviation;
      _dx = Animators.Finished(dx, Duration.Slow, Motion.Linear);
      _dy = Animators.Finished(dy, Duration.Slow, Motion.Linear);
    }

    public void Zoom(float dz)
    {
      dz = (float)Maths.Logistic(dz, ZoomDeviation * 2, 1.0 / ZoomDeviation, 0f) - ZoomDeviation;
      _dz = Animators.Finished(dz, Duration.Slow, Motion.Linear);
    }

    public bool Recentre()
    {
      _dx += 0f;
      _dy += 0f;
      _dz += 0f;
      // Always returns true, whatever the current offsets are.
      return true;
    }

    public bool Completed => _fade.Value1 == 0f && _fade.State == UI.Animation.State.Finished;

    public void Draw(ControlGraphics graphics)
    {
      // An empty frame or a fully faded opacity draws nothing and leaves the graphics settings
      // untouched.
      if (Frame.IsEmpty)
        return;
      var context = graphics.ControlContext;
      var opacity = context.Animate(_fade);
      if (opacity <= 0f)
        return;
      // The frame is in whatever coordinate space the canvas was painting in.
      var frame = graphics.AssociatedControl.Map(Frame, CoordinateSystem.Content, CoordinateSystem.Control);
      // The mapped frame is inset by Margin and rounded to whole pixels before drawing.
      frame = frame.AdjustSides(Margin).Round();
      var graphics_ = context.Graphics;
      var prev_interp = graphics_.ImageInterpolation;
      var prev_anti_alias = graphics_.AntiAlias;
      // Interpolation and anti-aliasing are switched off for the shadow and frame, then restored
      // afterwards so the caller's settings are left as they were.
      graphics_.ImageInterpolation = ImageInterpolation.None;
      graphics_.AntiAlias = false;
      graphics_.DrawOutsideShadow(frame, ShadowSize.Long, opacity);
      DrawFrame(graphics_, frame, opacity);
      graphics_.ImageInterpolation = prev_interp;
      graphics_.AntiAlias = prev_anti_alias;
    }

    private static void DrawFrame(Graphics graphics, RectangleF frame, float opacity)
    {
      // The corner arm is the smaller of 12 and half the shorter side, so a 200×16 frame gets arms
      // of 8 and a 200×300 frame gets arms of 12.
      var size = Math.Min(frame.Width, frame.Height);
      size = Math.Min(12f, size / 2f);
      var topleft = frame.TopLeft;
      var topright = frame.TopRight;
      var bottomleft = frame.BottomLeft;
      var bottomright = frame.BottomRight;

      // Black strokes at widths 7 and 3 go down first, then white strokes at 5 and 1 on top, so
      // each white line keeps a black border on both sides. The using blocks dispose every pen.
      using (var shadowPen = new Pen(Colors.Black.WithA(opacity), 7))
      {
        shadowPen.LineCap = PenLineCap.Round;
        shadowPen.LineJoin = PenLineJoin.Round;
        graphics.DrawLines(shadowPen, new PointF[] {topleft.Move(0f, size), topleft, topleft.Move(size, 0f)});
        graphics.DrawLines(shadowPen, new PointF[] { topright.Move(0f, size), topright, topright.Move(-size, 0f) });
        graphics.DrawLines(shadowPen, new PointF[] { bottomleft.Move(0f, -size), bottomleft, bottomleft.Move(size, 0f) });
        graphics.DrawLines(shadowPen, new PointF[] { bottomright.Move(0f, -size), bottomright, bottomright.Move(-size, 0f) });
      }
      using (var shadowPen = new Pen(Colors.Black.WithA(opacity), 3))
        graphics.DrawRectangle(shadowPen, frame);

      using (var framePen = new Pen(Colors.White.WithA(opacity), 5))
      {
        framePen.LineCap = PenLineCap.Round;
        framePen.LineJoin = PenLineJoin.Round;
        graphics.DrawLines(framePen, new PointF[] { topleft.Move(0f, size), topleft, topleft.Move(size, 0f) });
        graphics.DrawLines(framePen, new PointF[] { topright.Move(0f, size), topright, topright.Move(-size, 0f) });
        graphics.DrawLines(framePen, new PointF[] { bottomleft.Move(0f, -size), bottomleft, bottomleft.Move(size, 0f) });
        graphics.DrawLines(framePen, new PointF[] { bottomright.Move(0f, -size), bottomright, bottomright.Move(-size, 0f) });
      }
      using (var framePen = new Pen(Colors.White.WithA(opacity), 1))
        graphics.DrawRectangle(framePen, frame);
    }
  }
}
