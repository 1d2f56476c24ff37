using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// The arrows drawn between a group's boxes showing where each style inherits its shared
  /// properties from. <see cref="Draw"/> paints one from each box to the next.
  /// </summary>
  internal static class InheritanceArrows
  {
    const float Clearance = 3;        // stand-off from each box
    const float Bulge = 20;           // how far the middle swings out, on alternate sides

    const float HeadSize = 2;         // arrowhead size

    const float ShadowWidest = 14;    // diameter of the shadow behind an arrow
    const float ShadowNarrowest = 4;
    const float ShadowStep = 2;
    const float ShadowFaintest = 0.02f;
    const float ShadowDarkest = 0.16f;

    /// <summary>
    /// Draws an arrow from each box to the next — box N into box N + 1 — curving through the
    /// gap between a pair, the middle of each swinging out to its own side so consecutive arrows
    /// never share a path. Each leaves its source and enters its target a little outside the
    /// box. Arrows that cannot be drawn, because a pair of boxes are too close together to hold
    /// one, are skipped.
    /// </summary>
    public static void Draw(Graphics graphics, IList<RectangleF> boxes)
    {
      if (graphics == null)
        throw new ArgumentNullException(nameof(graphics));
      if (boxes == null || boxes.Count < 2)
        return;

      var arcs = new List<ArcF>(boxes.Count - 1);
      for (int i = 0; i < boxes.Count - 1; i++)
      {
        // Sides alternate from one pair to the next, which keeps arrows that meet at a shared box
        // from running over one another.
        if (Connect(boxes[i], boxes[i + 1], side: i % 2 == 0 ? -1 : 1, out var arc))
          arcs.Add(arc);
      }
      if (arcs.Count == 0)
        return;

      // A wide, faint shadow behind each arrow, in stages: the widest stroke is the faintest,
      // each narrower one drawn over it a little darker.
      int levels = (int)Math.Round(
        (double)(ShadowWidest - ShadowNarrowest) / ShadowStep);
      // Each shadow stage is a fixed multiple darker than the last, so alpha climbs geometrically.
      // With 14 down to 4 in steps of 2 there are 5 levels, giving 6 strokes from 0.02 to 0.16,
      // each about 1.52 times the one before.
      double ratio = Math.Pow(ShadowDarkest / ShadowFaintest, 1.0 / levels);

      // The loop is inclusive so the last stroke is exactly the narrowest at full darkest alpha.
      // Widest goes first so each darker, narrower stroke lands on top.
      for (int i = 0; i <= levels; i++)
      {
        float alpha = (float)(ShadowFaintest * Math.Pow(ratio, i));
        using (var pen = new Pen(Colors.Black.WithA(alpha), ShadowWidest - i * ShadowStep))
        {
          pen.LineJoin = PenLineJoin.Round;
          pen.LineCap = PenLineCap.Round;
          foreach (var arc in arcs)
            DrawArrow(graphics, pen, arc);
        }
      }

      // Then the arrow itself, on top: a dark blue line with, within it, a lighter one.
      using (var body = new Pen(OpenColor.Blue7, 3))
      using (var highlight = new Pen(OpenColor.Blue2, 1))
      {
        // The line join only matters for the arrowhead polyline, since the arc itself has no
        // corners.
        body.LineJoin = PenLineJoin.Miter;
        body.LineCap = PenLineCap.Round;
        highlight.LineJoin = PenLineJoin.Miter;
        highlight.LineCap = PenLineCap.Round;

        foreach (var arc in arcs)
        {
          // The body goes down before the highlight so the thin lighter line stays visible inside
          // the thicker dark one.
          DrawArrow(graphics, body, arc);
          DrawArrow(graphics, highlight, arc);
        }
      }
    }

    // From the centre of one box across the gap to the centre of the next, the middle of the
    // path swung out to `side`, and trimmed at each end to where it leaves that box grown by the
    // clearance. Zero-length arrows return false: there is nothing to draw.
    static bool Connect(RectangleF a, RectangleF b, int side, out ArcF arc)
    {
      arc = ArcF.Unset;

      var ca = a.Center;
      var cb = b.Center;
      var dx = cb.X - ca.X;
      var dy = cb.Y - ca.Y;
      float length = (float)Math.Sqrt(dx * dx + dy * dy);
      if (length < 0.001f)
        return false;

      // (-dy, dx) over the length is the unit normal to the centre line, so the midpoint sits
      // exactly Bulge units off to the chosen side. For example, boxes 100 apart on the X axis
      // with side -1 put the middle 20 units below, on the negative Y side.
      var mid = new PointF(
        0.5f * (ca.X + cb.X) - side * dy / length * Bulge,
        0.5f * (ca.Y + cb.Y) + side * dx / length * Bulge);

      var path = ArcF.CreateThreePoint(ca, mid, cb);
      if (path.IsUnset)
        return false;

      // Find where the path leaves each box, grown by the clearance.
      float start = Leave(path, a.AdjustSides(Clearance), inside: 0f, outside: 1f);
      float end = Leave(path, b.AdjustSides(Clearance), inside: 1f, outside: 0f);
      // If the grown boxes overlap along the path, the exit from the source comes at or after the
      // entry to the target, and no arrow fits between them.
      if (start >= end)
        return false;

      // Start and end are fractions of the sweep, so the trimmed arc keeps the full arc's centre
      // and radius and runs from start to end.
      arc = new ArcF(path.Centre, path.Radius, path.Start + start * path.Sweep, (end - start) * path.Sweep);
      return true;
    }

    // Parameters are 0 to 1 along the arc, not its own angles. `inside` and `outside` move
    // together until they frame the boundary — a bisection of 24 halvings.
    static float Leave(ArcF arc, RectangleF box, float inside, float outside)
    {
      PointF At(float t) => arc.PointAt(arc.Start + t * arc.Sweep);

      // If even the far end lies within the box there is nothing to bisect.
      if (box.Contains(At(outside)))
        return outside;

      // Twenty-four halvings narrow the interval to about one part in sixteen million of the arc,
      // which is finer than any pixel.
      for (int i = 0; i < 24; i++)
      {
        float middle = 0.5f * (inside + outside);
        if (box.Contains(At(middle)))
          inside = middle;
        else
          outside = middle;
      }
      // The outside value is returned so the chosen point always lies just beyond the box edge,
      // never within it.
      return outside;
    }

    // Draws the arc a little short of its end, then an open arrowhead whose tip sits at the end.
    static void DrawArrow(Graphics graphics, Pen pen, ArcF arc)
    {
      var stem = arc;
      // This converts 1.5 pen widths of arc length into degrees, which is the unit Start and Sweep
      // use. For a pen of 3 on a radius of 50, that is about 5.2 degrees.
      var pulledBack = (float)(1.5f * pen.Thickness / arc.Radius * 180.0 / Math.PI);
      // The pull-back is capped at half the sweep, so short arrows keep a stem and never reverse
      // direction.
      stem.Sweep -= Math.Sign(arc.Sweep) * Math.Min(0.5f * Math.Abs(arc.Sweep), pulledBack);

      using (var path = new GraphicsPath())
      {
        path.AddArc(stem);
        graphics.DrawPath(pen, path);
      }

      var tip_angle = arc.Start + arc.Sweep;
      var tip = arc.PointAt(tip_angle);
      var tangent = arc.DirectionAt(tip_angle);
      // The head is twice as long as it is wide on each side. Both of its lines end at the real
      // tip, past where the stem stops, so a thick pen's round cap doesn't poke through the point.
      var forward = new SizeF(2 * HeadSize * tangent.Width, 2 * HeadSize * tangent.Height);
      var across = new SizeF(-HeadSize * tangent.Height, HeadSize * tangent.Width);

      graphics.DrawLines(pen, new[]
      {
        tip - forward + across,
        tip,
        tip - forward - across
      });
    }
  }
}
