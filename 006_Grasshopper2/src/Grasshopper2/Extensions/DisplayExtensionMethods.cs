/*
 * Draws point markers on an Eto Graphics canvas and arrows and plane grids into a Rhino
 * DisplayPipeline. DrawPoints reads each style value from the first DisplayPointAttributes entry
 * that defines it, falling back to built-in defaults. It scales the sizes and stroke width, then
 * sends every point to one private shape routine picked by the point style. The shape routines
 * build outlines around the point, filling when the size is positive and stroking when the width
 * is positive. DrawVectorArrow sizes its head in screen pixels through an ArrowContext and writes
 * the head into one static point buffer shared by all calls.
 */
using Eto.Drawing;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using GdiColor = System.Drawing.Color;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.Extensions
{
  public static class DisplayExtensionMethods
  {
    /// <summary>
    /// Wraps the single point in a one-element array so it takes exactly the same path as
    /// DrawPoints.
    /// </summary>
    public static void DrawPoint(this Graphics graphics, PointF point, float scale, params DisplayPointAttributes[] sequence)
    {
      DrawPoints(graphics, new PointF[] { point }, scale, sequence);
    }
    /// <summary>
    /// Attributes earlier in the sequence win: each property is taken from the first entry where it
    /// has a value. With an empty sequence the size and width are both 0, so nothing visible is
    /// drawn.
    /// </summary>
    public static void DrawPoints(this Graphics graphics, IEnumerable<PointF> points, float scale, params DisplayPointAttributes[] sequence)
    {
      // A zero or negative scale skips drawing entirely rather than producing shrunken or inverted
      // shapes.
      if (scale <= 0) return;

      // Each harvest pass walks the sequence separately, so different entries can supply different
      // properties.
      PointStyle style = HarvestStyle(sequence);
      float angle = HarvestAngle(sequence);
      Color fill = HarvestFill(sequence);
      Color edge = HarvestEdge(sequence);
      float width = HarvestWidth(sequence);
      float size = HarvestSize(sequence);
      float sizeAlt = HarvestSizeAlternate(sequence);

      // Scale multiplies sizes and stroke width but not the angle; e.g. size 6 and width 1 at
      // scale 2 become 12 and 2.
      if (scale != 1)
      {
        size *= scale;
        sizeAlt *= scale;
        width *= scale;
      }

      switch (style)
      {
        case PointStyle.RoundSimple:
          foreach (var point in points) DrawPointCircle(graphics, point, size, width, fill, edge);
          break;
        case PointStyle.Simple:
          foreach (var point in points) DrawPointSquare(graphics, point, size, width, fill, edge, angle);
          break;
        case PointStyle.X:
          foreach (var point in points) DrawPointCross(graphics, point, size, width, fill, edge, angle);
          break;
        case PointStyle.Triangle:
          foreach (var point in points) DrawPointTriangle(graphics, point, size, width, fill, edge, angle);
          break;
        case PointStyle.ArrowTip:
          foreach (var point in points) DrawPointArrowTip(graphics, point, size, width, fill, edge, angle, sizeAlt);
          break;
        case PointStyle.ArrowTail:
          foreach (var point in points) DrawPointArrowTail(graphics, point, size, width, fill, edge, angle, sizeAlt);
          break;
        // These styles have no shape routine here; each point gets a fixed red cross with size 10
        // and zero width, ignoring the harvested colours, size and angle.
        case PointStyle.ControlPoint:
        case PointStyle.ActivePoint:
        case PointStyle.RoundControlPoint:
        case PointStyle.RoundActivePoint:
        case PointStyle.Heart:
        case PointStyle.Chevron:
        case PointStyle.Clover:
        case PointStyle.Tag:
        case PointStyle.Asterisk:
        case PointStyle.Pin:
          foreach (var point in points) DrawPointCross(graphics, point, 10, 0, OpenColor.Red8, default, 0);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Defaults when no entry sets a value: RoundSimple style, angle 0, size 0, secondary size 0,
    /// width 0, white fill and black edge.
    /// </summary>
    private static PointStyle HarvestStyle(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].PointStyle.HasValue)
          return sequence[i].PointStyle.Value;
      return PointStyle.RoundSimple;
    }
    private static float HarvestAngle(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].RotationRadians.HasValue)
          return sequence[i].RotationRadians.Value;
      return 0;
    }
    private static float HarvestSize(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].Diameter.HasValue)
          return sequence[i].Diameter.Value;
      return 0;
    }
    private static float HarvestSizeAlternate(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].SecondarySize.HasValue)
          return sequence[i].SecondarySize.Value;
      return 0;
    }
    private static float HarvestWidth(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].StrokeWidth.HasValue)
          return sequence[i].StrokeWidth.Value;
      return 0;
    }
    private static Color HarvestFill(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].FillColor.HasValue)
          return sequence[i].FillColor.Value.ToEto();
      return Colors.White;
    }
    private static Color HarvestEdge(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; ++i)
        if (sequence[i].StrokeColor.HasValue)
          return sequence[i].StrokeColor.Value.ToEto();
      return Colors.Black;
    }

    /// <summary>
    /// Any Dashes value not listed in the switch returns null instead of a pattern.
    /// </summary>
    public static float[] ToDashPattern(this Dashes dashes, float pixelScaling)
    {
      Dash8 dash;
      switch (dashes)
      {
        case Dashes.Long: dash = Dash8.Long; break;
        case Dashes.Short: dash = Dash8.Short; break;
        case Dashes.Medium: dash = Dash8.Medium; break;
        case Dashes.Varying: dash = Dash8.Varying; break;
        default: return null;
      }
      return dash.ToArray(pixelScaling);
    }

    /// <summary>
    /// The size is a diameter, so the radius is half of it; the fill and the outline are each
    /// skipped when their size or width is not positive.
    /// </summary>
    private static void DrawPointCircle(Graphics graphics, PointF p, float size, float width, Color fill, Color edge)
    {
      var circle = new CircleF(p, ((float)size) / 2);
      if (size > 0) graphics.FillCircle(fill, circle);
      if (width > 0) using (var pen = new Pen(edge, width))
          graphics.DrawCircle(pen, circle);
    }

    private static void DrawPointSquare(Graphics graphics, PointF p, float size, float width, Color fill, Color edge, float angle)
    {
      // Scaling by the square root of two makes the half-diagonal reach the corners of a square
      // whose side equals the size: size 10 at angle 0 puts the corners at (±5, ±5).
      size *= 1.4142135f;
      var path = new GraphicsPath();

      // The angle is offset by pi/4, so the corners sit on the diagonals and a rotation of zero
      // draws an upright square.
      float dx = (float)(Math.Cos(angle + 0.7853981633974483) * size / 2);
      float dy = (float)(Math.Sin(angle + 0.7853981633974483) * size / 2);

      // Each corner is the previous one rotated 90 degrees, since (dx, dy) becomes (-dy, dx); the
      // first corner is repeated to close the outline.
      path.AddLines(new[] {
        p.Move(  dx,  dy),
        p.Move(   -dy, dx),
        p.Move( -dx,  -dy),
        p.Move(dy, -dx),
        p.Move(  dx,  dy),
      });

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width))
        {
          pen.LineJoin = PenLineJoin.Miter;
          graphics.DrawPath(pen, path);
        }
    }

    /// <summary>
    /// Unlike the square, no 45 degree offset is applied, so at angle 0 the four base corners lie
    /// on the axes, about 7.07 from p for size 10.
    /// </summary>
    private static void DrawPointCross(Graphics graphics, PointF p, float size, float width, Color fill, Color edge, float angle)
    {
      size *= 1.4142135f;
      var path = new GraphicsPath();

      float dx = (float)(Math.Cos(angle) * size / 2);
      float dy = (float)(Math.Sin(angle) * size / 2);

      var pts = new PointF[13];

      pts[0] = p.Move(dx, dy);
      pts[ 3] = p.Move(-dy, dx);
      pts[ 6] = p.Move(-dx, -dy);
      pts[ 9] = p.Move(dy, -dx);
      pts[12] = pts[0];

      // The other eight outline points are those corners shifted by the square's side vectors a
      // and b, giving a thirteen-point closed outline, with the first point repeated at the end.
      var a = pts[0].SizeTo(pts[3]);
      var b = pts[9].SizeTo(pts[0]);
      pts[ 1] = pts[0] + b;
      pts[ 2] = pts[3] + b;
      pts[ 4] = pts[3] + a;
      pts[ 5] = pts[6] + a;
      pts[ 7] = pts[6] - b;
      pts[ 8] = pts[9] - b;
      pts[10] = pts[9] - a;
      pts[11] = pts[0] - a;
      path.AddLines(pts);

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width))
        {
          pen.LineJoin = PenLineJoin.Miter;
          graphics.DrawPath(pen, path);
        }
      path.Dispose();
    }

    /// <summary>
    /// Halving the size makes the base run size/2 along the angle, centred on p, with the apex
    /// size/2 off to one side of the base: size 10 at angle 0 gives (2.5, 0), (0, 5) and (-2.5, 0).
    /// </summary>
    private static void DrawPointTriangle(Graphics graphics, PointF p, float size, float width, Color fill, Color edge, float angle)
    {
      size /= 2;
      var path = new GraphicsPath();

      float dx = (float)(Math.Cos(angle) * size);
      float dy = (float)(Math.Sin(angle) * size);

      var pts = new PointF[4];
      // The apex lies perpendicular to the base, like the corners of the other shapes.
      pts[0] = p.Move(dx * .5f, dy * .5f);
      pts[ 1] = p.Move(-dy, dx);
      pts[ 2] = p.Move(-.5f * dx, -.5f * dy);
      pts[ 3] = pts[0];
      path.AddLines(pts);

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width))
        {
          pen.LineJoin = PenLineJoin.Miter;
          graphics.DrawPath(pen, path);
        }
      path.Dispose();
    }

    private static void DrawPointArrowTip(Graphics graphics, PointF p, float size, float width, Color fill, Color edge, float angle, float offset)
    {
      // Matrix.FromRotationAt expects degrees, so the radian angle is converted; the outline is
      // built unrotated and then rotated about p.
      var matrix = Matrix.FromRotationAt((float)(180 / Math.PI * angle), p);

      // Eight points with the last equal to the first; for size 10 and offset 0 the tip sits at p,
      // the head reaches 4 back and 4 to each side, and the shaft is 3 wide and ends 9 behind the
      // tip.
      var hex = new PointF[8];
      float b = size * .4f;
      float d = size * .25f;
      float a = size * .5f;
      // The tip is moved back along the arrow by the offset, so a positive offset leaves a gap
      // before p.
      hex[0] = p.Move(-offset, 0);
      hex[1] = hex[0].Move(-b, -b);
      hex[2] = hex[1].Move(0, d);
      hex[3] = hex[2].Move(-a, 0);

      hex[7] = hex[0];
      hex[6] = hex[7].Move(-b, b);
      hex[5] = hex[6].Move(0, -d);
      hex[4] = hex[5].Move(-a, 0);

      for (int i = 0; i < hex.Length; ++i)
        hex[i] = matrix.TransformPoint(hex[i]);

      if (size > 0) graphics.FillPolygon(fill, hex);
      if (width > 0) using (var pen = new Pen(edge, width))
        {
          pen.LineJoin = PenLineJoin.Miter;
          graphics.DrawPolygon(pen, hex);
        }
    }

    /// <summary>
    /// Passing -offset - size moves the tip ahead of p by offset plus size; with offset 0 and size
    /// 10 the tip is at 10 and the shaft end at 1, so the arrow starts just beyond p and points
    /// away from it.
    /// </summary>
    private static void DrawPointArrowTail(Graphics graphics, PointF p, float size, float width, Color fill, Color edge, float angle, float offset)
    {
      DrawPointArrowTip(graphics, p, size, width, fill, edge, angle, -(offset) - size);
    }


    /// <summary>
    /// Converts the Eto colour to a System.Drawing colour and uses the GDI overload.
    /// </summary>
    public static void DrawVectorArrow(this DisplayPipeline pipeline, Line vector, double headSize, Color colour, float width)
    {
      DrawVectorArrow(pipeline, vector, headSize, colour.ToGdi(), width);
    }
    public static void DrawVectorArrow(this DisplayPipeline pipeline, Line vector, double headSize, GdiColor colour, float width)
    {
      // Builds a fresh ArrowContext for this one arrow; the internal overload takes the context by
      // reference so one context can serve several arrows.
      var context = new ArrowContext(pipeline);
      DrawVectorArrow(pipeline, vector, headSize, colour, width, ref context);
    }
    internal static void DrawVectorArrow(this DisplayPipeline pipeline, Line vector, double headSize, GdiColor colour, float width, ref ArrowContext context)
    {
      // Widths below 0.1 pixel draw nothing.
      if (width < .1) return;

      // Basic arrow parameters
      var vec = vector.Direction;
      double vecLength = vec.Length;

      // A zero-length vector has no direction, so a round dot twice the width across is drawn at
      // its start instead.
      if (vecLength < 1e-32)
      {
        pipeline.DrawPoint(vector.From, PointStyle.RoundSimple, (int)(width * 2), colour);
        return;
      }

      var tip = vector.To;

      // All head dimensions are computed in pixels and turned into world units at the tip; a
      // non-positive scale aborts.
      double unitsPerPixel = context.UnitsPerPixelAt(pipeline, tip);
      if (unitsPerPixel <= 0) return;

      // Points from the tip back toward the start, so positive multiples step backward along the
      // shaft.
      Vector3d unitVector = -vec / vecLength;

      Vector3d unitAbreastTip;
      // Crossing with the view direction spreads the head sideways relative to the view; if the
      // arrow runs parallel to the view, any perpendicular is used, and failing that nothing is
      // drawn.
      unitAbreastTip = Vector3d.CrossProduct(unitVector, context.ViewDirectionAt(tip));
      if (!unitAbreastTip.Unitize())
      {
        unitAbreastTip.PerpendicularTo(unitVector);
        if (!unitAbreastTip.Unitize()) return;
      }

      int widthPixels = (int)Math.Round(width);
      double strokeWidth = width * 1.5 * unitsPerPixel;

      // The head length is bounded between 6 and 16 DPI-scaled pixels, and both bounds are raised
      // to at least 2.5 stroke widths; e.g. width 2, 0.1 units per pixel and DpiScale 1 give
      // limits 0.75 and 1.6 units.
      double minSize = 6 * context.DpiScale * unitsPerPixel;
      double minimumWidth = 2.5 * strokeWidth;
      double maxSize = 16 * context.DpiScale * unitsPerPixel;
      double min = Math.Max(minSize, minimumWidth);
      double max = Math.Max(maxSize, minimumWidth);

      // The requested head size is a fraction of the vector length, so headSize 0.1 on length 10
      // gives 1, which the limits above leave unchanged.
      double size = headSize * vecLength;
      size = size.Clip(min, max);

      double neckDistance = .8718968296952645 * strokeWidth;

      var neck = tip + neckDistance * unitVector;
      var back = neck + neckDistance * unitVector;

      // The shaft stops at the back point under the head and is skipped when the vector is too
      // short to reach past the head's inner notch.
      if (2 * neckDistance < vecLength)
        pipeline.DrawLine(vector.From, back, colour, widthPixels);

      // Each corner of the head is offset by half the stroke width along and across the arrow.
      double rad = 0.5 * strokeWidth;
      double A = 1.000 * size - 0.5734623443633283 * rad;
      double B = 0.700 * size + 0.8192319205190405 * rad;
      double C = 1.000 * size + 0.5734623443633283 * rad;
      double D = 0.700 * size - 0.8192319205190405 * rad;

      var P = neck + A * unitVector + B * unitAbreastTip;
      var Q = neck + C * unitVector + D * unitAbreastTip;
      var R = neck + C * unitVector - D * unitAbreastTip;
      var S = neck + A * unitVector - B * unitAbreastTip;

      // The static buffer is overwritten on every call instead of allocating a new array; the head
      // outline runs tip, P, Q, back, R, S.
      _hexagon[0] = vector.To;
      _hexagon[1] = P;
      _hexagon[2] = Q;
      _hexagon[3] = back;
      _hexagon[4] = R;
      _hexagon[5] = S;

      pipeline.DrawPolygon(_hexagon, colour, true);
    }
    private static readonly Point3d[] _hexagon = new Point3d[6];


    /// <summary>
    /// Uses the active construction plane's grid spacing as the unit and keeps the grid between 20
    /// and 200 pixels across.
    /// </summary>
    public static void DrawPlane(this DisplayPipeline pipeline, Plane plane, Color xColour, int xStroke, Color yColour, int yStroke, Color gColour, int gStroke, int gridCount)
    {
      double unit = pipeline.Viewport.GetConstructionPlane().GridSpacing;
      DrawPlane(pipeline, plane, unit, 20, 200, xColour.ToGdi(), xStroke, yColour.ToGdi(), yStroke, gColour.ToGdi(), gStroke, gridCount);
    }
    public static void DrawPlane(this DisplayPipeline pipeline, Plane plane, double unit, double minSize, double maxSize, Color xColour, int xStroke, Color yColour, int yStroke, Color gColour, int gStroke, int gridCount)
    {
      DrawPlane(pipeline, plane, unit, minSize, maxSize, xColour.ToGdi(), xStroke, yColour.ToGdi(), yStroke, gColour.ToGdi(), gStroke, gridCount);
    }
    public static void DrawPlane(this DisplayPipeline pipeline, Plane plane, double unit, double minSize, double maxSize, GdiColor xColour, int xStroke, GdiColor yColour, int yStroke, GdiColor gColour, int gStroke, int gridCount)
    {
      // The scale gives pixels per world unit at the plane origin, so currentGridSize is the full
      // grid width on screen.
      pipeline.Viewport.GetWorldToScreenScale(plane.Origin, out double sqrtPixelsPerSquareUnit);
      double currentGridSize = 2 * gridCount * unit * sqrtPixelsPerSquareUnit;

      // The unit is stretched or shrunk so the grid fits the pixel range: gridCount 5, unit 1 at 1
      // pixel per unit gives 10 pixels, below a minimum of 20, so the unit doubles to 2.
      if (currentGridSize < minSize)
        unit *= minSize / currentGridSize;

      else if (currentGridSize > maxSize)
        unit *= maxSize / currentGridSize;

      double size = gridCount * unit;

      // Each pass draws four lines, at plus and minus i units in both directions, spanning the
      // full grid; the last pass forms the border.
      if (gridCount > 1 && gStroke > 0)
      {
        for (int i = 1; i <= gridCount; ++i)
        {
          var from = plane.PointAt(i * unit, -size);
          var to = plane.PointAt(i * unit, size);
          pipeline.DrawLineNoClip(from, to, gColour, gStroke);

          from = plane.PointAt(-i * unit, -size);
          to = plane.PointAt(-i * unit, size);
          pipeline.DrawLineNoClip(from, to, gColour, gStroke);

          from = plane.PointAt(-size, i * unit);
          to = plane.PointAt(size, i * unit);
          pipeline.DrawLineNoClip(from, to, gColour, gStroke);

          from = plane.PointAt(-size, -i * unit);
          to = plane.PointAt(size, -i * unit);
          pipeline.DrawLineNoClip(from, to, gColour, gStroke);
        }
      }

      var fromX = plane.PointAt(-size, 0);
      var toX = plane.PointAt(size, 0);
      // With a positive axis stroke, only the positive half of the axis takes the axis colour and
      // the negative half uses the grid colour; otherwise the whole axis is a grid line.
      if (xStroke > 0)
      {
        pipeline.DrawLineNoClip(fromX, plane.Origin, gColour, gStroke);
        pipeline.DrawLineNoClip(plane.Origin, toX, xColour, xStroke);
      }
      else pipeline.DrawLineNoClip(fromX, toX, gColour, gStroke);

      var fromY = plane.PointAt(0, -size);
      var toY = plane.PointAt(0, size);
      if (yStroke > 0)
      {
        pipeline.DrawLineNoClip(fromY, plane.Origin, gColour, gStroke);
        pipeline.DrawLineNoClip(plane.Origin, toY, yColour, yStroke);
      }
      else pipeline.DrawLineNoClip(fromY, toY, gColour, gStroke);
    }
  }
}
