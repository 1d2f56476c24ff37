/*
 * Builds the guide lines, arrowheads and short label that illustrate a suggested snap on the
 * canvas, together with the offset (ΔX, ΔY) that the snap would apply. Each factory measures a
 * source rectangle against a target rectangle, or two wire points, and packs the result into an
 * action whose properties are set only in the constructor. SmallerMagnitude lets a caller keep the
 * candidate with the smaller summed offset. Draw then renders the lines and label, scaling pen
 * width, font size and label nudge by the context's inverse zoom.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using Point = Eto.Drawing.Point;
using PointF = Eto.Drawing.PointF;
using Pen = Eto.Drawing.Pen;
using SolidBrush = Eto.Drawing.SolidBrush;
using Rectangle = Eto.Drawing.Rectangle;
using RectangleF = Eto.Drawing.RectangleF;

namespace Grasshopper2.UI.Canvas
{
  /// <summary>
  /// Describes an action that might be suggested as a result of a snapping opperation.
  /// </summary>
  public class SnappingAction
  {
    /// <summary>
    /// Extend is how far guide lines run past the rectangles and how long each arrow shaft is;
    /// Arrow is the reach of each arrowhead barb, both along and across the shaft.
    /// </summary>
    const int Extend = 8;
    const int Arrow = 4;

    #region Factory Methods
    /// <summary>
    /// Returns the midpoint of whichever end pair is closer: a0 with b1, or a1 with b0. For
    /// example, source 0..20 and target 50..70 give |0-70|=70 and |20-50|=30, so the result is
    /// round(0.5*20+0.5*50)=35, the middle of the gap between them.
    /// </summary>
    static int Between(float a0, float a1, float b0, float b1)
    {
      float dx = Math.Abs(a0 - b1);
      float dy = Math.Abs(a1 - b0);
      if (dx < dy)
        return (int)Math.Round(0.5F * a0 + 0.5F * b1);
      else
        return (int)Math.Round(0.5F * a1 + 0.5F * b0);
    }

    /// <summary>
    /// Draws a vertical guide 5 units left of the source's left edge, spanning both rectangles plus
    /// Extend at each end. A short arrow sits at the Between height, with its barbs meeting on the
    /// guide, and the label ends where the arrow's shaft ends.
    /// </summary>
    public static SnappingAction CreateLeftAlignAction(RectangleF source, RectangleF target, float dx)
    {
      int px = (int)Math.Round(source.Left) - 5;
      int py0 = (int)Math.Round(Math.Min(source.Top, target.Top)) - Extend;
      int py1 = (int)Math.Round(Math.Max(source.Bottom, target.Bottom)) + Extend;
      // The arrow's height falls in the space between the two rectangles, or in their overlap, so
      // it does not sit on either rectangle's outer end.
      int py2 = Between(source.Top, source.Bottom, target.Top, target.Bottom);

      LineF[] lines = new LineF[]
      {
        new LineF(px, py0, px, py1),
        new LineF(px, py2, px - Extend, py2),
        new LineF(px, py2, px - Arrow, py2 - Arrow),
        new LineF(px, py2, px - Arrow, py2 + Arrow),
      };

      return new SnappingAction(dx, 0, "left", new PointF(px - Extend, py2), TextAnchor.CentreRight, lines);
    }
    /// <summary>
    /// Mirror of the left-align action: the guide is 5 units right of the source's right edge, and
    /// the arrow and label extend further right.
    /// </summary>
    public static SnappingAction CreateRightAlignAction(RectangleF source, RectangleF target, float dx)
    {
      int px = (int)Math.Round(source.Right) + 5;
      int py0 = (int)Math.Round(Math.Min(source.Top, target.Top)) - Extend;
      int py1 = (int)Math.Round(Math.Max(source.Bottom, target.Bottom)) + Extend;
      int py2 = Between(source.Top, source.Bottom, target.Top, target.Bottom);

      LineF[] lines = new LineF[]
      {
        new LineF(px, py0, px, py1),
        new LineF(px, py2, px + Extend, py2),
        new LineF(px, py2, px + Arrow, py2 - Arrow),
        new LineF(px, py2, px + Arrow, py2 + Arrow),
      };

      return new SnappingAction(dx, 0, "right", new PointF(px + Extend, py2), TextAnchor.CentreLeft, lines);
    }
    /// <summary>
    /// Horizontal guide 2 units above the source's top, spanning both rectangles plus Extend. The
    /// arrow stands above it at the Between x, its barbs meeting on the guide, and the label sits
    /// on top of the shaft.
    /// </summary>
    public static SnappingAction CreateTopAlignAction(RectangleF source, RectangleF target, float dy)
    {
      int py = (int)Math.Round(source.Top) - 2;
      int px0 = (int)Math.Round(Math.Min(source.Left, target.Left)) - Extend;
      int px1 = (int)Math.Round(Math.Max(source.Right, target.Right)) + Extend;
      int px2 = Between(source.Left, source.Right, target.Left, target.Right);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py, px1, py),
        new LineF(px2, py, px2, py - Extend),
        new LineF(px2, py, px2 - Arrow, py - Arrow),
        new LineF(px2, py, px2 + Arrow, py - Arrow),
      };

      return new SnappingAction(0, dy, "top", new PointF(px2, py - Extend), TextAnchor.LowerMiddle, lines);
    }
    /// <summary>
    /// Mirror of the top-align action: the guide is 2 units below the source's bottom, with the
    /// arrow and label underneath.
    /// </summary>
    public static SnappingAction CreateBottomAlignAction(RectangleF source, RectangleF target, float dy)
    {
      int py = (int)Math.Round(source.Bottom) + 2;
      int px0 = (int)Math.Round(Math.Min(source.Left, target.Left)) - Extend;
      int px1 = (int)Math.Round(Math.Max(source.Right, target.Right)) + Extend;
      int px2 = Between(source.Left, source.Right, target.Left, target.Right);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py, px1, py),
        new LineF(px2, py, px2, py + Extend),
        new LineF(px2, py, px2 - Arrow, py + Arrow),
        new LineF(px2, py, px2 + Arrow, py + Arrow),
      };

      return new SnappingAction(0, dy, "bottom", new PointF(px2, py + Extend), TextAnchor.UpperMiddle, lines);
    }

    /// <summary>
    /// Vertical guide through the source's horizontal centre, spanning both rectangles. It gets one
    /// extra Extend and an arrowhead at the end on the source's side: the top end when the source's
    /// centre lies above the target's, otherwise the bottom end.
    /// </summary>
    public static SnappingAction CreateCentreAlignAction(RectangleF source, RectangleF target, float dx)
    {
      int px = (int)Math.Round(source.MiddleX);
      int py0 = (int)Math.Round(Math.Min(source.Top, target.Top)) - Extend;
      int py1 = (int)Math.Round(Math.Max(source.Bottom, target.Bottom)) + Extend;

      LineF[] lines;
      if (source.MiddleY < target.MiddleY)
      {
        py0 -= Extend;
        lines = new LineF[]
        {
          new LineF(px, py1, px, py0),
          new LineF(px, py0, px - Arrow, py0 + Arrow),
          new LineF(px, py0, px + Arrow, py0 + Arrow),
        };
      }
      else
      {
        py1 += Extend;
        lines = new LineF[]
        {
          new LineF(px, py0, px, py1),
          new LineF(px, py1, px - Arrow, py1 - Arrow),
          new LineF(px, py1, px + Arrow, py1 - Arrow),
        };
      }

      // In both branches lines[0].End is the arrowhead tip, so the label sits just beyond it; the
      // anchor is chosen so the text lies outside the line.
      if (source.MiddleY < target.MiddleY)
        return new SnappingAction(dx, 0, "centre", lines[0].End, TextAnchor.LowerMiddle, lines);
      else
        return new SnappingAction(dx, 0, "centre", lines[0].End, TextAnchor.UpperMiddle, lines);
    }

    /// <summary>
    /// Dimension mark for a vertical gap of gapSize, drawn right of both rectangles. Two horizontal
    /// extension lines run out to px3, which is 3*Extend past the further right edge. At px2, two
    /// arrows point inward from outside the gap, and the "gap" label sits at px3, centred between
    /// the extension lines.
    /// </summary>
    public static SnappingAction CreateVerticalGapActionOnRight(RectangleF source, RectangleF target, int gapSize, float dy)
    {
      int px0 = (int)Math.Round(source.Right);
      int px1 = (int)Math.Round(target.Right);
      int px2 = Math.Max(px0, px1) + 2 * Extend;
      int px3 = Math.Max(px0, px1) + 3 * Extend;

      int py0 = (int)Math.Round(source.Top);
      int py1 = py0 - gapSize;
      // Measures from the source edge that faces the target. With source 0..20 and target 30..50,
      // |20-30|=10 is less than |0-50|=50, so the gap runs down from y=20 to 20+gapSize; otherwise
      // it runs up from the source's top.
      if (Math.Abs(source.Bottom - target.Top) < Math.Abs(source.Top - target.Bottom))
      {
        py0 = (int)Math.Round(source.Bottom);
        py1 = py0 + gapSize;
      }
      // Ordering the two ends lets the arrows be drawn the same way whichever direction the gap
      // runs.
      int pyMin = Math.Min(py0, py1);
      int pyMax = Math.Max(py0, py1);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py0, px3, py0),
        new LineF(px1, py1, px3, py1),
        new LineF(px2, pyMin, px2, pyMin - Extend),
        new LineF(px2, pyMin, px2 - Arrow, pyMin - Arrow),
        new LineF(px2, pyMin, px2 + Arrow, pyMin - Arrow),
        new LineF(px2, pyMax, px2, pyMax + Extend),
        new LineF(px2, pyMax, px2 - Arrow, pyMax + Arrow),
        new LineF(px2, pyMax, px2 + Arrow, pyMax + Arrow),
      };

      return new SnappingAction(0, dy, "gap", new PointF(px3, (pyMin + pyMax) / 2), TextAnchor.CentreLeft, lines);
    }
    /// <summary>
    /// Same construction as the right-side gap, mirrored: extension lines reach 3*Extend left of
    /// the further left edge, and the label is right-anchored so it ends there.
    /// </summary>
    public static SnappingAction CreateVerticalGapActionOnLeft(RectangleF source, RectangleF target, int gapSize, float dy)
    {
      int px0 = (int)Math.Round(source.Left);
      int px1 = (int)Math.Round(target.Left);
      int px2 = Math.Min(px0, px1) - 2 * Extend;
      int px3 = Math.Min(px0, px1) - 3 * Extend;


      int py0 = (int)Math.Round(source.Top);
      int py1 = py0 - gapSize;
      if (Math.Abs(source.Bottom - target.Top) < Math.Abs(source.Top - target.Bottom))
      {
        py0 = (int)Math.Round(source.Bottom);
        py1 = py0 + gapSize;
      }
      int pyMin = Math.Min(py0, py1);
      int pyMax = Math.Max(py0, py1);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py0, px3, py0),
        new LineF(px1, py1, px3, py1),
        new LineF(px2, pyMin, px2, pyMin - Extend),
        new LineF(px2, pyMin, px2 - Arrow, pyMin - Arrow),
        new LineF(px2, pyMin, px2 + Arrow, pyMin - Arrow),
        new LineF(px2, pyMax, px2, pyMax + Extend),
        new LineF(px2, pyMax, px2 - Arrow, pyMax + Arrow),
        new LineF(px2, pyMax, px2 + Arrow, pyMax + Arrow),
      };

      return new SnappingAction(0, dy, "gap", new PointF(px3, (pyMin + pyMax) / 2), TextAnchor.CentreRight, lines);
    }
    /// <summary>
    /// Dimension mark for a horizontal gap of gapSize above the rectangles. Two vertical extension
    /// lines rise from the rectangles' tops to 2*Extend above the higher one. A horizontal line at
    /// Extend above that height joins them, and the "space" label is centred on it.
    /// </summary>
    public static SnappingAction CreateHorizontalGapActionAbove(RectangleF source, RectangleF target, int gapSize, float dx)
    {
      int px0 = (int)Math.Round(source.Right);
      int px1 = px0 + gapSize;
      int py0 = (int)Math.Round(source.Top);
      int py1 = (int)Math.Round(target.Top);

      // When the target lies to the left, the gap spans source.Left-gapSize to source.Left. The y
      // values are swapped so px0 stays paired with the target's top and px1 with the source's
      // top.
      if (target.MiddleX < source.MiddleX)
      {
        px1 = (int)Math.Round(source.Left);
        px0 = px1 - gapSize;
        Maths.Swap(ref py0, ref py1);
      }

      // Taking the smaller top places the dimension line above both rectangles.
      int qy = Math.Min(py0, py1);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py0, px0, qy - 2 * Extend),
        new LineF(px1, py1, px1, qy - 2 * Extend),
        new LineF(px0, qy - Extend, px1, qy - Extend),
      };

      return new SnappingAction(dx, 0, "space", new PointF((px0 + px1) / 2, qy - Extend), TextAnchor.LowerMiddle, lines);
    }
    /// <summary>
    /// Same as the gap-above action, but measured from the bottoms, with the dimension line below
    /// the lower bottom.
    /// </summary>
    public static SnappingAction CreateHorizontalGapActionBelow(RectangleF source, RectangleF target, int gapSize, float dx)
    {
      int px0 = (int)Math.Round(source.Right);
      int px1 = px0 + gapSize;
      int py0 = (int)Math.Round(source.Bottom);
      int py1 = (int)Math.Round(target.Bottom);

      if (target.MiddleX < source.MiddleX)
      {
        px1 = (int)Math.Round(source.Left);
        px0 = px1 - gapSize;
        Maths.Swap(ref py0, ref py1);
      }

      // The larger bottom puts the dimension line below both rectangles.
      int qy = Math.Max(py0, py1);

      LineF[] lines = new LineF[]
      {
        new LineF(px0, py0, px0, qy + 2 * Extend),
        new LineF(px1, py1, px1, qy + 2 * Extend),
        new LineF(px0, qy + Extend, px1, qy + Extend),
      };

      return new SnappingAction(dx, 0, "space", new PointF((px0 + px1) / 2, qy + Extend), TextAnchor.UpperMiddle, lines);
    }

    /// <summary>
    /// The vertical offset is source.Y minus target.Y. A small arrow, pointing at a spot 2 units
    /// above the source point, is drawn halfway along the wire, with the "wire" label above it.
    /// </summary>
    public static SnappingAction CreateStraightenWireAction(PointF source, PointF target)
    {
      float dy = source.Y - target.Y;
      int ay = (int)Math.Round(source.Y) - 2;
      int px = (int)Math.Round(0.5F * source.X + 0.5F * target.X);

      LineF[] lines = new LineF[]
      {
        new LineF(px, ay, px, ay - Extend),
        new LineF(px, ay, px - Arrow, ay - Arrow),
        new LineF(px, ay, px + Arrow, ay - Arrow),
      };

      return new SnappingAction(0, dy, "wire", new PointF(px, ay - Extend), TextAnchor.LowerMiddle, lines);
    }
    #endregion

    #region Ortho visualisation
    /// <summary>
    /// Draws a vertical axis through origin with a small diamond at origin and outward arrowheads
    /// at both ends. The offset is zero, so its Magnitude is 0.
    /// </summary>
    public static SnappingAction VerticalOrthoAction(PointF origin, RectangleF frame)
    {
      float cx = origin.X;
      float y0 = origin.Y - 3;
      float y1 = origin.Y + 3;
      // Each shaft runs to 3 units inside the frame, but always stays at least 10 units long when
      // origin is near or past the frame's edge.
      float by = Math.Min(frame.Top + 3, y0 - 10);
      float ty = Math.Max(frame.Bottom - 3, y1 + 10);
      LineF[] lines = new LineF[]
      {
        new LineF(cx, by, cx, y0),
        new LineF(cx, y1, cx, ty),
        new LineF(cx, y0, cx - 3, y0 + 3),
        new LineF(cx - 3, y0 + 3, cx, y1),
        new LineF(cx, y0, cx + 3, y0 + 3),
        new LineF(cx + 3, y0 + 3, cx, y1),
        new LineF(cx, by, cx - 3, by + 3),
        new LineF(cx, by, cx + 3, by + 3),
        new LineF(cx, ty, cx - 3, ty - 3),
        new LineF(cx, ty, cx + 3, ty - 3),
      };

      return new SnappingAction(0, 0, "ortho", origin.Move(3,0), TextAnchor.CentreLeft, lines);
    }

    /// <summary>
    /// Horizontal counterpart of the vertical ortho action: same diamond and outward arrowheads,
    /// with each shaft at least 10 units long.
    /// </summary>
    public static SnappingAction HorizontalOrthoAction(PointF origin, RectangleF frame)
    {
      float cy = origin.Y;
      float x0 = origin.X - 3;
      float x1 = origin.X + 3;
      float lx = Math.Min(frame.Left + 3, x0 - 10);
      float rx = Math.Max(frame.Right - 3, x1 + 10);
      LineF[] lines = new LineF[]
      {
        new LineF(lx, cy, x0, cy),
        new LineF(x1, cy, rx, cy),
        new LineF(x0, cy, x0 + 3, cy - 3),
        new LineF(x0 + 3, cy - 3, x1, cy),
        new LineF(x0, cy, x0 + 3, cy + 3),
        new LineF(x0 + 3, cy + 3, x1, cy),
        new LineF(rx, cy, rx - 3, cy + 3),
        new LineF(lx, cy, lx + 3, cy - 3),
        new LineF(lx, cy, lx + 3, cy + 3),
        new LineF(rx, cy, rx - 3, cy - 3),
      };

      return new SnappingAction(0, 0, "ortho", origin.Move(0, -3), TextAnchor.LowerMiddle, lines);
    }
    #endregion

    /// <summary>
    /// A null text becomes empty and null lines become an empty array, so Draw can iterate and
    /// print without null checks.
    /// </summary>
    public SnappingAction(float dx, float dy, string text, PointF point, TextAnchor anchor, LineF[] lines)
    {
      ΔX = dx;
      ΔY = dy;
      LabelText = text ?? string.Empty;
      LabelPoint = point;
      LabelAnchor = anchor;
      Lines = lines ?? new LineF[] { };
    }

    public float ΔX { get; }
    public float ΔY { get; }

    /// <summary>
    /// Sum of absolute offsets; for example, ΔX=3 and ΔY=-4 give 7.
    /// </summary>
    public float Magnitude => Math.Abs(ΔX) + Math.Abs(ΔY);

    public LineF[] Lines { get; }
    public string LabelText { get; }
    public PointF LabelPoint { get; }
    public TextAnchor LabelAnchor { get; }

    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Done for compatibility purposes")]
    public void Draw(Context context, Color colour)
    {
      // One factor scales the pen width, font size and label nudge, so they all keep the same size
      // relative to one another at any zoom.
      float mini = context.ZoomInverse;
      using (Pen pen = new Pen(colour, mini))
      {
        foreach (LineF line in Lines)
          context.Graphics.DrawLine(pen, line);
      }

      using (SolidBrush brush = new SolidBrush(colour))
      {
        Font font = StandardFonts.Sans(FontSize.Normal);
        font = font.Resize(font.Size * mini);
        PointF pt = LabelPoint;
        // Nudges the label 2*mini away from its anchor point: horizontally for left and right
        // anchors, vertically for upper and lower ones. A centre or middle anchor gets no shift on
        // that axis, so CentreLeft moves only right.
        switch (LabelAnchor)
        {
          case TextAnchor.UpperLeft:
          case TextAnchor.LowerLeft:
          case TextAnchor.CentreLeft:
            pt.X += 2 * mini;
            break;
          case TextAnchor.UpperRight:
          case TextAnchor.LowerRight:
          case TextAnchor.CentreRight:
            pt.X -= 2 * mini;
            break;
        }

        switch (LabelAnchor)
        {
          case TextAnchor.UpperLeft:
          case TextAnchor.UpperMiddle:
          case TextAnchor.UpperRight:
            pt.Y += 2 * mini;
            break;
          case TextAnchor.LowerLeft:
          case TextAnchor.LowerMiddle:
          case TextAnchor.LowerRight:
            pt.Y -= 2 * mini;
            break;
        }

        context.Graphics.DrawAnchoredText(font, colour, LabelText, LabelAnchor, pt);
      }
    }

    /// <summary>
    /// Null-tolerant choice between two candidates: a null on either side yields the other, and
    /// both null yields null. On equal magnitudes b is returned.
    /// </summary>
    public static SnappingAction SmallerMagnitude(SnappingAction a, SnappingAction b)
    {
      if (a is null)
        return b;
      if (b is null)
        return a;
      if (a.Magnitude < b.Magnitude)
        return a;
      return b;
    }
  }
}
