/*
 * Represents a canvas arc through three points. The constructor derives the three-point Arc and
 * the chord Flat from A to C once. Bounds, hit testing, arrow placement and drawing each check
 * Arc.IsUnset and use Flat instead when the arc was rejected. Grips 0 to 2 edit A, B and C.
 * Dragging or translating builds a new ArcShape, so an instance never changes after construction.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-9acb-4674-aff8-2d3477ac3b29")]
  public sealed class ArcShape : IShape, IStorable
  {
    public ArcShape(PointF a, PointF b, PointF c)
    {
      A = a;
      B = b;
      C = c;
      Flat = new LineF(A, C);

      Arc = ArcF.CreateThreePoint(A, B, C);
      // Radii above 10,000 or below 0.5 discard the arc, so a nearly straight or tiny arc is drawn
      // and hit-tested as the straight chord Flat.
      if (Arc.Radius > 10_000F || Arc.Radius < 0.5F) { Arc = ArcF.Unset; }

      Nomen = new Nomen("Arc", "An arc defined by three points.");
    }

    /// <summary>
    /// Only A, B and C are read, matching what Store writes; chaining to the main constructor
    /// recomputes Arc, Flat and Nomen from them.
    /// </summary>
    public ArcShape(IReader reader) : this(
    reader.EtoPointF("A"),
    reader.EtoPointF("B"),
    reader.EtoPointF("C"))
    { }

    public void Store(IWriter writer)
    {
      writer.EtoPointF("A", A);
      writer.EtoPointF("B", B);
      writer.EtoPointF("C", C);
    }

    public Nomen Nomen { get; }
    public RectangleF Bounds(Style style)
    {
      var bounds = Arc.IsUnset ? Flat.Bounds : Arc.Bounds;

      foreach (var line in ArrowStart(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);
      foreach (var line in ArrowEnd(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);

      return bounds.AdjustSides(style.Stroke / 2.0F);
    }

    public PointF A { get; }
    public PointF B { get; }
    public PointF C { get; }
    public ArcF Arc { get; }
    public LineF Flat { get; }

    /// <summary>
    /// Returns the point the arrow head aims back toward: the tip plus the tangent, pulled toward
    /// the arc centre by half the arctangent of half of ArrowSize over Radius. For example,
    /// ArrowSize 10 and Radius 20 give a pull of atan(0.25) × 0.5 ≈ 0.12 along a unit vector toward
    /// the centre, so tighter arcs bend the arrow more. It runs only when Arc is set, so Radius is
    /// at least 0.5 here.
    /// </summary>
    PointF ArrowChord(PointF tip, SizeF tangent, Style style)
    {
      float factor = style.ArrowSize / Arc.Radius;
      factor = (float)Math.Atan(0.5 * factor) * 0.5f;
      var unit = tip.SizeTo(Arc.Centre).Unitize();
      return tip + tangent + (factor * unit);
    }

    LineF[] ArrowStart(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.Start))
      {
        if (Arc.IsUnset)
          return ShapeUtilities.ArrowLines(Flat.Start, Flat.End, style);

        var loc = Arc.PointAt(Arc.Start);
        var tan = Arc.DirectionAt(Arc.Start);
        var chord = ArrowChord(loc, tan, style);
        return ShapeUtilities.ArrowLines(loc, chord, style);
      }
      return null;
    }

    LineF[] ArrowEnd(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.End))
      {
        if (Arc.IsUnset)
          return ShapeUtilities.ArrowLines(Flat.End, Flat.Start, style);

        var loc = Arc.PointAt(Arc.Start + Arc.Sweep);
        // The end tangent is negated, so the aim point lies back along the arc, against the
        // direction of sweep.
        var tan = -Arc.DirectionAt(Arc.Start + Arc.Sweep);
        var chord = ArrowChord(loc, tan, style);
        return ShapeUtilities.ArrowLines(loc, chord, style);
      }
      return null;
    }

    public bool Coincident(PointF location, Style style)
    {
      if (Arc.IsUnset)
      {
        if (ShapeUtilities.Coincidence(Flat, location, style.Stroke))
          return true;
      }
      else if (ShapeUtilities.Coincidence(Arc, location, style.Stroke))
        return true;

      // Arrow heads count as hits only when ArrowFactor is positive, although Bounds and DrawShape
      // include them whenever the ArrowHead flags ask for them.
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
    {
      get
      {
        return new Grip[]
        {
        new Grip(0,A,GripShape.Round,"Start Point","Controls the start of the arc."),
        new Grip(1,B, GripShape.Round, "Interior Point", "Controls the bulging of the arc."),
        new Grip(2,C, GripShape.Round, "End Point", "Controls the end of the arc."),
        };
      }
    }
    /// <summary>
    /// Each grip replaces the point matching its Index. Points with no grip keep their value,
    /// unknown indices are ignored, and a later grip wins on a repeated index.
    /// </summary>
    public IShape DragGrips(Grip[] grips)
    {
      var a = A; var b = B; var c = C;
      foreach (var grip in grips)
      {
        if (grip.Index == 0) { a = grip.Location; }
        else if (grip.Index == 1) { b = grip.Location; }
        else if (grip.Index == 2) { c = grip.Location; }
      }
      return new ArcShape(a, b, c);
    }
    public IShape Translate(float dx, float dy) => new ArcShape(A.Move(dx, dy), B.Move(dx, dy), C.Move(dx, dy));

    public void DrawShape(Graphics graphics, Color background, Style style)
    {
      var arrowS = ArrowStart(style);
      var arrowE = ArrowEnd(style);

      // The outer pen draws first and the inner pen over it, and either is skipped when the style
      // returns null; only indices 0 and 1 of each arrow array are drawn.
      using (var pen = style.ToOuterPen(background))
      {
        if (pen is not null)
        {
          if (Arc.IsUnset) graphics.DrawLine(pen, Flat);
          else graphics.DrawArc(pen, Arc);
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
          if (Arc.IsUnset) graphics.DrawLine(pen, Flat);
          else graphics.DrawArc(pen, Arc);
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
