/*
 * Represents a canvas straight segment stored as one LineF, with optional arrow heads at either
 * end chosen by the style's ArrowHead flags. Bounds, hit testing and drawing add the arrow lines
 * to the segment. Grips 0 and 1 move the start and end, producing a new LineShape each time.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-504b-42db-b4b0-d84bf059c324")]
  public sealed class LineShape : IShape, IStorable
  {
    public LineShape(LineF line)
    {
      Line = line;

      Nomen = new Nomen("Line", "A straight line segment controlled by end-points.");
    }
    public LineShape(IReader reader) : this(
      reader.EtoLineF("Line"))
    { }
    public void Store(IWriter writer) => writer.EtoLineF("Line", Line);

    public Nomen Nomen { get; }
    public RectangleF Bounds(Style style)
    {
      // The box grows to take in any arrow lines, then is adjusted by half the stroke on every
      // side so the pen width fits.
      var bounds = Line.Bounds;

      foreach (var line in ArrowStart(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);
      foreach (var line in ArrowEnd(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);

      return bounds.AdjustSides(style.Stroke / 2.0F);
    }

    public LineF Line { get; }

    LineF[] ArrowStart(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.Start))
      {
        // ArrowLines takes the tip first and then the point it aims back toward, so this head sits
        // on Start and aims back at End.
        return ShapeUtilities.ArrowLines(Line.Start, Line.End, style);
      }
      return null;
    }
    LineF[] ArrowEnd(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.End))
      {
        // The arguments are swapped relative to ArrowStart, so this head sits on End.
        return ShapeUtilities.ArrowLines(Line.End, Line.Start, style);
      }
      return null;
    }

    public bool Coincident(PointF location, Style style)
    {
      if (ShapeUtilities.Coincidence(Line, location, style.Stroke)) return true;

      // Arrow lines count as hits only when ArrowFactor is positive, though Bounds and DrawShape
      // use them whenever the flags are set.
      if (style.ArrowFactor > 0)
      {
        foreach (var l in ArrowStart(style) ?? Array.Empty<LineF>())
        {
          if (ShapeUtilities.Coincidence(l, location, style.Stroke))
            return true;
        }
        foreach (var l in ArrowEnd(style) ?? Array.Empty<LineF>())
        {
          if (ShapeUtilities.Coincidence(l, location, style.Stroke))
            return true;
        }
      }

      return false;
    }

    public Grip[] Grips
      => new Grip[]
      {
        new Grip(0,Line.Start, GripShape.Round, "Line Start", "Controls the start point of the line."),
        new Grip(1,Line.End, GripShape.Round, "Line End", "Controls the end point of the line."),
      };
    public IShape DragGrips(Grip[] grips)
    {
      var start = Line.Start; var end = Line.End;

      // Grips with other indices are ignored, and a later grip wins on a repeated index.
      foreach (var grip in grips)
      {
        if (grip.Index == 0) { start = grip.Location; }
        else if (grip.Index == 1) { end = grip.Location; }
      }
      return new LineShape(new LineF(start, end));
    }
    public IShape Translate(float dx, float dy) => new LineShape(Line.Move(dx, dy));

    public void DrawShape(Graphics graphics, Color background, Style style)
    {
      var arrowS = ArrowStart(style);
      var arrowE = ArrowEnd(style);

      // The outer pen draws first and the inner pen over it, each skipped when null; only indices
      // 0 and 1 of each arrow array are drawn.
      using (var pen = style.ToOuterPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawLine(pen, Line);
          if (arrowS is not null)
          {
            graphics.DrawLine(pen, arrowS[0]);
            graphics.DrawLine(pen, arrowS[1]);
          }
          if (arrowE is not null)
          {
            graphics.DrawLine(pen, arrowE[0]);
            graphics.DrawLine(pen, arrowE[1]);
          }
        }
      }
      using (var pen = style.ToInnerPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawLine(pen, Line);
          if (arrowS is not null)
          {
            graphics.DrawLine(pen, arrowS[0]);
            graphics.DrawLine(pen, arrowS[1]);
          }
          if (arrowE is not null)
          {
            graphics.DrawLine(pen, arrowE[0]);
            graphics.DrawLine(pen, arrowE[1]);
          }
        }
      }
    }
  }
}
