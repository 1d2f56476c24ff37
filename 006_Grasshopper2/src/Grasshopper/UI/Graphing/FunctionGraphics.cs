/*
 * Draws the interactive parts of a function graph onto the Context's graphics: grips, flourishes,
 * scalar slider capsules, asymptotes, curves, filled areas and referent wires. Graph-space points
 * are turned into pixels through Frame.ToBoundary. DrawGrip and DrawFlourish choose primitive
 * drawing methods from a vector's shape and flourish flags, finding parent vectors in the
 * FunctionArguments. DrawScalars runs a fixed order: lay out pivots and bounds, merge stacked
 * boxes into balloons, draw balloon backgrounds, then sliders, labels and wires, then outlines on
 * top. UIs is enumerated by LocateAnchor and the scalar wire code, so it needs to be assigned
 * before those paths run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Skinning;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.UI.Graphing
{
  public class FunctionGraphics
  {
    /// <summary>
    /// Base pen width in pixels for graph curves; each grip shape adds its own offset to it.
    /// </summary>
    public int Thickness = 3;

    internal FunctionGraphics(Context context, Eto.Forms.FrameF frame)
    {
      Context = context ?? throw new ArgumentNullException(nameof(context));
      this.Frame = frame;
    }
    internal IEnumerable<FunctionUi> UIs { get; set; }
    public Eto.Forms.FrameF Frame { get; }
    /// <summary>
    /// Mean of the horizontal and vertical scales, for example 0.02 and 0.04 units per pixel give
    /// 0.03. DrawOpenArrow uses it to turn pixel sizes into graph units.
    /// </summary>
    public double UnitsPerPixel => .5 * Frame.X.UnitsPerPixel + .5 * Frame.Y.UnitsPerPixel;
    public Context Context { get; }
    public static Font ScalarFont => StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);

    /// <summary>
    /// The hit-test Bounds is always a 12x12 pixel square centred on the grip, whatever size the
    /// drawn shape has. Arrow shapes need the parent vector to get a direction; without one,
    /// SolidArrow falls back to the solid diamond and OpenArrow to an open diamond at arrow size.
    /// </summary>
    public void DrawGrip(VectorArgument vector, FunctionArguments args, Color colour)
    {
      // Selection replaces the given colour with orange for the body and gold for the outline.
      var fill = vector.Selected ? Colors.DarkOrange : colour;
      var edge = vector.Selected ? Colors.Gold : Colors.White;
      var pt = Frame.ToBoundary(vector.Location);
      var rect = RectangleF.FromCenter(pt, new SizeF(12, 12));

      vector.Bounds = rect;

      switch (vector.Shape)
      {
        case GripShape.Cross:
          DrawCross(Thickness + 2, vector.Location, fill);
          break;
        case GripShape.SolidDisc:
          DrawSolidDisc(Thickness + 2, vector.Location, fill);
          break;
        case GripShape.OpenDisc:
          // The arguments fill DrawOpenDisc's (fill, edge) parameters in the order (edge, fill),
          // so the outer disc takes the grip colour and the smaller inner disc takes white or
          // gold.
          DrawOpenDisc(Thickness + 3, vector.Location, edge, fill);
          break;
        case GripShape.SolidDiamond:
          DrawSolidDiamond(Thickness + 3, vector.Location, fill);
          break;
        case GripShape.OpenDiamond:
          DrawOpenDiamond(Thickness + 4, vector.Location, edge, fill);
          break;
        case GripShape.SolidArrow:
          var vector_arrow = args.FindVector(vector.Parent);
          if (vector_arrow == null) goto case GripShape.SolidDiamond;
          // The direction runs from the parent to this grip, so the arrow points away from its
          // parent.
          DrawSolidArrow(Thickness + 6, vector.Location, vector.Location - vector_arrow.Location, fill);
          break;
        case GripShape.OpenArrow:
          var vector_arrowd = args.FindVector(vector.Parent);
          if (vector_arrowd == null)
          {
            DrawOpenDiamond(Thickness + 7, vector.Location, edge, fill);
            break;
          }
          DrawOpenArrow(Thickness + 7, vector.Location, vector.Location - vector_arrowd.Location, edge, fill);
          break;
      }
    }
    /// <summary>
    /// Tests every GripFlourish value against the vector's flag set, so several flourishes can be
    /// drawn for one grip. Flourishes that need a parent are skipped when FindVector finds none.
    /// </summary>
    public void DrawFlourish(VectorArgument vector, FunctionArguments args, Color colour)
    {
      if (vector.Selected)
        colour = Colors.DarkOrange;

      var parent = args.FindVector(vector.Parent);

      foreach (GripFlourish flourish in Enum.GetValues(typeof(GripFlourish)))
      {
        if (!vector.Flourish.HasFlag(flourish))
          continue;

        switch (flourish)
        {
          case GripFlourish.HorizontalAxis:
            DrawHorizontalAxis(vector.Location, colour);
            break;
          case GripFlourish.VerticalAxis:
            DrawVerticalAxis(vector.Location, colour);
            break;
          case GripFlourish.LineFromParent:
            if (parent != null)
              DrawLine(vector.Location, parent.Location, colour);
            break;
          case GripFlourish.CircleFromParent:
            if (parent != null)
              DrawCircle(vector.Location, parent.Location, colour);
            break;
          case GripFlourish.CircleAroundParent:
            if (parent != null)
              DrawCircle(parent.Location, vector.Location.DistanceTo(parent.Location), colour);
            break;
          case GripFlourish.BoxFromParent:
            if (parent != null)
              DrawBox(parent.Location, vector.Location, colour);
            break;
          case GripFlourish.BoxAroundParent:
            // The box is centred on the parent and reaches the grip's offset in both directions,
            // so each side is twice that offset.
            if (parent != null)
              DrawBox(parent.Location, vector.Location - parent.Location, colour);
            break;
        }
      }
    }
    /// <summary>
    /// The layout has to run first because ScalarBoxes and the content pass both read the Layout
    /// bounds it sets. The boxes go into an array so both balloon passes share one merge.
    /// </summary>
    public void DrawScalars(FunctionArguments args, Color colour)
    {
      LayoutScalars(args);

      var balloons = ScalarBoxes(args).ToArray();
      DrawScalarCapsuleBackground(balloons);
      DrawScalarCapsuleContent(args, colour);
      DrawScalarCapsuleForeground(balloons);
    }

    /// <summary>
    /// Places every scalar under its anchor, then moves the whole set vertically by one shared
    /// amount so it fits inside the frame. For example, a lowest Top of -20 against a frame Top of
    /// 0 gives a shift of +20. When the set spills past both edges, only the top is corrected.
    /// </summary>
    private void LayoutScalars(FunctionArguments args)
    {
      int min = int.MaxValue;
      int max = int.MinValue;
      foreach (var scalar in args.AllScalars)
      {
        scalar.Layout.Pivot = LocateAnchor(scalar.Parent, args);
        var bounds = scalar.Layout.Bounds;
        scalar.Bounds = bounds;
        min = Math.Min(min, bounds.Top);
        max = Math.Max(max, bounds.Bottom);
      }

      var span = Frame.Boundary.ToRectangle();
      int shift = 0;

      if (min < span.Top)
        shift = span.Top - min;
      else if (max > span.Bottom)
        shift = span.Bottom - max;

      foreach (var scalar in args.AllScalars)
      {
        scalar.Layout.Pivot = scalar.Layout.Pivot.Move(0, shift);
        scalar.Bounds = scalar.Layout.Bounds;
      }
    }
    /// <summary>
    /// A null parent marks scalars that belong directly to a function. These are given columns 210
    /// px wide, one per earlier UI with grips on and at least one scalar, and are centred in their
    /// column. For example, the third such UI gets xpix = 2*210 + 105 = 525. Args that match no UI
    /// are anchored at the frame centre.
    /// </summary>
    private Point LocateAnchor(int index, FunctionArguments args)
    {
      var parent = args[index];

      if (parent == null)
      {
        int indx = 0;
        int xpix;
        var uis = UIs;
        foreach (var ui in uis)
        {
          if (ReferenceEquals(ui.Arguments, args))
          {
            xpix = 210 * indx;
            xpix = xpix + 105;
            double x = Frame.X.ParameterAt(xpix);
            double y = ui.Function.Y(x);

            // A curve value that is not finite is replaced by 0 so the anchor can still be mapped
            // to a pixel.
            if (double.IsNaN(y) || double.IsInfinity(y))
              y = 0;
            
            y = y.Clip(-0x40000000, +0x3FFFFFFF);

            var pt = Frame.ToBoundary(new Point2d(x, y)).Move(0,5).ToPoint();
            // X is set back to the exact column pixel, dropping any round trip through graph
            // units.
            pt.X = xpix;
            return pt;
          }

          if (ui.GripsOn && ui.Arguments.ScalarCount > 0)
            indx += 1;
        }
        return Frame.Boundary.Center.ToPoint();
      }

      // Uses the parent's Bounds as last assigned, for example by DrawGrip. Vector parents get an
      // extra 5 px gap below their grip.
      if (parent.IsVector)
        return parent.Bounds.MiddleBottom.Move(0,5).ToPoint();

      return parent.Bounds.MiddleBottom.ToPoint();
    }
    /// <summary>
    /// Merges layout boxes that stack exactly into one balloon each: a box joins when it has the
    /// same X and its top equals the growing box's bottom. Passes repeat until nothing joins, so
    /// order does not matter; boxes at Y 40, 0 and 20, each 20 tall, become one box 60 tall.
    /// </summary>
    private IEnumerable<Rectangle> ScalarBoxes(FunctionArguments args)
    {
      var scalars = args.AllScalars.ToList();

      while (scalars.Count > 0)
      {
        
        var box = scalars[0].Layout.Bounds;
        scalars.RemoveAt(0);

        bool growing;
        do
        {
          growing = false;
          for (int i = 0; i < scalars.Count; ++i)
          {
            var bs = scalars[i].Layout.Bounds;
            if (bs.X.Equals(box.X))
            {
              if (bs.Y.Equals(box.Bottom))
              {
                growing = true;
                box.Union(bs);
                // The i-- makes the loop visit the element that moved into the removed slot.
                scalars.RemoveAt(i--);
              }
            }
          }
        }
        while (growing);
        
        yield return box;
      }
    }
    /// <summary>
    /// Draws a white balloon with no outline, darkens the content area by 10%, shades its left and
    /// right sides, and adds dashed separators. The loop variable x holds vertical positions:
    /// separators go every 20 px from 20 below the content top and stop more than 10 px above the
    /// bottom. For example, a 60 px content area gets lines at 20 and 40.
    /// </summary>
    private void DrawScalarCapsuleBackground(IEnumerable<Rectangle> balloons)
    {
      foreach (var full in balloons)
      {
        var bl = ScalarLayout.Balloon(full);
        var ct = ScalarLayout.Content(full);
        var shade = new Shade(Colors.White);

        Context.Graphics.DrawShape(bl, shade.WithEdge(Colors.Transparent));

        Context.Graphics.FillRectangle(shade.Apex.Darken(0.1f), ct.Bounds);
        Context.Graphics.FillPolygon(shade.Apex.Darken(0.1f), ScalarLayout.BalloonTip(bl));

        Context.Graphics.DrawEdgeShadow(new LineF(ct.Bounds.BottomLeft, ct.Bounds.TopLeft), 10, 0.1f);
        Context.Graphics.DrawEdgeShadow(new LineF(ct.Bounds.TopRight, ct.Bounds.BottomRight), 10, 0.1f);

        using (var pen = new Pen(shade.Edge))
        {
          pen.SetDash(new float[]{2, 2});
          for (float x = ct.Bounds.Y + 20; x < ct.Bounds.Bottom - 10; x += 20)
            Context.Graphics.DrawLine(pen, ct.Bounds.Left, x, ct.Bounds.Right, x);
        }
      }
    }
    /// <summary>
    /// Uses two passes, so every wire and link socket is drawn before any slider or label and ends
    /// up beneath them.
    /// </summary>
    private void DrawScalarCapsuleContent(FunctionArguments args, Color colour)
    {
      foreach (var scalar in args.AllScalars)
      {
        // Only scalars that can be referenced get a wire and a half-disc socket, which is black
        // with a white centre.
        if (!scalar.CanBeReferenced)
          continue;

        var target = scalar.Layout.LinkBounds.Center;
        DrawReferentWire(scalar);

        Context.Graphics.FillRightSemiCircle(Colors.Black, new CircleF(target, 5));
        Context.Graphics.FillRightSemiCircle(Colors.White, new CircleF(target, 3));
      }
      foreach(var scalar in args.AllScalars)
      {
        // A referenced scalar shows its name and its referent's name in place of a slider.
        if (scalar.IsReferenced)
        {
          var name = scalar.Nomen.Name + ": " + scalar.ReferentName;
          var pivot = scalar.Layout.SliderBounds.MiddleLeft.Move(10, 0);
          Context.Graphics.DrawAnchoredText(ScalarFont, colour, name, TextAnchor.CentreLeft, pivot);
        }
        else
        {
          // The slider's colour and rail style are set again on every draw before it paints.
          scalar.Layout.Slider.GripColour = colour;
          scalar.Layout.Slider.RailDisplay = UI.Slider.SliderRailDisplay.None;
          scalar.Layout.Slider.Draw(Context);
        }
      }
    }
    /// <summary>
    /// Runs last so balloon outlines and content side lines sit above sliders and wires.
    /// </summary>
    private void DrawScalarCapsuleForeground(IEnumerable<Rectangle> balloons)
    {
      foreach (var full in balloons)
      {
        var bl = ScalarLayout.Balloon(full);
        var ct = ScalarLayout.Content(full);
        var shade = new Shade(Colors.White);

        using (var path = ScalarLayout.BalloonOutline(bl))
          Context.Graphics.DrawPath(shade.Edge, path);

        Context.Graphics.DrawLine(shade.Edge, ct.Bounds.TopLeft, ct.Bounds.BottomLeft);
        Context.Graphics.DrawLine(shade.Edge, ct.Bounds.TopRight, ct.Bounds.BottomRight);
      }
    }

    /// <summary>
    /// The y values ±10 only give two distinct points on the vertical line at x. How far it reaches
    /// is left to DrawLineThroughBox and the frame boundary.
    /// </summary>
    public void DrawAsymptote(Color colour, double x)
    {
      var p0 = new Point2d(x, -10);
      var p1 = new Point2d(x, +10);
      DrawAsymptote(colour, p0, p1);
    }
    public void DrawAsymptote(Color colour, Line line)
    {
      DrawAsymptote(colour, line.From.To2d(), line.To.To2d());
    }
    public void DrawAsymptote(Color colour, Point2d point0, Point2d point1)
    {
      var pixel0 = Frame.ToBoundary(point0);
      var pixel1 = Frame.ToBoundary(point1);

      using (var pen = new Pen(colour, 1))
      {
        pen.DashStyle = new DashStyle(0, new float[]{4,4});
        Context.Graphics.DrawLineThroughBox(Frame.Boundary, pen, pixel0, pixel1);
      }
    }
    /// <summary>
    /// Returns a new pen that the caller owns; every caller here disposes it with using.
    /// </summary>
    public Pen FlourishPen(Color colour)
    {
      var pen = new Pen(colour, 2);
      pen.DashStyle = new DashStyle(0, new float[] { 2, 2 });
      pen.LineCap = PenLineCap.Round;
      pen.LineJoin = PenLineJoin.Round;
      return pen;
    }

    /// <summary>
    /// hlf equals size, so each diagonal reaches size pixels each way from the centre and is drawn
    /// with a pen half as wide.
    /// </summary>
    public void DrawCross(float size, Point2d point, Color fill)
    {
      var pixel = Frame.ToBoundary(point);
      float hlf = size;

      using (var pen = new Pen(fill, 0.5f * size))
      {
        Context.Graphics.DrawLine(pen, pixel.X - hlf, pixel.Y - hlf, pixel.X + hlf, pixel.Y + hlf);
        Context.Graphics.DrawLine(pen, pixel.X - hlf, pixel.Y + hlf, pixel.X + hlf, pixel.Y - hlf);
      }
    }
    /// <summary>
    /// The disc of radius size takes edge, and the disc drawn over it at two thirds of that radius
    /// takes fill.
    /// </summary>
    public void DrawOpenDisc(float size, Point2d point, Color fill, Color edge)
    {
      var pixel = Frame.ToBoundary(point);
      Context.Graphics.FillCircle(edge, new CircleF(pixel, size));
      Context.Graphics.FillCircle(fill, new CircleF(pixel, 0.666f * size));
    }
    public void DrawSolidDisc(float size, Point2d point, Color fill)
    {
      var pixel = Frame.ToBoundary(point);
      Context.Graphics.FillCircle(fill, new CircleF(pixel, size));
    }

    /// <summary>
    /// The inner diamond drawn over the outer one is 60% of its size.
    /// </summary>
    public void DrawOpenDiamond(float size, Point2d point, Color fill, Color edge)
    {
      var pixel = Frame.ToBoundary(point);

      Context.Graphics.FillDiamond(edge, pixel, size);
      Context.Graphics.FillDiamond(fill, pixel, 0.6f * size);
    }
    public void DrawSolidDiamond(float size, Point2d point, Color fill)
    {
      var pixel = Frame.ToBoundary(point);

      Context.Graphics.FillDiamond(fill, pixel, size);
    }

    /// <summary>
    /// Builds the triangle in graph units, scaling pixel sizes by UnitsPerPixel, and then maps its
    /// corners to pixels. The tip is size px along the direction. The back corners are half that
    /// distance at ±120 degrees; the variable named ninety holds 120 degrees.
    /// </summary>
    public void DrawOpenArrow(float size, Point2d point, Vector2d direction, Color fill, Color edge)
    {
      double theta = Math.Atan2(direction.Y, direction.X);
      double ninety = RhinoMath.ToRadians(120.0);
      double unitsp = this.UnitsPerPixel;
      double length = unitsp * size;
      double altern = unitsp * size / 2;

      Point2d a = point + new Vector2d(length * Math.Cos(theta),  length * Math.Sin(theta));
      Point2d b = point + new Vector2d(altern * Math.Cos(theta + ninety), altern * Math.Sin(theta + ninety));
      Point2d c = point + new Vector2d(altern * Math.Cos(theta - ninety), altern * Math.Sin(theta - ninety));

      var pixela = Frame.ToBoundary(a);
      var pixelb = Frame.ToBoundary(b);
      var pixelc = Frame.ToBoundary(c);

      Context.Graphics.FillPolygon(fill, new PointF[] { pixela, pixelb, pixelc });

      // The outline width is a fifth of the arrow size, with mitred corners.
      using (var pen = new Pen(edge, size / 5))
      {
        pen.LineJoin = PenLineJoin.Miter;
        Context.Graphics.DrawPolygon(pen, new PointF[] { pixela, pixelb, pixelc });
      }
    }
    /// <summary>
    /// Unlike DrawOpenArrow, this builds the triangle directly in pixels around the mapped point.
    /// direction.Y is negated to turn the graph-space angle into the pixel-space one.
    /// </summary>
    public void DrawSolidArrow(float size, Point2d point, Vector2d direction, Color fill)
    {
      var theta = Math.Atan2(-direction.Y, direction.X);
      var ninety = RhinoMath.ToRadians(120.0);
      
      var pixel = Frame.ToBoundary(point);
      var length = size;
      var altern = size / 2;

      var ax = pixel + new SizeF((float)(length * Math.Cos(theta)), (float)(length * Math.Sin(theta)));
      var bx = pixel + new SizeF((float)(altern * Math.Cos(theta + ninety)), (float)(altern * Math.Sin(theta + ninety)));
      var cx = pixel + new SizeF((float)(altern * Math.Cos(theta - ninety)), (float)(altern * Math.Sin(theta - ninety)));

      Context.Graphics.FillPolygon(fill, new PointF[] { ax, bx, cx });
    }

    public void DrawHorizontalAxis(Point2d point, Color edge)
    {
      var normal = Frame.ToBoundary(point);
      var axisL = normal;
      var axisR = normal;
      // The axis spans the full frame width and reaches 10 px beyond each side.
      axisL.X = Frame.Boundary.Left - 10;
      axisR.X = Frame.Boundary.Right + 10;

      using(var pen = FlourishPen(edge))
        Context.Graphics.DrawLine(pen, axisL, axisR);
    }
    public void DrawVerticalAxis(Point2d point, Color edge)
    {
      var normal = Frame.ToBoundary(point);
      var axisB  = normal;
      var axisT  = normal;
      // Vertical counterpart of the horizontal axis, with its ends offset by 10 px from the
      // boundary's bottom and top values.
      axisB.Y = Frame.Boundary.Bottom - 10;
      axisT.Y = Frame.Boundary.Top + 10;

      using (var pen = FlourishPen(edge))
        Context.Graphics.DrawLine(pen, axisB, axisT);
    }

    public void DrawLine(Point2d point0, Point2d point1, Color edge)
    {
      using(var pen = FlourishPen(edge))
        DrawLine(point0, point1, pen);
    }
    /// <summary>
    /// Pen ownership stays with the caller; this overload does not dispose it.
    /// </summary>
    public void DrawLine(Point2d point0, Point2d point1, Pen edge)
    {
      var start = Frame.ToBoundary(point0);
      var final = Frame.ToBoundary(point1);

      Context.Graphics.DrawLine(edge, start, final);
    }
    public void DrawInfiniteLine(Point2d point0, Point2d point1, Color edge)
    {
      var start = Frame.ToBoundary(point0);
      var final = Frame.ToBoundary(point1);

      using (var pen = FlourishPen(edge))
        Context.Graphics.DrawLineThroughBox(Frame.Boundary, pen, start, final);
    }

    /// <summary>
    /// Draws the circle that has the two points as opposite ends of a diameter; (0,0) and (4,0)
    /// give centre (2,0) and radius 2.
    /// </summary>
    public void DrawCircle(Point2d point0, Point2d point1, Color edge)
    {
      var center = 0.5 * (point0 + point1);
      var radius = 0.5 * point0.DistanceTo(point1);
      DrawCircle(center, radius, edge);
    }
    public void DrawCircle(Point2d centre, double radius, Color edge)
    {
      var center = Frame.ToBoundary(centre);
      // The radius is converted with the horizontal scale only, so it matches horizontal distances
      // when the axis scales differ.
      radius /= Frame.X.UnitsPerPixel;

      using(var pen = FlourishPen(edge))
        Context.Graphics.DrawCircle(pen, new CircleF(center, (float)radius));
    }

    public void DrawBox(Point2d point0, Point2d point1, Color edge)
    {
      var p0 = Frame.ToBoundary(point0);
      var p1 = Frame.ToBoundary(point1);
      // Sorting the corner coordinates gives a rectangle with non-negative width and height,
      // whatever order the points come in.
      var x0 = Math.Min(p0.X, p1.X);
      var x1 = Math.Max(p0.X, p1.X);
      var y0 = Math.Min(p0.Y, p1.Y);
      var y1 = Math.Max(p0.Y, p1.Y);
      var rect = new RectangleF(x0, y0, x1 - x0, y1 - y0);

      using (var pen = FlourishPen(edge))
        Context.Graphics.DrawRectangle(pen, rect);
    }
    public void DrawBox(Point2d centre, Vector2d span, Color edge)
    {
      // The box is centre ± span, so its sides are twice the span's components.
      Point2d point0 = centre - span;
      Point2d point1 = centre + span;
      DrawBox(point0, point1, edge);
    }
    public void DrawGraph(Point2d[] points, Color edge)
    {
      using (var pen = new Pen(edge, Thickness))
        DrawGraph(points, pen);
    }
    /// <summary>
    /// Pixel Y values are clamped to 10000 px beyond the frame's top and bottom so extreme function
    /// values do not reach the graphics call as huge coordinates. X is left as it is.
    /// </summary>
    public void DrawGraph(Point2d[] points, Pen edge)
    {
      var p = points.Convert(a => Frame.ToBoundary(a));
      var maxy = Frame.Boundary.Top - 10000;
      var miny = Frame.Boundary.Bottom + 10000;

      for (int i = 0; i < p.Length; ++i)
      {
        if (p[i].Y < maxy)
          p[i].Y = maxy;
        else if (p[i].Y > miny)
          p[i].Y = miny;
      }

      Context.Graphics.DrawLines(edge, p);
    }

    /// <summary>
    /// Builds one closed polygon that runs along the lower points and back along the upper points
    /// in reverse. Three points each give L0 L1 L2 U2 U1 U0.
    /// </summary>
    public void DrawGraphArea(Point2d[] lower, Point2d[] upper, Color fill)
    {
      var l = lower.Convert(a => Frame.ToBoundary(a));
      var u = upper.Convert(a => Frame.ToBoundary(a));

      Array.Resize(ref l, l.Length + u.Length);
      Array.Reverse(u);
      Array.Copy(u, 0, l, l.Length - u.Length, u.Length);

      Context.Graphics.FillPolygon(fill, l);
    }

    /// <summary>
    /// Provides a bezier case for referent wires.
    /// </summary>
    internal static BezierF ReferentWireShape(PointF source, PointF target)
    {
      // The wire starts 2 px right of the source. Both inner control points keep the source's
      // height at 30% and 70% of the way across, so the wire leaves level and then bends to the
      // target; x0=100 and x1=200 give controls at 130 and 170.
      var x0 = source.X + 2.0f;
      var y0 = source.Y;
      var y1 = target.Y;
      var x1 = target.X;
      var x2 = 0.7f * x0 + 0.3f * x1;
      var x3 = 0.3f * x0 + 0.7f * x1;

      return new BezierF(x0, y0, x2, y0, x3, y0, x1, y1);
    }
    internal void DrawReferentWire(PointF source, PointF target, Color colour, bool dashed)
    {
      // A fully transparent colour draws nothing.
      if (colour.A.Equals(0)) return;
      
      var bez = ReferentWireShape(source, target);

      using (var pen = new Pen(colour, 3))
      {
        if (dashed) pen.SetDash(new float[]{2,2});

        // Draws the curve reversed and puts a 4 px dot on P3, the target end.
        Context.Graphics.DrawBezier(pen, bez.Reverse());
        Context.Graphics.FillCircle(colour, new CircleF(bez.P3, 4f));
      }
    }
    internal void DrawReferentWire(ScalarArgument scalar)
    {
      // This argument has no referent at all.
      if (scalar.ReferentId == Guid.Empty)
        return;

      // This argument is referent to something that doesn't exist anymore.
      if (scalar.Referent == null)
        return;

      // Takes the colour of the UI whose Id matches the referent. With no match it stays
      // transparent and the method returns.
      var flag = Colors.Transparent;
      foreach(var ui in UIs)
      {
        if (ui.Id == scalar.ReferentId)
        {
          flag = ui.Colour;
          break;
        }
      }

      // This argument is referent to a scalar, not a function.
      if (flag.A.Equals(0))
        return;

      // Samples the referent at 75% of the visible x range; a range of 0 to 10 gives x = 7.5.
      double inx = 0.25 * Frame.X.Min + 0.75 * Frame.X.Max;
      double val = scalar.Referent.Y(inx);

      // A NaN value puts the wire's end at the vertical middle of the frame.
      if (double.IsNaN(val))
        val = 0.5 * Frame.Y.Min + 0.5 * Frame.Y.Max;

      var source = scalar.Layout.LinkBounds.Center;
      var target = Frame.ToBoundary(new Point2d(inx, val));

      DrawReferentWire(source, target, flag, false);
    }
  }
}
