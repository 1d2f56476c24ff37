/*
 * Geometry helpers for canvas shapes. ArrowPoints builds a three-point arrow head, ArrowLines
 * turns it into two strokes sized by a Style, and the Coincidence overloads hit-test a point
 * against lines, circles, arcs, rectangles and Bezier curves with a tolerance widened by the
 * stroke.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas.Shapes
{
  internal static class ShapeUtilities
  {
    /// <summary>
    /// The wings sit at 45 degrees behind the tip. For tip (10,0), tangent (2,0) and size 3, the
    /// tangent normalises to (1,0) with normal (0,-1), giving (7,3), (10,0), (7,-3). A zero tangent
    /// divides by zero and yields non-finite points.
    /// </summary>
    public static PointF[] ArrowPoints(PointF tip, SizeF tangent, float size)
    {
      // Normalise the tangent vector.
      var tang = tangent;
      var length = (float)Math.Sqrt(tang.Width * tang.Width + tang.Height * tang.Height);
      tang.Width  /= length;
      tang.Height /= length;

      // Create the normal vector.
      var norm = new SizeF(tang.Height, -tang.Width);

      // Multiply by the size.
      tang.Width  *= size;
      tang.Height *= size;
      norm.Width  *= size;
      norm.Height *= size;

      var ptA = tip - tang - norm;
      var ptB = tip;
      var ptC = tip - tang + norm;

      return new PointF[] { ptA, ptB, ptC };
    }

    public static LineF[] ArrowLines(PointF tip, PointF dir, Style style)
    {
      if (style.ArrowFactor > 0f)
      {
        var points = ArrowPoints(tip, dir.SizeTo(tip), style.Stroke * style.ArrowFactor);
        return new LineF[]
        {
          new LineF(points[0], points[1]),
          new LineF(points[1], points[2])
        };
      }
      // Returns null, not an empty array, when ArrowFactor is zero.
      return null;
    }

    public static bool Coincidence(LineF line, PointF point, float stroke)
    {
      // The tolerance is half the stroke plus 2, e.g. a stroke of 4 accepts points within 4 units.
      return line.ClosestPoint(point, true).Distance(point) <= stroke / 2f + 2f;
    }

    public static bool Coincidence(CircleF circle, PointF point, float stroke)
    {
      return circle.ClosestPointOnEdge(point).Distance(point) <= stroke / 2f + 2f;
    }

    public static bool Coincidence(ArcF arc, PointF point, float stroke)
    {
      return arc.ClosestPoint(point).Distance(point) <= stroke / 2f + 2f;
    }

    public static bool Coincidence(RectangleF box, PointF point, float stroke)
    {
      return box.ClosestPointOn(point).Distance(point) <= stroke / 2f + 2f;
    }

    public static bool Coincidence(BezierF curve, PointF point, float stroke)
    {
      var t = curve.Project(point);
      var p = curve.PointAt(t);
      return p.Distance(point) <= stroke / 2f + 2f;
    }
  }
}
