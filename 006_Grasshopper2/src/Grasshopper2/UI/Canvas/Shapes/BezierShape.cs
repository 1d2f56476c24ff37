/*
 * Represents a canvas cubic bezier from P0 to P3 with control points P1 and P2, stored and
 * restored as one BezierF. Arrow heads sit on the end points and aim at a point a short length
 * along the curve, so they follow its bend. Four grips edit the points by index, with the tangent
 * grips tied to their end points, and every edit returns a new BezierShape.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-e0b1-4b8b-a586-44a7321a3800")]
  public sealed class BezierShape : IShape, IStorable
  {
    public BezierShape(BezierF bezier)
    {
      Bezier = bezier;

      Nomen = new Nomen("Bezier", "A bezier curve between end-points.");
    }
    public BezierShape(IReader reader) : this(
      reader.EtoBezierF("Bezier"))
    { }
    public void Store(IWriter writer) => writer.EtoBezierF("Bezier", Bezier);

    public Nomen Nomen { get; }
    public RectangleF Bounds(Style style)
    {
      var bounds = Bezier.Bounds;

      foreach (var line in ArrowStart(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);
      foreach (var line in ArrowEnd(style) ?? Array.Empty<LineF>())
        bounds.Union(line.Bounds);

      return bounds.AdjustSides(style.Stroke / 2.0F);
    }

    public BezierF Bezier { get; }

    LineF[] ArrowStart(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.Start))
      {
        float length = Bezier.Length;
        // The aim distance is half of ArrowFactor times Stroke, clipped to between 1% and 99% of
        // the curve length. For example, ArrowFactor 8 and Stroke 2 give 8, which stays 8 on a
        // curve of length 100 but becomes 4.95 on a curve of length 5.
        float l = 0.5f * style.ArrowFactor * style.Stroke;
        l = l.Clip(0.01f * length, 0.99f * length);

        float t = Bezier.ParameterAtLength(l);
        // A NaN parameter from the length lookup falls back to the middle parameter 0.5.
        if (float.IsNaN(t)) t = 0.5f;

        return ShapeUtilities.ArrowLines(Bezier.P0, Bezier.PointAt(t), style);
      }
      return null;
    }
    LineF[] ArrowEnd(Style style)
    {
      if (style.ArrowHead.HasFlag(ArrowStyle.End))
      {
        float length = Bezier.Length;
        float l = 0.5f * style.ArrowFactor * style.Stroke;
        l = l.Clip(0.01f * length, 0.99f * length);

        // The length is measured from the far end, so the end arrow aims at the point l before P3
        // along the curve.
        float t = Bezier.ParameterAtLength(length - l);
        if (float.IsNaN(t)) t = 0.5f;

        return ShapeUtilities.ArrowLines(Bezier.P3, Bezier.PointAt(t), style);
      }
      return null;
    }

    public bool Coincident(PointF location, Style style)
    {
      if (ShapeUtilities.Coincidence(Bezier, location, style.Stroke))
        return true;

      // Arrow heads are hit-tested only when ArrowFactor is positive.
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
        // The array order differs from the indices, but DragGrips matches on Index; the last
        // argument gives each tangent grip the index of its neighbouring end point as ParentIndex.
        return new Grip[]
        {
          new Grip(0,Bezier.P0, GripShape.Round, "Start Point", "Control the curve start point."),
          new Grip(3,Bezier.P3, GripShape.Round, "End Point", "Control the curve end point."),
          new Grip(1,Bezier.P1, GripShape.Arrow, "Start Tangent", "Control the curve start tangent.", 0),
          new Grip(2,Bezier.P2, GripShape.Arrow, "End Tangent", "Control the curve end tangent.", 3),
        };
      }
    }
    public IShape DragGrips(Grip[] grips)
    {
      var a = Bezier.P0; var b = Bezier.P1; var c = Bezier.P2; var d = Bezier.P3;
      foreach (var grip in grips)
      {
        // Indices outside 0 to 3 are ignored, and a later grip wins on a repeated index.
        switch (grip.Index)
        {
          case 0: a = grip.Location; break;
          case 1: b = grip.Location; break;
          case 2: c = grip.Location; break;
          case 3: d = grip.Location; break;
        }
      }
      return new BezierShape(new BezierF(a, b, c, d));
    }
    public IShape Translate(float dx, float dy)
      => new BezierShape(Bezier.Translate(dx, dy));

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
          graphics.DrawBezier(pen, Bezier);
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
          graphics.DrawBezier(pen, Bezier);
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
