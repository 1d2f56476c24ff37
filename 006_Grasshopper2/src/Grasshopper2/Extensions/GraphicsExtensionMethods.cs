using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI.Skinning;
using Point = Eto.Drawing.Point;
using Matrix = Eto.Drawing.Matrix;

// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable SuggestVarOrType_BuiltInTypes

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Provides extension methods for drawing on Eto Graphics instances.
  /// </summary>
  public static class GraphicsExtensionMethods
  {
    #region colours

    /// <summary>
    /// Clears the graphics.
    /// </summary>
    public static void Clear(this Graphics graphics)
    {
      graphics.Clear(Colors.Transparent);
    }

    static bool _hasColours;
    static Color _focusFill;
    static Color _focusEdge;
    static Color _hoverFill;
    static Color _hoverEdge;

    /// <summary>
    /// Gets the standard focus fill colour.
    /// </summary>
    public static Color FocusFill(this Graphics graphics)
    {
      EnsureColours();
      return _focusFill;
    }

    /// <summary>
    /// Gets the standard focus edge colour.
    /// </summary>
    public static Color FocusEdge(this Graphics graphics)
    {
      EnsureColours();
      return _focusEdge;
    }

    /// <summary>
    /// Gets the standard hover fill colour.
    /// </summary>
    public static Color HoverFill(this Graphics graphics)
    {
      EnsureColours();
      return _hoverFill;
    }

    /// <summary>
    /// Gets the standard hover edge colour.
    /// </summary>
    public static Color HoverEdge(this Graphics graphics)
    {
      EnsureColours();
      return _hoverEdge;
    }

    /// <summary>
    /// The colours are computed once and cached for the process. Later system theme changes are not
    /// picked up. A dark highlight (luminance below 0.3) swaps the two blues so the fill stays
    /// darker than the edge on dark themes.
    /// </summary>
    static void EnsureColours()
    {
      if (!_hasColours)
      {
        if (SystemColors.Highlight.GetLuminance() < 0.3f)
        {
          _focusFill = OpenColor.Blue7;
          _focusEdge = OpenColor.Blue2;
          // The hover colours are 10% and 60% of the way from the window background to the control
          // text colour. Both themes use the same values.
          _hoverFill = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.1f, true);
          _hoverEdge = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.6f, true);
        }
        else
        {
          _focusFill = OpenColor.Blue2;
          _focusEdge = OpenColor.Blue7;
          _hoverFill = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.1f, true);
          _hoverEdge = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.6f, true);
        }
        _hasColours = true;
      }
    }

    #endregion colours

    #region lines

    /// <summary>
    /// <para>Draws a line inside a specified box. If any deel of the line crosses the box, said part of the line will be drawn.</para>
    /// <para>If no deel of the line crosses the box, nothing will be drawn.</para>
    /// </summary>
    /// <param name="graphics">   The source graphics to draw on.</param>
    /// <param name="box">        The boundary box inside which the line should be drawn.</param>
    /// <param name="colour">     The line colour.</param>
    /// <param name="point0">     The first end point on the line.</param>
    /// <param name="point1">     The second end point of the same line.</param>
    public static void DrawLineThroughBox(this Graphics graphics, Rectangle box, Color colour, Point point0, Point point1)
    {
      using (Pen pen = new Pen(colour, 1.0f))
        DrawLineThroughBox(graphics, box, pen, point0, point1);
    }

    /// <summary>
    /// <para>Draws a line inside a specified box. If any deel of the line crosses the box, said part of the line will be drawn.</para>
    /// <para>If no deel of the line crosses the box, nothing will be drawn.</para>
    /// </summary>
    /// <param name="graphics">   The source graphics to draw on.</param>
    /// <param name="box">        The boundary box inside which the line should be drawn.</param>
    /// <param name="pen">        The line pen.</param>
    /// <param name="point0">     The first end point on the line.</param>
    /// <param name="point1">     The second end point of the same line.</param>
    public static void DrawLineThroughBox(this Graphics graphics, Rectangle box, Pen pen, Point point0, Point point1)
    {
      RectangleF boxF = box;
      PointF point0f = point0;
      PointF point1f = point1;

      DrawLineThroughBox(graphics, boxF, pen, point0f, point1f);
    }

    /// <summary>
    /// <para>Draws a line inside a specified box. If any deel of the line crosses the box, said part of the line will be drawn.</para>
    /// <para>If no deel of the line crosses the box, nothing will be drawn.</para>
    /// </summary>
    /// <param name="graphics">   The source graphics to draw on.</param>
    /// <param name="box">        The boundary box inside which the line should be drawn.</param>
    /// <param name="colour">     The line colour.</param>
    /// <param name="point0">     The first end point on the line.</param>
    /// <param name="point1">     The second end point of the same line.</param>
    public static void DrawLineThroughBox(this Graphics graphics, RectangleF box, Color colour, PointF point0, PointF point1)
    {
      using (Pen pen = new Pen(colour, 1.0f))
        DrawLineThroughBox(graphics, box, pen, point0, point1);
    }

    /// <summary>
    /// <para>Draws a line inside a specified box. If any deel of the line crosses the box, said part of the line will be drawn.</para>
    /// <para>If no deel of the line crosses the box, nothing will be drawn.</para>
    /// </summary>
    /// <param name="graphics">   The source graphics to draw on.</param>
    /// <param name="box">        The boundary box inside which the line should be drawn.</param>
    /// <param name="pen">        The line pen.</param>
    /// <param name="point0">     The first end point on the line.</param>
    /// <param name="point1">     The second end point of the same line.</param>
    public static void DrawLineThroughBox(this Graphics graphics, RectangleF box, Pen pen, PointF point0, PointF point1)
    {
      // Works in Rhino geometry with z = 0 to reuse its tangent and closest-point maths.
      // Coincident end points give a zero tangent and nothing is drawn.
      Rhino.Geometry.Line line = new Rhino.Geometry.Line(point0.X, point0.Y, 0.0, point1.X, point1.Y, 0.0);
      Rhino.Geometry.Vector3d tangent = line.UnitTangent;
      if (tangent.IsZero)
        return;
      // The box diagonal is the reach used on both sides. Extending the line by this much from its
      // closest point to the box centre always carries it past every box edge.
      double radius = Math.Sqrt(box.Width * box.Width + box.Height * box.Height);
      tangent *= radius;
      Rhino.Geometry.Point3d boxCentre = box.Centre().To3d();
      Rhino.Geometry.Point3d pt = line.ClosestPoint(boxCentre, false);
      // A line whose closest point lies farther than one diagonal from the centre cannot touch the
      // box, so it is skipped.
      if (pt.DistanceTo(boxCentre) > radius)
        return;
      // The end points passed in only set the direction. The drawn segment is the infinite line
      // through them, cut at one diagonal each side of the closest point. For a 30 × 40 box that
      // is 50 units each way.
      point0 = new PointF((float)(pt.X + tangent.X), (float)(pt.Y + tangent.Y));
      point1 = new PointF((float)(pt.X - tangent.X), (float)(pt.Y - tangent.Y));
      graphics.DrawLine(pen, point0, point1);
    }
    #endregion lines

    #region circles

    /// <summary>
    /// Fills in a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">  The colour to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillCircle(this Graphics graphics, Color colour, CircleF circle)
    {
      graphics.FillEllipse(colour, (RectangleF)circle);
    }

    /// <summary>
    /// Fills in a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="brush">  The brush to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillCircle(this Graphics graphics, Brush brush, CircleF circle)
    {
      graphics.FillEllipse(brush, (RectangleF)circle);
    }

    #endregion

    #region annular sectors

    /// <summary>
    /// Fills in an annular sector.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">  The colour to apply.</param>
    /// <param name="arc">     The annular sector to fill in.</param>
    public static void FillArc(this Graphics graphics, Color colour, ArcF arc)
    {
      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddArc(arc);
        path.CloseFigure();
        graphics.FillPath(colour, path);
      }
    }

    /// <summary>
    /// Fills in an annular sector.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="brush">  The brush to apply.</param>
    /// <param name="arc">     The annular sector to fill in.</param>
    public static void FillArc(this Graphics graphics, Brush brush, ArcF arc)
    {
      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddArc(arc);
        path.CloseFigure();
        graphics.FillPath(brush, path);
      }
    }

    #endregion

    #region ellipse

    /// <summary>
    /// Fills an ellipse.
    /// </summary>
    public static void FillEllipse(this Graphics graphics, Color colour, EllipseF ellipse)
    {
      using Brush brush = new SolidBrush(colour);
      FillEllipse(graphics, brush, ellipse);
    }

    /// <summary>
    /// Fills an ellipse.
    /// </summary>
    public static void FillEllipse(this Graphics graphics, Brush fill, EllipseF ellipse)
    {
      // Unrotated ellipses are drawn through the bounding box. Rotated ones need a path from the
      // ellipse.
      if (ellipse.Angle.Equals(0.0f))
      {
        RectangleF box = RectangleF.FromCenter(ellipse.Centre, new SizeF(2.0f * ellipse.RadiusX, 2.0f * ellipse.RadiusY));
        graphics.FillEllipse(fill, box);
        return;
      }

      GraphicsPath path = ellipse.ToPath();
      graphics.FillPath(fill, path);
    }

    #endregion

    #region half-circles

    /// <summary>
    /// Fills in the left half of a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">  The colour to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillLeftSemiCircle(this Graphics graphics, Color colour, CircleF circle)
    {
      // Pie angles are in degrees clockwise from the positive x axis with y pointing down. 90°
      // start with 180° sweep covers the left half; 270° covers the right half.
      graphics.FillPie(colour, (RectangleF)circle, 90.0f, 180.0f);
    }

    /// <summary>
    /// Fills in the left half of a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="brush">  The brush to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillLeftSemiCircle(this Graphics graphics, Brush brush, CircleF circle)
    {
      graphics.FillPie(brush, (RectangleF)circle, 90.0f, 180.0f);
    }

    /// <summary>
    /// Fills in the right half of a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">  The colour to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillRightSemiCircle(this Graphics graphics, Color colour, CircleF circle)
    {
      graphics.FillPie(colour, (RectangleF)circle, 270.0f, 180.0f);
    }

    /// <summary>
    /// Fills in the right half of a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="brush">  The brush to apply.</param>
    /// <param name="circle">The circle to fill in.</param>
    public static void FillRightSemiCircle(this Graphics graphics, Brush brush, CircleF circle)
    {
      graphics.FillPie(brush, (RectangleF)circle, 270.0f, 180.0f);
    }
    #endregion half-circles

    #region lines

    /// <summary>
    /// Draws a line.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The line colour.</param>
    /// <param name="width">  The line width (in pixels).</param>
    /// <param name="line">   The line to draw.</param>
    public static void DrawLine(this Graphics graphics, Color colour, float width, LineF line)
    {
      // Width 1 uses the colour overload, so no pen is created.
      if (width.Equals(1.0f))
      {
        graphics.DrawLine(colour, line.Start, line.End);
        return;
      }

      Pen pen = new Pen(colour, width);
      graphics.DrawLine(pen, line.Start, line.End);
      pen.Dispose();
    }

    /// <summary>
    /// Draws a line.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="pen">     The pen to draw the line with.</param>
    /// <param name="line">   The line to draw.</param>
    public static void DrawLine(this Graphics graphics, Pen pen, LineF line)
    {
      graphics.DrawLine(pen, line.Start, line.End);
    }

    #endregion lines

    #region ArrowLines

    /// <summary>
    /// Draws a line with an arrowhead.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The line colour.</param>
    /// <param name="width">  The line width (in pixels).</param>
    /// <param name="line">   The line to draw.</param>
    /// <param name="size">   The head size (in pixels).</param>
    public static void DrawArrow(this Graphics graphics, Color colour, float width, LineF line, float size)
    {
      using (Pen pen = new Pen(colour, width))
        DrawArrow(graphics, pen, line, size);
    }

    /// <summary>
    /// Draws a line with an arrowhead.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="pen">     The pen to draw the line with.</param>
    /// <param name="line">   The line to draw.</param>
    /// <param name="size">   The head size (in pixels).</param>
    public static void DrawArrow(this Graphics graphics, Pen pen, LineF line, float size)
    {
      DrawArrow(graphics, pen, line, size, false, true);
    }

    /// <summary>
    /// Draws a line with two arrowheads, one on each end.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="pen">     The pen to draw the line with.</param>
    /// <param name="line">   The line to draw.</param>
    /// <param name="size">   The head size (in pixels).</param>
    public static void DrawArrowBi(this Graphics graphics, Pen pen, LineF line, float size)
    {
      DrawArrow(graphics, pen, line, size, true, true);
    }

    #region AUXILIARY

    static void DrawArrow(this Graphics graphics, Pen pen, LineF line, float size, bool drawAtTail, bool drawAtHead)
    {
      // A zero-length line has no direction, so nothing is drawn.
      if (line.IsZero)
        return;

      float tanX = line.TangentX;
      float tanY = line.TangentY;
      PointF p0 = line.Start;
      PointF p1 = line.End;

      // The shaft stops 1.5 pen widths short of each end that carries a head, so its square end
      // does not poke through the sharp tip.
      float inset = 1.5f * pen.Thickness;
      PointF lineEnd = drawAtHead ? new PointF(p1.X - tanX * inset, p1.Y - tanY * inset) : p1;
      PointF lineStart = drawAtTail ? new PointF(p0.X + tanX * inset, p0.Y + tanY * inset) : p0;
      graphics.DrawLine(pen, lineStart, lineEnd);

      if (drawAtTail)
      {
        // Each head arm runs 2 × size back along the line and size sideways. With size 4 the arm
        // ends 8 units back and 4 units out on each side.
        SizeF tail = new SizeF(2.0f * size * tanX, 2.0f * size * tanY);
        SizeF normalOffset = new SizeF(-1.0f * size * tanY, 1.0f * size * tanX);

        PointF head0 = p0 + tail - normalOffset;
        PointF head1 = p0 + tail + normalOffset;
        graphics.DrawLines(pen, head0, p0, head1);
      }

      if (drawAtHead)
      {
        SizeF tail = new SizeF(2.0f * size * tanX, 2.0f * size * tanY);
        SizeF normalOffset = new SizeF(-1.0f * size * tanY, 1.0f * size * tanX);

        PointF head0 = p1 - tail + normalOffset;
        PointF head1 = p1 - tail - normalOffset;
        graphics.DrawLines(pen, head0, p1, head1);
      }
    }

    #endregion AUXILIARY

    #endregion ArrowLines

    #region pointer

    /// <summary>
    /// The two tables are paired by index and must stay the same length.
    /// </summary>
    static readonly float[] _pointerAngles = new[] { 0.0f, 3.60524f, 3.338988f, 3.241261f, 3.041924f, 2.944197f, 2.677945f };
    static readonly float[] _pointerOffsets = new[] { 0.0f, 0.559017f, 0.509902f, 1.004988f, 1.004988f, 0.509902f, 0.559017f };

    /// <summary>
    /// Draws a generic pointer at the target.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The colour to use.</param>
    /// <param name="target">The pointer target.</param>
    /// <param name="size">  The pointer size.</param>
    /// <param name="angle"> The pointer orientation in degrees.</param>
    public static void DrawPointer(this Graphics graphics, Color colour, PointF target, float size, float angle)
    {
      graphics.DrawPointer(colour, target, size, angle, 0.0f);
    }

    /// <summary>
    /// Draws a generic pointer at the target.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The colour to use.</param>
    /// <param name="target">The pointer target.</param>
    /// <param name="size">  The pointer size.</param>
    /// <param name="angle"> The pointer orientation in degrees.</param>
    /// <param name="offset">An nudge offset.</param>
    public static void DrawPointer(this Graphics graphics, Color colour, PointF target, float size, float angle, float offset)
    {
      // Degrees are converted to radians. A non-zero offset pulls the target back against the
      // pointing direction, so the tip stops short of the given point.
      angle = (float)(Math.PI / 180.0) * angle;
      if (!offset.Equals(0.0f))
      {
        target.X -= offset *(float)Math.Cos(angle);
        target.Y -= offset *(float)Math.Sin(angle);
      }

      // Each outline point sits at the pointer angle plus its table angle, at its table distance
      // times size. Entry 0 has zero distance, so the first point is the target itself.
      PointF[] points = new PointF[_pointerAngles.Length];

      for (int i = 0; i < points.Length; i++)
      {
        float arg = angle + _pointerAngles[i];
        float rad = _pointerOffsets[i] * size;

        points[i] = new PointF(
          target.X + rad * (float)Math.Cos(arg),
          target.Y + rad * (float)Math.Sin(arg));
      }

      graphics.FillPolygon(colour, points);
    }

    #endregion pointer

    #region markers

    /// <summary>
    /// Draws a generic marker around a target.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The colour to use.</param>
    /// <param name="target">The marker target.</param>
    /// <param name="framing">The framing rectangle.</param>
    public static void DrawMarker(this Graphics graphics, OpenColor.Family colour, RectangleF target, RectangleF framing)
    {
      using (GraphicsPath path = new GraphicsPath())
      {
        // The rotation comes from a hash of the target's text form, so the same rectangle always
        // gets the same spiral start and the marker stays put between repaints.
        double phi = Math.PI / 180.0 * Maths.Wrap(target.ToString().GetHashCode(), 0, 360);

        PointF centre = target.Center;
        float r = centre.Distance(target.TopLeft);

        // 14 points at twelfths of a turn cover 13/12 of a turn. The spiral end therefore overlaps
        // its start, and the radius grows from 0.9r to about 1.33r.
        PointF[] points = new PointF[14];
        for (int i = 0; i < points.Length; i++)
        {
          double ft = i / 12.0;

          double rad = (0.9 + 0.4 * ft) * r;
          double xo = rad * Math.Cos(phi + ft * (2.0 * Math.PI));
          double yo = rad * Math.Sin(phi + ft * (2.0 * Math.PI));

          points[i] = new PointF(centre.X + (float)xo, centre.Y + (float)yo);
        }

        // A tension of 0.5 turns the points into a smooth curve through them instead of a polygon.
        path.AddCurve(points, 0.5f);

        // About 20 passes of almost transparent black, each wider than the last (5 up to 35
        // units), build a soft shadow that is darkest near the curve.
        foreach (double tension in FloatingPointExtensionMethods.ArrayTo(0.0, 1.0, 20))
        {
          using (Pen pen = new Pen(new Color(0.0f, 0.0f, 0.0f, 0.03f), 5.0f + 30.0f * (float)Math.Pow(tension, 4.0)))
          {
            pen.LineJoin = PenLineJoin.Round;
            pen.LineCap = PenLineCap.Round;
            graphics.DrawPath(pen, path);
          }
        }

        // The dark wide stroke comes before the light narrow one, so the light one appears as an
        // inner line on top.
        using (Pen pen = new Pen(OpenColor.Create(colour, 8), 6.0f))
        using (Pen focus = new Pen(OpenColor.Create(colour, 2), 3.0f))
        {
          pen.LineCap = PenLineCap.Round;
          focus.LineCap = pen.LineCap;
          graphics.DrawPath(pen, path);
          graphics.DrawPath(focus, path);
        }
      }
    }
    #endregion

    #region circles

    /// <summary>
    /// Draws a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The line colour.</param>
    /// <param name="width">  The line width (in pixels).</param>
    /// <param name="circle">The circle to draw.</param>
    public static void DrawCircle(this Graphics graphics, Color colour, float width, CircleF circle)
    {
      if (width.Equals(1.0f))
      {
        graphics.DrawEllipse(colour, (RectangleF)circle);
        return;
      }

      Pen pen = new Pen(colour, width);
      graphics.DrawEllipse(pen, (RectangleF)circle);
      pen.Dispose();
    }

    /// <summary>
    /// Draws a circle.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="pen">     The pen to draw the line with.</param>
    /// <param name="circle">The circle to draw.</param>
    public static void DrawCircle(this Graphics graphics, Pen pen, CircleF circle)
    {
      graphics.DrawEllipse(pen, (RectangleF)circle);
    }

    #endregion circles

    #region annular sectors

    /// <summary>
    /// Draws an arc.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="colour">The line colour.</param>
    /// <param name="width">  The line width (in pixels).</param>
    /// <param name="arc">The arc to draw.</param>
    public static void DrawArc(this Graphics graphics, Color colour, float width, ArcF arc)
    {
      if (width.Equals(1.0f))
      {
        graphics.DrawArc(colour, arc.CircleBounds, arc.Start, arc.Sweep);
        return;
      }

      Pen pen = new Pen(colour, width);
      graphics.DrawArc(pen, arc.CircleBounds, arc.Start, arc.Sweep);
      pen.Dispose();
    }

    /// <summary>
    /// Draws an arc.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="pen">     The pen to draw the line with.</param>
    /// <param name="arc">The arc to draw.</param>
    public static void DrawArc(this Graphics graphics, Pen pen, ArcF arc)
    {
      graphics.DrawArc(pen, arc.CircleBounds, arc.Start, arc.Sweep);
    }

    #endregion

    #region ellipse

    /// <summary>
    /// Draws an ellipse.
    /// </summary>
    public static void DrawEllipse(this Graphics graphics, Color colour, float width, EllipseF ellipse)
    {
      using var pen = new Pen(colour, width);
      DrawEllipse(graphics, pen, ellipse);
    }

    /// <summary>
    /// Draws an ellipse.
    /// </summary>
    public static void DrawEllipse(this Graphics graphics, Pen pen, EllipseF ellipse)
    {
      if (ellipse.Angle.Equals(0.0f))
      {
        RectangleF box = RectangleF.FromCenter(ellipse.Centre, new SizeF(2.0f * ellipse.RadiusX, 2.0f * ellipse.RadiusY));
        graphics.DrawEllipse(pen, box);
        return;
      }

      GraphicsPath path = ellipse.ToPath();
      graphics.DrawPath(pen, path);
    }

    #endregion

    #region beziers

    /// <summary>
    /// Draws a Bezier curve.
    /// </summary>
    public static void DrawBezier(this Graphics graphics, Pen pen, BezierF bezier)
    {
      // Invalid curves are skipped instead of being passed to the path.
      if (!bezier.IsValid)
        return;
      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddBezier(bezier.P0, bezier.P1, bezier.P2, bezier.P3);
        graphics.DrawPath(pen, path);
      }
    }
    #endregion

    #region slabs

    /// <summary>
    /// Draws a slab.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="slab">The slab to draw.</param>
    /// <param name="colour">The slab colour.</param>
    public static void DrawShape(this Graphics graphics, SlabF slab, Color colour)
    {
      DrawShape(graphics, slab, new Shade(colour));
    }

    /// <summary>
    /// Draws a slab.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="slab">The slab to draw.</param>
    /// <param name="colour">The slab colours.</param>
    public static void DrawShape(this Graphics graphics, SlabF slab, Shade colour)
    {
      // Slabs with rounded corners need path geometry. Square ones use cheaper rectangle fills.
      if (slab.Bounds.IsEmpty)
        return;

      if (slab.Corners.AllZero)
        DrawSlabWithoutCorners(graphics, slab, colour);
      else
        DrawSlabWithCorners(graphics, slab, colour);
    }

    static void DrawSlabWithoutCorners(Graphics graphics, SlabF slab, Shade colour)
    {
      if (colour.Apex.A != 0.0f)
        graphics.FillRectangle(colour.Apex, slab.Apex);
      if (colour.Slab.A != 0.0f && slab.Thickness > 0)
        graphics.FillRectangle(colour.Slab, slab.Side);

      if (colour.Overlay.IsAssigned)
        graphics.FillRectangle(colour.Overlay.CreateBrush(), slab.Apex);

      // The edge is drawn last so fills and overlay never cover it.
      graphics.DrawRectangle(colour.Edge, slab.Bounds);
    }

    static void DrawSlabWithCorners(Graphics graphics, SlabF slab, Shade colour)
    {
      if (colour.Slab.A != 0.0f && slab.Thickness > 0)
      {
        using GraphicsPath path = slab.SidePath;
        graphics.FillPath(colour.Slab, path);
      }

      if (colour.Apex.A != 0.0f)
      {
        using GraphicsPath path = slab.ApexPath;
        graphics.FillPath(colour.Apex, path);
      }

      if (colour.Overlay.IsAssigned)
      {
        using GraphicsPath path = slab.ApexPath;
        graphics.FillPath(colour.Overlay.CreateBrush(), path);
      }

      // Paths are built on demand and disposed after each use. Transparent parts are skipped
      // without building their path.
      if (colour.Edge.A != 0.0f)
      {
        using GraphicsPath path = slab.FormPath;
        graphics.DrawPath(colour.Edge, path);
      }
    }

    /// <summary>
    /// Draws a slab background.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="slab">The slab to draw.</param>
    /// <param name="colour">The slab colours.</param>
    public static void DrawShapeBackground(this Graphics graphics, SlabF slab, Shade colour)
    {
      // Background keeps only apex and slab fills; foreground keeps only edge, text and overlay.
      // Drawing both in turn gives the same result as DrawShape with the full shade.
      colour = new Shade(colour.Apex, colour.Slab, Colors.Transparent, Colors.Transparent, default(FillDescription));
      DrawShape(graphics, slab, colour);
    }

    /// <summary>
    /// Draws a slab foreground.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="slab">The slab to draw.</param>
    /// <param name="colour">The slab colours.</param>
    public static void DrawShapeForeground(this Graphics graphics, SlabF slab, Shade colour)
    {
      colour = new Shade(Colors.Transparent, Colors.Transparent, colour.Edge, colour.Text, colour.Overlay);
      DrawShape(graphics, slab, colour);
    }

    #endregion slabs

    #region balloons

    /// <summary>
    /// Draws a balloon slab.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="balloon">The balloon to draw.</param>
    /// <param name="colour">The slab colour.</param>
    public static void DrawShape(this Graphics graphics, BalloonF balloon, Color colour)
    {
      DrawShape(graphics, balloon, new Shade(colour));
    }

    /// <summary>
    /// Draws a balloon slab.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="balloon">The balloon to draw.</param>
    /// <param name="shade">The slab colours.</param>
    public static void DrawShape(this Graphics graphics, BalloonF balloon, Shade shade)
    {
      if (balloon.Bounds.IsEmpty)
        return;

      // The tip shadow is 30% darker than the slab and is painted over the slab body.
      if (balloon.Thickness > 0)
      {
        using (GraphicsPath path = balloon.FormPath)
          graphics.FillPath(shade.Slab, path);

        using (GraphicsPath path = balloon.TipShadowPath)
          graphics.FillPath(shade.Slab.Darken(0.3f), path);
      }

      if (shade.Apex.A > 0.0f)
      {
        using GraphicsPath path = balloon.ApexPath;
        graphics.FillPath(shade.Apex, path);
      }

      if (shade.Edge.A > 0.0f)
      {
        using GraphicsPath path = balloon.FormPath;
        // The overlay is drawn only when there is a visible edge, and just before it.
        if (shade.Overlay.IsAssigned)
          graphics.FillPath(shade.Overlay.CreateBrush(), path);
        graphics.DrawPath(shade.Edge, path);
      }
    }

    #endregion balloons

    #region balloon boxes

    /// <summary>
    /// Draws a simple solid balloon box with a message to show.
    /// </summary>
    public static void DrawSolidBalloon(this Graphics graphics, string text, Color fill, Color textColour)
    {
      Font font = StandardFonts.Mono(FontSize.Large, FontStyle.None);
      var fontSize = graphics.MeasureString(font, text);

      float width = fontSize.Width + 8.0f;
      float height = fontSize.Height + 4.0f;
      // The balloon is laid out with its tip just above the origin and the body above that.
      // Callers position it by translating the graphics.
      PointF tip = new PointF(0.0f, -3.0f);

      var rectBubble = new RectangleF(
        tip.X - 0.5f * width,
        tip.Y - 4.0f - height,
        width,
        height
      );

      // The shadow rectangle is inset by 2 units so it does not show past the rounded corners.
      graphics.DrawOutsideShadow(rectBubble.AdjustSides(-2.0f, -2.0f));

      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddArcLowerLeft(rectBubble, 2.0f, true);
        path.AddArcUpperLeft(rectBubble, 2.0f, true);
        path.AddArcUpperRight(rectBubble, 2.0f, true);
        path.AddArcLowerRight(rectBubble, 2.0f, true);
        path.AddLines(new PointF(tip.X + 4.0f, rectBubble.Bottom), tip, new PointF(tip.X - 4.0f, rectBubble.Bottom));
        path.CloseFigure();

        graphics.FillPath(fill, path);
      }

      graphics.DrawText(font, textColour, rectBubble.Left + 0.5f * (rectBubble.Width - fontSize.Width), rectBubble.Top + 0.5f * (rectBubble.Height - fontSize.Height), text);
    }

    /// <summary>
    /// Draws a balloon label centered at a given location.
    /// </summary>
    /// <param name="graphics">The graphics to draw into.</param>
    /// <param name="tip">The point at which the balloon tip should rest.</param>
    /// <param name="text">The text to display inside the balloon.</param>
    /// <param name="font">The font to be used when rendering the text. If <c>null</c> the standard sans font is drawn.</param>
    /// <param name="colour">The fill colour to use when rendering the balloon.</param>
    public static void DrawBalloonLabel(this Graphics graphics, PointF tip, string text, Font font, Color colour)
    {
      DrawBalloonLabel(graphics, tip, text, font, new Shade(colour), null, 1.0f);
    }

    /// <summary>
    /// Draws a balloon label centered at a given location.
    /// </summary>
    /// <param name="graphics">The graphics to draw into.</param>
    /// <param name="tip">The point at which the balloon tip should rest.</param>
    /// <param name="text">The text to display inside the balloon.</param>
    /// <param name="font">The font to be used when rendering the text. If <c>null</c> the standard sans font is drawn.</param>
    /// <param name="shade">The fill colour shade to use when rendering the balloon.</param>
    /// <param name="size">The size of the balloon. If <c>null</c> an auto-size option will be chosen.</param>
    /// <param name="scale">The drawing scale to use. If <c>1.0f</c> the drawing scale is the same as the graphics context.</param>
    public static void DrawBalloonLabel(this Graphics graphics, PointF tip, string text, Font? font = null, Shade? shade = null, SizeF? size = null, float scale = 1.0f)
    {
      font ??= StandardFonts.Sans(FontSize.Normal, FontStyle.None);
      // The default size is the measured text plus 4 × 2 units of breathing room. The size, font,
      // corner radius, tension and siding all scale together.
      size ??= font.MeasureString(text) + new Size(4, 2);

      if (!scale.Equals(1.0f))
      {
        size *= scale;
        font = font.Resize(font.Size * scale);
      }

      float radius = 2.0f * scale;
      float tension = 1.5f * scale;
      float siding = 4.0f * scale;
      BalloonF balloon = new BalloonF(tip, size.Value, tension, radius, siding);

      shade ??= new Shade(Colors.LightGrey);
      graphics.DrawShape(balloon, shade);
      // The text is centred on the apex, not the whole balloon, so the tip and thickness do not
      // push it off centre.
      graphics.DrawCenteredText(balloon.Apex.Center, font, shade.Text, text);
    }

    #endregion balloon boxes

    #region discs

    /// <summary>
    /// Draws a disc.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="disc">The disc to draw.</param>
    /// <param name="colour">The disc colour.</param>
    public static void DrawShape(this Graphics graphics, DiscF disc, Color colour)
    {
      DrawShape(graphics, disc, new Shade(colour));
    }

    /// <summary>
    /// Draws a disc.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="disc">The disc to draw.</param>
    /// <param name="colour">The disc colours.</param>
    public static void DrawShape(this Graphics graphics, DiscF disc, Shade colour)
    {
      // An empty apex means no visible disc, so nothing is drawn.
      if (disc.Apex.IsEmpty)
        return;

      if (disc.Thickness > 0)
      {
        // Thick discs get a left-to-right gradient, 20% lighter to 20% darker than the slab
        // colour.
        Color lighter = colour.Slab.Lighten(0.2f);
        Color darker = colour.Slab.Darken(0.2f);
        using (GraphicsPath path = disc.FormPath)
        using (LinearGradientBrush brush = new LinearGradientBrush(disc.Bounds, lighter, darker, 0))
          graphics.FillPath(brush, path);
      }

      FillCircle(graphics, colour.Apex, disc.Apex);

      using (GraphicsPath path = disc.FormPath)
        graphics.DrawPath(colour.Edge, path);
    }

    #endregion discs

    #region triangle

    /// <summary>
    /// Draws a triangle.
    /// </summary>
    public static void DrawShape(this Graphics graphics, TriangleF triangle, Color colour)
    {
      DrawShape(graphics, triangle, new Shade(colour));
    }

    /// <summary>
    /// Draws a triangle.
    /// </summary>
    public static void DrawShape(this Graphics graphics, TriangleF triangle, Shade colour)
    {
      // A zero size draws nothing; zero corners use plain polygons instead of paths.
      if (triangle.Size.Equals(0.0f))
        return;

      if (triangle.Corners.Equals(0.0f))
        DrawTriangleWithoutCorners(graphics, triangle, colour);
      else
        DrawTriangleWithCorners(graphics, triangle, colour);
    }

    static void DrawTriangleWithoutCorners(Graphics graphics, TriangleF triangle, Shade colour)
    {
      PointF left = triangle.VertexAt(TriangleVertex.ApexLowerLeft);
      PointF right = triangle.VertexAt(TriangleVertex.ApexLowerRight);
      PointF top = triangle.VertexAt(TriangleVertex.ApexUpperTip);

      PointF leftBottom = triangle.VertexAt(TriangleVertex.SlabLowerLeft);
      PointF rightBottom = triangle.VertexAt(TriangleVertex.SlabLowerRight);

      if (triangle.Thickness > 0.0f)
      {
        // The slab band runs from the apex base down by the thickness, behind the apex triangle.
        RectangleF side = RectangleF.FromSides(left.X, left.Y, right.X, left.Y + triangle.Thickness);
        graphics.FillRectangle(colour.Slab, side);
      }

      graphics.FillPolygon(colour.Apex, left, right, top);
      // The outline takes in the slab's lower corners, so it wraps both apex and slab.
      graphics.DrawPolygon(colour.Edge, left, leftBottom, rightBottom, right, top);
    }

    static void DrawTriangleWithCorners(Graphics graphics, TriangleF triangle, Shade colour)
    {
      using (GraphicsPath path = triangle.FormPath)
      {
        if (triangle.Thickness > 0.0f)
          graphics.FillPath(colour.Slab, path);

        using (GraphicsPath apex = triangle.ApexPath)
          graphics.FillPath(colour.Apex, apex);

        graphics.DrawPath(colour.Edge, path);
      }
    }
    #endregion

    #region axonometric boxes

    /// <summary>
    /// Draws the edges of an axonometric box.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="box">The box to draw.</param>
    /// <param name="edges">The pen used for all edges.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="edges"/> is null.</exception>
    public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen edges)
    {
      if (edges == null)
        throw new ArgumentNullException(nameof(edges));

      DrawBox(graphics, box, edges, edges, edges);
    }

    /// <summary>
    /// Draws the edges of an axonometric box.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="box">The box to draw.</param>
    /// <param name="visible">The pen used for visible edges.</param>
    /// <param name="hidden">The pen used for hidden edges.</param>
    public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen visible, Pen hidden)
    {
      DrawBox(graphics, box, visible, visible, hidden);
    }

    /// <summary>
    /// Draws the edges of an axonometric box. Null pens skip their edges.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="box">The box to draw.</param>
    /// <param name="silhouette">The pen used for the outline.</param>
    /// <param name="interior">The pen used for visible interior edges.</param>
    /// <param name="hidden">The pen used for hidden edges.</param>
    public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen silhouette, Pen interior, Pen hidden)
    {
      // Hidden edges meet at corner 3 and interior edges at corner 5. The silhouette is drawn last
      // so it lies over both.
      if (hidden != null)
      {
        graphics.DrawLine(hidden, box[3], box[0]);
        graphics.DrawLine(hidden, box[3], box[2]);
        graphics.DrawLine(hidden, box[3], box[7]);
      }

      if (interior != null)
      {
        graphics.DrawLine(interior, box[5], box[4]);
        graphics.DrawLine(interior, box[5], box[1]);
        graphics.DrawLine(interior, box[5], box[6]);
      }

      if (silhouette != null)
        graphics.DrawLines(silhouette, box[0], box[1], box[2], box[6], box[7], box[4], box[0]);
    }

    /// <summary>
    /// Fills the visible faces of an axonometric box with shades of a single colour.
    /// </summary>
    public static void FillBox(this Graphics graphics, BoxFAxo box, Color colour)
    {
      FillBox(graphics, box, colour, 0.25f);
    }

    /// <summary>
    /// Fills the visible faces of an axonometric box with shades of a single colour.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="box">The box to fill.</param>
    /// <param name="colour">The base colour.</param>
    /// <param name="shading">The amount by which the side faces are lightened and darkened.</param>
    public static void FillBox(this Graphics graphics, BoxFAxo box, Color colour, float shading)
    {
      FillBox(graphics, box, colour, colour.Lighten(shading), colour.Darken(shading));
    }

    /// <summary>
    /// Fills the visible faces of an axonometric box.
    /// </summary>
    public static void FillBox(this Graphics graphics, BoxFAxo box, Color front, Color right, Color top)
    {
      // Each face is skipped when its colour is fully transparent.
      if (top.A > 0.0f)
        graphics.FillPolygon(top, box[4], box[5], box[6], box[7]);

      if (right.A > 0.0f)
        graphics.FillPolygon(right, box[1], box[2], box[6], box[5]);

      if (front.A > 0.0f)
        graphics.FillPolygon(front, box[0], box[1], box[5], box[4]);
    }

    /// <summary>
    /// Fills all six faces of an axonometric box.
    /// </summary>
    /// <exception cref="ArgumentException">Thrown if <paramref name="faceColours"/> does not contain exactly six colours.</exception>
    public static void FillBox(this Graphics graphics, BoxFAxo box, params Color[] faceColours)
    {
      // The six faces are filled in array order, each over the ones before it.
      if (faceColours.Length != 6)
        throw new ArgumentException("Face colour array must contain exactly six elements.");

      if (faceColours[0].A > 0.0f)
        graphics.FillPolygon(faceColours[0], box[0], box[3], box[7], box[4]);
      if (faceColours[1].A > 0.0f)
        graphics.FillPolygon(faceColours[1], box[0], box[1], box[2], box[3]);
      if (faceColours[2].A > 0.0f)
        graphics.FillPolygon(faceColours[2], box[3], box[2], box[6], box[7]);
      if (faceColours[3].A > 0.0f)
        graphics.FillPolygon(faceColours[3], box[4], box[5], box[6], box[7]);
      if (faceColours[4].A > 0.0f)
        graphics.FillPolygon(faceColours[4], box[1], box[2], box[6], box[5]);
      if (faceColours[5].A > 0.0f)
        graphics.FillPolygon(faceColours[5], box[0], box[1], box[5], box[4]);
    }

    #endregion axonometric boxes

    #region axonometric cylinders

    /// <summary>
    /// Draws the edges of an axonometric cylinder seen from above.
    /// </summary>
    public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen edges)
    {
      DrawCylinder(graphics, cylinder, edges, edges, edges, true);
    }

    /// <summary>
    /// Draws the edges of an axonometric cylinder.
    /// </summary>
    public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen visible, Pen hidden, bool fromAbove)
    {
      DrawCylinder(graphics, cylinder, visible, visible, hidden, fromAbove);
    }

    /// <summary>
    /// Draws the edges of an axonometric cylinder. Null pens skip their edges.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="cylinder">The cylinder to draw.</param>
    /// <param name="silhouette">The pen used for the outline.</param>
    /// <param name="interior">The pen used for the visible part of the near cap.</param>
    /// <param name="hidden">The pen used for the hidden part of the far cap.</param>
    /// <param name="fromAbove">Whether the cylinder is seen from above or below.</param>
    public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen silhouette, Pen interior, Pen hidden, bool fromAbove)
    {
      if (fromAbove)
      {
        // Seen from above, the lower face's far half is hidden and only the middle 140° of the
        // upper face's near edge is drawn. The ends are left to the silhouette. Seen from below,
        // the roles of the faces swap.
        if (hidden != null)
          graphics.DrawArc(hidden, cylinder.FaceLower, 180.0f, 180.0f);
        if (interior != null)
          graphics.DrawArc(interior, cylinder.FaceUpper, 20.0f, 140.0f);
      }
      else
      {
        if (hidden != null)
          graphics.DrawArc(hidden, cylinder.FaceUpper, 0.0f, 180.0f);
        if (interior != null)
          graphics.DrawArc(interior, cylinder.FaceLower, 200.0f, 140.0f);
      }

      if (silhouette != null)
      {
        GraphicsPath path = new GraphicsPath();
        path.AddArc(cylinder.FaceUpper, 180.0f, 180.0f);
        path.AddArc(cylinder.FaceLower, 0.0f, 180.0f);
        path.CloseFigure();
        graphics.DrawPath(silhouette, path);
        path.Dispose();
      }
    }

    /// <summary>
    /// Fills an axonometric cylinder with shades of a single colour.
    /// </summary>
    public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Color colour, bool fromAbove)
    {
      FillCylinder(graphics, cylinder, colour, 0.25f, fromAbove);
    }

    /// <summary>
    /// Fills an axonometric cylinder with shades of a single colour.
    /// </summary>
    public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Color colour, float shading, bool fromAbove)
    {
      if (fromAbove)
      {
        FillCylinder(graphics, cylinder, colour.Lighten(shading), colour, colour.Darken(shading), true);
        return;
      }

      // Seen from below, the cap is darkened instead of lightened.
      FillCylinder(graphics, cylinder, colour.Darken(shading), colour, colour.Darken(shading), false);
    }

    /// <summary>
    /// Fills an axonometric cylinder.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="cylinder">The cylinder to fill.</param>
    /// <param name="cap">The visible cap colour.</param>
    /// <param name="sideLeft">The side colour on the left.</param>
    /// <param name="sideRight">The side colour on the right.</param>
    /// <param name="fromAbove">Whether the cylinder is seen from above or below.</param>
    public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Color cap, Color sideLeft, Color sideRight, bool fromAbove)
    {
      GraphicsPath path = new GraphicsPath();
      // Half of the upper face plus the opposite half of the lower face, joined, form the side
      // silhouette.
      path.AddArc(cylinder.FaceUpper, 180.0f, 180.0f);
      path.AddArc(cylinder.FaceLower, 0.0f, 180.0f);
      path.CloseFigure();

      if (sideLeft == sideRight)
        graphics.FillPath(sideLeft, path);
      else
      {
        // The side colours blend across the cylinder's width. The cap is filled last so it covers
        // the top or bottom of the side path.
        LinearGradientBrush brush = new LinearGradientBrush(sideLeft, sideRight, cylinder.Bounds.TopLeft, cylinder.Bounds.TopRight) { Wrap = GradientWrapMode.Pad };
        graphics.FillPath(brush, path);
        brush.Dispose();
      }
      path.Dispose();

      if (fromAbove)
        graphics.FillEllipse(cap, cylinder.FaceUpper);
      else
        graphics.FillEllipse(cap, cylinder.FaceLower);
    }

    #endregion axonometric cylinders

    #region fading strokes

    /// <summary>
    /// Draws a line which fades out towards its start point.
    /// </summary>
    public static void DrawFadingLine(this Graphics graphics, Color colour, PointF p0, PointF p1, float width)
    {
      DrawFadingLine(graphics, colour, new Color(colour, 0.0f), p0, p1, width);
    }

    /// <summary>
    /// Draws a line which blends from the tip colour at the start point to the full colour at the midpoint.
    /// </summary>
    public static void DrawFadingLine(this Graphics graphics, Color colour, Color colourTip, PointF p0, PointF p1, float width)
    {
      if (p0.Equals(p1))
        return;

      // The gradient runs from the tip colour at p0 to the full colour at the midpoint. Pad wrap
      // holds the full colour over the second half. Equal points have no gradient direction and
      // are skipped.
      using (LinearGradientBrush brush = new LinearGradientBrush(colourTip, colour, p0, 0.5f * p0 + 0.5f * p1))
      {
        brush.Wrap = GradientWrapMode.Pad;
        using (Pen pen = new Pen(brush, width))
          graphics.DrawLine(pen, p0, p1);
      }
    }

    /// <summary>
    /// Draws an arc which fades out towards both ends.
    /// </summary>
    public static void DrawFadingArc(this Graphics graphics, Color colour, ArcF arc, float width)
    {
      DrawFadingArc(graphics, colour, new Color(colour, 0.0f), arc, width);
    }

    /// <summary>
    /// Draws an arc which blends from the full colour at its middle to the tip colour at both ends.
    /// </summary>
    public static void DrawFadingArc(this Graphics graphics, Color colour, Color colourTip, ArcF arc, float width)
    {
      // A zero sweep gives a zero gradient radius, so it is skipped.
      if (arc.Sweep.Equals(0.0f))
        return;

      // A radial gradient centred on the arc's midpoint reaches the tip colour at the chord
      // distance to the start point. Both ends therefore fade equally for a symmetric arc.
      PointF middle = arc.PointAt(arc.Start + 0.5f * arc.Sweep);
      PointF start = arc.PointAt(arc.Start);
      float distance = middle.Distance(start);

      using (RadialGradientBrush brush = new RadialGradientBrush(colour, colourTip, middle, middle, new SizeF(distance, distance)))
      {
        brush.Wrap = GradientWrapMode.Pad;
        using (Pen pen = new Pen(brush, width))
          DrawArc(graphics, pen, arc);
      }
    }

    #endregion fading strokes

    #region diamonds

    /// <summary>
    /// Fills a diamond shape.
    /// </summary>
    public static void FillDiamond(this Graphics graphics, Color colour, Point centre, int radius)
    {
      PointF centreF = centre;
      FillDiamond(graphics, colour, centreF, (float)radius);
    }

    /// <summary>
    /// Fills a diamond shape.
    /// </summary>
    public static void FillDiamond(this Graphics graphics, Color colour, PointF centre, float radius)
    {
      PointF east = new PointF(centre.X + radius, centre.Y);
      PointF south = new PointF(centre.X, centre.Y + radius);
      PointF west = new PointF(centre.X - radius, centre.Y);
      PointF north = new PointF(centre.X, centre.Y - radius);
      graphics.FillPolygon(colour, east, south, west, north);
    }

    /// <summary>
    /// Fills a diamond shape.
    /// </summary>
    public static void FillDiamond(this Graphics graphics, Brush brush, Point centre, int radius)
    {
      PointF centreF = centre;
      FillDiamond(graphics, brush, centreF, (float)radius);
    }

    /// <summary>
    /// Fills a diamond shape.
    /// </summary>
    public static void FillDiamond(this Graphics graphics, Brush brush, PointF centre, float radius)
    {
      PointF east = new PointF(centre.X + radius, centre.Y);
      PointF south = new PointF(centre.X, centre.Y + radius);
      PointF west = new PointF(centre.X - radius, centre.Y);
      PointF north = new PointF(centre.X, centre.Y - radius);
      graphics.FillPolygon(brush, east, south, west, north);
    }

    /// <summary>
    /// Fills a portion of a diamond shape.
    /// </summary>
    public static void FillPartialDiamond(this Graphics graphics, Color colour, DiamondPortion portion, Point centre, int radius)
    {
      PointF centreF = centre;
      FillPartialDiamond(graphics, colour, portion, centreF, (float)radius);
    }

    /// <summary>
    /// Fills a portion of a diamond shape.
    /// </summary>
    public static void FillPartialDiamond(this Graphics graphics, Color colour, DiamondPortion portion, PointF centre, float radius)
    {
      graphics.FillPolygon(colour, PartialDiamond(centre, radius, portion));
    }

    /// <summary>
    /// Fills a portion of a diamond shape.
    /// </summary>
    public static void FillPartialDiamond(this Graphics graphics, Brush brush, DiamondPortion portion, Point centre, int radius)
    {
      PointF centreF = centre;
      FillPartialDiamond(graphics, brush, portion, centreF, (float)radius);
    }

    /// <summary>
    /// Fills a portion of a diamond shape.
    /// </summary>
    public static void FillPartialDiamond(this Graphics graphics, Brush brush, DiamondPortion portion, PointF centre, float radius)
    {
      graphics.FillPolygon(brush, PartialDiamond(centre, radius, portion));
    }

    static PointF[] PartialDiamond(PointF centre, float radius, DiamondPortion portion)
    {
      PointF east = new PointF(centre.X + radius, centre.Y);
      PointF south = new PointF(centre.X, centre.Y + radius);
      PointF west = new PointF(centre.X - radius, centre.Y);
      PointF north = new PointF(centre.X, centre.Y - radius);

      // Each portion lists the vertices it keeps. The quadrant portions also include the centre.
      switch (portion)
      {
        case DiamondPortion.Full:
          return new[] { north, west, south, east };
        case DiamondPortion.East:
          return new[] { north, west, south };
        case DiamondPortion.North:
          return new[] { north, west, east };
        case DiamondPortion.West:
          return new[] { north, south, east };
        case DiamondPortion.South:
          return new[] { west, south, east };
        case DiamondPortion.NorthEast:
          return new[] { centre, north, west };
        case DiamondPortion.NorthWest:
          return new[] { centre, east, north };
        case DiamondPortion.SouthEast:
          return new[] { centre, west, south };
        case DiamondPortion.SouthWest:
          return new[] { centre, south, east };
        // Values outside the enum throw instead of drawing an empty shape.
        default:
          throw new ArgumentException("Unknown diamond portion: " + portion);
      }
    }

    #endregion diamonds

    #region ruled paper

    /// <summary>
    /// Draws a ruled paper, filling in each line and margin as the provided colours.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="boundary">The boundary area in which the lines should be drawn.</param>
    /// <param name="marginX">The margin x-coordinate.</param>
    /// <param name="lineY">The line y-coordinate.</param>
    /// <param name="lineSpacing">The spacing between lines.</param>
    /// <returns>An enumerable indicating which lines were actually visible.</returns>
    public static IEnumerable<RuledPaperLine> DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float lineY, float lineSpacing)
    {
      return graphics.DrawRuledPaper(boundary, marginX, lineY, lineSpacing, GraphicsExtensionMethods.StandardRuleMargin, GraphicsExtensionMethods.StandardRuleLine);
    }

    /// <summary>
    /// Draws a ruled paper, filling in each line and margin as the provided colours.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="boundary">The boundary area in which the lines should be drawn.</param>
    /// <param name="marginX">The margin x-coordinate.</param>
    /// <param name="lineY">The line y-coordinate.</param>
    /// <param name="lineSpacing">The spacing between lines.</param>
    /// <param name="marginColour">The margin line colour.</param>
    /// <param name="lineColour">The ruled line colour.</param>
    /// <returns>An enumerable indicating which lines were actually visible.</returns>
    public static IEnumerable<RuledPaperLine> DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float lineY, float lineSpacing, Color marginColour, Color lineColour)
    {
      // Rule positions are absolute: rule 0 sits at lineY and index may be negative.
      float LineYAt(int index) => lineY + index *lineSpacing;

      float left = boundary.Left;
      float marginLeft = marginX - 1.0f;
      float marginRight = marginX + 1.0f;
      float right = boundary.Right;

      if (marginColour.A > 0.0f)
      {
        if (marginLeft > boundary.Left && marginLeft < boundary.Right)
          graphics.DrawLine(marginColour, marginLeft, boundary.Top, marginLeft, boundary.Bottom);

        if (marginRight > boundary.Left && marginRight < boundary.Right)
          graphics.DrawLine(marginColour, marginRight, boundary.Top, marginRight, boundary.Bottom);
      }

      // Finds the index of the last rule at or above the boundary top. The estimate is stepped
      // back until LineYAt(i) ≤ top. With lineY 10, spacing 20 and top 0, i goes from 0 to -1,
      // giving y = -10. lineSpacing must be positive, otherwise this search never ends.
      int i = (int)((lineY - boundary.Top) / lineSpacing);
      while (LineYAt(i) > boundary.Top) i--;
      DrawRule(graphics, boundary, LineYAt(i), lineColour);

      // This is an iterator, so nothing, not even the margin lines, is drawn until the result is
      // enumerated. Each yielded band lies between rule index-1 and rule index. The loop stops
      // after the first band whose lower rule is past the bottom, so the boundary is fully
      // covered.
      for (int index = i + 1; index < int.MaxValue; index++)
      {
        float y0 = LineYAt(index - 1);
        float y1 = LineYAt(index);
        DrawRule(graphics, boundary, y1, lineColour);
        // The margin box spans from the left boundary to just left of the margin, and the content
        // box from just right of it to the right boundary. The margin is 2 units wide: marginX ±
        // 1.
        yield return new RuledPaperLine(index, RectangleF.FromSides(left, y0, marginLeft, y1), RectangleF.FromSides(marginRight, y0, right, y1));
        if (y1 > boundary.Bottom)
          break;
      }
    }

    /// <summary>
    /// Draws a ruled paper, filling in each line and margin as the provided colours.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="boundary">The boundary area in which the lines should be drawn.</param>
    /// <param name="marginX">The margin x-coordinate.</param>
    /// <param name="lineY">The line y-coordinates.</param>
    /// <returns>An enumerable indicating which lines were actually visible.</returns>
    public static IEnumerable<RuledPaperLine> DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float[] lineY)
    {
      return graphics.DrawRuledPaper(boundary, marginX, lineY, GraphicsExtensionMethods.StandardRuleMargin, GraphicsExtensionMethods.StandardRuleLine);
    }

    /// <summary>
    /// Draws a ruled paper, filling in each line and margin as the provided colours.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="boundary">The boundary area in which the lines should be drawn.</param>
    /// <param name="marginX">The margin x-coordinate.</param>
    /// <param name="lineY">The line y-coordinates.</param>
    /// <param name="marginColour">The margin line colour.</param>
    /// <param name="lineColour">The ruled line colour.</param>
    /// <returns>An enumerable indicating which lines were actually visible.</returns>
    public static IEnumerable<RuledPaperLine> DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float[] lineY, Color marginColour, Color lineColour)
    {
      float left = boundary.Left;
      float marginLeft = marginX - 1.0f;
      float marginRight = marginX + 1.0f;
      float right = boundary.Right;

      if (marginColour.A > 0.0f)
      {
        if (marginLeft > boundary.Left && marginLeft < boundary.Right)
          graphics.DrawLine(marginColour, marginLeft, boundary.Top, marginLeft, boundary.Bottom);

        if (marginRight > boundary.Left && marginRight < boundary.Right)
          graphics.DrawLine(marginColour, marginRight, boundary.Top, marginRight, boundary.Bottom);
      }

      // Also an iterator, so drawing happens only on enumeration. A null array still draws the
      // margin lines once enumerated but yields nothing.
      if (lineY is not null)
      {
        float y0 = float.NaN;

        for (int index = 0; index < lineY.Length; index++)
        {
          float y1 = lineY[index];

          // The first y only opens a band. Each later y closes the band started by the previous
          // one, so n rules yield n-1 bands, numbered from 1.
          if (!float.IsNaN(y0))
            yield return new RuledPaperLine(index, RectangleF.FromSides(left, y0, marginLeft, y1), RectangleF.FromSides(marginRight, y0, right, y1));

          DrawRule(graphics, boundary, y1, lineColour);

          y0 = y1;
        }
      }
    }

    #region AUXILIARY

    /// <summary>
    /// Rules within half a unit of the top or bottom edge are skipped so they do not overlap the
    /// frame boundary. The result reports whether the rule was drawn.
    /// </summary>
    static bool DrawRule(Graphics graphics, RectangleF frame, float y, Color colour)
    {
      if (y < frame.Top + 0.5f)
        return false;
      if (y > frame.Bottom - 0.5f)
        return false;

      graphics.DrawLine(colour, frame.Left, y, frame.Right, y);
      return true;
    }

    #endregion AUXILIARY

    /// <summary>
    /// Default ruled paper line margin colour.
    /// </summary>
    public static readonly Color StandardRuleMargin = new Color(0.7f, 0.2f, 0.2f, 0.7f);

    /// <summary>
    /// Default ruled paper line colour.
    /// </summary>
    public static readonly Color StandardRuleLine = new Color(0.1f, 0.5f, 1.0f, 0.4f);

    public readonly struct RuledPaperLine
    {
      public readonly int Index;
      public readonly RectangleF MarginBox;
      public readonly RectangleF ContentBox;

      public RuledPaperLine(int index, RectangleF margin, RectangleF content)
      {
        this.ContentBox = content;
        this.Index = index;
        this.MarginBox = margin;
      }
    }

    #endregion ruled paper

    #region widgets

    /// <summary>
    /// Draws a color pivot.
    /// </summary>
    public static void DrawColourPivot(this Graphics graphics, Color colour, PointF point, float radius)
    {
      CircleF circle = new CircleF(point, radius);
      // Alpha is forced to 1 so the pivot is opaque whatever alpha the colour carries.
      Color highlight = new Color(colour, 1.0f);

      // Three stacked discs, each 1 unit smaller, form a bevel: dark rim, light ring, then the
      // full-alpha colour on top.
      graphics.FillCircle(highlight.Darken(0.8f), circle);
      graphics.FillCircle(highlight.Lighten(0.8f), circle.Offset(-1.0f));
      graphics.FillCircle(highlight, circle.Offset(-2.0f));
    }

    /// <summary>
    /// Draws a vertical or horizontal triple dimple on the source graphics.
    /// </summary>
    public static void DrawBarDimples(this Graphics graphics, PointF centre, bool vertical)
    {
      if (vertical)
        graphics.DrawDimples(centre, (-1, -4), (-1, 0), (-1, +4), (+2, -2), (+2, +2));
      else
        graphics.DrawDimples(centre, (-4, -1), (0, -1), (4, -1), (-2, +2), (+2, +2));
    }

    /// <summary>
    /// Draws an arrow as dimples.
    /// </summary>
    /// <param name="direction">Arrow shape direction: 0 = up, 1 = down, 2 = left, 3 = right</param>
    public static void DrawArrowDimples(this Graphics graphics, PointF centre, int direction)
    {
      switch (direction)
      {
        case 0: // up
          graphics.DrawDimples(centre, (0, -2), (-2, +1), (+2, +1));
          return;

        case 1: // down
          graphics.DrawDimples(centre, (0, +2), (-2, -1), (+2, -1));
          return;

        case 2: // left
          graphics.DrawDimples(centre, (-2, 0), (+1, -2), (+1, +2));
          return;

        case 3: // right
          graphics.DrawDimples(centre, (+2, 0), (-1, -2), (-1, +2));
          return;
      }
    }

    /// <summary>
    /// Draws a group of dimples on the source graphics.
    /// </summary>
    public static void DrawDimples(this Graphics graphics, PointF centre, params (int, int)[] dimples)
    {
      using (SolidBrush brush0 = new SolidBrush(new Color(0.0f, 0.0f, 0.0f, 0.4f)))
      using (SolidBrush brush1 = new SolidBrush(new Color(1.0f, 1.0f, 1.0f, 0.5f)))
      {
        foreach ((int dx, int dy) in dimples)
        {
          // Each dimple pairs a dark dot nudged up-left with a light dot nudged down-right, so it
          // looks pressed into the surface.
          graphics.FillCircle(brush0, new CircleF(centre.X + dx - 0.25f, centre.Y + dy - 0.25f, 1.0f));
          graphics.FillCircle(brush1, new CircleF(centre.X + dx + 0.25f, centre.Y + dy + 0.25f, 1.0f));
        }
      }
    }
    #endregion

    #region frames

    /// <summary>
    /// Draws a rectangular frame on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="rectangle">The rectangle boundary around which to draw the frame.</param>
    /// <param name="colour">The frame colour.</param>
    public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Color colour, string text)
    {
      DrawFrame(graphics, rectangle, colour, text, 1, 0);
    }

    /// <summary>
    /// Draws a rectangular frame on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="rectangle">The rectangle boundary around which to draw the frame.</param>
    /// <param name="colour">The frame colour.</param>
    /// <param name="width">The frame line width.</param>
    public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Color colour, string text, int width)
    {
      DrawFrame(graphics, rectangle, colour, text, width, 0);
    }

    /// <summary>
    /// Draws a rectangular frame on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="rectangle">The rectangle boundary around which to draw the frame.</param>
    /// <param name="colour">The frame colour.</param>
    /// <param name="width">The frame line width.</param>
    /// <param name="radius">The frame corner radius.</param>
    public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Color colour, string text, int width, int radius)
    {
      DrawFrame(graphics, rectangle, colour, text, StandardFonts.Sans(FontSize.Normal, FontStyle.None), width, radius);
    }

    /// <summary>
    /// Draws a rectangular frame on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="rectangle">The rectangle boundary around which to draw the frame.</param>
    /// <param name="colour">The frame colour.</param>
    /// <param name="width">The frame line width.</param>
    /// <param name="radius">The frame corner radius.</param>
    public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Color colour, string text, Font font, int width, int radius)
    {
      if (graphics == null)
        throw new ArgumentNullException(nameof(graphics));

      // Negative width and radius are treated as zero. The radius is also capped at half the
      // shorter side so corners cannot overlap.
      width = Math.Max(0, width);
      radius = Math.Max(0, radius);

      int diagonal = Math.Min(rectangle.Width, rectangle.Height) / 2;
      radius = Math.Min(radius, diagonal);

      if (String.IsNullOrEmpty(text))
      {
        Pen pen = new Pen(colour, width);
        if (radius == 0)
          graphics.DrawRectangle(pen, rectangle);
        else
        {
          GraphicsPath path = rectangle.ToRoundedRectangle(radius);
          graphics.DrawPath(pen, path);
          path.Dispose();
        }

        pen.Dispose();
        return;
      }

      // With text, the top edge gets a gap 4 units wider than the text. The radius is capped again
      // so the top corners stay outside that gap.
      SizeF markerSize = graphics.MeasureString(font, text);
      markerSize.Width += 4;
      diagonal = (int)(rectangle.Width - markerSize.Width) / 2;
      radius = Math.Min(radius, diagonal);

      float left = rectangle.Left;
      float right = rectangle.Right;
      float centreX = rectangle.MiddleX;
      float rLeft = centreX - 0.5f * markerSize.Width;
      float rRight = centreX + 0.5f * markerSize.Width;

      float top = rectangle.Top;
      float bottom = rectangle.Bottom;

      float vTop = top + radius;
      float vBottom = bottom - radius;

      GraphicsPath gp = new GraphicsPath();

      // The path starts at the right of the gap and runs clockwise back to its left, so it stays
      // open across the gap. The text is then centred on the top edge inside the gap.
      if (radius <= 0)
      {
        // top segments right-to-left
        gp.AddLines(
          new PointF(rRight, top),
          new PointF(right, top),
          new PointF(right, bottom),
          new PointF(left, bottom),
          new PointF(left, top),
          new PointF(rLeft, top)
        );
      }
      else
      {
        // top segment right-to-left
        gp.AddLine(new PointF(rRight, top), new PointF(right - radius, top));

        // corner segment top-right
        gp.AddArc(new PointF(right - radius, top), new PointF(right, vTop), new SizeF(+1, 0));

        // right segment
        gp.AddLine(new PointF(right, vTop), new PointF(right, vBottom));

        // corner segment lower right
        gp.AddArc(new PointF(right, vBottom), new PointF(right - radius, bottom), new SizeF(0, +1));

        // bottom segment
        gp.AddLine(new PointF(right - radius, bottom), new PointF(left + radius, bottom));

        // corner segment lower left
        gp.AddArc(new PointF(left + radius, bottom), new PointF(left, vBottom), new SizeF(-1, 0));

        // left segment
        gp.AddLine(new PointF(left, vBottom), new PointF(left, vTop));

        // corner segment upper left
        gp.AddArc(new PointF(left, vTop), new PointF(left + radius, top), new SizeF(0, -1));

        // top segment
        gp.AddLine(new PointF(left + radius, top), new PointF(rLeft, top));
      }

      Pen framePen = new Pen(colour, width);
      graphics.DrawPath(framePen, gp);
      gp.Dispose();

      graphics.DrawCenteredText(new PointF(centreX, top), font, colour, text);
    }
    #endregion frames

    #region function

    /// <summary>
    /// Draws a function within a frame.
    /// </summary>
    /// <param name="graphics">The source graphics.</param>
    /// <param name="edge">The plot colour and line width.</param>
    /// <param name="frame">The target plot frame.</param>
    /// <param name="function">The function to draw.</param>
    /// <param name="samples">The number of sample points to evaluate.</param>
    public static void DrawFunction(this Graphics graphics, Pen edge, FrameF frame, Function function, int samples)
    {
      // Samples start and end 1/100000 of the x range inside the frame rather than on its edges.
      double dx = (frame.X.Max - frame.X.Min) * 0.00001;

      double x0 = frame.X.Min + dx;
      double x1 = frame.X.Max - dx;
      double y0 = frame.Y.Min;
      double y1 = frame.Y.Max;

      double[] x = FloatingPointExtensionMethods.ArrayTo(x0, x1, samples);
      // One y value is expected for each sample in x.
      var y = function.YYYY(x);

      // Points of the current visible run. DrawPartialFunction strokes it only if it holds at
      // least two points, then starts a new run.
      var ps = new List<PointF>(samples);
      void DrawPartialFunction()
      {
        if (ps.Count > 1)
          graphics.DrawLines(edge, ps);
        ps.Clear();
      }

      for (int i = 0; i < x.Length - 1; i++)
      {
        double xt0 = x[i + 0];
        double xt1 = x[i + 1];
        double yt0 = y[i + 0];
        double yt1 = y[i + 1];

        // NaN or infinite values end the current run, so the plot shows a gap instead of a line to
        // infinity.
        if (double.IsNaN(yt0) || double.IsNaN(yt1) || double.IsInfinity(yt0) || double.IsInfinity(yt1))
        {
          // An open run ends on this sample, so its last point is added before it is stroked.
          if (ps.Count > 0)
            ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xt0, yt0)));
          DrawPartialFunction();
        }

        else if (yt0 < y0 && yt1 < y0)
          DrawPartialFunction();

        else if (yt0 > y1 && yt1 > y1)
          DrawPartialFunction();

        else if (yt0 < y0 && yt1 > y1)
          DrawPartialFunction();

        else if (yt0 > y1 && yt1 < y0)
          DrawPartialFunction();

        else if (yt0 >= y0 && yt0 <= y1 && yt1 < y0)
        {
          // add shuntline to [yt0 --> y0]
          double t = (y0 - yt0) / (yt1 - yt0);
          double xc = (1.0 - t) * xt0 + t * xt1;

          ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xt0, yt0)));
          ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xc, y0)));

          DrawPartialFunction();
        }

        else if (yt0 >= y0 && yt0 <= y1 && yt1 > y1)
        {
          // add shuntline to [yt0 --> y1]
          double t = (y1 - yt0) / (yt1 - yt0);
          double xc = (1.0 - t) * xt0 + t * xt1;

          ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xt0, yt0)));
          ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xc, y1)));

          DrawPartialFunction();
        }

        else
        {
          // [yt0] and [yt1] are both within [y0 --> y1]
          ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xt0, yt0)));
          if (i == x.Length - 2)
            ps.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xt1, yt1)));
        }
      }

      // Strokes whatever run is still open when the samples end.
      DrawPartialFunction();
    }

    #endregion function

    #region experimental

    /// <summary>
    /// Draws a debugging box on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="box">The rectangular box to draw.</param>
    /// <param name="colour">The debugging colour.</param>
    public static void DrawDebugBox(this Graphics graphics, RectangleF box, Color colour)
    {
      // The horizontal scale of the current transform converts one screen pixel into drawing
      // units. The outline then stays 2 pixels wide with 2-unit dashes at any zoom. If the
      // transform cannot be read, scale 1 is used.
      float scale = 1.0f;
      try { scale = graphics.CurrentTransform.Xx; }
      catch { }

      float pixel = 1.0f / scale;
      box = box.AdjustSides(-pixel);

      using Pen pen = new Pen(colour, 2 * pixel);
      pen.SetDash(new[] { 2.0f, 2.0f });
      graphics.DrawRectangle(pen, box);
    }

    public static void DrawFadingColour(this Graphics graphics, Color colour, RectangleF box, float width0, float width1)
    {
      if (graphics == null)
        throw new ArgumentNullException(nameof(graphics));

      if (colour.A <= 0.0f)
        return;

      // The colour fills the box itself. The optional ramps lie outside it, fading to transparent
      // over width0 on the left and width1 on the right.
      graphics.FillRectangle(colour, box);

      if (width0 > 0)
      {
        var boxl = RectangleF.FromSides(box.Left - width0, box.Top, box.Left, box.Bottom);
        using var l = new LinearGradientBrush(colour.WithA(0.0f), colour, boxl.TopLeft, boxl.TopRight);
        l.Wrap = GradientWrapMode.Repeat;
        graphics.FillRectangle(l, boxl);
      }

      if (width1 > 0)
      {
        var boxr = RectangleF.FromSides(box.Right, box.Top, box.Right + width1, box.Bottom);
        using var r = new LinearGradientBrush(colour, colour.WithA(0.0f), boxr.TopLeft, boxr.TopRight);
        r.Wrap = GradientWrapMode.Repeat;
        graphics.FillRectangle(r, boxr);
      }
    }

    #endregion experimental

    #region image cache

    static Bitmap _shadowNarrow;
    static Bitmap _shadowMedium;
    static Bitmap _shadowLong;
    static Bitmap _shadowCornerNarrow;
    static Bitmap _shadowCornerMedium;
    static Bitmap _shadowCornerLong;
    static Bitmap _shadowFaded;
    static ShadowSize _shadowFadedSize;
    static float _shadowFadedOpacity = -1f;
    static Bitmap _shadowCornerFaded;
    static ShadowSize _shadowCornerFadedSize;
    static float _shadowCornerFadedOpacity = -1f;
    static readonly object _shadowLock = new object();

    /// <summary>
    /// Draws an edge image shadow on some or all of the borders of the specified rectangle on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="area">The area to draw the cast shadow in.</param>
    /// <param name="edges">The edges in which to draw the edge image shadow.</param>
    /// <param name="size">The shadow size to use.</param>
    public static void DrawInsideShadow(this Graphics graphics, RectangleF area, ShadowEdge edges, ShadowSize size = ShadowSize.Medium)
    {
      DrawInsideShadow(graphics, area, edges, ShadowTexture(size), ShadowPixelSize(size));
    }

    /// <summary>
    /// Draws an edge image shadow on some or all of the borders of the specified rectangle on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="area">The area to draw the cast shadow in.</param>
    /// <param name="edges">The edges in which to draw the edge image shadow.</param>
    /// <param name="size">The shadow size to use.</param>
    /// <param name="opacity">The shadow opacity between 0.0f and 1.0f.</param>
    public static void DrawInsideShadow(this Graphics graphics, RectangleF area, ShadowEdge edges, ShadowSize size, float opacity)
    {
      if (opacity <= 0f)
        return;
      DrawInsideShadow(graphics, area, edges, FadedShadowTexture(size, opacity), ShadowPixelSize(size));
    }

    /// <summary>
    /// Fills in an edit region.
    /// </summary>
    internal static void FillEditRegion(this Graphics graphics, RectangleF region)
    {
      // The light wash goes over a faint dark one. Together they tint the region towards white
      // while keeping a slight grey.
      graphics.FillRectangle(new Color(0.0f, 0.0f, 0.0f, 0.1f), region);
      graphics.FillRectangle(new Color(1.0f, 1.0f, 1.0f, 0.6f), region);
    }

    /// <summary>
    /// Frames an edit region with inside shadows and lines along the left and right edges.
    /// </summary>
    internal static void FrameEditRegion(this Graphics graphics, RectangleF region, Color edge)
    {
      // Only the left and right edges get shadows and lines; the top and bottom stay open.
      graphics.DrawInsideShadow(region, ShadowEdge.Right | ShadowEdge.Left);
      
      graphics.DrawLine(edge, region.TopLeft, region.BottomLeft);
      graphics.DrawLine(edge, region.TopRight, region.BottomRight);
    }

    /// <summary>
    /// The edge texture is laid along each requested side with its dark end on the boundary, fading
    /// inward. Empty or inverted areas draw nothing.
    /// </summary>
    static void DrawInsideShadow(Graphics graphics, RectangleF area, ShadowEdge edges, Bitmap bitmap, int px)
    {
      if (edges == ShadowEdge.None)
        return;

      if (area.Width <= 0 || area.Height <= 0)
        return;

      if (edges.HasFlag(ShadowEdge.Top))
        graphics.DrawImage(bitmap, new RectangleF(area.X, area.Y, area.Width, px));

      if (edges.HasFlag(ShadowEdge.Bottom))
      {
        // Flips vertically about the bottom edge so the texture's dark row sits on the bottom
        // boundary and fades upward.
        graphics.SaveTransform();
        graphics.TranslateTransform(0.0f, area.Bottom);
        graphics.ScaleTransform(1.0f, -1.0f);
        graphics.DrawImage(bitmap, new RectangleF(area.X, 0.0f, area.Width, px));
        graphics.RestoreTransform();
      }

      if (edges.HasFlag(ShadowEdge.Left))
      {
        graphics.SaveTransform();
        // Origin at the lower-left corner, rotated -90°. The texture's length then runs up the
        // left side and its falloff runs to the right, into the area.
        graphics.TranslateTransform(area.X, area.Bottom);
        graphics.RotateTransform(-90.0f);
        graphics.DrawImage(bitmap, new RectangleF(0.0f, 0.0f, area.Height, px));
        graphics.RestoreTransform();
      }

      if (edges.HasFlag(ShadowEdge.Right))
      {
        graphics.SaveTransform();
        // Origin at the upper-right corner, rotated +90°. The texture's length then runs down the
        // right side and its falloff runs to the left, into the area.
        graphics.TranslateTransform(area.Right, area.Y);
        graphics.RotateTransform(+90.0f);
        graphics.DrawImage(bitmap, new RectangleF(0.0f, 0.0f, area.Height, px));
        graphics.RestoreTransform();
      }
    }

    /// <summary>
    /// Draws an outside shadow on the neighbourhood of the specified rectangle on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="area">The area to draw the cast shadow around.</param>
    /// <param name="size">The shadow size to use.</param>
    public static void DrawOutsideShadow(this Graphics graphics, RectangleF area, ShadowSize size = ShadowSize.Medium)
    {
      DrawOutsideShadow(graphics, area, ShadowTexture(size), RadialShadowTexture(size), ShadowPixelSize(size));
    }

    /// <summary>
    /// Draws an outside shadow on the neighbourhood of the specified rectangle on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="area">The area to draw the cast shadow around.</param>
    /// <param name="size">The shadow size to use.</param>
    /// <param name="opacity">The shadow opacity between 0.0f and 1.0f.</param>
    public static void DrawOutsideShadow(this Graphics graphics, RectangleF area, ShadowSize size, float opacity)
    {
      if (opacity <= 0f)
        return;
      DrawOutsideShadow(graphics, area, FadedShadowTexture(size, opacity), RadialFadedShadowTexture(size, opacity), ShadowPixelSize(size));
    }

    /// <summary>
    /// The outside shadow is the inside shadow turned outward. Each edge strip fades away from the
    /// area, and the four corner quarter-discs fill the gaps between strips.
    /// </summary>
    static void DrawOutsideShadow(Graphics graphics, RectangleF area, Bitmap edgeBitmap, Bitmap cornerBitmap, int px)
    {
      if (px <= 0)
        return;

      if (area.Width <= 0 || area.Height <= 0)
        return;

      graphics.SaveTransform();
      // Flip about the top edge so the strip grows upward, outside the area.
      graphics.TranslateTransform(0.0f, area.Top);
      graphics.ScaleTransform(1.0f, -1.0f);
      graphics.DrawImage(edgeBitmap, new RectangleF(area.X, 0, area.Width, px));
      graphics.RestoreTransform();

      graphics.DrawImage(edgeBitmap, new RectangleF(area.X, area.Bottom, area.Width, px));

      graphics.SaveTransform();
      // Rotated +90° from the top-left corner, so the strip runs down the left side and fades to
      // the left, outside.
      graphics.TranslateTransform(area.Left, area.Top);
      graphics.RotateTransform(+90.0f);
      graphics.DrawImage(edgeBitmap, new RectangleF(0.0f, 0.0f, area.Height, px));
      graphics.RestoreTransform();

      graphics.SaveTransform();
      // Rotated -90° from the bottom-right corner, so the strip runs up the right side and fades
      // to the right, outside.
      graphics.TranslateTransform(area.Right, area.Bottom);
      graphics.RotateTransform(-90.0f);
      graphics.DrawImage(edgeBitmap, new RectangleF(0.0f, 0.0f, area.Height, px));
      graphics.RestoreTransform();

      DrawCornerShadow(graphics, area.TopLeft, ShadowCorner.TopLeft, cornerBitmap, px);
      DrawCornerShadow(graphics, area.TopRight, ShadowCorner.TopRight, cornerBitmap, px);
      DrawCornerShadow(graphics, area.BottomRight, ShadowCorner.BottomRight, cornerBitmap, px);
      DrawCornerShadow(graphics, area.BottomLeft, ShadowCorner.BottomLeft, cornerBitmap, px);
    }

    /// <summary>
    /// Draws a corner outside shadow on the specified rectangle corner on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="point">The point on which to draw the shadow.</param>
    /// <param name="corner">The corner to draw the outside shadow for.</param>
    /// <param name="size">The shadow size to use.</param>
    public static void DrawCornerShadow(this Graphics graphics, PointF point, ShadowCorner corner, ShadowSize size = ShadowSize.Medium)
    {
      DrawCornerShadow(graphics, point, corner, RadialShadowTexture(size), ShadowPixelSize(size));
    }

    /// <summary>
    /// Draws a corner outside shadow on the specified rectangle corner on the source graphics.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="point">The point on which to draw the shadow.</param>
    /// <param name="corner">The corner to draw the outside shadow for.</param>
    /// <param name="size">The shadow size to use.</param>
    /// <param name="opacity">The shadow opacity between 0.0f and 1.0f.</param>
    public static void DrawCornerShadow(this Graphics graphics, PointF point, ShadowCorner corner, ShadowSize size, float opacity)
    {
      if (opacity <= 0f)
        return;
      DrawCornerShadow(graphics, point, corner, RadialFadedShadowTexture(size, opacity), ShadowPixelSize(size));
    }

    /// <summary>
    /// The corner texture is drawn in its own quadrant and mirrored with sx and sy, so it always
    /// fades away from the rectangle. Unknown corners draw nothing.
    /// </summary>
    static void DrawCornerShadow(Graphics graphics, PointF point, ShadowCorner corner, Bitmap bitmap, int px)
    {
      if (px <= 0)
        return;

      float sx, sy;
      switch (corner)
      {
        case ShadowCorner.TopLeft:
          sx = -1;
          sy = -1;
          break;

        case ShadowCorner.TopRight:
          sx = +1;
          sy = -1;
          break;

        case ShadowCorner.BottomRight:
          sx = +1;
          sy = +1;
          break;

        case ShadowCorner.BottomLeft:
          sx = -1;
          sy = +1;
          break;

        default:
          return;
      }

      graphics.SaveTransform();
      graphics.TranslateTransform(point.X, point.Y);
      graphics.ScaleTransform(sx, sy);
      graphics.DrawImage(bitmap, new RectangleF(0, 0, px, px));
      graphics.RestoreTransform();
    }

    /// <summary>
    /// Thickness in pixels of the shadow band for each size. Unknown sizes give 0, which the
    /// drawing helpers treat as draw nothing.
    /// </summary>
    static int ShadowPixelSize(ShadowSize size)
    {
      switch (size)
      {
        case ShadowSize.Narrow:
          return 16;

        case ShadowSize.Medium:
          return 32;

        case ShadowSize.Long:
          return 96;

        default:
          return 0;
      }
    }

    /// <summary>
    /// Starting alpha of the darkest shadow pixel for each size.
    /// </summary>
    static float ShadowPixelAlpha(ShadowSize size)
    {
      switch (size)
      {
        case ShadowSize.Narrow:
          return 0.20f;

        case ShadowSize.Medium:
          return 0.30f;

        case ShadowSize.Long:
          return 0.35f;

        default:
          return 0.0f;
      }
    }

    /// <summary>
    /// Textures are built once per size and kept for the process lifetime. The null check is
    /// repeated inside the lock so concurrent first calls create only one bitmap.
    /// </summary>
    static Bitmap ShadowTexture(ShadowSize size)
    {
      switch (size)
      {
        case ShadowSize.Narrow:
          if (_shadowNarrow is null)
          {
            lock (_shadowLock)
            {
              if (_shadowNarrow is null)
                _shadowNarrow = CreateShadowTexture(size);
            }
          }
          return _shadowNarrow;

        case ShadowSize.Medium:
          if (_shadowMedium is null)
          {
            lock (_shadowLock)
            {
              if (_shadowMedium is null)
                _shadowMedium = CreateShadowTexture(size);
            }
          }
          return _shadowMedium;

        case ShadowSize.Long:
          if (_shadowLong is null)
          {
            lock (_shadowLock)
            {
              if (_shadowLong is null)
                _shadowLong = CreateShadowTexture(size);
            }
          }
          return _shadowLong;

        default:
          throw new ArgumentException("Unknown shadow size: " + size);
      }

    }

    static Bitmap CreateShadowTexture(ShadowSize size)
    {
      int count = ShadowPixelSize(size);
      float a0 = ShadowPixelAlpha(size);
      // Per-pixel alpha factor chosen so alpha falls from a0 on the first row to 1/255 on the
      // last. For Medium (32 rows, a0 = 0.3) it is (1/255/0.3)^(1/31) ≈ 0.869, and 0.3 × 0.869^31
      // ≈ 1/255. Only 16, 32 or 96 rows reach this point, so count - 1 is never zero here.
      float an = (float)Math.Pow(1.0f / 255.0f / a0, 1.0 / (count - 1));

      // The texture is one pixel wide. Callers stretch it along an edge, so only the falloff
      // across the edge is stored.
      var bmp = new Bitmap(1, count, PixelFormat.Format32bppRgba);
      using (BitmapData data = bmp.Lock())
      {
        float ai = a0;
        for (int i = 0; i < count; i++)
        {
          data.SetPixel(0, i, new Color(0.0f, 0.0f, 0.0f, ai));
          ai *= an;
        }
      }

      return bmp;
    }

    /// <summary>
    /// Gets a corner radial shadow centred on [0.0f, 0.0f] coordinates with the specified size.
    /// </summary>
    static Bitmap RadialShadowTexture(ShadowSize size)
    {
      switch (size)
      {
        case ShadowSize.Narrow:
          if (_shadowCornerNarrow is null)
          {
            lock (_shadowLock)
            {
              if (_shadowCornerNarrow is null)
                _shadowCornerNarrow = CreateRadialShadowTexture(size);
            }
          }
          return _shadowCornerNarrow;

        case ShadowSize.Medium:
          if (_shadowCornerMedium is null)
          {
            lock (_shadowLock)
            {
              if (_shadowCornerMedium is null)
                _shadowCornerMedium = CreateRadialShadowTexture(size);
            }
          }
          return _shadowCornerMedium;

        case ShadowSize.Long:
          if (_shadowCornerLong is null)
          {
            lock (_shadowLock)
            {
              if (_shadowCornerLong is null)
                _shadowCornerLong = CreateRadialShadowTexture(size);
            }
          }
          return _shadowCornerLong;

        default:
          throw new ArgumentException("Unknown shadow size: " + size);
      }
    }

    /// <summary>
    /// Builds a count × count corner texture whose pixel (0,0) is the darkest. DrawCornerShadow
    /// mirrors it into each of the four corners.
    /// </summary>
    static Bitmap CreateRadialShadowTexture(ShadowSize size)
    {
      int count = ShadowPixelSize(size);
      float a0 = ShadowPixelAlpha(size);
      float an = (float)Math.Pow(1.0f / 255.0f / a0, 1.0 / (count - 1));

      Bitmap bmp = new Bitmap(count, count, PixelFormat.Format32bppRgba);
      using (BitmapData data = bmp.Lock())
      {
        for (int iy = 0; iy < count; iy++)
        {
          for (int ix = 0; ix < count; ix++)
          {
            float len = (float)Math.Sqrt(ix * ix + iy * iy);
            // Alpha uses the same falloff as the edge texture but by distance from the corner
            // pixel (0,0). Pixels at or past count are fully transparent, so the corner ends in a
            // quarter disc that meets the edge strips.
            float ai = (len >= count) ? 0.0f : a0 * (float)Math.Pow(an, len);
            data.SetPixel(ix, iy, new Color(0.0f, 0.0f, 0.0f, ai));
          }
        }
      }

      return bmp;
    }

    /// <summary>
    /// Keeps a single cached faded texture. A call with a different size or opacity rebuilds it and
    /// disposes the previous one, so a returned bitmap must not be kept past the next call with
    /// other arguments.
    /// </summary>
    static Bitmap FadedShadowTexture(ShadowSize size, float opacity)
    {
      // Full or greater opacity reuses the permanent unfaded texture instead of the single faded
      // slot.
      if (opacity >= 1f)
        return ShadowTexture(size);

      lock (_shadowLock)
      {
        // Opacity is compared exactly. Values that differ only by rounding still force a rebuild.
        if (_shadowFaded is null || _shadowFadedSize != size || !_shadowFadedOpacity.Equals(opacity))
        {
          _shadowFaded?.Dispose();
          _shadowFaded = FadeTexture(ShadowTexture(size), opacity);
          _shadowFadedSize = size;
          _shadowFadedOpacity = opacity;
        }

        return _shadowFaded;
      }
    }

    /// <summary>
    /// Same single-slot rule as FadedShadowTexture, with its own slot for corner textures. Edge and
    /// corner fades therefore do not evict each other.
    /// </summary>
    static Bitmap RadialFadedShadowTexture(ShadowSize size, float opacity)
    {
      if (opacity >= 1f)
        return RadialShadowTexture(size);

      lock (_shadowLock)
      {
        if (_shadowCornerFaded is null || _shadowCornerFadedSize != size || !_shadowCornerFadedOpacity.Equals(opacity))
        {
          _shadowCornerFaded?.Dispose();
          _shadowCornerFaded = FadeTexture(RadialShadowTexture(size), opacity);
          _shadowCornerFadedSize = size;
          _shadowCornerFadedOpacity = opacity;
        }

        return _shadowCornerFaded;
      }
    }

    /// <summary>
    /// Copies the source with every alpha multiplied by opacity; colour channels are unchanged.
    /// Both bitmaps stay locked for the whole copy.
    /// </summary>
    static Bitmap FadeTexture(Bitmap source, float opacity)
    {
      int w = source.Width;
      int h = source.Height;

      Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppRgba);
      using (BitmapData sourceData = source.Lock())
      using (BitmapData targetData = bmp.Lock())
      {

        for (int iy = 0; iy < h; iy++)
        {
          for (int ix = 0; ix < w; ix++)
          {
            Color pixel = sourceData.GetPixel(ix, iy);
            targetData.SetPixel(ix, iy, new Color(pixel.R, pixel.G, pixel.B, pixel.A * opacity));
          }
        }
      }

      return bmp;
    }


    #endregion image cache

    #region noise

    static Bitmap _noiseMonochrome;
    static Bitmap _noiseNonLinear;
    static Bitmap _noiseColoured;
    static readonly object _noiseLocked = new object();

    static Bitmap NoiseTexture(NoiseFlavour flavour)
    {
      switch (flavour)
      {
        case NoiseFlavour.Coloured:
          if (_noiseColoured is null)
          {
            lock (_noiseLocked)
            {
              if (_noiseColoured is null)
                _noiseColoured = CreateNoiseTexture(flavour);
            }
          }
          return _noiseColoured;

        case NoiseFlavour.Monochrome:
          if (_noiseMonochrome is null)
          {
            lock (_noiseLocked)
            {
              if (_noiseMonochrome is null)
                _noiseMonochrome = CreateNoiseTexture(flavour);
            }
          }
          return _noiseMonochrome;

        case NoiseFlavour.MonochromeNonLinear:
          if (_noiseNonLinear is null)
          {
            lock (_noiseLocked)
            {
              if (_noiseNonLinear is null)
                _noiseNonLinear = CreateNoiseTexture(flavour);
            }
          }
          return _noiseNonLinear;

        default:
          throw new ArgumentException("Unrecoginised noise flavour: " + flavour);
      }
    }

    static Bitmap CreateNoiseTexture(NoiseFlavour flavour)
    {
      const int Size = 200;

      // A fixed seed makes every texture identical on every run, so the noise does not flicker
      // between repaints or sessions.
      Random rnd = new Random(1);
      var pattern = new Bitmap(Size, Size, PixelFormat.Format32bppRgb);

      using (BitmapData data = pattern.Lock())
      {
        switch (flavour)
        {
          case NoiseFlavour.Coloured:
            for (int ix = 0; ix < Size; ix++)
            {
              for (int iy = 0; iy < Size; iy++)
              {
                Color pixel = new Color((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble(), 1.0f);
                data.SetPixel(ix, iy, pixel);
              }
            }
            break;

          case NoiseFlavour.Monochrome:
            for (int ix = 0; ix < Size; ix++)
            {
              for (int iy = 0; iy < Size; iy++)
              {
                float u = (float)rnd.NextDouble();
                Color pixel = new Color(u, u, u, 1f);
                data.SetPixel(ix, iy, pixel);
              }
            }
            break;

          case NoiseFlavour.MonochromeNonLinear:
            // expand³ = 4, so u = 0 or 1 maps to (±expand/2)³ + 0.5 = 0 or 1. Output stays in [0,
            // 1] but bunches around mid grey, making the noise softer.
            double expand = Math.Pow(4.0, 1.0 / 3.0);
            for (int ix = 0; ix < Size; ix++)
            {
              for (int iy = 0; iy < Size; iy++)
              {
                double u = rnd.NextDouble();
                u = Math.Pow(expand * (u - 0.5), 3.0) + 0.5;
                float v = (float)u;

                Color pixel = new Color(v, v, v, 1f);
                data.SetPixel(ix, iy, pixel);
              }
            }
            break;

          default:
            throw new ArgumentException("Unrecoginised noise flavour: " + flavour);
        }
      }

      return pattern;
    }

    /// <summary>
    /// The brush is given the inverse of the current transform so the noise stays fixed to device
    /// pixels under zoom and pan. If the transform cannot be inverted, identity is used.
    /// </summary>
    static Brush CreateNoiseBrush(Graphics graphics, NoiseFlavour flavour, float strength)
    {
      TextureBrush brush = new TextureBrush(NoiseTexture(flavour), strength);

      IMatrix transform = null;

      try { transform = Matrix.Inverse(graphics.CurrentTransform); }
      catch { }

      if (transform is null)
        transform = Matrix.Create();

      brush.Transform = transform;

      return brush;
    }

    /// <summary>
    /// Fills the rectangular are with a merely discernable noise pattern.
    /// </summary>
    /// <param name="context">The context on which to draw.</param>
    public static void AddNoise(this Context context, NoiseFlavour flavour, float strength)
    {
      // Without a control or bitmap the region is empty and nothing visible is filled.
      RectangleF frame = RectangleF.Empty;
      if (context.Control is not null)
        frame = context.Control.InnerBounds;
      else if (context.Bitmap is not null)
        frame = new RectangleF(0, 0, context.Bitmap.Width, context.Bitmap.Height);

      context.Graphics.AddNoise(flavour, strength, frame);
    }

    /// <summary>
    /// Fills the rectangular are with a merely discernable noise pattern.
    /// </summary>
    public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, RectangleF region)
    {
      using (Brush brush = CreateNoiseBrush(graphics, flavour, strength))
      {
        graphics.FillRectangle(brush, region);
      }
    }

    /// <summary>
    /// Fills the circular area with a merely discernable noise pattern.
    /// </summary>
    public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, CircleF region)
    {
      using (Brush brush = CreateNoiseBrush(graphics, flavour, strength))
      {
        graphics.FillCircle(brush, region);
      }
    }

    /// <summary>
    /// Fills the graphics path area with a merely discernable noise pattern.
    /// </summary>
    public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, GraphicsPath region)
    {
      using (Brush brush = CreateNoiseBrush(graphics, flavour, strength))
      {
        graphics.FillPath(brush, region);
      }
    }
    #endregion

    #region motif

    static readonly Dictionary<int, Motif> _hatchCache = new Dictionary<int, Motif>();

    /// <summary>
    /// Draws a disabled hatch pattern in the control's entire bounds.
    /// </summary>
    public static void DrawDisabledMotif(this Graphics graphics, Control control)
    {
      graphics.DrawDisabledMotif(new RectangleF(0, 0, control.Width, control.Height));
    }

    /// <summary>
    /// Draws a disabled hatch pattern within the specified bounds.
    /// </summary>
    public static void DrawDisabledMotif(this Graphics graphics, RectangleF bounds)
    {
      Color c1 = SystemColors.Control.Lighten(0.2f);
      Color c2 = SystemColors.Control.Darken(0.2f);

      Motif hatch = new Motif(MotifFlavour.Lines, 0.5f, c1, c2);
      graphics.FillMotif(bounds, hatch);
      graphics.DrawRectangle(c2, bounds.AdjustSides(0, 0, -1, -1));
    }

    /// <summary>
    /// Fills the specified rectangular region with a hatch pattern.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="region">The rectangular region.</param>
    public static void FillMotif(this Graphics graphics, RectangleF region, Motif motif)
    {
      using (Brush brush = CreateMotifBrush(graphics, motif))
        graphics.FillRectangle(brush, region);
    }

    /// <summary>
    /// Fills the specified path region with a hatch pattern.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="region">The path region.</param>
    public static void FillMotif(this Graphics graphics, GraphicsPath region, Motif motif)
    {
      using (Brush brush = CreateMotifBrush(graphics, motif))
        graphics.FillPath(brush, region);
    }

    /// <summary>
    /// Fills the specified rectangular region with a hatch pattern.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="region">The rectangular region.</param>
    /// <param name="flavour">The hatch flavour.</param>
    /// <param name="strength">The hatch density.</param>
    /// <param name="colour">The hatch line colour.</param>
    public static void FillMotif(this Graphics graphics, RectangleF region, MotifFlavour flavour, MotifStrength strength, Color colour)
    {
      FillMotif(graphics, region, CacheOrRetrieveHatch(flavour, strength, colour));
    }

    /// <summary>
    /// Fills the specified path region with a hatch pattern.
    /// </summary>
    /// <param name="graphics">The source graphics to draw on.</param>
    /// <param name="region">The path region.</param>
    /// <param name="flavour">The hatch flavour.</param>
    /// <param name="strength">The hatch density.</param>
    /// <param name="colour">The hatch line colour.</param>
    public static void FillMotif(this Graphics graphics, GraphicsPath region, MotifFlavour flavour, MotifStrength strength, Color colour)
    {
      FillMotif(graphics, region, CacheOrRetrieveHatch(flavour, strength, colour));
    }

    static Brush CreateMotifBrush(Graphics graphics, Motif hatch)
    {
      TextureBrush brush = new TextureBrush(hatch.Texture, 1.0f);

      IMatrix transform = null;

      try { transform = Matrix.Inverse(graphics.CurrentTransform); }
      catch { }

      if (transform is null)
        transform = Matrix.Create();

      // Same inverse mapping as the noise brush, plus a quarter scale, so hatch texels appear at a
      // quarter of their bitmap size on screen.
      transform = Matrix.Multiply(transform, Matrix.FromScale(0.25f, 0.25f));
      brush.Transform = transform;

      return brush;
    }

    static Motif CacheOrRetrieveHatch(MotifFlavour flavour, MotifStrength strength, Color colour)
    {
      // The key is only a hash of flavour, strength and colour channels. Two combinations with the
      // same hash share one cached motif.
      int hash = (Maths.NthPrime(10) * flavour.GetHashCode()) ^ (Maths.NthPrime(17) * strength.GetHashCode()) ^ (Maths.NthPrime(23) * colour.R.GetHashCode()) ^ (Maths.NthPrime(39) * colour.G.GetHashCode()) ^ (Maths.NthPrime(43) * colour.B.GetHashCode()) ^ (Maths.NthPrime(57) * colour.A.GetHashCode());

      if (_hatchCache.TryGetValue(hash, out Motif hatch))
        return hatch;

      // The cache is emptied entirely once it passes 100 entries, which caps memory without
      // tracking use.
      if (_hatchCache.Count > 100)
        _hatchCache.Clear();

      hatch = new Motif(flavour, strength, colour);
      _hatchCache.Add(hash, hatch);

      return hatch;
    }
    #endregion

    #region images

    /// <summary>
    /// Maps the image minus its padding onto the frame, so the padding falls outside the fill. For
    /// a 20 px image with padding 2 and a 32-wide frame, scale is 32/16 = 2 and the texture origin
    /// sits 4 units left of the frame.
    /// </summary>
    public static Brush PaddedTextureBrush(Image image, float alpha, RectangleF frame, int padding)
    {
      // Non-positive alpha yields a transparent brush, which callers can still fill and dispose as
      // usual.
      if (alpha <= 0.0f)
        return new SolidBrush(Colors.Transparent);

      int pixelX = image.Width - 2 * padding;
      int pixelY = image.Height - 2 * padding;

      // When the padding leaves no pixels, a conspicuous solid colour is returned instead of the
      // image.
      if (pixelX <= 0 || pixelY <= 0)
        return new SolidBrush(Colors.DeepPink);

      float scaleX = frame.Width / pixelX;
      float scaleY = frame.Height / pixelY;

      IMatrix origin = Matrix.FromTranslation(frame.X - padding * scaleX, frame.Y - padding * scaleY);
      IMatrix scale = Matrix.Multiply(Matrix.FromScale(scaleX, scaleY), origin);

      return new TextureBrush(image, alpha.Clip(0.0f, 1.0f)) { Transform = scale };
    }

    /// <summary>
    /// Draws an image inside the specified boundary box.
    /// </summary>
    public static void DrawImageWithPadding(this Graphics graphics, Image image, float opacity, RectangleF rectangle, int padding)
    {
      Brush brush = PaddedTextureBrush(image, opacity, rectangle, padding);
      graphics.FillRectangle(brush, rectangle);
      brush.Dispose();
    }

    /// <summary>
    /// Draws an image inside the specified circle.
    /// </summary>
    public static void DrawImageWithPadding(this Graphics graphics, Image image, float opacity, CircleF circle, int padding)
    {
      Brush brush = PaddedTextureBrush(image, opacity, circle.Bounds, padding);
      graphics.FillCircle(brush, circle);
      brush.Dispose();
    }
    #endregion image methods

    #region text

    /// <summary>
    /// Draws text centered at the given location.
    /// </summary>
    public static void DrawCenteredText(this Graphics graphics, PointF centre, Font font, Color colour, string text)
    {
      // Fully transparent colour or blank text draws nothing and skips the measurement.
      if (colour.A <= 0f)
        return;

      if (string.IsNullOrWhiteSpace(text))
        return;

      SizeF size = graphics.MeasureString(font, text);
      PointF start = centre - 0.5f * size;

      graphics.DrawText(font, colour, start, text);
    }

    /// <summary>
    /// Draws text centered at the given location.
    /// </summary>
    public static void DrawCenteredText(this Graphics graphics, PointF centre, Font font, Brush fill, string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        return;

      SizeF size = graphics.MeasureString(font, text);
      PointF start = centre - 0.5f * size;

      graphics.DrawText(font, fill, start, text);
    }

    /// <summary>
    /// Draws text centered at the given location with a sunken effect.
    /// </summary>
    public static void DrawSunkenText(this Graphics graphics, PointF centre, Font font, Color colour, string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        return;

      SizeF size = graphics.MeasureString(font, text);
      PointF start = centre - 0.5f * size;

      // The offset dark and light copies under the text give it a sunken look.
      graphics.DrawText(font, new Color(0f, 0f, 0f, 0.2f), start - new SizeF(1, 1), text);
      graphics.DrawText(font, new Color(1f, 1f, 1f, 0.5f), start + new SizeF(1, 1), text);

      graphics.DrawText(font, colour, start, text);
    }

    /// <summary>
    /// Draws a key-value list within the frame. Keys are right-aligned against the values
    /// and underlined items are followed by a separator bar.
    /// </summary>
    public static void DrawKeyValueList(this Graphics graphics, RectangleF frame, Font fontKey, Font fontValue, Color colourKey, Color colourValue, IEnumerable<StringKeyValueItem> items)
    {
      if (graphics is null)
        throw new ArgumentNullException(nameof(graphics));

      if (fontKey is null)
        throw new ArgumentNullException(nameof(fontKey));

      if (fontValue is null)
        throw new ArgumentNullException(nameof(fontValue));

      if (items is null)
        throw new ArgumentNullException(nameof(items));

      if (frame.Width <= 0)
        return;

      // Drawing is clipped to the frame and the clip is reset at the end.
      graphics.SetClip(frame);

      float maximumKeyWidth = 0.0f;
      // items is enumerated twice: once to find the widest key, once to draw. It must give the
      // same sequence both times.
      foreach (StringKeyValueItem item in items)
      {
        SizeF keySize = graphics.MeasureString(fontKey, item.Key);
        maximumKeyWidth = Math.Max(maximumKeyWidth, keySize.Width);
      }
      maximumKeyWidth += 10.0f;

      float top = frame.Y;
      foreach (StringKeyValueItem item in items)
      {
        SizeF keySize = graphics.MeasureString(fontKey, item.Key);
        SizeF valueSize = graphics.MeasureString(fontValue, item.Value);

        float bottom = top + Math.Max(keySize.Height, valueSize.Height);
        // Keys are right-aligned 5 units left of the value column. Key and value share a bottom
        // line, so rows of mixed font sizes line up on their lower edge.
        PointF keyOrigin = new PointF(frame.X + maximumKeyWidth - keySize.Width - 5, bottom - keySize.Height);
        PointF valueOrigin = new PointF(frame.X + maximumKeyWidth, bottom - valueSize.Height);

        graphics.DrawText(fontKey, colourKey, keyOrigin, item.Key);
        graphics.DrawText(fontValue, colourValue, valueOrigin, item.Value);
        top = bottom + 2.0f;

        // An underlined item gets a 2-unit bar just below it and 5 extra units of spacing.
        if (item.Underline)
        {
          using(Pen pen = new Pen(colourKey, 2.0f))
            graphics.DrawLine(pen, frame.X + 5.0f, top + 1.0f, frame.Right - 5.0f, top + 1.0f);

          top += 5.0f;
        }
      }

      graphics.ResetClip();
    }

    /// <summary>
    /// Draws a text anchored at the given spot.
    /// </summary>
    public static RectangleF DrawAnchoredText(this Graphics graphics, Font font, Color colour, string text, TextAnchor anchor, PointF point)
    {
      if (colour.A <= 0f)
        return RectangleF.Empty;

      if (string.IsNullOrWhiteSpace(text))
        return RectangleF.Empty;

      SizeF size = graphics.MeasureString(font, text);

      // Every case shifts the point to the text's upper-left and then falls into UpperLeft to
      // draw. The returned rectangle is the area actually covered. It is empty when nothing is
      // drawn.
      switch (anchor)
      {
        case TextAnchor.LowerLeft:
          point.Y -= 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreLeft:
          point.Y -= 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.LowerMiddle:
          point.X -= 0.5f * size.Width;
          point.Y -= 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreMiddle:
          point.X -= 0.5f * size.Width;
          point.Y -= 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperMiddle:
          point.X -= 0.5f * size.Width;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.LowerRight:
          point.X -= 1.0f * size.Width;
          point.Y -= 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreRight:
          point.X -= 1.0f * size.Width;
          point.Y -= 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperRight:
          point.X -= 1.0f * size.Width;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperLeft:
          graphics.DrawText(font, colour, point, text);
          return new RectangleF(point, size);

        default:
          throw new ArgumentOutOfRangeException(nameof(anchor), anchor, null);
      }
    }

    /// <summary>
    /// Draws text anchored at the given location and rotated by the given angle.
    /// </summary>
    public static void DrawAngledText(this Graphics graphics, Font font, Color colour, string text, TextAnchor anchor, PointF point, float angle)
    {
      if (colour.A <= 0f)
        return;

      if (string.IsNullOrWhiteSpace(text))
        return;

      SizeF size = graphics.MeasureString(font, text);
      // delta is the anchor's offset within the text box. Drawing at -delta after translating and
      // rotating keeps the anchor on point whatever the angle.
      PointF delta = default;

      switch (anchor)
      {
        case TextAnchor.LowerLeft:
          delta.Y = 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreLeft:
          delta.Y = 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.LowerMiddle:
          delta.X = 0.5f * size.Width;
          delta.Y = 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreMiddle:
          delta.X = 0.5f * size.Width;
          delta.Y = 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperMiddle:
          delta.X = 0.5f * size.Width;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.LowerRight:
          delta.X = 1.0f * size.Width;
          delta.Y = 1.0f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.CentreRight:
          delta.X = 1.0f * size.Width;
          delta.Y = 0.5f * size.Height;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperRight:
          delta.X = 1.0f * size.Width;
          goto case TextAnchor.UpperLeft;

        case TextAnchor.UpperLeft:
          // The transform is restored when the using block ends, so the rotation does not leak to
          // later drawing.
          using(graphics.SaveTransformState())
          {
            graphics.TranslateTransform(point);
            graphics.RotateTransform(angle);
            graphics.DrawText(font, colour, -delta.X, -delta.Y, text);
          }
          return;

        default:
          throw new ArgumentOutOfRangeException(nameof(anchor), anchor, null);
      }
    }

    /// <summary>
    /// Draws angled text.
    /// </summary>
    /// <param name="graphics">The graphics to draw on.</param>
    /// <param name="font">The font to use.</param>
    /// <param name="colour">The colour to use.</param>
    /// <param name="text">The text to draw.</param>
    /// <param name="point">An anchor point.</param>
    /// <param name="direction">The angular direction in which to draw the text.</param>
    public static void DrawAngledText(this Graphics graphics, Font font, Color colour, string text, PointF point, SizeF direction)
    {
      if (colour.A <= 0f)
        return;

      if (string.IsNullOrWhiteSpace(text))
        return;

      // A zero direction vector falls back to pointing right.
      float elongation = direction.Width;
      if (elongation.Equals(0.0f))
      {
        elongation = direction.Height;
        if (elongation.Equals(0.0f))
          direction = new SizeF(1.0f, 0.0f);
      }

      elongation = direction.Width;
      // Purely vertical directions are drawn rotated -90°, anchored at the end nearest point: the
      // right end when pointing down, the left end when pointing up.
      if (elongation.Equals(0.0f))
      {
        if (direction.Height > 0.0f)
          graphics.DrawAngledText(font, colour, text, TextAnchor.CentreRight, point, -90.0f);
        else
          graphics.DrawAngledText(font, colour, text, TextAnchor.CentreLeft, point, -90.0f);
        return;
      }

      float angle = (float)(180.0 / Math.PI * Math.Atan2(direction.Height, direction.Width));

      // Leftward directions are turned a further 180° and anchored at their right end. The text
      // then reads left to right while still extending away from point.
      if (direction.Width > 0.0f)
        graphics.DrawAngledText(font, colour, text, TextAnchor.CentreLeft, point, +angle);
      else
        graphics.DrawAngledText(font, colour, text, TextAnchor.CentreRight, point, angle + 180.0f);
    }

    /// <summary>
    /// Draws text within a frame.
    /// </summary>
    public static void DrawTextInFrame(this Graphics graphics, Font font, Color colour, string text, RectangleF frame, TextAlignment horizontal)
    {
      using (SolidBrush brush = new SolidBrush(colour))
        DrawTextInFrame(graphics, font, brush, text, frame, horizontal);
    }

    /// <summary>
    /// Draws text within a frame.
    /// </summary>
    public static void DrawTextInFrame(this Graphics graphics, Font font, Brush colour, string text, RectangleF frame, TextAlignment horizontal)
    {
      if (string.IsNullOrWhiteSpace(text))
        return;

      // Frames one unit or smaller in either direction are skipped.
      if (frame.Width <= 1.0f)
        return;
      if (frame.Height <= 1.0f)
        return;

      FormattedTextAlignment alignment = FormattedTextAlignment.Center;
      switch (horizontal)
      {
        case TextAlignment.Left:
          alignment = FormattedTextAlignment.Left;
          break;

        case TextAlignment.Center:
          alignment = FormattedTextAlignment.Center;
          break;

        case TextAlignment.Right:
          alignment = FormattedTextAlignment.Right;
          break;
      }

      // Single line only; text that does not fit is cut with an ellipsis. Vertical centring below
      // uses the measured height.
      var format = new FormattedText
      {
        Text = text,
        Font = font,
        Alignment = alignment,
        ForegroundBrush = colour,
        MaximumSize = frame.Size,
        Wrap = FormattedTextWrapMode.None,
        Trimming = FormattedTextTrimming.CharacterEllipsis,
      };

      try
      {
        SizeF size = format.Measure();
        float y = frame.MiddleY - (size.Height / 2);
        graphics.DrawText(format, new PointF(frame.Left, y));
      }
      finally
      {
        format?.Dispose();
      }
    }

    /// <summary>
    /// Measures each character in the text string. Returns an array of character sizes.
    /// </summary>
    /// <param name="font">The font to use during text measurement.</param>
    /// <param name="text">The text to measure.</param>
    public static SizeF[] MeasureCharacterRanges(this Font font, string text)
    {
      // Each UTF-16 char is measured alone. Kerning between characters is ignored, and a surrogate
      // pair gives two separate entries.
      SizeF[] dims = new SizeF[text.Length];
      for (int i = 0; i < text.Length; i++)
        dims[i] = font.MeasureString(text[i].ToString());
      return dims;
    }

    /// <summary>
    /// Measures each character in the text string. Returns an array of character sizes.
    /// </summary>
    /// <param name="font">The font to use during text measurement.</param>
    /// <param name="text">The text to measure.</param>
    /// <param name="anchor">The baseline location of the first character.</param>
    public static RectangleF[] MeasureCharacterRanges(this Font font, string text, PointF anchor)
    {
      SizeF[] dims = font.MeasureCharacterRanges(text);

      RectangleF[] bounds = new RectangleF[dims.Length];
      for (int i = 0; i < dims.Length; i++)
      {
        bounds[i] = new RectangleF(anchor, dims[i]);
        anchor.X += dims[i].Width;
      }

      return bounds;
    }

    /// <summary>
    /// Measures each character in the text string. Returns an array of character sizes.
    /// </summary>
    /// <param name="font">The font to use during text measurement.</param>
    /// <param name="text">The text to measure.</param>
    /// <param name="frame">The target frame in which the text must fit.</param>
    /// <param name="horizontal">The text horizontal alignment.</param>
    public static RectangleF[] MeasureCharacterRanges(this Font font, string text, RectangleF frame, TextAlignment horizontal)
    {
      SizeF[] dims = font.MeasureCharacterRanges(text);
      float width = 0;
      float height = 0;

      foreach (SizeF dim in dims)
      {
        width += dim.Width;
        height = Math.Max(height, dim.Height);
      }

      float left = 0;
      float top = frame.MiddleY - (height / 2);

      switch (horizontal)
      {
        case TextAlignment.Left:
          left = frame.Left;
          break;

        case TextAlignment.Center:
          left = frame.MiddleX - (width / 2);
          break;

        case TextAlignment.Right:
          left = frame.Right - width;
          break;
      }

      PointF anchor = new PointF(left, top);
      RectangleF[] bounds = new RectangleF[dims.Length];
      for (int i = 0; i < dims.Length; i++)
      {
        bounds[i] = new RectangleF(anchor, dims[i]);
        anchor.X += dims[i].Width;
      }

      return bounds;
    }

    /// <summary>
    /// Measures each grapheme in the text string. Returns an array of grapheme character sizes.
    /// </summary>
    /// <param name="font">The font to use during text measurement.</param>
    /// <param name="text">The text to measure.</param>
    /// <param name="anchor">The baseline location of the first grapheme.</param>
    public static RectangleF[] MeasureGraphemeRanges(this Font font, string text, PointF anchor)
    {
      if (string.IsNullOrEmpty(text))
        return Array.Empty<RectangleF>();

      // Unlike the char version, text is split with ToStringArray, so each entry covers one
      // element of that split.
      string[] graphemes = text.ToStringArray();

      RectangleF[] bounds = new RectangleF[graphemes.Length];
      for (int i = 0; i < graphemes.Length; i++)
      {
        SizeF size = font.MeasureString(graphemes[i]);
        bounds[i] = new RectangleF(anchor, size);
        anchor.X += size.Width;
      }

      return bounds;
    }

    /// <summary>
    /// Measures each grapheme in the text string. Returns an array of grapheme character sizes.
    /// </summary>
    /// <param name="font">The font to use during text measurement.</param>
    /// <param name="text">The text to measure.</param>
    /// <param name="frame">The target frame in which the text must fit.</param>
    /// <param name="horizontal">The text horizontal alignment.</param>
    public static RectangleF[] MeasureGraphemeRanges(this Font font, string text, RectangleF frame, TextAlignment horizontal)
    {
      if (string.IsNullOrEmpty(text))
        return Array.Empty<RectangleF>();

      string[] graphemes = text.ToStringArray();
      SizeF[] dims = new SizeF[graphemes.Length];
      float width = 0;
      float height = 0;

      for (int i = 0; i < graphemes.Length; i++)
      {
        dims[i] = font.MeasureString(graphemes[i]);
        width += dims[i].Width;
        height = Math.Max(height, dims[i].Height);
      }

      float left = 0;
      float top = frame.MiddleY - (height / 2);

      switch (horizontal)
      {
        case TextAlignment.Left:
          left = frame.Left;
          break;

        case TextAlignment.Center:
          left = frame.MiddleX - (width / 2);
          break;

        case TextAlignment.Right:
          left = frame.Right - width;
          break;
      }

      PointF anchor = new PointF(left, top);
      RectangleF[] bounds = new RectangleF[graphemes.Length];
      for (int i = 0; i < graphemes.Length; i++)
      {
        bounds[i] = new RectangleF(anchor, dims[i]);
        anchor.X += dims[i].Width;
      }

      return bounds;
    }
    #endregion text

    #region matrix drawing

    /// <summary>
    /// Draws an matrix of text.
    /// </summary>
    public static void DrawMatrix(this Graphics graphics, Font font, Color colour, RectangleF frame, int[][] matrix)
    {
      string[][] strings = new string[matrix.Length][];

      for (int i = 0; i < matrix.Length; i++)
        strings[i] = ArrayEx.Convert(matrix[i], val => val.ToString());

      graphics.DrawMatrix(font, colour, frame, strings);
    }

    /// <summary>
    /// Draws an matrix of text.
    /// </summary>
    public static void DrawMatrix(this Graphics graphics, Font font, Color colour, RectangleF frame, double[][] matrix)
    {
      graphics.DrawMatrix(font, colour, frame, matrix, "0.####");
    }

    /// <summary>
    /// Draws an matrix of text.
    /// </summary>
    public static void DrawMatrix(this Graphics graphics, Font font, Color colour, RectangleF frame, double[][] matrix, string format)
    {
      string[][] strings = new string[matrix.Length][];

      for (int i = 0; i < matrix.Length; i++)
        strings[i] = ArrayEx.Convert(matrix[i], val => val.ToString(format));

      graphics.DrawMatrix(font, colour, frame, strings);
    }

    /// <summary>
    /// Draws an matrix of text.
    /// </summary>
    public static void DrawMatrix(this Graphics graphics, Font font, Color colour, RectangleF frame, string[][] matrix)
    {
      // Column count comes from the first row. The matrix must have at least one row, and each row
      // at least that many entries.
      int rows = matrix.Length;
      int columns = matrix[0].Length;
      float dx = 1.0f / columns;
      float dy = 1.0f / rows;

      for (int index0 = 0; index0 < rows; index0++)
      {
        string[] row = matrix[index0];
        for (int index1 = 0; index1 < columns; index1++)
        {
          if (!string.IsNullOrWhiteSpace(row[index1]))
          {
            var cell = frame.RectangleAt(index1 * dx, (index1 + 1) * dx, index0 * dy, (index0 + 1) * dy);
            graphics.DrawCenteredText(cell.Center, font, colour, row[index1]);
          }
        }
      }

      using (Pen pen = new Pen(colour, 3.0f))
      {
        // The bracket serifs extend 20% of one column's width inward from each side.
        float delta = frame.Width * dx * 0.2f;
        graphics.DrawLines(pen, frame.TopLeft.Move(+delta, 0.0f), frame.TopLeft, frame.BottomLeft, frame.BottomLeft.Move(+delta, 0.0f));
        graphics.DrawLines(pen, frame.TopRight.Move(-delta, 0.0f), frame.TopRight, frame.BottomRight, frame.BottomRight.Move(-delta, 0.0f));
      }
    }
    #endregion matrix drawing

    #region consistency

    /// <summary>
    /// Draws a label box underneath a pair of socket markers. The label box is clipped by the
    /// marker tick lines.
    /// </summary>
    public static void DrawBracketLabel(this Graphics graphics, Font font, Color colour, PointF left, PointF right, string text)
    {
      // Pixel-snapped span between the two markers. The label sits 3/4 of a font baseline below
      // the lower marker.
      int x0 = (int)Math.Min(left.X, right.X);
      int x1 = (int)Math.Max(left.X, right.X);
      int centre = (x0 + x1) / 2;

      int y0 = (int)Math.Max(left.Y, right.Y);
      int y1 = y0 + (int)(font.Baseline * 0.75f);

      SizeF text_size = font.MeasureString(text);
      int u0 = centre - (int)(0.5f * text_size.Width) - 2;
      int u1 = centre + (int)(0.5f * text_size.Width) + 2;

      graphics.DrawCenteredText(new PointF(centre, y1), font, colour, text);

      // Tick lines are drawn only when the label, with 2 units of spare on each side, fits between
      // the markers. They use 60% of the colour's alpha.
      if (u0 > x0 && u1 < x1)
      {
        colour = colour.WithA(colour.A * 0.6f);

        graphics.DrawLines(colour, new PointF(x0, y0), new PointF(x0, y1), new PointF(u0, y1));
        graphics.DrawLines(colour, new PointF(u1, y1), new PointF(x1, y1), new PointF(x1, y0));
      }
    }
    #endregion consistency
  }
}
