using System;
using System.Collections.Generic;
using System.Linq;
using Consol = Grasshopper2.Types.Constraints.Consol;
using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>One drawn code label and the entities it stands for.</summary>
  ///
  /// <remarks>
  /// <para>Coincident points share one label, so a label stands for a set of entities rather
  /// than one.</para>
  /// <para>Each code has a frame of its own, reaching half a separator either side of its text,
  /// so a mouse over the label means one code.</para>
  /// </remarks>
  internal sealed class SketchCodeLabel
  {
    public SketchCodeLabel(
      Consol.Entity [] items, string [] codes, RectangleF frame, RectangleF [] codeFrames)
    {
      Items = items;
      Codes = codes;
      Frame = frame;
      CodeFrames = codeFrames;
    }

    /// <summary>The entities the label stands for.

    public Consol.Entity [] Items { get; }

    /// <summary>The codes at it.

    public string [] Codes { get; }

    public RectangleF Frame { get; }
    public RectangleF [] CodeFrames { get; }

    /// <summary>The code a control point is over, if any of them is.

    public string? CodeAt (PointF control)
    {
      for (int index = 0; index < CodeFrames.Length; ++index)
        if (CodeFrames [index].Contains (control))
          return Codes [index];
      return null;
    }

    /// <summary>Whether the label has the code, case aside.

    public bool Has (string code) =>
      Codes.Any (own => string.Equals (own, code, StringComparison.OrdinalIgnoreCase));
  }

  internal static class SketchCodeLabels
  {
    /// <summary>The space either side of the text within its label, and between a label and its curve.

    const float TextPadding = 3f, Separation = 3f;
    const float Margin = 4f;
    const string Separator = ", ";

    /// <summary>The labels of the codes in one sketch, laid out in a view.

    public static SketchCodeLabel [] Layout (
      Consol.Sketch sketch, Func<double, double, PointF> push, Func<string, float> measure,
      RectangleF view)
    {
      var labels = new List<SketchCodeLabel> ();

      var room = view;
      // Curves are clipped to a room inset by the margin so labels do not sit right at the view's
      // edge.
      room.Inflate (-Margin, -Margin);
      if (room.Width <= 0 || room.Height <= 0)
        return labels.ToArray ();

      foreach (var entity in sketch.Entities)
      {
        if (entity is Consol.Point)
          continue;

        var codes = SketchConventions.OutputsOf (sketch, entity.Id);
        if (codes.Length == 0)
          continue;

        // The longest run of the curve that falls within the view.

        var outside = Visible (
          SketchShapes.Shape (sketch, entity).Select (p => push (p.X, p.Y)).ToArray (), room);

        // Only the longest visible run takes the label; a curve with none in view gets no label.
        var run = outside.OrderByDescending (Length).FirstOrDefault ();
        if (run == null)
          continue;

        // The middle of the run and the way out from it, turned away from the centre of a round
        // curve when there is one.

        var (at, direction) = Halfway (run);
        // A negative dot product means the normal faces the centre, so it flips to put the label
        // outside the curve.
        if (InsideOf (sketch, entity, push) is {} dependsOn &&
          direction.Width * (at.X - dependsOn.X) + direction.Height * (at.Y - dependsOn.Y) < 0)
          direction = new (-direction.Width, -direction.Height);

        var size = SizeOf (codes, measure);
        // Half the label's extent along the normal plus the separation keeps its near edge clear
        // of the curve; a 40 by 11 label on a normal pointing up sits 5.5 + 3 = 8.5 from it.
        var offset = 0.5f * size.Width * Math.Abs (direction.Width) +
          0.5f * size.Height * Math.Abs (direction.Height) + Separation;
        var centre = new PointF (
          at.X + direction.Width * offset, at.Y + direction.Height * offset);

        var frame = RectangleF.FromCenter (centre, size);
        labels.Add (Create (new [] { entity }, codes, Inside (frame, view), measure));
      }

      // Coincident points share one label rather than each repeating the same code.

      var spots = sketch.Entities.OfType<Consol.Point> ()
        .GroupBy (point => SketchChains.Spot (sketch, point));
      foreach (var spot in spots)
      {
        var items = spot.ToArray<Consol.Entity> ();
        // Codes from all points at the spot are joined and split again, so every code gets the
        // same splitting as stored outputs.
        var codes = SketchConventions.SplitCodes (
          string.Join (",", items.SelectMany (item => SketchConventions.OutputsOf (sketch, item.Id))));
        if (codes.Length == 0)
          continue;

        var at = push (sketch [spot.First ().X], sketch [spot.First ().Y]);
        // A point outside the inset room gets no label, unlike a curve, which is labelled wherever
        // its run falls.
        if (!room.Contains (at))
          continue;

        var size = SizeOf (codes, measure);
        // The label sits up and to the right of the point, 6 units clear either way.
        var frame = new RectangleF (at.X + 6f, at.Y - 6f - size.Height, size.Width, size.Height);
        labels.Add (Create (items, codes, Inside (frame, view), measure));
      }

      return labels.ToArray ();
    }

    /// <summary>The parts of an outline that fall within a view, in order.

    public static List<PointF []> Visible (PointF [] outline, RectangleF view)
    {
      var runs = new List<PointF []> ();

      // The end points are interpolated, so that a run across a window clips at its frame and
      // the chosen middle of it is really that, rather than wherever a sampled end happened to
      // lie outside.

      var current = new List<PointF> ();
      void Close ()
      {
        if (current.Count > 1)
          runs.Add (current.ToArray ());
        current = new List<PointF> ();
      }

      for (int i = 1; i < outline.Length; ++i)
      {
        var a = outline [i-1];
        var b = outline [i];
        // A segment wholly outside ends the current run.
        if (!Clip (a, b, view, out var t0, out var t1))
        {
          Close ();
          continue;
        }

        var p0 = Lerp (a, b, t0);
        var p1 = Lerp (a, b, t1);
        // Entering the window partway along a segment starts a new run at the entry point.
        if (t0 > 0)
          Close ();
        if (current.Count == 0)
          current.Add (p0);
        current.Add (p1);
        // Leaving the window partway along a segment ends the run at the exit point.
        if (t1 < 1)
          Close ();
      }
      Close ();
      return runs;
    }

    /// <summary>The length of a run.

    public static float Length (PointF [] run)
    {
      float length = 0;
      for (int i = 1; i < run.Length; ++i)
        length += run [i-1].Distance (run [i]);
      return length;
    }

    /// <summary>Draws a label as its chrome and text, the lit code on another fill.

    public static void Draw (
      Graphics g, SketchCodeLabel label, Font font, Color fill, Color ink,
      string? lit, Color litFill)
    {
      // The whole label is filled first so the lit code's frame is drawn over it.
      using (var path = label.Frame.ToRoundedRectangle (2))
        g.FillPath (fill, path);
      if (lit != null)
        for (int i = 0; i < label.Codes.Length; ++i)
          if (string.Equals (label.Codes [i], lit, StringComparison.OrdinalIgnoreCase))
            using (var path = label.CodeFrames [i].ToRoundedRectangle (2))
              g.FillPath (litFill, path);

      // The codes are drawn as one text, joined by separators, at the left of the label and
      // centred up and down.

      var whole = string.Join (Separator, label.Codes);
      var height = font.MeasureString (whole).Height;
      // The top is rounded so the text lands on a whole pixel.
      g.DrawText (font, ink, new PointF (
        label.Frame.X + TextPadding, (float) Math.Round (label.Frame.Y + (label.Frame.Height - height) / 2)),
        whole);
    }

    /// <summary>The size a label is laid out in.

    static SizeF SizeOf (string [] codes, Func<string, float> measure) =>
      new (measure (string.Join (Separator, codes)) + 2 * TextPadding, 11f);

    /// <summary>A label with a frame for each of its codes, each reaching half a separator past
    /// its text, the last one to the end of the label.

    static SketchCodeLabel Create (
      Consol.Entity [] items, string [] codes, RectangleF frame, Func<string, float> measure)
    {
      var codeFrames = new RectangleF [codes.Length];
      float joint = measure (Separator);
      // The first frame starts at the label's left edge so its padding still counts as that code.
      float left = frame.X, reached = frame.X + TextPadding;
      for (int i = 0; i < codes.Length; ++i)
      {
        reached += measure (codes [i]);
        // Each border sits midway across the separator; the last frame takes up any slack out to
        // the right edge.
        float right = i == codes.Length - 1 ? frame.Right : reached + 0.5f * joint;
        codeFrames [i] = new RectangleF (left, frame.Y, right - left, frame.Height);
        left = right;
        reached += joint;
      }
      return new SketchCodeLabel (items, codes, frame, codeFrames);
    }

    /// <summary>The frame moved, where it lies outside the window, in until it is inside.

    static RectangleF Inside (RectangleF frame, RectangleF view)
    {
      // Clamping to the right or bottom first, then the left or top, means a frame bigger than the
      // view keeps its top left inside.
      float left = Math.Max (view.X, Math.Min (frame.X, view.Right - frame.Width));
      float top = Math.Max (view.Y, Math.Min (frame.Y, view.Bottom - frame.Height));
      return new RectangleF (left, top, frame.Width, frame.Height);
    }

    /// <summary>The point halfway along a run and the unit normal there, turned to point up, or
    /// to the right where it is level.

    static (PointF At, SizeF Direction) Halfway (PointF [] run)
    {
      float remaining = 0.5f * Length (run);
      for (int i = 1; i < run.Length; ++i)
      {
        var a = run [i-1];
        var b = run [i];
        float segment = a.Distance (b);
        // Segments of zero length would divide by zero in the normal and are skipped.
        if (segment <= 0)
          continue;
        // The last segment is taken anyway, so rounding in the total length still returns a point.
        if (remaining <= segment || i == run.Length - 1)
        {
          var normal = new SizeF ((b.Y - a.Y) / segment, (a.X - b.X) / segment);
          // Screen y runs down, so a negative height points up; the sign is fixed so the direction
          // does not depend on the way the run was sampled.
          if (normal.Height > 0 || normal.Height == 0 && normal.Width < 0)
            normal = new (-normal.Width, -normal.Height);
          return (Lerp (a, b, Math.Min (1, remaining / segment)), normal);
        }
        remaining -= segment;
      }
      // Reached only when every segment has zero length.
      return (run [0], new (0, -1));
    }

    /// <summary>The centre of a circle or an arc, or the middle of the chord of a bent line, if
    /// the curve has one.

    static PointF? InsideOf (Consol.Sketch sketch, Consol.Entity curve, Func<double, double, PointF> push)
    {
      switch (curve)
      {
        case Consol.Circle circle:
          return push (sketch [circle.Centre.X], sketch [circle.Centre.Y]);

        case Consol.Arc arc:
          return push (sketch [arc.Centre.X], sketch [arc.Centre.Y]);

        case Consol.Bend bend:
          // A bend whose bulge is near zero is straight and has no inside side.
          if (Math.Abs (sketch [bend.Bulge]) > 1e-9)
            return push (
              0.5 * (sketch [bend.Start.X] + sketch [bend.End.X]),
              0.5 * (sketch [bend.Start.Y] + sketch [bend.End.Y]));
          break;
      }
      return null;
    }

    static PointF Lerp (PointF a, PointF b, float t) =>
      new (a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    /// <summary>Liang-Barsky: the part of one segment that lies within the window.

    static bool Clip (PointF a, PointF b, RectangleF view, out float t0, out float t1)
    {
      t0 = 0;
      t1 = 1;
      float dx = b.X - a.X, dy = b.Y - a.Y;
      var p = new [] { -dx, dx, -dy, dy };
      var q = new [] { a.X - view.Left, view.Right - a.X, a.Y - view.Top, view.Bottom - a.Y };
      for (int i = 0; i < 4; ++i)
      {
        // A segment parallel to this edge lies wholly outside when its start is beyond the edge,
        // and otherwise this edge is no limit.
        if (p [i] == 0)
        {
          if (q [i] < 0)
            return false;
          continue;
        }
        float r = q [i] / p [i];
        if (p [i] < 0)
          t0 = Math.Max (t0, r);
        else
          t1 = Math.Min (t1, r);
      }
      // An empty or single-point overlap counts as no overlap.
      return t0 < t1;
    }
  }
}
