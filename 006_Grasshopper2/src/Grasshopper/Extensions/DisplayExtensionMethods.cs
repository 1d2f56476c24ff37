/*
 * Draws point markers on an Eto Graphics surface from Rhino DisplayPointAttributes, and draws
 * screen-scaled arrows in a Rhino display pipeline. DrawPoints resolves each style property from
 * the attribute sequence, scales sizes and stroke width, then hands each point to the renderer for
 * the chosen shape. Each renderer builds a path or polygon around the point. It fills the shape
 * when the size is positive and strokes it when the width is positive, so a zero diameter or zero
 * width hides that part. DrawArrow turns pixel sizes into world units using the screen scale at
 * the arrow tip.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
  public static class DisplayExtensionMethods
  {
    #region Graphics Point drawing AKA MeshPoint
    public static void DrawPoint(this Graphics graphics, PointF point,
      float scale, params DisplayPointAttributes[] sequence)
    {
      DrawPoints(graphics, new[] { point }, scale, sequence);
    }

    public static void DrawPoints(this Graphics graphics,
      IEnumerable<PointF> points, float scale, params DisplayPointAttributes[] sequence)
    {
      // A zero or negative scale draws nothing.
      if (scale <= 0) return;

      var style = HarvestStyle(sequence);
      var angle = HarvestAngle(sequence);
      var fill = HarvestFill(sequence);
      var edge = HarvestEdge(sequence);
      var width = HarvestWidth(sequence);
      var diameter = HarvestSize(sequence);
      var diameter2 = HarvestSizeAlternate(sequence);
      // The secondary size, which serves as the arrow offset, is scaled along with the diameter
      // and the stroke width.
      if (scale != 1)
      {
        diameter *= scale;
        diameter2 *= scale;
        width *= scale;
      }

      switch (style)
      {
        case PointStyle.RoundSimple:
          foreach (var point in points)
          {
            DrawPointCircle(graphics, point, diameter, width, fill, edge);
          }
          break;
        case PointStyle.Simple:
          foreach (var point in points)
          {
            DrawPointSquare(graphics, point, diameter, width, fill, edge, angle);
          }
          break;
        case PointStyle.X:
          foreach (var point in points)
          {
            DrawPointCross(graphics, point, diameter, width, fill, edge, angle);
          }
          break;
        case PointStyle.Triangle:
          foreach (var point in points)
          {
            DrawPointTriangle(graphics, point, diameter, width, fill, edge, angle);
          }
          break;
        case PointStyle.ArrowTip:
          foreach (var point in points)
          {
            DrawPointArrowTip(graphics, point, diameter, width, fill, edge, angle, diameter2);
          }
          break;
        case PointStyle.ArrowTail:
          foreach (var point in points)
          {
            DrawPointArrowTail(graphics, point, diameter, width, fill, edge, angle, diameter2);
          }
          break;

        // These styles have no renderer here. Each of their points is drawn as a fixed red cross,
        // 10 units across, with no outline and no rotation.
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
          foreach (var point in points)
          {
            DrawPointCross(graphics, point, 10f, 0f, OpenColor.Red8, default, 0f);
          }
          break;

        default:
          break;
      }
    }

    #region Harvesters
    /// <summary>
    /// Each harvester returns the value from the first attribute set that has one, so earlier
    /// entries override later ones. When no entry has a value, the result falls back to
    /// RoundSimple, zero, a white fill or a black edge.
    /// </summary>
    private static PointStyle HarvestStyle(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].PointStyle.HasValue)
          return sequence[i].PointStyle.Value;
      }
      return PointStyle.RoundSimple;
    }

    private static float HarvestAngle(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].RotationRadians.HasValue)
          return sequence[i].RotationRadians.Value;
      }
      return 0;
    }

    private static float HarvestSize(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].Diameter.HasValue)
          return sequence[i].Diameter.Value;
      }
      return 0;
    }

    private static float HarvestSizeAlternate(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].SecondarySize.HasValue)
          return sequence[i].SecondarySize.Value;
      }
      return 0;
    }

    private static float HarvestWidth(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].StrokeWidth.HasValue)
          return sequence[i].StrokeWidth.Value;
      }
      return 0;
    }

    private static Color HarvestFill(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].FillColor.HasValue)
          return sequence[i].FillColor.Value.ToEto();
      }
      return Colors.White;
    }

    private static Color HarvestEdge(params DisplayPointAttributes[] sequence)
    {
      for (int i = 0; i < sequence.Length; i++)
      {
        if (sequence[i].StrokeColor.HasValue)
          return sequence[i].StrokeColor.Value.ToEto();
      }
      return Colors.Black;
    }
    #endregion

    #region Renderers
    private static void DrawPointCircle(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge)
    {
      var circle = new CircleF(p, size / 2);
      if (size > 0) graphics.FillCircle(fill, circle);
      if (width > 0) using (var pen = new Pen(edge, width))
        {
          graphics.DrawCircle(pen, circle);
        }
    }

    private static void DrawPointSquare(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge, float angle)
    {
      // Scaling by the square root of two makes the half diagonal equal to the diameter divided by
      // root two, so the square's side length equals the diameter.
      size *= (float)Math.Sqrt(2.0);

      var path = new GraphicsPath();
      // The angle is offset by π/4 before taking cos and sin.
      float dy = size / 2 * (float)Math.Cos(Math.PI / 4 + angle);
      // With the quarter-turn offset at angle zero, the corners sit on the diagonals, which keeps
      // the sides axis-aligned.
      float dx = size / 2 * (float)Math.Sin(Math.PI / 4 + angle);
      path.AddLines(new PointF[]
        {
    p.Move(dy, dx),
    p.Move(-dx, dy),
    p.Move(-dy, -dx),
    p.Move(dx, -dy),
    p.Move(dy, dx)
        });

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width)
        {
          LineJoin = PenLineJoin.Miter
        })
        {
          graphics.DrawPath(pen, path);
        }
    }

    private static void DrawPointCross(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge, float angle)
    {
      // The four tips at indices 0, 3, 6 and 9 lie on the axes, rotated by angle. The indices
      // between them are offset from those tips by the edge vectors hd and hd2 to form the arms,
      // and index 12 repeats index 0 to close the outline.
      size *= (float)Math.Sqrt(2.0);

      var path = new GraphicsPath();
      float dy = size / 2 * (float)Math.Cos(angle);
      float dx = size / 2 * (float)Math.Sin(angle);
      var pts = new PointF[13];
      pts[0] = p.Move(dy, dx);
      pts[3] = p.Move(-dx, dy);
      pts[6] = p.Move(-dy, -dx);
      pts[9] = p.Move(dx, -dy);
      pts[12] = pts[0];
      var hd = pts[0].SizeTo(pts[3]);
      var hd2 = pts[9].SizeTo(pts[0]);
      pts[1] = pts[0] + hd2;
      pts[2] = pts[3] + hd2;
      pts[4] = pts[3] + hd;
      pts[5] = pts[6] + hd;
      pts[7] = pts[6] - hd2;
      pts[8] = pts[9] - hd2;
      pts[10] = pts[9] - hd;
      pts[11] = pts[0] - hd;
      path.AddLines(pts);

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width)
        {
          LineJoin = PenLineJoin.Miter
        })
        {
          graphics.DrawPath(pen, path);
        }

      path.Dispose();
    }

    private static void DrawPointTriangle(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge, float angle)
    {
      // After halving, the base runs half a size each way along the angle and the apex sits a full
      // size off to the side. For example, a diameter of 20 gives a base 10 long with the apex 10
      // away from the point.
      size *= 0.5f;

      var path = new GraphicsPath();
      float dy = size * (float)Math.Cos(angle);
      float dx = size * (float)Math.Sin(angle);
      var pts = new PointF[4];

      pts[0] = p.Move(0.5f * dy, 0.5f * dx);
      pts[1] = p.Move(-dx, dy);
      pts[2] = p.Move(-0.5f * dy, -0.5f * dx);
      pts[3] = pts[0];
      path.AddLines(pts);

      if (size > 0) graphics.FillPath(fill, path);
      if (width > 0) using (var pen = new Pen(edge, width)
        {
          LineJoin = PenLineJoin.Miter
        })
        {
          graphics.DrawPath(pen, path);
        }

      path.Dispose();
    }

    private static void DrawPointArrowTip(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge, float angle, float offset)
    {
      // FromRotationAt takes degrees, so the radian angle is converted. The outline is built
      // pointing along +x, then rotated about the point.
      var rot = global::Eto.Drawing.Matrix.FromRotationAt((float)(180.0 / Math.PI) * angle, p);
      var pts = new PointF[8];
      float dx0 = size * 0.4f; // spread on opposite side of main
      float dy0 = size * 0.25f; // spread towards main
      float dp = size * 0.5f;
      // The tip sits offset units behind the point. For example, with size 10 the barbs reach 4
      // back and 4 out, the shaft is 3 wide and 5 long, and index 7 closes the polygon on the tip.
      pts[0] = p.Move(-offset, 0);
      pts[1] = pts[0].Move(-dx0, -dx0);
      pts[2] = pts[1].Move(0f, dy0);
      pts[3] = pts[2].Move(-dp, 0f);
      pts[7] = pts[0];
      pts[6] = pts[7].Move(-dx0, dx0);
      pts[5] = pts[6].Move(0f, -dy0);
      pts[4] = pts[5].Move(-dp, 0f);
      for (int i = 0; i < pts.Length; i++)
      {
        pts[i] = rot.TransformPoint(pts[i]);
      }

      if (size > 0) graphics.FillPolygon(fill, pts);
      if (width > 0) using (var pen = new Pen(edge, width)
        {
          LineJoin = PenLineJoin.Miter
        })
        {
          graphics.DrawPolygon(pen, pts);
        }
    }

    private static void DrawPointArrowTail(Graphics graphics, PointF p,
      float size, float width, Color fill, Color edge, float angle, float offset)
    {
      // A negative offset of the size plus the offset puts the tip ahead of the point. Since the
      // shape reaches back only 0.9 of the size, the whole arrow lies on the far side of the
      // point.
      DrawPointArrowTip(graphics, p, size, width, fill, edge, angle, -offset - size);
    }
    #endregion
    #endregion

    #region DisplayPipeline
    public static void DrawArrow(this DisplayPipeline pipeline,
      Line vector, double headSize, Color colour, float width)
    {
      // Converts the Eto colour to a System.Drawing colour and draws with the overload below.
      DrawArrow(pipeline, vector, headSize, colour.ToGdi(), width);
    }

    public static void DrawArrow(this DisplayPipeline pipeline,
      Line vector, double headSize, System.Drawing.Color colour, float width)
    {
      // Early rejection of too thin width
      if (width < 0.5) return;

      // Early rejection of too little vector magnitudes
      var dir = vector.Direction;
      double dirLength = dir.Length;
      // A vector with near-zero length has no direction, so it is drawn as a round dot twice the
      // width.
      if (dirLength < 1e-32)
      {
        pipeline.DrawPoint(vector.From, PointStyle.RoundSimple, width * 2, colour);
        return;
      }

      // Start from translating the line to park the head on the tip of the line length (unit pixel length)
      var tip = vector.To;
      pipeline.Viewport.GetWorldToScreenScale(tip, out double scale);
      // Unit is the world length of one pixel at the tip. The sizes below are set in pixels and
      // multiplied by this value.
      double unit = 1.0 / scale;
      var cyl = (int)Math.Round(width);
      double widthD = 1.5 * width;
      double widthU = widthD * unit;
      var invTan = -vector.UnitTangent;
      // Perpendicular to both the line and the camera direction, so the head barbs spread across
      // the screen and do not point into it.
      var horizon = Vector3d.CrossProduct(invTan, pipeline.Viewport.CameraDirection);
      horizon.Unitize();

      // Scale the head size based on some screen space properties
      float dpi = pipeline.DpiScale;
      double minUnits = 6 * dpi * unit;
      double minCells = 2.5 * widthU;
      double maxUnits = 100 * dpi * unit;
      // The head length is headSize times the vector length, clipped between two bounds. The lower
      // bound is the larger of 6 DPI pixels and 2.5 head pen widths. The upper bound is 100 DPI
      // pixels, or the lower bound if that is larger. For example, at DPI 1 and width 2, the head
      // stays between 7.5 and 100 pixels.
      double minStyle = Math.Max(minUnits, minCells);
      double maxStyle = Math.Max(maxUnits, minCells);
      double absSize = headSize * dirLength;
      absSize = absSize.Clip(minStyle, maxStyle);

      // Enough room to draw shaft
      double delta = widthU * 0.8719;
      // The head tip is pulled back by delta along the line.
      tip += delta * invTan;
      // The shaft is drawn only when the vector is longer than two deltas, and it stops a further
      // delta behind the head tip, so very short vectors show only a head.
      if (2 * delta < dirLength)
      {
        var i = tip + delta * invTan;
        pipeline.DrawLine(vector.From, i, colour, cyl);
      }

      // Head as polyline
      var pen = new DisplayPen
      {
        Color = colour,
        Thickness = (float)widthD,
        CapStyle = Rhino.DocObjects.LineCapStyle.Round,
        JoinStyle = Rhino.DocObjects.LineJoinStyle.Round
      };
      // Each barb sits one head length back from the tip and 0.7 head lengths to either side.
      var arrow1 = tip + (1 * absSize * invTan) + (0.7 * absSize * horizon);
      var arrow0 = tip + (1 * absSize * invTan) - (0.7 * absSize * horizon);
      var head = new PolylineCurve(new[]
        {
        arrow1, tip, arrow0
      });
      pipeline.DrawCurve(head, pen);
    }
    #endregion
  }
}
