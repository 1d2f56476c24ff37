/*
 * Extension methods that append shapes to an Eto GraphicsPath: lines, arcs, quarter-circle
 * corners, circles, ellipses, Béziers and Rhino curves flattened to polylines. They also build
 * closed outlines for the top or bottom slice of a rounded rectangle and for a bar with rounded
 * upper corners. Those builders chain segments through path.CurrentPoint, so the order of calls
 * sets the outline's shape. Where a horizontal cut crosses a corner circle, CircleComplement finds
 * the crossing and ArcF.CreateTangent draws the partial arc.
 */
using Grasshopper2.Eto.Drawing;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Extensions

{

  public static class GraphicsPathExtensionMethods
  {
    /// <summary>
    /// Adds a line to a graphics path but leaves the current point unchanged.
    /// </summary>
    public static void AddLine(this GraphicsPath path, LineF line)
    {
      // Zero or invalid lines are skipped, so nothing is appended to the path.
      if (line.IsZero) { return; }
      if (!line.IsValid) { return; }

      path.AddLine(line.Start, line.End);
    }


    public static void AddArc(this GraphicsPath path, PointF centre, float radius, float startAngle, float sweepAngle)
    {
      // The arc's bounds are a square of side 2 * radius centred on centre; angles are passed
      // through unchanged.
      RectangleF rec = RectangleF.FromCenter(centre, new SizeF(2.0f * radius, 2.0f * radius));
      path.AddArc(rec, startAngle, sweepAngle);
    }


    public static void AddArc(this GraphicsPath path, PointF start, PointF end, SizeF tangent)
    {
      ArcF arc = ArcF.CreateTangent(start, end, tangent);

      // If no tangent arc can be built from these inputs, a straight segment still joins start to
      // end, so a chained outline stays connected.
      if (arc.IsUnset)
      {
        path.AddLine(start, end);
        return;
      }

      path.AddArc(arc);

    }


    public static void AddArc(this GraphicsPath path, ArcF arc)
    {

      // Sweeps within 0.01 degrees of a full turn become a closed ellipse. Arcs of length 0.1 or
      // less fall through both branches and add nothing.
      if (arc.Sweep > 359.99f || arc.Sweep < -359.99f)
      {
        path.AddEllipse(arc.CircleBounds);
      }
      else if (arc.Length > 0.1)
      {
        path.AddArc(arc.CircleBounds, arc.Start, arc.Sweep);
      }
    }


    /// <summary>
    /// Adds one quarter of a circle in the rectangle's upper-left corner. A positive radius gives a
    /// convex arc from the left edge at Top + radius to the top edge at Left + radius when
    /// clockwise, or the reverse otherwise. A negative radius centres the circle on the corner
    /// itself, giving a concave notch. For example, radius -5 uses the box (Left - 5, Top - 5, 10,
    /// 10).
    /// </summary>
    public static void AddArcUpperLeft(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
    {
      // Zero radius
      if (Math.Abs(radius) < 0.01)
      {
        // A radius under 0.01 either way gives a sharp corner: a line from the current point to
        // the corner.
        path.AddLine(path.CurrentPoint, rectangle.TopLeft);
        return;
      }

      // Inverted radius
      if (radius < 0.0f)
      {
        float diameter = radius * -2.0f;

        RectangleF recI = new RectangleF(rectangle.Left + radius, rectangle.Top + radius, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 90.0f, -90.0f);
        }
        else
        {
          path.AddArc(recI, 0.0f, 90.0f);
        }
      }
      // Normal radius
      else
      {
        float diameter = radius * 2.0f;

        RectangleF recI = new RectangleF(rectangle.Left, rectangle.Top, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 180.0f, 90.0f);
        }
        else
        {
          path.AddArc(recI, 270.0f, -90.0f);
        }
      }
    }


    public static void AddArcUpperRight(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
    {

      // Zero radius
      if (radius.Equals(0.0f))
      {
        // Only an exact zero takes this sharp-corner branch; a tiny nonzero radius still adds an
        // arc.
        path.AddLine(path.CurrentPoint, rectangle.TopRight);
        return;
      }

      // Inverted radius
      if (radius < 0.0f)
      {
        float diameter = radius * -2.0f;

        RectangleF recI = new RectangleF(rectangle.Right + radius, rectangle.Top + radius, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 180.0f, -90.0f);
        }
        else
        {
          path.AddArc(recI, 90.0f, 90.0f);
        }
      }
      // Normal radius
      else
      {
        float diameter = radius * 2.0f;

        // The arc's box is pushed left so its right edge sits on rectangle.Right.
        RectangleF recI = new RectangleF(rectangle.Right - diameter, rectangle.Top, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 270.0f, 90.0f);
        }
        else
        {
          path.AddArc(recI, 0.0f, -90.0f);
        }
      }

    }


    public static void AddArcLowerRight(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
    {
      // Zero radius
      if (radius.Equals(0.0f))
      {
        path.AddLine(path.CurrentPoint, rectangle.BottomRight);
        return;
      }

      // Inverted radius
      if (radius < 0.0f)
      {
        float diameter = radius * -2.0f;

        RectangleF recI = new RectangleF(rectangle.Right + radius, rectangle.Bottom + radius, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 270f, -90.0f);
        }
        else
        {
          path.AddArc(recI, 180.0f, 90.0f);
        }
      }
      // Normal radius
      else
      {
        float diameter = radius * 2.0f;

        // The box fills the bottom-right 2 * radius square; clockwise runs from the right edge at
        // 0 degrees to the bottom edge at 90.
        RectangleF recI = new RectangleF(rectangle.Right - diameter, rectangle.Bottom - diameter, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 0.0f, 90.0f);
        }
        else
        {
          path.AddArc(recI, 90.00f, -90.0f);
        }
      }
    }


    public static void AddArcLowerLeft(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
    {
      // Zero radius
      if (radius.Equals(0.0f))
      {
        path.AddLine(path.CurrentPoint, rectangle.BottomLeft);
        return;
      }

      // Inverted radius
      if (radius < 0.0f)
      {
        float diameter = radius * -2.0f;

        RectangleF recI = new RectangleF(rectangle.Left + radius, rectangle.Bottom + radius, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 0.0f, -90.0f);
        }
        else
        {
          path.AddArc(recI, 270.0f, 90.0f);
        }
      }
      // Normal radius
      else
      {
        float diameter = radius * 2.0f;

        // Clockwise runs from the bottom edge at 90 degrees to the left edge at 180.
        RectangleF recI = new RectangleF(rectangle.Left, rectangle.Bottom - diameter, diameter, diameter);
        if (clockwise)
        {
          path.AddArc(recI, 90.0f, 90.0f);
        }
        else
        {
          path.AddArc(recI, 180.0f, -90.0f);
        }
      }
    }


    public static void AddArcUpperLeft(this GraphicsPath path, PointF corner, float radius, bool clockwise)
    {
      // The given point is the bottom-right corner of a 2 * radius square, and the arc drawn is
      // that square's lower-right quarter. The three overloads below also hand off to the opposite
      // corner's rectangle method.
      RectangleF rec = new RectangleF(corner.X - 2.0f * radius, corner.Y - 2.0f * radius, 2.0f * radius, 2.0f * radius);
      path.AddArcLowerRight(rec, radius, clockwise);
    }


    public static void AddArcUpperRight(this GraphicsPath path, PointF corner, float radius, bool clockwise)
    {
      RectangleF rec = new RectangleF(corner.X, corner.Y - 2.0f * radius, 2.0f * radius, 2.0f * radius);
      path.AddArcLowerLeft(rec, radius, clockwise);
    }


    public static void AddArcLowerRight(this GraphicsPath path, PointF corner, float radius, bool clockwise)
    {
      RectangleF rec = new RectangleF(corner.X, corner.Y, 2.0f * radius, 2.0f * radius);
      path.AddArcUpperLeft(rec, radius, clockwise);
    }


    public static void AddArcLowerLeft(this GraphicsPath path, PointF corner, float radius, bool clockwise)
    {
      RectangleF rec = new RectangleF(corner.X - 2.0f * radius, corner.Y, 2.0f * radius, 2.0f * radius);
      path.AddArcUpperRight(rec, radius, clockwise);
    }


    public static void AddCircle(this GraphicsPath path, CircleF circle)
    {
      // Added through CircleF's explicit conversion to RectangleF.
      path.AddEllipse((RectangleF)circle);
    }


    /// <summary>
    /// Adds an <see cref="EllipseF"/> to this path.
    /// </summary>
    public static void AddEllipse(this GraphicsPath path, EllipseF ellipse)
    {
      // Passing false adds the ellipse as its own figure, not joined to the current point.
      path.AddPath(ellipse.ToPath(), false);
    }


    public static void AddBezier(this GraphicsPath path, BezierF bezier)
    {
      path.AddBezier(bezier.P0, bezier.P1, bezier.P2, bezier.P3);
    }


    public static void AddCurve(this GraphicsPath path, Rhino.Geometry.Curve curve, float accuracy)
    {
      if (curve is null) { throw new ArgumentNullException(nameof(curve)); }

      // The curve is flattened with a 5 degree angle limit, and accuracy is passed twice into the
      // call. Only X and Y of each vertex are kept below, so Z is dropped.
      Rhino.Geometry.PolylineCurve pl = curve.ToPolyline(0, 0, RhinoMath.ToRadians(5), 0.1d, 0, accuracy, accuracy, 0, true);
      if (pl is null) { return; }

      pl.TryGetPolyline(out Rhino.Geometry.Polyline p);
      // A missing polyline or one with fewer than two points adds nothing.
      if (p is null || p.Count < 2) { return; }

      PointF[] pts = new PointF[p.Count];
      for (int i = 0; i < p.Count; i++)
      {
        Point3d pt = p[i];
        pts[i] = new PointF((float)pt.X, (float)pt.Y);
      }
      path.AddLines(pts);
    }


    /// <summary>
    /// Builds a closed outline of the top height units of a rounded rectangle. It returns null when
    /// height is zero or less, and the full rounded rectangle when height reaches rec.Height. The
    /// left side runs upward from the cut line, then the top edge, then the right side runs
    /// downward. CloseFigure then adds the straight cut along the bottom.
    /// </summary>
    public static GraphicsPath RoundedTopPath(this RectangleF rec, CornerRadii radii, float height)
    {
      if (height <= 0.0f) { return null; }
      if (height >= rec.Height)
      {
        return rec.ToRoundedRectangle(radii);
      }

      GraphicsPath path = new GraphicsPath();

      // Aliasses
      float t = rec.Top;
      // tl is where the straight left edge meets the upper-left arc, b is where it meets the
      // lower-left arc, and tt is the y of the cut.
      float tl = rec.Top + radii.UpperLeft;
      float b = rec.Bottom - radii.LowerLeft;
      float tt = rec.Top + height;

      // Left
      if (tt > b + 0.001)
      {
        // The cut falls inside the lower-left corner. Say the radius is 10 and the cut is 6 below
        // b. CircleComplement gives 8, so the cut meets the arc at x = Left + 10 - 8 = Left + 2.
        // The tangent arc from (Left, b) is reversed so the path runs up from the cut.
        float y = CircleComplement(radii.LowerLeft, tt - b);
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Left, b), new PointF(rec.Left + radii.LowerLeft - y, tt), new SizeF(0, 1));
        path.AddArc(arcL.Reverse());
        path.AddLine(path.CurrentPoint, new PointF(rec.Left, tl));

        path.AddArcUpperLeft(rec, radii.UpperLeft, true);
      }
      else if (tt > tl + 0.01)
      {
        path.AddLine(new PointF(rec.Left, tt), new PointF(rec.Left, tl));
        path.AddArcUpperLeft(rec, radii.UpperLeft, true);
      }
      else if (tt > tl - 0.01)
      {
        path.AddArcUpperLeft(rec, radii.UpperLeft, true);
      }
      else
      {
        // The cut lies inside the upper-left corner. Only the part of that arc from the cut point
        // up to the top edge is drawn, reversed so it runs upward.
        float y = CircleComplement(radii.UpperLeft, tl - tt);
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Left + radii.UpperLeft, t),
                                       new PointF(rec.Left + radii.UpperLeft - y, tt),
                                       new SizeF(-1, 0));
        path.AddArc(arcL.Reverse());
      }

      // Top
      path.AddLine(path.CurrentPoint, rec.TopRight.Move(-radii.UpperRight, 0));

      // Right
      tl = rec.Top + radii.UpperRight;
      b = rec.Bottom - radii.LowerRight;

      // The right side mirrors the left but runs top to bottom, so here the arcs are not reversed.
      if (tt > b + 0.001)
      {
        path.AddArcUpperRight(rec, radii.UpperRight, true);
        path.AddLine(path.CurrentPoint, new PointF(rec.Right, b));

        float y = CircleComplement(radii.LowerRight, tt - b);
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Right, b), new PointF(rec.Right - radii.LowerRight + y, tt), new SizeF(0, 1));
        path.AddArc(arcL);
      }
      else if (tt > tl + 0.01)
      {
        path.AddArcUpperRight(rec, radii.UpperRight, true);
        path.AddLine(new PointF(rec.Right, tl), new PointF(rec.Right, tt));
      }
      else if (tt > tl - 0.01)
      {
        path.AddArcUpperRight(rec, radii.UpperRight, true);
      }
      else
      {
        float y = CircleComplement(radii.UpperRight, tl - tt);
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Right - radii.UpperRight, t),
                                       new PointF(rec.Right - radii.UpperRight + y, tt),
                                       new SizeF(1, 0));
        path.AddArc(arcL);
      }

      path.CloseFigure();
      return path;
    }


    /// <summary>
    /// Builds a closed outline of the bottom height units of a rounded rectangle, with the same
    /// early returns as RoundedTopPath. The left side runs upward from the bottom to the cut at bb.
    /// A line then crosses to the right side, which runs back down, and CloseFigure closes along
    /// the bottom.
    /// </summary>
    public static GraphicsPath RoundedBottomPath(this RectangleF rec, CornerRadii radii, float height)
    {
      if (height <= 0.0f) { return null; }
      if (height >= rec.Height)
      {
        return rec.ToRoundedRectangle(radii);
      }

      GraphicsPath path = new GraphicsPath();

      // Aliasses
      float tl = rec.Top + radii.UpperLeft;
      float b = rec.Bottom - radii.LowerLeft;
      float bl = rec.Bottom;
      float bb = rec.Bottom - height;

      // Left
      if (bb > b + 0.01)
      {
        // The cut lies inside the lower-left corner. The arc starts at the bottom tangent point
        // heading left (-1, 0) and ends where the cut meets the circle.
        float y = CircleComplement(radii.LowerLeft, bb - b);
        ArcF arcL = ArcF.CreateTangent(
          new PointF(rec.Left + radii.LowerLeft, bl), new PointF(rec.Left + radii.LowerLeft - y, bb), new SizeF(-1, 0));
        path.AddArc(arcL);
      }
      else if (bb > tl - 0.01)
      {
        // With a zero lower-left radius no arc is added, and the line starts at (Left, Bottom).
        if (!radii.LowerLeft.Equals(0.0f))
          path.AddArcLowerLeft(rec, radii.LowerLeft, true);
        path.AddLine(new PointF(rec.Left, b), new PointF(rec.Left, bb));
      }
      else
      {
        if (!radii.LowerLeft.Equals(0.0f))
          path.AddArcLowerLeft(rec, radii.LowerLeft, true);
        path.AddLine(new PointF(rec.Left, b), new PointF(rec.Left, tl));
        // The cut reaches into the upper-left corner. The left edge is drawn up to tl, then a
        // partial arc leaves (Left, tl) heading up and stops at the cut.
        float y = CircleComplement(radii.UpperLeft, tl - bb);
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Left, tl),
                                      new PointF(rec.Left + radii.UpperLeft - y, bb),
                                      new SizeF(0, -1));
        path.AddArc(arcL);
      }

      // Right
      tl = rec.Top + radii.UpperRight;
      b = rec.Bottom - radii.LowerRight;

      if (bb > b + 0.01)
      {
        float y = CircleComplement(radii.LowerRight, bb - b);
        PointF cp = new PointF(rec.Right - radii.LowerRight + y, bb);
        path.AddLine(path.CurrentPoint, cp);

        // The arc is built from the bottom point to the cut and reversed, so the path runs down
        // from the cut.
        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Right - radii.LowerRight, bl), cp, new SizeF(1, 0));
        path.AddArc(arcL.Reverse());
      }
      else if (bb > tl + 0.01)
      {
        path.AddLine(path.CurrentPoint, new PointF(rec.Right, bb));
        path.AddLine(path.CurrentPoint, new PointF(rec.Right, b));
        path.AddArcLowerRight(rec, radii.LowerRight, true);
      }
      else
      {
        float y = CircleComplement(radii.UpperRight, tl - bb);
        PointF cp = new PointF(rec.Right - radii.UpperRight + y, bb);
        path.AddLine(path.CurrentPoint, cp);

        ArcF arcL = ArcF.CreateTangent(new PointF(rec.Right, tl), cp, new SizeF(0, -1));
        path.AddArc(arcL.Reverse());
        path.AddLine(path.CurrentPoint, new PointF(rec.Right, b));
        path.AddArcLowerRight(rec, radii.LowerRight, true);
      }

      path.CloseFigure();
      return path;
    }


    /// <summary>
    /// Appends a closed bar with rounded upper corners to an existing path. Each radius is handled
    /// on its own: near zero gives a square corner, and a radius equal to the height gives one
    /// quarter arc that spans the whole side. A smaller radius gives a straight side plus the arc.
    /// A larger one gives only the part of the arc above the bottom edge.
    /// </summary>
    public static void AddRoundedUpperBar(this GraphicsPath path, RectangleF bounds, float radiusLeft, float radiusRight)
    {
      if (radiusLeft <= 0.01f)
      {
        path.AddLine(bounds.BottomLeft, bounds.TopLeft);
      }
      else if (Math.Abs(radiusLeft - bounds.Height) < 0.01f)
      {
        path.AddArcUpperLeft(bounds, radiusLeft, true);
      }
      else if (radiusLeft < bounds.Height)
      {
        path.AddLine(bounds.BottomLeft, bounds.TopLeft.Move(0, radiusLeft));
        path.AddArcUpperLeft(bounds, radiusLeft, true);
      }
      else
      {
        // The circle's centre sits radiusLeft - Height below the bottom edge's crossing. For
        // example, radius 10 and height 4 give an offset of 6, so y = 8 and the arc meets the
        // bottom at Left + 2.
        float y = CircleComplement(radiusLeft, radiusLeft - bounds.Height);
        var tl = bounds.TopLeft.Move(radiusLeft, 0);
        var bl = bounds.BottomLeft.Move(radiusLeft - y, 0);
        ArcF arcL = ArcF.CreateTangent(tl, bl, new SizeF(-1, 0));
        arcL = arcL.Reverse();
        path.AddArc(arcL);
      }

      // The top edge stops where the right corner's arc begins.
      path.AddLine(path.CurrentPoint, bounds.TopRight.Move(-radiusRight, 0));
      if (radiusRight < 0.01f)
      {
        path.AddLine(bounds.TopRight, bounds.BottomRight);
      }
      else if (Math.Abs(radiusRight - bounds.Height) < 0.01f)
      {
        path.AddArcUpperRight(bounds, radiusRight, true);
      }
      else if (radiusRight < bounds.Height)
      {
        path.AddArcUpperRight(bounds, radiusRight, true);
        path.AddLine(bounds.TopRight.Move(0, radiusRight), bounds.BottomRight);
      }
      else
      {
        float y = CircleComplement(radiusRight, radiusRight - bounds.Height);
        var tr = bounds.TopRight.Move(-radiusRight, 0);
        var br = bounds.BottomRight.Move(-radiusRight + y, 0);
        ArcF arcL = ArcF.CreateTangent(tr, br, new SizeF(1, 0));
        path.AddArc(arcL);
      }

      path.CloseFigure();
    }


    /// <summary>
    /// Returns sqrt(radius² - offset²): the half-width of the circle at offset from its centre. For
    /// example, radius 10 and offset 6 give 8. An offset larger than the radius throws, and one
    /// within 0.01 of the radius returns 0.
    /// </summary>
    private static float CircleComplement(float radius, float offset)
    {
      if (offset > radius) { throw new InvalidOperationException("The offset must be equal to or smaller than the radius."); }
      if (offset > radius - 0.01) { return 0; }

      float ratio = offset / radius;
      return (float)Math.Sqrt(Math.Abs(1f - ratio * ratio)) * radius;
    }
  }
}
