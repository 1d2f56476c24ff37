using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using JetBrains.Annotations;
using Rhino.Geometry;

namespace Grasshopper.UI.Sparkles
{
  /// <summary>
  /// Models a sparkle that appears as a scratch on a surface or surface like shape.
  /// </summary>
  public sealed class ScratchSparkle : ISparkle
  {
    /// <summary>
    /// Erase adds to _wipe, so it can't be readonly. _draw is never reassigned.
    /// </summary>
    Animated<float> _draw;
    Animated<float> _wipe;
    readonly PointF[] _scratch;

    /// <summary>
    /// Initialises an animated scratch across a line.
    /// </summary>
    public ScratchSparkle(LineF line, float amplitude = 1.5f, float wavelength = 5f)
    {
      _scratch = ScratchCurvePoints(line, amplitude, wavelength);
      _draw = Animators.Unfinished(0.0f, 1.0f, Duration.Fast, Motion.Linear);
      // The wipe starts finished at 0, so nothing is erased until Erase is called.
      _wipe = Animators.Finished(0.0f, Duration.Fast, Motion.Linear);
    }

    /// <summary>
    /// Initialises an animated scratch over a within a given boundary.
    /// </summary>
    public ScratchSparkle(RectangleF box, float amplitude = 5f)
    {
      _scratch = ScratchCurvePoints(box, amplitude);
      _draw = Animators.Unfinished(0.0f, 1.0f, Duration.Normal, Motion.Linear);
      _wipe = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
    }

    /// <summary>
    /// Lasts until the wipe reaches 1; the draw-in alone never ends it.
    /// </summary>
    public bool Sparkling => _wipe.ValueNow < 1f;

    /// <summary>
    /// Triggers everything to fade away rather than being drawn.
    /// </summary>
    public void Erase()
    {
      _wipe += 1f;
    }

    static IEnumerable<PointF> ScratchControlPoints(RectangleF box, float step)
    {
      // Control edges to grow scratch into.
      var ymin = box.Edge(RectangleEdge.Bottom, fromBottomLeft: true);
      var ymax = box.Edge(RectangleEdge.Top, fromBottomLeft: true);
      var xmin = box.Edge(RectangleEdge.Left, fromBottomLeft: true);
      var xmax = box.Edge(RectangleEdge.Right, fromBottomLeft: true);

      // Shoots a 45° ray up and to the right, stopping at whichever box edge it meets first.
      PointF NorthEast(PointF pt)
      {
        var ray = new LineF(pt.X, pt.Y, pt.X + 1, pt.Y - 1);
        ray.Intersect(ymax, out var t, out _);
        ray.Intersect(xmax, out var u, out _);
        return ray.PointAt(Math.Min(t, u));
      }

      PointF SouthWest(PointF pt)
      {
        var ray = new LineF(pt.X, pt.Y, pt.X - 1, pt.Y + 1);
        ray.Intersect(ymin, out var t, out _);
        ray.Intersect(xmin, out var u, out _);
        return ray.PointAt(Math.Min(t, u));
      }

      PointF JustEast(PointF pt)
      {
        pt.X += step;   // First just go a bit to the right.
        if (pt.X <= box.Right) { return pt; }
        var ray = new LineF(pt.X, pt.Y, pt.X - 1, pt.Y + 1);
        ray.Intersect(xmax, out var t, out _);
        return ray.PointAt(t);
      }

      PointF JustSouth(PointF pt)
      {
        pt.Y += step;   // First go just a bit down.
        if (pt.Y <= box.Bottom) { return pt; }
        var ray = new LineF(pt.X, pt.Y, pt.X + 1, pt.Y - 1);
        ray.Intersect(ymin, out var t, out _);
        return ray.PointAt(t);
      }

      // Starts one step below the top-left corner and zig-zags diagonally toward the bottom-right.
      var pts = new List<PointF> { box.TopLeft.Move(0, step) };
      while (true)
      {
        var next = pts.Last();
        // Poke the contour outwards, between 0 and step.
        next = NorthEast(next);
        pts.Add(next);
        // Move just a bit along.
        next = JustEast(next);
        // Stopping within 1.5 steps of the corner ends the zig-zag once it has crossed the box.
        if (next.Distance(box.BottomRight) < 1.5 * step) { break; }    // Need it to terminate reasonably often.
        pts.Add(next);
        // Poke like last time, other axis.
        next = SouthWest(next);
        pts.Add(next);
        // One more step along.
        next = JustSouth(next);
        if (next.Distance(box.BottomRight) < 1.5 * step) { break; }    // Need it to terminate reasonably often.
        pts.Add(next);
      }
      return pts;
    }

    static PointF[] ScratchCurvePoints(RectangleF box, float step)
    {
      var scratch = Curve.CreateControlPointCurve
        (ScratchControlPoints(box, step).ToArray().Convert(p => p.To3d()), 3);
      // Samples the curve every half unit, ends included, giving evenly spaced points to reveal
      // gradually.
      var parameters = scratch.DivideByLength(0.5, includeEnds: true);
      var points = new PointF[parameters.Length];
      for (int i = 0; i < parameters.Length; i++)
      {
        points[i] = scratch.PointAt(parameters[i]).ToPointF();
      }
      return points;
    }

    static PointF[] ScratchCurvePoints(LineF line, float amplitude, float wavelength)
    {
      var points = new List<PointF>();
      var length = line.Length;
      // 0.5 => 2 points per unit
      var delta = 0.5f / length;
      for (var alpha = 0f; alpha <= 1.0f; alpha += delta)
      {
        var pt = line.PointAt(alpha);
        // A full sine cycle every 2 × wavelength units of length.
        var τ = alpha * length * Math.PI / wavelength;
        var vm = (float)(amplitude * Math.Sin(τ));
        pt.Y += vm;
        points.Add(pt);
      }
      return points.ToArray();
    }

    public void Draw([NotNull] ControlGraphics graphics)
    {
      Draw(graphics.ContentContext, SystemColors.ControlText, 2f);
    }

    public void Draw([NotNull] Context context, Color colour, float width)
    {
      var draw = context.Animate(_draw);
      var wipe = context.Animate(_wipe);
      var count = _scratch.Length;
      var from = 0;
      var upTo = count;
      // Reveal and wipe both work as index cuts. At draw 0.5 with 100 points, indices 0–49 are
      // visible.
      if (draw < 1f) { upTo = ((int)(draw * _scratch.Length)).Clip(0, count); }
      // The erased prefix is clamped to upTo, so the slice length never goes negative.
      if (wipe > 0f) { from = ((int)(wipe * _scratch.Length)).Clip(0, upTo); }
      var side = _scratch;
      if (from != 0 || upTo != count)
      {
        side = new PointF[upTo - from];
        Array.Copy(_scratch, from, side, 0, upTo - from);
      }
      // DrawLines needs at least two points.
      if (side.Length > 1)
      {
        using (var pen = new Pen(colour, width))
        {
          pen.LineCap = PenLineCap.Round;
          pen.LineJoin = PenLineJoin.Round;
          context.Graphics.DrawLines(pen, side);
        }
      }
    }
  }
}
