/*
 * Draws a set of recurring shapes on Eto Graphics objects: lines stretched through boxes, arrows
 * and pointers, circles, arcs and ellipses, shaded slab, balloon, disc and triangle shapes,
 * axonometric boxes and cylinders, positioned and rotated text, matrices, frames, function graphs,
 * shadows, and noise and hatch fills. Most groups share one pattern: an overload that takes a
 * colour creates a temporary pen or brush, forwards to the overload that takes a pen or brush, and
 * disposes it afterwards. The shaded shapes share a private radial glint brush. The noise and
 * motif fills share a brush setup that inverts the current transform, so the texture stays fixed
 * to device pixels. Three noise bitmaps are created lazily under one lock and kept in static
 * fields, and hatch motifs are kept in a small static dictionary keyed by a hash of their
 * settings.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Forms;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Skinning;
using System;
using System.Collections.Generic;
using Colour = Eto.Drawing.Color;

namespace Grasshopper.Extensions
{
    public static class GraphicsExtensionMethods
    {
        #region Clear

        /// <summary>
        /// Clear the entire graphics buffer to transparent black.
        /// </summary>
        public static void Clear(this Graphics graphics)
        {
            // Graphics.Clear(Color) is an instance method, so overload resolution prefers it to
            // this extension and the call does not recurse.
            graphics.Clear(Colors.Transparent);
        }

        #endregion

        #region Lines

        /// <summary>
        /// Integer-rectangle variant: builds a one-unit pen from the colour, disposes it after
        /// drawing, and forwards to the Pen overload.
        /// </summary>
        public static void DrawLineThroughBox(this Graphics graphics, Rectangle box, Colour colour, Point point0, Point point1)
        {
            using (var pen = new Pen(colour, 1.0f))
                DrawLineThroughBox(graphics, box, pen, point0, point1);
        }
        public static void DrawLineThroughBox(this Graphics graphics, Rectangle box, Pen pen, Point point0, Point point1)
        {
            // Converts the integer box and points to floating point and hands off to the
            // RectangleF overload, which does all the geometry.
            var rectangle = (RectangleF)box;
            DrawLineThroughBox(graphics, rectangle, pen, (PointF)point0, (PointF)point1);
        }

        public static void DrawLineThroughBox(this Graphics graphics, RectangleF box, Colour colour, PointF point0, PointF point1)
        {
            using (var pen = new Pen(colour, 1.0f))
                DrawLineThroughBox(graphics, box, pen, point0, point1);
        }
        /// <summary>
        /// Draws the unbounded line through point0 and point1, not the segment between them, cut to
        /// a length that spans the box. The two points only fix the direction and position, and the
        /// drawn endpoints are recomputed.
        /// </summary>
        public static void DrawLineThroughBox(this Graphics graphics, RectangleF box, Pen pen, PointF point0, PointF point1)
        {
            var line = new Rhino.Geometry.Line(point0.X, point0.Y, 0.0, point1.X, point1.Y, 0.0);
            // UnitTangent is zero when point0 equals point1, which leaves no direction, so nothing
            // is drawn.
            var tangent = line.UnitTangent;
            if (tangent.IsZero) return;

            // The diagonal is the largest distance between any two points of the box. The unit
            // tangent is scaled to it, so the drawn segment reaches one diagonal either side of
            // its foot point.
            var longest = Math.Sqrt((box.Width * box.Width) + (box.Height * box.Height));
            tangent *= longest;

            // Passing false makes ClosestPoint project onto the unbounded line, giving the foot of
            // the perpendicular from the box centre even when that foot lies outside the two input
            // points.
            var central = box.Centre().To3d();
            var closest = line.ClosestPoint(central, false);

            // Any line that crosses the box passes within half a diagonal of its centre, so
            // rejecting only distances greater than a full diagonal never drops a crossing line.
            // Lines slightly farther out are still drawn, entirely outside the box.
            var distance = closest.DistanceTo(central);
            if (distance > longest)
                return;

            // Example: a 100 by 100 box at the origin with points (0,10) and (10,10) has a
            // diagonal of about 141.4 and a foot point of (50,10), so the line runs from
            // (191.4,10) to (-91.4,10). Parts outside the box are drawn too unless the graphics
            // has a clip.
            point0 = new PointF((float)(closest.X + tangent.X), (float)(closest.Y + tangent.Y));
            point1 = new PointF((float)(closest.X - tangent.X), (float)(closest.Y - tangent.Y));

            graphics.DrawLine(pen, point0, point1);
        }

        #endregion

        #region PointPointFFilled

        #region FillCircle

        public static void FillCircle(this Graphics graphics, Colour colour, CircleF circle)
        {
            // CircleF converts explicitly to its bounding square, so the ellipse filled is exactly
            // the circle.
            graphics.FillEllipse(colour, (RectangleF)circle);
        }

        public static void FillCircle(this Graphics graphics, Brush brush, CircleF circle)
        {
            graphics.FillEllipse(brush, (RectangleF)circle);
        }

        #endregion

        #region FillArc

        /// <summary>
        /// Fill a closed circular arc with a given colour.
        /// The arc's start point will be connected to its end point by a straight line segment.
        /// </summary>
        /// <param name="graphics">Receiving graphics.</param>
        /// <param name="colour">Brush colour to use.</param>
        /// <param name="arc">Arc to fill.</param>
        public static void FillArc(this Graphics graphics, Colour colour, ArcF arc)
        {
            using (var path = new GraphicsPath())
            {
                path.AddArc(arc);
                // CloseFigure joins the arc's end back to its start with a chord, so the filled
                // region is a circular segment rather than a pie slice.
                path.CloseFigure();

                graphics.FillPath(colour, path);
            }
        }

        /// <summary>
        /// Fill a closed circular arc with a certain brush.
        /// The arc's start point will be connected to its end point by a straight line segment.
        /// </summary>
        /// <param name="graphics">Receiving graphics.</param>
        /// <param name="brush">Brush to use.</param>
        /// <param name="arc">Arc to fill.</param>
        public static void FillArc(this Graphics graphics, Brush brush, ArcF arc)
        {
            using (var path = new GraphicsPath())
            {
                path.AddArc(arc);
                // The chord closure is the same as in the colour overload. The brush stays owned
                // by the caller, and only the temporary path is disposed.
                path.CloseFigure();

                graphics.FillPath(brush, path);
            }
        }

        #endregion

        #region Fill Ellipse variations

        public static void FillEllipse(this Graphics graphics, Colour colour, EllipseF ellipse)
        {
            // The colour is wrapped in a solid brush that lives only for this call.
            using (var brush = new SolidBrush(colour))
                FillEllipse(graphics, brush, ellipse);
        }

        public static void FillEllipse(this Graphics graphics, Brush fill, EllipseF ellipse)
        {
            // An unrotated ellipse can use the native axis-aligned fill. Because the float
            // comparison is exact, any non-zero angle, however small, takes the path branch.
            if (ellipse.Angle.Equals((float)0.0))
            {
                // Example: centre (10,10) with radii 4 and 2 gives bounds starting at (6,8) and
                // sized 8 by 4.
                var bounds = RectangleF.FromCenter(ellipse.Centre, new SizeF(2 * ellipse.RadiusX, 2 * ellipse.RadiusY));
                graphics.FillEllipse(fill, bounds);
            }
            else
            {
                // A rotated ellipse is converted to a path by EllipseF.ToPath and filled as a
                // general shape.
                var path = ellipse.ToPath();
                graphics.FillPath(fill, path);
            }
        }

        #endregion

        #region Fill SemiCircle

        public static void FillLeftSemiCircle(this Graphics graphics, Colour colour, CircleF circle)
        {
            // FillPie angles are in degrees, measured clockwise from the positive x axis with y
            // pointing down. Starting at 90 (the bottom) and sweeping 180 through 180 (the left)
            // fills the left half.
            graphics.FillPie(colour, (RectangleF)circle, 90, 180);
        }

        public static void FillLeftSemiCircle(this Graphics graphics, Brush brush, CircleF circle)
        {
            graphics.FillPie(brush, (RectangleF)circle, 90, 180);
        }

        public static void FillRightSemiCircle(this Graphics graphics, Colour colour, CircleF circle)
        {
            // Starting at 270 (the top) and sweeping 180 through 0 (the right) fills the right
            // half.
            graphics.FillPie(colour, (RectangleF)circle, 270, 180);
        }

        public static void FillRightSemiCircle(this Graphics graphics, Brush brush, CircleF circle)
        {
            graphics.FillPie(brush, (RectangleF)circle, 270, 180);
        }

        #endregion

        #endregion

        #region Special Lines

        #region DrawLine

        /// <summary>
        /// Draw a line with a specified colour and width.
        /// </summary>
        public static void DrawLine(this Graphics graphics, Colour colour, float width, LineF line)
        {
            // A width of exactly 1 uses the colour overload of Graphics.DrawLine and skips
            // creating a pen. Any other width builds a temporary pen and disposes it after
            // drawing.
            if (width.Equals((float)1.0))
            {
                graphics.DrawLine(colour, line.Start, line.End);
                return;
            }

            var pen = new Pen(colour, width);
            graphics.DrawLine(pen, line.Start, line.End);
            pen.Dispose();
        }

        /// <summary>
        /// Draw a linef using an existing pen.
        /// </summary>
        public static void DrawLine(this Graphics graphics, Pen pen, LineF line)
        {
            graphics.DrawLine(pen, line.Start, line.End);
        }

        #endregion
        #region DrawArrow

        /// <summary>
        /// Draw an arrow with a specific width and colour.
        /// </summary>
        public static void DrawArrow(this Graphics graphics, Colour colour, float width, LineF line, float size)
        {
            // The pen lives only for this call and is disposed after the single-headed arrow is
            // drawn.
            using (var pen = new Pen(colour, width))
                DrawArrow(graphics, pen, line, size);
        }

        /// <summary>
        /// Draw an arrow using an existing pen.
        /// </summary>
        public static void DrawArrow(this Graphics graphics, Pen pen, LineF line, float size)
        {
            // Puts a head only at the end point and leaves the start plain.
            DrawArrow(graphics, pen, line, size, false, true);
        }

        /// <summary>
        /// Draw a bidirectional arrow using an existing pen.
        /// </summary>
        public static void DrawArrowBi(this Graphics graphics, Pen pen, LineF line, float size)
        {
            // Puts heads at both the start and the end.
            DrawArrow(graphics, pen, line, size, true, true);
        }

        /// <summary>
        /// Draw an arrow.
        /// </summary>
        static void DrawArrow(this Graphics graphics, Pen pen, LineF line, float size, bool drawAtTail, bool drawAtHead)
        {
            // A zero-length line has no tangent to orient the heads, so nothing is drawn.
            if (line.IsZero) return;

            var tangentX = line.TangentX;
            var tangentY = line.TangentY;
            var startPoint = line.Start;
            var endPoint = line.End;

            // The shaft is pulled back by 1.5 pen widths at each end that gets a head, so the
            // shaft stops short of the tip the barbs meet at. Ends without a head keep the full
            // line length.
            var nudge = 1.5F * pen.Thickness;

            var endLineA = drawAtHead ? new PointF(endPoint.X - tangentX * nudge, endPoint.Y - tangentY * nudge) : endPoint;
            var startLineA = drawAtTail ? new PointF(startPoint.X + tangentX * nudge, startPoint.Y + tangentY * nudge) : startPoint;
            graphics.DrawLine(pen, startLineA, endLineA);

            if (drawAtTail)
            {
                // top arrow
                var a0 = new SizeF(2.0F * size * tangentX, 2.0F * size * tangentY);
                // a0 runs twice the size along the line and a1 one size perpendicular to it, so
                // each barb reaches back 2*size from the tip and spreads size to either side.
                var a1 = new SizeF(-1.0F * size * tangentY, 1.0F * size * tangentX);

                var w0 = startPoint + a0 - a1;
                var w1 = startPoint + a0 + a1;

                // Example for the tail: the line (0,0) to (10,0) with size 2 gives a0 = (4,0) and
                // a1 = (0,2), so the barbs run from (4,-2) to (0,0) to (4,2).
                graphics.DrawLines(pen, w0, startPoint, w1);
            }

            if (drawAtHead)
            {
                // bottom arrow
                var a0 = new SizeF(2.0F * size * tangentX, 2.0F * size * tangentY);
                var a1 = new SizeF(-1.0F * size * tangentY, 1.0F * size * tangentX);

                // At the head the offsets are subtracted from the end point: for the same line the
                // barbs run from (6,2) to (10,0) to (6,-2).
                var w0 = endPoint - a0 + a1;
                var w1 = endPoint - a0 - a1;

                graphics.DrawLines(pen, w0, endPoint, w1);
            }
        }

        #endregion
        #region DrawPointer

        public static void DrawPointer(this Graphics graphics, Colour colour, PointF target, float size, float angle)
        {
            // Zero offset leaves the pointer anchored exactly on target.
            DrawPointer(graphics, colour, target, size, angle, 0);
        }

        public static void DrawPointer(this Graphics graphics, Colour colour, PointF target, float size, float angle, float offset)
        {
            // Converts degrees to radians by multiplying by pi/180.
            angle *= 0.017453292f;
            // A non-zero offset shifts the target by offset units against the direction given by
            // angle before any vertex is placed, which moves the whole pointer along its own axis.
            if (!offset.Equals(0))
            {
                target.X -= offset * (float)Math.Cos(angle);
                target.Y -= offset * (float)Math.Sin(angle);
            }

            // The polygon has one vertex per table entry. Vertex i is placed by polar coordinates
            // around the shifted target: the pointer direction plus the stored angle, at the
            // stored distance times size.
            var points = new PointF[_pointerAngles.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var a = angle + _pointerAngles[i];
                var r = _pointerOffsets[i] * size;

                points[i] = new PointF(target.X + r * (float)Math.Cos(a), target.Y + r * (float)Math.Sin(a));
            }

            graphics.FillPolygon(colour, points);
        }

        #endregion

        #endregion
        #region Circular paths

        #region DrawCircle

        public static void DrawCircle(this Graphics graphics, Colour colour, float width, CircleF circle)
        {
            // This is the same width-1 shortcut as DrawLine: no pen is created unless the width
            // differs from 1.
            if (width.Equals((float)1.0))
            {
                graphics.DrawEllipse(colour, (RectangleF)circle);
                return;
            }

            var pen = new Pen(colour, width);
            graphics.DrawEllipse(pen, (RectangleF)circle);
            pen.Dispose();
        }

        public static void DrawCircle(this Graphics graphics, Pen pen, CircleF circle)
        {
            graphics.DrawEllipse(pen, (RectangleF)circle);
        }

        #endregion

        #region DrawArc

        /// <summary>
        /// Draw a circular arc.
        /// </summary>
        public static void DrawArc(this Graphics graphics, Colour colour, float width, ArcF arc)
        {
            if (width.Equals((float)1.0))
            {
                // This is the same width-1 shortcut. CircleBounds is the bounding square of the
                // arc's full circle, and Start and Sweep are passed through unchanged in degrees.
                graphics.DrawArc(colour, arc.CircleBounds, arc.Start, arc.Sweep);
                return;
            }

            var pen = new Pen(colour, width);
            graphics.DrawArc(pen, arc.CircleBounds, arc.Start, arc.Sweep);
            pen.Dispose();
        }

        public static void DrawArc(this Graphics graphics, Pen pen, ArcF arc)
        {
            graphics.DrawArc(pen, arc.CircleBounds, arc.Start, arc.Sweep);
        }

        #endregion

        #region DrawEllipse variations

        /// <summary>
        /// Draw an elliptical arc.
        /// </summary>
        /// <param name="colour">Colour to use.</param>
        /// <param name="width">Line width;</param>
        /// <param name="ellipse">Ellipse defining geometry.</param>
        public static void DrawEllipse(this Graphics graphics, Colour colour, float width, EllipseF ellipse)
        {
            // Unlike DrawLine and DrawCircle, this overload has no width-1 shortcut: it always
            // creates a pen and disposes it.
            using (var pen = new Pen(colour, width))
                DrawEllipse(graphics, pen, ellipse);
        }

        /// <summary>
        /// Draw an elliptical arc.
        /// </summary>
        /// <param name="pen">Pen to use.</param>
        /// <param name="ellipse">Ellipse defining geometry.</param>
        public static void DrawEllipse(this Graphics graphics, Pen pen, EllipseF ellipse)
        {
            // Axis-aligned ellipses use the native outline call. Rotated ones are stroked along
            // the path from EllipseF.ToPath, mirroring FillEllipse.
            if (ellipse.Angle.Equals((float)0.0))
            {
                var bounds = RectangleF.FromCenter(ellipse.Centre, new SizeF(2 * ellipse.RadiusX, 2 * ellipse.RadiusY));
                graphics.DrawEllipse(pen, bounds);
            }
            else
            {
                var path = ellipse.ToPath();
                graphics.DrawPath(pen, path);
            }
        }

        #endregion

        #endregion

        #region DrawBezier

        /// <summary>
        /// Draw a cubic bezier curve.
        /// </summary>
        /// <param name="pen">Drawing pen to use.</param>
        /// <param name="bezier">Bezier curve to draw; must be valid.</param>
        public static void DrawBezier(this Graphics graphics, Pen pen, BezierF bezier)
        {
            // An invalid curve is skipped silently instead of raising an error.
            if (!bezier.IsValid)
                return;

            using (var path = new GraphicsPath())
            {
                path.AddBezier(bezier.P0, bezier.P1, bezier.P2, bezier.P3);
                graphics.DrawPath(pen, path);
            }
        }

        #endregion

        #region Slab

        public static void DrawShape(this Graphics graphics, SlabF slab, Colour colour)
        {
            // Shade(colour) derives the full set of fill, edge, glint and text colours from one
            // colour. How it does so is decided inside Shade.
            DrawShape(graphics, slab, new Shade(colour));
        }
        public static void DrawShape(this Graphics graphics, SlabF slab, Shade colour)
        {
            // A slab with empty bounds draws nothing.
            if (slab.Bounds.IsEmpty) return;

            // A slab with all corners square is drawn from plain rectangles. Any rounded corner
            // switches to the path-based renderer.
            if (slab.Corners.AllZero) DrawSlabWithoutCorners(graphics, slab, colour);
            else DrawSlabWithCorners(graphics, slab, colour);
        }
        /// <summary>
        /// Paints the layers in order, skipping each layer whose colour is fully transparent: the
        /// top face (Apex), the side strip when the slab has thickness, a glint line, an optional
        /// overlay on the apex, and finally the outline around Bounds. The outline has no alpha
        /// check in this variant.
        /// </summary>
        static void DrawSlabWithoutCorners(Graphics graphics, SlabF slab, Shade colour)
        {
            if (colour.Apex.A != 0F) graphics.FillRectangle(colour.Apex, slab.Apex);
            if (colour.Slab.A != 0F && slab.Thickness > 0F) graphics.FillRectangle(colour.Slab, slab.Side);
            // The glint needs more than half a unit of thickness. It is a one-unit line across the
            // apex's bottom edge, stroked with a radial gradient centred at the bottom middle, so
            // it is brightest there and fades toward both corners.
            if (colour.Glint.A != 0F && slab.Thickness > 0.5F)
            {
                var p0 = slab.Apex.BottomLeft;
                var p1 = slab.Apex.MiddleBottom;
                var p2 = slab.Apex.BottomRight;
                using (var glintBrush = CreateFadingGlintBrush(slab.Apex, p1, colour.Glint))
                using (var glintPen = new Pen(glintBrush, 1))
                    graphics.DrawLine(glintPen, p0, p2);
            }

            // The overlay brush is built from Shade.Overlay at the point of use and fills only the
            // apex, on top of the glint.
            if (colour.Overlay.IsAssigned)
                graphics.FillRectangle(colour.Overlay.CreateBrush(), slab.Apex);
            graphics.DrawRectangle(colour.Edge, slab.Bounds);
        }
        /// <summary>
        /// Paints the same layers as the square version, using SidePath, ApexPath, EdgePath and
        /// FormPath. Here the side is filled before the apex, the outline is skipped when Edge is
        /// transparent, and each path is disposed straight after use.
        /// </summary>
        static void DrawSlabWithCorners(Graphics graphics, SlabF slab, Shade colour)
        {
            if (colour.Slab.A != 0F && slab.Thickness > 0F)
            {
                using (var path = slab.SidePath)
                    graphics.FillPath(colour.Slab, path);
            }
            if (colour.Apex.A != 0F)
            {
                using (var path = slab.ApexPath)
                    graphics.FillPath(colour.Apex, path);
            }
            if (colour.Glint.A != 0F && slab.Thickness > 0.5F)
            {
                using (var path = slab.EdgePath)
                using (var brush = CreateFadingGlintBrush(slab.Apex, slab.Apex.MiddleBottom, colour.Glint))
                using (var pen = new Pen(brush, 1))
                    graphics.DrawPath(pen, path);
            }
            if (colour.Overlay.IsAssigned)
            {
                using (var path = slab.ApexPath)
                    graphics.FillPath(colour.Overlay.CreateBrush(), path);
            }
            if (colour.Edge.A != 0F)
            {
                using (var path = slab.FormPath)
                    graphics.DrawPath(colour.Edge, path);
            }
        }
        public static void DrawShapeBackground(this Graphics graphics, SlabF slab, Shade colour)
        {
            // Keeps only the Apex and Slab fills and blanks edge, text, glint and overlay. Calling
            // DrawShapeBackground and then DrawShapeForeground paints the same layers as
            // DrawShape, and anything drawn between the two calls lands above the fills and below
            // the glint, overlay and outline.
            colour = new Shade(colour.Apex, colour.Slab, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, default);
            DrawShape(graphics, slab, colour);
        }
        public static void DrawShapeForeground(this Graphics graphics, SlabF slab, Shade colour)
        {
            // Blanks the Apex and Slab fills and keeps everything else, the counterpart of
            // DrawShapeBackground.
            colour = new Shade(Colors.Transparent, Colors.Transparent, colour.Edge, colour.Text, colour.TextY, colour.TextZ, colour.Glint, colour.Overlay);
            DrawShape(graphics, slab, colour);
        }

        #endregion

        #region Balloon

        public static void DrawShape(this Graphics graphics, BalloonF balloon, Colour colour)
        {
            DrawShape(graphics, balloon, new Shade(colour));
        }
        /// <summary>
        /// Balloon layers: when the balloon has thickness, the whole form is filled with Slab and
        /// the tip's shadow region with Slab darkened by 0.3. Then come the apex, a glint along
        /// EdgePath centred on the tip's middle vertex, and the outline. The overlay is applied
        /// only inside the Edge branch, so a transparent edge also suppresses the overlay.
        /// </summary>
        public static void DrawShape(this Graphics graphics, BalloonF balloon, Shade shade)
        {
            // A balloon with empty bounds draws nothing.
            if (balloon.Bounds.IsEmpty) return;

            if (balloon.Thickness > 0.0f)
            {
                using (var path = balloon.FormPath)
                    graphics.FillPath(shade.Slab, path);

                using (var path = balloon.TipShadowPath)
                    graphics.FillPath(shade.Slab.Darken(0.3f), path);
            }

            if (shade.Apex.A > 0f)
            {
                using (var path = balloon.ApexPath)
                    graphics.FillPath(shade.Apex, path);
            }

            if (shade.Glint.A > 0f && balloon.Thickness > 0.5f)
            {
                using (var path = balloon.EdgePath)
                using (var brush = CreateFadingGlintBrush(balloon.Apex, balloon.VertexAt(BalloonVertex.TipMiddle), shade.Glint))
                using (var pen = new Pen(brush, 1.0f))
                    graphics.DrawPath(pen, path);
            }

            if (shade.Edge.A > 0f)
            {
                using (var path = balloon.FormPath)
                {
                    if (shade.Overlay.IsAssigned)
                        graphics.FillPath(shade.Overlay.CreateBrush(), path);

                    graphics.DrawPath(shade.Edge, path);
                }
            }
        }
        public static void DrawBalloonLabel(this Graphics graphics, PointF tip, string text, Font font, Colour colour)
        {
            DrawBalloonLabel(graphics, tip, text, font, new Shade(colour));
        }
        /// <summary>
        /// Draws a label shaped like a speech balloon, with its tip at tip and the text centred in
        /// the balloon's top face.
        /// </summary>
        public static void DrawBalloonLabel(this Graphics graphics, PointF tip, string text, Font font = null, Shade shade = default, SizeF? size = default, float scale = 1F)
        {
            // An omitted font falls back to the standard normal sans font. An omitted size becomes
            // the text's measured size plus 4 by 2 units of padding.
            font ??= StandardFonts.Sans(FontSize.Normal, FontStyle.None);
            size ??= font.MeasureString(text) + (SizeF)new Size(4, 2);
            // A scale other than 1 multiplies the size (explicit or measured), the font size, and
            // the apex, tip radius and tip length below. For example, scale 2 turns the 2-unit
            // apex into 4 and the 4-unit tip into 8.
            if (!scale.Equals(1F))
            {
                size *= scale;
                font = font.Resize(font.Size * scale);
            }

            var apexSize = 2 * scale;
            var tipRadius = 1.5F * scale;
            var tipLength = 4 * scale;

            var balloon = new BalloonF(tip, size.Value, tipRadius, apexSize, tipLength);
            // An omitted shade becomes one derived from light grey, and its Text colour draws the
            // label.
            shade ??= new Shade(Colors.LightGrey);
            DrawShape(graphics, balloon, shade);
            DrawCenteredText(graphics, balloon.Apex.Center, font, shade.Text, text);
        }

        #endregion

        #region Disc

        public static void DrawShape(this Graphics graphics, DiscF disc, Colour colour)
        {
            DrawShape(graphics, disc, new Shade(colour));
        }
        /// <summary>
        /// Disc layers: a side form filled with a horizontal gradient from Slab lightened by 0.2 to
        /// Slab darkened by 0.2 when thickness is positive, then the apex circle in Apex, an edge
        /// glint when thickness exceeds 0.5, and finally the outline of the form in Edge.
        /// </summary>
        public static void DrawShape(this Graphics graphics, DiscF disc, Shade colour)
        {
            // A disc with an empty apex draws nothing.
            if (disc.Apex.IsEmpty) return;

            if (disc.Thickness > 0F)
            {
                var lighter = colour.Slab.Lighten(0.2f);
                var darker = colour.Slab.Darken(0.2f);
                using (var path = disc.FormPath)
                using (var brush = new LinearGradientBrush(disc.Bounds, lighter, darker, 0))
                    graphics.FillPath(brush, path);
            }

            FillCircle(graphics, colour.Apex, disc.Apex);
            if (disc.Thickness > 0.5F)
            {
                using (var path = disc.EdgePath)
                {
                    if (colour.Glint.A > 0F)
                    {
                        // The glint gradient is centred on the apex point at 90 degrees. Its
                        // radius is taken from the width of the apex's bounding square.
                        using (var brush = CreateFadingGlintBrush((RectangleF)disc.Apex, disc.Apex.PointAt(90F), colour.Glint))
                        using (var pen = new Pen(brush, 1))
                            graphics.DrawPath(pen, path);
                    }
                    else graphics.DrawPath(colour.Glint, path);
                }
            }

            using (var path = disc.FormPath)
                graphics.DrawPath(colour.Edge, path);
        }

        #endregion

        #region Triangle

        public static void DrawShape(this Graphics graphics, TriangleF triangle, Colour colour)
        {
            DrawShape(graphics, triangle, new Shade(colour));
        }
        public static void DrawShape(this Graphics graphics, TriangleF triangle, Shade colour)
        {
            // A triangle of zero size draws nothing.
            if (triangle.Size.Equals(0F)) return;

            // A zero corner radius draws the triangle from polygons. Any other radius uses the
            // path-based renderer.
            if (triangle.Corners.Equals(0F)) DrawTriangleWithoutCorners(graphics, triangle, colour);
            else DrawTriangleWithCorners(graphics, triangle, colour);
        }
        static void DrawTriangleWithoutCorners(Graphics graphics, TriangleF triangle, Shade colour)
        {
            // The square-cornered triangle uses five vertices: three for the top face (p0 lower
            // left, p1 lower right, p2 tip) and the two lower corners of the slab beneath it (p3,
            // p4).
            var p0 = triangle.VertexAt(TriangleVertex.ApexLowerLeft);
            var p1 = triangle.VertexAt(TriangleVertex.ApexLowerRight);
            var p2 = triangle.VertexAt(TriangleVertex.ApexUpperTip);
            var p3 = triangle.VertexAt(TriangleVertex.SlabLowerLeft);
            var p4 = triangle.VertexAt(TriangleVertex.SlabLowerRight);
            if (triangle.Thickness > 0F)
            {
                // The slab is a rectangle under the apex's base, spanning p0 to p1 horizontally
                // and extending Thickness below the base.
                var box = RectangleF.FromSides(p0.X, p0.Y, p1.X, p0.Y + triangle.Thickness);
                graphics.FillRectangle(colour.Slab, box);
            }
            // The apex is filled after the slab so it sits on top where they touch.
            graphics.FillPolygon(colour.Apex, p0, p1, p2);
            if (triangle.Thickness > 0.5F)
            {
                if (colour.Glint.A > 0F)
                {
                    // The glint is the base line from p0 to p1, brightest around the triangle's
                    // Base point and fading outward.
                    using (var brush = CreateFadingGlintBrush(triangle.Bounds, triangle.Base, colour.Glint))
                    using (var pen = new Pen(brush, 1f))
                        graphics.DrawLine(pen, p0, p1);
                }
                else graphics.DrawLine(colour.Glint, p0, p1);
            }
            // The outline runs down the left slab side, across the slab bottom, up the right side
            // and on to the tip, then closes back to p0, enclosing apex and slab in one polygon.
            graphics.DrawPolygon(colour.Edge, p0, p3, p4, p1, p2);
        }
        /// <summary>
        /// Rounded variant: the slab fill uses the whole FormPath, the apex path is filled over it,
        /// and then come the glint along EdgePath and the outline. FormPath is held for the whole
        /// method because it is both filled and stroked.
        /// </summary>
        static void DrawTriangleWithCorners(Graphics graphics, TriangleF triangle, Shade colour)
        {
            using (var path = triangle.FormPath)
            {
                if (triangle.Thickness > 0F)
                    graphics.FillPath(colour.Slab, path);
                using (var inner = triangle.ApexPath)
                    graphics.FillPath(colour.Apex, inner);
                if (triangle.Thickness > 0.5F)
                {
                    using (var glint = triangle.EdgePath)
                    {
                        if (colour.Glint.A > 0F)
                        {
                            using (var brush = CreateFadingGlintBrush(triangle.Bounds, triangle.Base, colour.Glint))
                            using (var pen = new Pen(brush, 1f))
                                graphics.DrawPath(pen, glint);
                        }
                        else graphics.DrawPath(colour.Glint, glint);
                    }
                }
                graphics.DrawPath(colour.Edge, path);
            }
        }

        #endregion

        /// <summary>
        /// Builds a radial gradient from the given colour at origin to the same colour at zero
        /// alpha. Both radii are 0.9 of the bounds width, so the fade is circular; for example, a
        /// 100-wide apex fades out 90 units from origin. The caller owns the brush and disposes it.
        /// </summary>
        static Brush CreateFadingGlintBrush(RectangleF bounds, PointF origin, Colour centralColour)
        {
            var outerColour = centralColour.WithA(0F);
            var outerRadius = new SizeF(0.9F * bounds.Width, 0.9F * bounds.Width);
            return new RadialGradientBrush(centralColour, outerColour, origin, origin, outerRadius);
        }

        #region Boxes

        /// <summary>
        /// Draw a 3D axonometric a box using a single edge pen.
        /// </summary>
        public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen edges)
        {
            // This overload rejects a null pen. The three-pen overload instead treats a null pen
            // as a request to skip that group of edges.
            if (edges is null) throw new ArgumentNullException(nameof(edges));
            DrawBox(graphics, box, edges, edges, edges);
        }

        /// <summary>
        /// Draw a 3D axonometric box using a visible edge colour and
        /// a hidden edge colour.
        /// </summary>
        public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen visible, Pen hidden)
        {
            DrawBox(graphics, box, visible, visible, hidden);
        }

        /// <summary>
        /// Draw a 3D axonometric box using a silhouette colour, an interior colour, and
        /// a hidden edge colour.
        /// </summary>
        public static void DrawBox(this Graphics graphics, BoxFAxo box, Pen silhouette, Pen interior, Pen hidden)
        {
            // Hidden edges are drawn first, interior edges next and the silhouette last, so
            // visible lines cover hidden ones where they cross. The three hidden edges meet at
            // vertex 3 and the three interior edges at vertex 5.
            if (hidden is not null)
            {
                graphics.DrawLine(hidden, box[3], box[0]);
                graphics.DrawLine(hidden, box[3], box[2]);
                graphics.DrawLine(hidden, box[3], box[7]);
            }

            if (interior is not null)
            {
                graphics.DrawLine(interior, box[5], box[4]);
                graphics.DrawLine(interior, box[5], box[1]);
                graphics.DrawLine(interior, box[5], box[6]);
            }

            // The silhouette is the closed outline 0, 1, 2, 6, 7, 4 and back to 0. Vertices 3 and
            // 5 are not on it.
            if (silhouette is not null)
                graphics.DrawLines(silhouette, box[0], box[1], box[2], box[6], box[7], box[4], box[0]);
        }

        /// <summary>
        /// Fill an axonometric box with a specific colour.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="box">Box to fill.</param>
        /// <param name="colour">Colour to use.</param>
        public static void FillBox(this Graphics graphics, BoxFAxo box, Colour colour)
        {
            // The default shading amount is 0.25.
            FillBox(graphics, box, colour, 0.25F);
        }

        /// <summary>
        /// Fill an axonometric box with a specific colour and matching dependent shading.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="box">Box to fill.</param>
        /// <param name="colour">Primary colour to use.</param>
        /// <param name="shading">Amount of shading -- positive values means dapples get brighter and darkers get darker -- to apply.</param>
        public static void FillBox(this Graphics graphics, BoxFAxo box, Colour colour, float shading)
        {
            // The front face keeps the base colour, the right face gets the lightened colour and
            // the top face the darkened one.
            FillBox(graphics, box, colour, colour.Lighten(shading), colour.Darken(shading));
        }

        /// <summary>
        /// Fill an axonometric box with three colours.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="box">Box to fill.</param>
        /// <param name="front">Colour for the front face.</param>
        /// <param name="right">Colour for the right face.</param>
        /// <param name="top">Colour for the top face.</param>
        public static void FillBox(this Graphics graphics, BoxFAxo box, Colour front, Colour right, Colour top)
        {
            // The top face is filled first, then the right, then the front, so the front overlaps
            // the others along shared edges. Faces with zero alpha are skipped.
            if (top.A > 0f)  graphics.FillPolygon(top,   box[4], box[5], box[6], box[7]);
            if (right.A > 0) graphics.FillPolygon(right, box[1], box[2], box[6], box[5]);
            if (front.A > 0) graphics.FillPolygon(front, box[0], box[1], box[5], box[4]);
        }


        /// <summary>
        /// Fill an axonometric box with six colours.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="box">Box to fill.</param>
        /// <param name="faceColours">Six colours corresponding to face colours, ordered according to the clockwise enumeration of points used to
        /// specify the bounding box, beginning with the bottom face and ending with the left face.</param>
        public static void FillBox(this Graphics graphics, BoxFAxo box, params Colour[] faceColours)
        {
            // The params array must hold exactly six colours. Faces are filled in index order,
            // each later face over the earlier ones; indices 3, 4 and 5 use the same vertex sets
            // as the top, right and front faces of the three-colour overload.
            if (faceColours.Length != 6)
                throw new ArgumentException("Face colour array must contain exactly six elements.");
            if (faceColours[0].A > 0f) graphics.FillPolygon(faceColours[0], box[0], box[3], box[7], box[4]);
            if (faceColours[1].A > 0f) graphics.FillPolygon(faceColours[1], box[0], box[1], box[2], box[3]);
            if (faceColours[2].A > 0f) graphics.FillPolygon(faceColours[2], box[3], box[2], box[6], box[7]);
            if (faceColours[3].A > 0f) graphics.FillPolygon(faceColours[3], box[4], box[5], box[6], box[7]);
            if (faceColours[4].A > 0f) graphics.FillPolygon(faceColours[4], box[1], box[2], box[6], box[5]);
            if (faceColours[5].A > 0f) graphics.FillPolygon(faceColours[5], box[0], box[1], box[5], box[4]);
        }

        #endregion
        #region Cylinder

        /// <summary>
        /// Draw an axonometric cylinder using one colour.
        /// </summary>
        public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen edges)
        {
            // Uses a single pen for all three edge groups, viewed from above.
            DrawCylinder(graphics, cylinder, edges, edges, edges, true);
        }

        /// <summary>
        /// Draw an axonometric cylinder using a visible edge colour, a hidden edge colour, and an axis display flag.
        /// </summary>
        public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen visible, Pen hidden, bool fromAbove)
        {
            DrawCylinder(graphics, cylinder, visible, visible, hidden, fromAbove);
        }

        /// <summary>
        /// Draw an axonometric cylinder using a silhouette colour, an interior colour, a hidden edge colour, and an axis display flag.
        /// </summary>
        public static void DrawCylinder(this Graphics graphics, CylinderFAxo cylinder, Pen silhouette, Pen interior, Pen hidden, bool fromAbove)
        {
            // With y pointing down and angles measured clockwise, 180 to 360 is the upper half of
            // an ellipse and 0 to 180 the lower half. From above, the back half of the base is
            // hidden and the front half of the top, trimmed 20 degrees at each end, is interior;
            // from below the two faces swap roles.
            if (fromAbove)
            {
                if (hidden is not null) graphics.DrawArc(hidden, cylinder.FaceLower, 180.0F, 180.0F);    // hidden base
                if (interior is not null) graphics.DrawArc(interior, cylinder.FaceUpper, 20.0F, 140.0F); // interior top
            }
            else
            {
                if (hidden is not null) graphics.DrawArc(hidden, cylinder.FaceUpper, 0.0F, 180.0F);    // hidden top
                if (interior is not null) graphics.DrawArc(interior, cylinder.FaceLower, 200.0F, 140.0F); // interior base
            }

            if (silhouette is not null)
            {
                // The silhouette is the top half of the upper ellipse followed by the bottom half
                // of the lower one. Adding the second arc connects the right ends with a line, and
                // CloseFigure joins the left ends.
                var path = new GraphicsPath();
                path.AddArc(cylinder.FaceUpper, 180.0F, 180.0F);
                path.AddArc(cylinder.FaceLower, 0.0F, 180.0F);
                path.CloseFigure();
                graphics.DrawPath(silhouette, path);
                path.Dispose();
            }
        }

        /// <summary>
        /// Fill an axonometric cylinder with a specific colour.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="cylinder">Cylinder to fill.</param>
        /// <param name="colour">Colour to use.</param>
        /// <param name="fromAbove">Flag deciding if fill is from above (lighter cap).</param>
        public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Colour colour, bool fromAbove)
        {
            // The default shading amount is 0.25.
            FillCylinder(graphics, cylinder, colour, 0.25F, fromAbove);
        }

        /// <summary>
        /// Fill an axonometric cylinder with a specific colour and matching dependent shading.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="cylinder">Cylinder to fill.</param>
        /// <param name="colour">Colour to use.</param>
        /// <param name="shading">Amount of shading (i.e., delta intensity) to apply.</param>
        /// <param name="fromAbove">Flag deciding if fill is from above (lighter cap).</param>
        public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Colour colour, float shading, bool fromAbove)
        {
            // From above, the cap is lightened and the sides run from the base colour on the left
            // to darkened on the right. From below, the cap and the right side are both darkened.
            if (fromAbove)
                FillCylinder(graphics, cylinder, colour.Lighten(shading), colour, colour.Darken(shading), true);
            else
                FillCylinder(graphics, cylinder, colour.Darken(shading), colour, colour.Darken(shading), false);
        }

        /// <summary>
        /// Fill an axonometric cylinder with three colours.
        /// </summary>
        /// <param name="graphics">Target graphics.</param>
        /// <param name="cylinder">Cylinder to fill.</param>
        /// <param name="cap">Colour for the cap.</param>
        /// <param name="sideLeft">Colour for the left side.</param>
        /// <param name="sideRight">Colour for the right side.</param>
        /// <param name="fromAbove">Flag deciding if fill is from above (lighter cap).</param>
        public static void FillCylinder(this Graphics graphics, CylinderFAxo cylinder, Colour cap, Colour sideLeft, Colour sideRight, bool fromAbove)
        {
            // fill sides
            var path = new GraphicsPath();
            path.AddArc(cylinder.FaceUpper, 180.0F, 180.0F);
            path.AddArc(cylinder.FaceLower, 0.0F, 180.0F);
            path.CloseFigure();

            // Equal side colours use a plain fill. Otherwise a horizontal gradient runs along the
            // bounds' top edge from left to right, and Reflect wrap mirrors it beyond those ends
            // instead of repeating it.
            if (sideLeft == sideRight)
            {
                graphics.FillPath(sideLeft, path);
            }
            else
            { 
                var sideGradient = new LinearGradientBrush(sideLeft, sideRight, cylinder.Bounds.TopLeft, cylinder.Bounds.TopRight)
                {
                    Wrap = GradientWrapMode.Reflect
                };
                graphics.FillPath(sideGradient, path);

                sideGradient.Dispose();
            }
            // The cap ellipse is filled after the side path, so it covers that face's arc of the
            // sides.
            path.Dispose();

            // fill cap
            if (fromAbove)
                graphics.FillEllipse(cap, cylinder.FaceUpper);
            else
                graphics.FillEllipse(cap, cylinder.FaceLower);
        }

        #endregion
        #region Fading

        /// <summary>
        /// Draw a linef that gradually fades in transparency from one point to the other.
        /// </summary>
        public static void DrawFadingLine(this Graphics graphics, Colour colour, PointF p0, PointF p1, float width)
        {
            // The tip colour defaults to the same colour at zero alpha.
            DrawFadingLine(graphics, colour, colour.WithA(0.0F), p0, p1, width);
        }

        public static void DrawFadingLine(this Graphics graphics, Colour colour, Colour colourTip, PointF p0, PointF p1, float width)
        {
            // Coincident points would give a zero-length gradient, so nothing is drawn.
            if (p0.Equals(p1)) return;

            // The gradient runs from colourTip at p0 to the full colour at the midpoint, and
            // Reflect mirrors it past the midpoint. As a result p1 is colourTip again, and the
            // line is strongest in the middle and fades toward both ends.
            using (var gradient = new LinearGradientBrush(colourTip, colour, p0, 0.5F * p0 + 0.5F * p1))
            {
                gradient.Wrap = GradientWrapMode.Reflect;

                using (var pen = new Pen(gradient, width))
                    graphics.DrawLine(pen, p0, p1);
            }
        }

        /// <summary>
        /// Draw a fading arc that gradually fades in transparency from the centre of its parent circle.
        /// </summary>
        public static void DrawFadingArc(this Graphics graphics, Colour colour, ArcF arc, float width)
        {
            // The tip colour defaults to the same colour at zero alpha.
            DrawFadingArc(graphics, colour, colour.WithA(0.0F), arc, width);
        }

        public static void DrawFadingArc(this Graphics graphics, Colour colour, Colour colourTip, ArcF arc, float width)
        {
            // An arc with zero sweep has no length, so nothing is drawn.
            if (arc.Sweep.Equals(0.0F)) return;

            // The radial gradient is centred on the arc's midpoint, with a radius equal to the
            // chord from there to the start. Both arc ends lie at that distance, so the arc is
            // full colour in the middle and reaches colourTip at both ends.
            var c = arc.PointAt(arc.Start + 0.5F * arc.Sweep);
            var p0 = arc.PointAt(arc.Start);

            using (var gradient = new RadialGradientBrush(colour, colourTip, c, c, new SizeF(c.Distance(p0), c.Distance(p0))))
            {
                gradient.Wrap = GradientWrapMode.Reflect;

                using (var pen = new Pen(gradient, width))
                    graphics.DrawArc(pen, arc);
            }
        }

        #endregion

        #region PointDiamond

        public static void FillDiamond(this Graphics graphics, Colour colour, Point centre, int radius)
        {
            // The integer overloads convert centre and radius to floating point and forward to the
            // PointF versions.
            var fullCentre = (PointF)centre;
            FillDiamond(graphics, colour, fullCentre, (float)radius);
        }

        public static void FillDiamond(this Graphics graphics, Colour colour, PointF centre, float radius)
        {
            // The vertices run right, down, left and up (y pointing down), each radius units from
            // the centre, so radius is half of each diagonal.
            var p0 = new PointF(centre.X + radius, centre.Y);
            var p1 = new PointF(centre.X, centre.Y + radius);
            var p2 = new PointF(centre.X - radius, centre.Y);
            var p3 = new PointF(centre.X, centre.Y - radius);

            graphics.FillPolygon(colour, p0, p1, p2, p3);
        }

        public static void FillDiamond(this Graphics graphics, Brush brush, Point centre, int radius)
        {
            var fullCentre = (PointF)centre;
            FillDiamond(graphics, brush, fullCentre, (float)radius);
        }

        public static void FillDiamond(this Graphics graphics, Brush brush, PointF centre, float radius)
        {
            var p0 = new PointF(centre.X + radius, centre.Y);
            var p1 = new PointF(centre.X, centre.Y + radius);
            var p2 = new PointF(centre.X - radius, centre.Y);
            var p3 = new PointF(centre.X, centre.Y - radius);

            graphics.FillPolygon(brush, p0, p1, p2, p3);
        }

        public static void FillPartialDiamond(this Graphics graphics, Colour colour, DiamondPortion portion, Point centre, int radius)
        {
            var fullCentre = (PointF)centre;
            FillPartialDiamond(graphics, colour, portion, fullCentre, (float)radius);
        }

        public static void FillPartialDiamond(this Graphics graphics, Colour colour, DiamondPortion portion, PointF centre, float radius)
        {
            graphics.FillPolygon(colour, PartialDiamond(centre, radius, portion));
        }

        public static void FillPartialDiamond(this Graphics graphics, Brush brush, DiamondPortion portion, Point centre, int radius)
        {
            var fullCentre = (PointF)centre;
            FillPartialDiamond(graphics, brush, portion, fullCentre, (float)radius);
        }

        public static void FillPartialDiamond(this Graphics graphics, Brush brush, DiamondPortion portion, PointF centre, float radius)
        {
            graphics.FillPolygon(brush, PartialDiamond(centre, radius, portion));
        }

        /// <summary>
        /// p0 to p3 are the right, bottom, left and top vertices. Full returns all four. Each half
        /// drops one vertex (East drops right p0, North drops bottom p1, West drops left p2, South
        /// drops top p3), and each quarter is the centre plus two neighbouring vertices. Any other
        /// value throws.
        /// </summary>
        static PointF[] PartialDiamond(PointF c, float r, DiamondPortion portion)
        {
            var p0 = new PointF(c.X + r, c.Y);
            var p1 = new PointF(c.X, c.Y + r);
            var p2 = new PointF(c.X - r, c.Y);
            var p3 = new PointF(c.X, c.Y - r);

            switch (portion)
            {
                case DiamondPortion.Full: return new PointF[] { p3, p2, p1, p0 };
                case DiamondPortion.East: return new PointF[] { p3, p2, p1 };
                case DiamondPortion.North: return new PointF[] { p3, p2, p0 };
                case DiamondPortion.West: return new PointF[] { p3, p1, p0 };
                case DiamondPortion.South: return new PointF[] { p2, p1, p0 };
                case DiamondPortion.NorthEast: return new PointF[] { c, p3, p2 };
                case DiamondPortion.NorthWest: return new PointF[] { c, p0, p3 };
                case DiamondPortion.SouthEast: return new PointF[] { c, p2, p1 };
                case DiamondPortion.SouthWest: return new PointF[] { c, p1, p0 };
            }
            throw new ArgumentException("Unknown diamond portion: " + portion.ToString());
        }

        #endregion

        #region DrawCenteredText

        public static void DrawCenteredText(this Graphics graphics, PointF centre, Font font, Colour colour, string text)
        {
            // A transparent colour or blank text draws nothing.
            if (colour.A <= 0F) return;
            if (string.IsNullOrWhiteSpace(text)) return;

            var size = graphics.MeasureString(font, text);
            // Subtracting half the measured size turns the centre into the text's top-left corner.
            // For example, text measuring 40 by 12 centred at (100,50) is drawn from (80,44).
            var bounds = centre - 0.5F * size;
            graphics.DrawText(font, colour, bounds, text);
        }

        public static void DrawCenteredText(this Graphics graphics, PointF centre, Font font, Brush fill, string text)
        {
            // The brush overload skips blank text but, unlike the colour overload, has no alpha
            // check.
            if (string.IsNullOrWhiteSpace(text)) return;

            var size = graphics.MeasureString(font, text);
            var bounds = centre - 0.5F * size;
            graphics.DrawText(font, fill, bounds, text);
        }

        public static void DrawSunkenText(this Graphics graphics, PointF centre, Font font, Colour colour, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;

            var size = graphics.MeasureString(font, text);
            var bounds = centre - 0.5F * size;
            // Draws three passes: a faint dark copy one unit up and to the left, a brighter copy
            // one unit down and to the right, and then the text itself on top.
            graphics.DrawText(font, new Colour(0f, 0f, 0f, 0.2f), bounds - new SizeF(1f, 1f), text);
            graphics.DrawText(font, new Colour(1f, 1f, 1f, 0.5f), bounds + new SizeF(1f, 1f), text);
            graphics.DrawText(font, colour, bounds, text);
        }


        #endregion
        #region Key-Value List

        /// <summary>
        /// Draw a collection of key/value strings in a right-aligned string.
        /// </summary>
        public static void DrawKeyValueList(this Graphics graphics,
          RectangleF frame, Font fontKey, Font fontValue,
          Colour colourKey, Colour colourValue,
          IEnumerable<StringKeyValueItem> items)
        {
            if (graphics is null) throw new ArgumentNullException(nameof(graphics));
            if (fontKey is null) throw new ArgumentNullException(nameof(fontKey));
            if (fontValue is null) throw new ArgumentNullException(nameof(fontValue));
            if (items is null) throw new ArgumentNullException(nameof(items));

            // A frame of zero or negative width draws nothing. The null checks above still run
            // first.
            if (frame.Width <= 0F) return;

            // set drawing clip
            graphics.SetClip(frame);

            // get maximum width of all the key strings
            float maxWidth = 0;
            // items is enumerated twice, once to size the key column and once to draw, so it must
            // yield the same sequence both times.
            foreach (var item in items)
            {
                var s = graphics.MeasureString(fontKey, item.Key);
                maxWidth = Math.Max(maxWidth, s.Width);
            }
            // The key column is the widest key plus 10: keys end 5 units short of it and values
            // start right at it. Example: a widest key of 50 gives maxWidth 60, so a 30-wide key
            // is drawn from X+25 to X+55 and its value from X+60.
            maxWidth += 10F;

            // loop over key/value pairs and draw them
            float y = frame.Y;
            foreach (var item in items)
            {
                var pk = graphics.MeasureString(fontKey, item.Key);
                var pv = graphics.MeasureString(fontValue, item.Value);
                // Key and value share one bottom line at y1, which sits the taller of the two
                // measured heights below the current y.
                var height = Math.Max(pk.Height, pv.Height);

                float y1 = y + height;
                var pk1 = new PointF(frame.X + maxWidth - pk.Width - 5F, y1 - pk.Height);
                var pv1 = new PointF(frame.X + maxWidth, y1 - pv.Height);

                graphics.DrawText(fontKey, colourKey, pk1, item.Key);
                graphics.DrawText(fontValue, colourValue, pv1, item.Value);
                // Rows are separated by 2 units. An underlined row adds a 2-unit line one unit
                // below it and 5 more units of space.
                y = y1 + 2;

                if (item.Underline)
                {
                    using (var pen = new Pen(colourKey, 2F))
                        graphics.DrawLine(pen, frame.X + 5F, y + 1F, frame.Right - 5F, y + 1F);
                    y += 5;
                }
            }

            // The clip is reset rather than restored, so any clip set before the call is gone
            // afterwards.
            graphics.ResetClip();
        }

        #endregion
        #region Anchored Text

        public static void DrawAnchoredText(this Graphics graphics, Font font, Colour colour, string text, TextAnchor anchor, PointF point)
        {
            if (colour.A <= 0F) return;
            if (string.IsNullOrWhiteSpace(text)) return;

            var size = graphics.MeasureString(font, text);

            // Each anchor shifts the point so that the named corner or midpoint of the text box
            // lands on the given point, then falls through to UpperLeft to draw. Example:
            // LowerRight with text measuring 40 by 12 at (100,50) draws from (60,38).
            switch (anchor)
            {
                case TextAnchor.LowerLeft: point.Y -= 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreLeft: point.Y -= 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.LowerMiddle: point.X -= 0.5F * size.Width; point.Y -= 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreMiddle: point.X -= 0.5F * size.Width; point.Y -= 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperMiddle: point.X -= 0.5F * size.Width; goto case TextAnchor.UpperLeft;
                case TextAnchor.LowerRight: point.X -= 1.0F * size.Width; point.Y -= 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreRight: point.X -= 1.0F * size.Width; point.Y -= 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperRight: point.X -= 1.0F * size.Width; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperLeft:
                    graphics.DrawText(font, colour, point, text);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(anchor), anchor, null);
            }
        }

        public static void DrawAngledText(this Graphics graphics, Font font, Colour colour, string text, TextAnchor anchor, PointF point, float angle)
        {
            if (colour.A <= 0F) return;
            if (string.IsNullOrWhiteSpace(text)) return;

            var size = graphics.MeasureString(font, text);

            // nudge holds the offset from the text's top-left corner to the anchor, in the text's
            // own unrotated frame.
            PointF nudge = default;
            switch (anchor)
            {
                case TextAnchor.LowerLeft: nudge.Y = 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreLeft: nudge.Y = 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.LowerMiddle: nudge.X = 0.5F * size.Width; nudge.Y = 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreMiddle: nudge.X = 0.5F * size.Width; nudge.Y = 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperMiddle: nudge.X = 0.5F * size.Width; goto case TextAnchor.UpperLeft;
                case TextAnchor.LowerRight: nudge.X = 1.0F * size.Width; nudge.Y = 1.0F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.CentreRight: nudge.X = 1.0F * size.Width; nudge.Y = 0.5F * size.Height; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperRight: nudge.X = 1.0F * size.Width; goto case TextAnchor.UpperLeft;
                case TextAnchor.UpperLeft:
                    // The transform is saved, moved to point and rotated by angle degrees, so the
                    // text turns about the anchor. Drawing at minus nudge puts the anchor at the
                    // new origin, and disposing the saved state restores the caller's transform.
                    using (graphics.SaveTransformState())
                    {
                        graphics.TranslateTransform(point);
                        graphics.RotateTransform(angle);
                        graphics.DrawText(font, colour, -nudge.X, -nudge.Y, text);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(anchor), anchor, null);
            }
        }

        public static void DrawAngledText(this Graphics graphics, Font font, Colour colour, string text, PointF point, SizeF direction)
        {
            if (colour.A <= 0F) return;
            if (string.IsNullOrWhiteSpace(text)) return;

            // A zero direction falls back to pointing along positive x.
            if (direction.Width.Equals(0F))
            {
                if (direction.Height.Equals(0F))
                    direction = new SizeF(1F, 0F);
            }

            // Vertical directions skip atan2. The text is rotated by -90 degrees and anchored at
            // its right or left centre, so it lies along the ray from point in the given
            // direction.
            if (direction.Width.Equals(0F))
            {
                if (direction.Height > 0F) DrawAngledText(graphics, font, colour, text, TextAnchor.CentreRight, point, -90F);
                else DrawAngledText(graphics, font, colour, text, TextAnchor.CentreLeft, point, -90F);
                return;
            }

            // This is atan2 converted to degrees (180/pi). For leftward directions the text turns
            // another 180 degrees and is anchored at its right end, so it stays within 90 degrees
            // of upright and still extends from point along direction. Example: direction (-1,1)
            // gives 135 and is drawn at 315.
            var angle = (float)(57.29577951308232 * Math.Atan2(direction.Height, direction.Width));
            if (direction.Width > 0F) DrawAngledText(graphics, font, colour, text, TextAnchor.CentreLeft, point, angle);
            else DrawAngledText(graphics, font, colour, text, TextAnchor.CentreRight, point, angle + 180.0F);
        }

        #endregion

        #region Text in Frame

        /// <summary>
        /// Draw a single line text using preset formatting.
        /// </summary>
        public static void DrawTextInFrame(this Graphics graphics, Font font, Colour colour, string text, RectangleF frame, TextAlignment horizontal)
        {
            using (var brush = new SolidBrush(colour))
                DrawTextInFrame(graphics, font, brush, text, frame, horizontal);
        }

        /// <summary>
        /// Draw a single line text using preset formatting.
        /// </summary>
        public static void DrawTextInFrame(this Graphics graphics, Font font, Brush colour, string text, RectangleF frame, TextAlignment horizontal)
        {
            // Blank text draws nothing.
            if (string.IsNullOrWhiteSpace(text)) return;

            // Alignment values other than Left, Center and Right keep centre alignment.
            FormattedTextAlignment align = FormattedTextAlignment.Center;
            switch (horizontal)
            {
                case TextAlignment.Left: align = FormattedTextAlignment.Left; break;
                case TextAlignment.Center: align = FormattedTextAlignment.Center; break;
                case TextAlignment.Right: align = FormattedTextAlignment.Right; break;
            }

            // A maximum size with no wrapping keeps the text on one line and cuts it with an
            // ellipsis when it is wider than the frame.
            var fmt = new FormattedText
            {
                Text = text,
                Font = font,
                Alignment = align,
                ForegroundBrush = colour,
                MaximumSize = frame.Size,
                Wrap = FormattedTextWrapMode.None,
                Trimming = FormattedTextTrimming.CharacterEllipsis
            };
            try
            {
                var fsize = fmt.Measure();
                // The measured height centres the line vertically in the frame. Horizontal
                // placement comes from Alignment within MaximumSize, starting at frame.Left.
                var fy = frame.MiddleY - fsize.Height / 2.0f;
                graphics.DrawText(fmt, new PointF(frame.Left, fy));
            }
            finally { fmt?.Dispose(); }
        }

        /// <summary>
        /// Measure the size of each character in a string using an interface font.
        /// </summary>
        public static SizeF[] MeasureCharacterRanges(this Font font, string text)
        {
            // Each character is measured on its own, so the summed widths need not match a
            // measurement of the whole string. An empty string gives an empty array.
            var characterSizes = new SizeF[text.Length];
            for (int i = 0; i < text.Length; i++)
                characterSizes[i] = font.MeasureString(text[i].ToString());
            return characterSizes;
        }

        /// <summary>
        /// Measure the frames of each character in a string using an interface font.
        /// </summary>
        public static RectangleF[] MeasureCharacterRanges(this Font font, string text, PointF anchor)
        {
            var sizes = MeasureCharacterRanges(font, text);
            var ranges = new RectangleF[sizes.Length];

            for (int i = 0; i < sizes.Length; i++)
            {
                // The boxes are laid end to end from the anchor, and all share the anchor's top.
                ranges[i] = new RectangleF(anchor, sizes[i]);
                anchor.X += sizes[i].Width;
            }

            return ranges;
        }

        /// <summary>
        /// Measure the frames of each character in a string using an interface font.
        /// </summary>
        public static RectangleF[] MeasureCharacterRanges(this Font font, string text, RectangleF frame, TextAlignment horizontal)
        {
            // The total width and the tallest character decide placement: the run is centred
            // vertically in the frame and aligned horizontally as requested. Example: widths 5, 6
            // and 7 in a 40-wide frame at x 10, centred, start at 30 - 9 = 21. An unrecognised
            // alignment leaves x at 0.
            var sizes = MeasureCharacterRanges(font, text);

            float bounds = 0.0F;
            float height = 0.0F;
            foreach (var size in sizes)
            {
                bounds += size.Width;
                height = Math.Max(height, size.Height);
            }

            float x = 0.0F;
            float y = frame.MiddleY - height / 2.0F;

            switch (horizontal)
            {
                case TextAlignment.Left:
                    x = frame.Left;
                    break;
                case TextAlignment.Center:
                    x = frame.MiddleX - bounds / 2.0F;
                    break;
                case TextAlignment.Right:
                    x = frame.Right - bounds;
                    break;
            }

            var anchor = new PointF(x, y);

            var ranges = new RectangleF[sizes.Length];
            for (int i = 0; i < sizes.Length; i++)
            {
                ranges[i] = new RectangleF(anchor, sizes[i]);
                anchor.X += sizes[i].Width;
            }

            return ranges;
        }

        #endregion

        #region Matrix

        /// <summary>
        /// Draw a matrix in the specified region.
        /// </summary>
        public static void DrawMatrix(this Graphics graphics, Font font, Colour colour, RectangleF frame, int[][] matrix)
        {
            // Integer cells are converted with ToString and drawn through the string overload.
            var text = new string[matrix.Length][];
            for (int r = 0; r < matrix.Length; r++)
                text[r] = ArrayEx.Convert(matrix[r], (int val) => { return val.ToString(); });

            DrawMatrix(graphics, font, colour, frame, text);
        }

        /// <summary>
        /// Draw a matrix in the specified region.
        /// </summary>
        public static void DrawMatrix(this Graphics graphics, Font font, Colour colour, RectangleF frame, double[][] matrix)
        {
            // The default format 0.#### keeps at most four decimals and drops trailing zeros, so
            // 1.23456 becomes 1.2346 and 2.0 becomes 2.
            DrawMatrix(graphics, font, colour, frame, matrix, "0.####");
        }

        /// <summary>
        /// Draw a matrix in the specified region.
        /// </summary>
        public static void DrawMatrix(this Graphics graphics, Font font, Colour colour, RectangleF frame, double[][] matrix, string format)
        {
            // ToString(format) formats with the current culture.
            var text = new string[matrix.Length][];
            for (int r = 0; r < matrix.Length; r++)
                text[r] = ArrayEx.Convert(matrix[r], (double val) => { return val.ToString(format); });

            DrawMatrix(graphics, font, colour, frame, text);
        }

        /// <summary>
        /// Draw a matrix in the specified region.
        /// </summary>
        public static void DrawMatrix(this Graphics graphics, Font font, Colour colour, RectangleF frame, string[][] matrix)
        {
            var rows = matrix.Length;
            // The column count comes from the first row, so an empty matrix throws here. Every row
            // needs at least that many entries, and extra entries in longer rows are not drawn.
            var columns = matrix[0].Length;

            // w and h are the fractions of the frame taken by one column and one row, so cell c
            // spans c*w to (c+1)*w.
            var w = 1.0F / columns;
            var h = 1.0F / rows;

            for (int r = 0; r < rows; r++)
            {
                var rowValues = matrix[r];

                for (int c = 0; c < columns; c++)
                {
                    // Blank cells are skipped, which leaves an empty slot in the grid.
                    if (string.IsNullOrWhiteSpace(rowValues[c])) continue;

                    var cellFrame = frame.RectangleAt(c * w, (c + 1) * w, r * h, (r + 1) * h);
                    graphics.DrawCenteredText(cellFrame.Center, font, colour, rowValues[c]);
                }
            }

            using (var pen = new Pen(colour, 3f))
            {
                // Brackets are drawn on both sides with 3-unit lines, and their horizontal ends
                // are 20 percent of a column width. Example: a 300-wide frame with 3 columns gives
                // dx = 300 * (1/3) * 0.2 = 20.
                var dx = frame.Width * w * 0.2f;
                graphics.DrawLines(pen, frame.TopLeft.Move(dx, 0), frame.TopLeft, frame.BottomLeft, frame.BottomLeft.Move(dx, 0));
                graphics.DrawLines(pen, frame.TopRight.Move(-dx, 0), frame.TopRight, frame.BottomRight, frame.BottomRight.Move(-dx, 0));
            }
        }

        #endregion

        #region Bracket Label

        /// <summary>
        /// Draw a background bracket label for ducts and pipes.
        /// </summary>
        /// <param name="graphics">Receiving graphics.</param>
        /// <param name="font">Font for the text.</param>
        /// <param name="colour">Foreground colour.</param>
        /// <param name="left">Left corner.</param>
        /// <param name="right">Right corner.</param>
        /// <param name="text">Text to draw.</param>
        public static void DrawBracketLabel(this Graphics graphics, Font font, Colour colour, PointF left, PointF right, string text)
        {
            // Coordinates are truncated to integers, and the bracket spans the horizontal extent
            // of the two points whichever order they are given in.
            var x0 = (int)Math.Min(left.X, right.X);
            var x1 = (int)Math.Max(left.X, right.X);
            var xm = (x0 + x1) / 2;

            var y1 = (int)Math.Max(left.Y, right.Y);
            // The label sits below the lower of the two points by three quarters of the font
            // baseline.
            var y2 = y1 + (int)(font.Baseline * 0.75F);

            var size = font.MeasureString(text);
            // xt0 and xt1 bound the gap left for the text: half its width plus 2 units on each
            // side of the midpoint.
            var xt0 = xm - (int)(0.5F * size.Width) - 2;
            var xt1 = xm + (int)(0.5F * size.Width) + 2;

            graphics.DrawCenteredText(new PointF(xm, y2), font, colour, text);

            // The bracket lines are drawn only if the gap fits strictly inside the span, at 60
            // percent of the colour's alpha; otherwise only the text appears. Example: a span from
            // 0 to 100 with 30-wide text gives a gap from 33 to 67, so both brackets are drawn.
            if (xt0 > x0 && xt1 < x1)
            {
                colour = colour.WithA(colour.A * 0.6F);
                graphics.DrawLines(colour, new PointF(x0, y1), new PointF(x0, y2), new PointF(xt0, y2));
                graphics.DrawLines(colour, new PointF(xt1, y2), new PointF(x1, y2), new PointF(x1, y1));
            }
        }

        #endregion
        #region RuledPaper

        /// <summary>
        /// Draw margin lines and regularly spaced lines.
        /// </summary>
        /// <param name="graphics">Destination graphics.</param>
        /// <param name="boundary">Boundary box.</param>
        /// <param name="marginX">Horizontal margin coordinate.</param>
        /// <param name="lineY">Base line coordinate.</param>
        /// <param name="lineSpacing">Line spacing.</param>
        public static void DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float lineY, float lineSpacing)
        {
            // Uses StandardGridMargin and StandardGridLine as the colours.
            DrawRuledPaper(graphics, boundary, marginX, lineY, lineSpacing, StandardGridMargin, StandardGridLine);
        }

        /// <summary>
        /// Draw margin lines and regularly spaced lines.
        /// </summary>
        /// <param name="graphics">Destination graphics.</param>
        /// <param name="boundary">Boundary box.</param>
        /// <param name="marginX">Horizontal margin coordinate.</param>
        /// <param name="lineY">Base line coordinate.</param>
        /// <param name="lineSpacing">Line spacing.</param>
        /// <param name="marginColour">Colour of margin lines.</param>
        /// <param name="lineColour">Colour of horizontal lines.</param>
        public static void DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float lineY, float lineSpacing, Color marginColour, Color lineColour)
        {
            var lineSet = new List<float>();
            // Line positions are computed only when lines would be visible. With a transparent
            // line colour the array stays empty.
            if (lineColour.A > 0F)
            {
                // draw lines
                while (lineY < boundary.Top)
                    lineY += lineSpacing;
                // The base line is shifted by whole spacings into the boundary. lineSpacing must
                // be positive, otherwise these loops do not end.
                while (lineY > boundary.Bottom)
                    lineY -= lineSpacing;

                // Collects the lines above the base, then the base and those below, stopping at
                // the edges. Example: top 0, bottom 100, base 250 and spacing 30 move the base
                // down to 100, give 70, 40 and 10 above it and nothing below; DrawRule then skips
                // 100 because it lies within half a unit of the bottom.
                for (int l = 1; l < int.MaxValue; l++)
                {
                    var ll = lineY - l * lineSpacing;
                    if (ll < boundary.Top)
                        break;
                    lineSet.Add(ll);
                }
                for (int l = 0; l < int.MaxValue; l++)
                {
                    var ll = lineY + l * lineSpacing;
                    if (ll > boundary.Bottom)
                        break;
                    lineSet.Add(ll);
                }
            }

            DrawRuledPaper(graphics, boundary, marginX, lineSet.ToArray(), marginColour, lineColour);
        }

        /// <summary>
        /// Draw margin lines and column specified lines.
        /// </summary>
        /// <param name="graphics">Destination graphics.</param>
        /// <param name="boundary">Boundary box.</param>
        /// <param name="marginX">Horizontal margin coordinate.</param>
        /// <param name="lineY">Specific line coordinates.</param>
        public static void DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float[] lineY)
        {
            // Uses the standard grid colours.
            DrawRuledPaper(graphics, boundary, marginX, lineY, StandardGridMargin, StandardGridLine);
        }

        /// <summary>
        /// Draw margin lines and regularly spaced lines.
        /// </summary>
        /// <param name="graphics">Destination graphics.</param>
        /// <param name="boundary">Boundary box.</param>
        /// <param name="marginX">Horizontal margin coordinate.</param>
        /// <param name="lineY">Specific line coordinates.</param>
        /// <param name="marginColour">Colour of margin lines.</param>
        /// <param name="lineColour">Colour of horizontal lines.</param>
        public static void DrawRuledPaper(this Graphics graphics, RectangleF boundary, float marginX, float[] lineY, Color marginColour, Color lineColour)
        {
            // draw margins
            if (marginColour.A > 0F)
            {
                // The margin is a pair of vertical lines two units apart, and each is drawn only
                // when it lies strictly between the boundary's left and right.
                var marginLeft = marginX - 1F;
                var marginRight = marginX + 1F;
                if (marginLeft > boundary.Left && marginLeft < boundary.Right)
                    graphics.DrawLine(marginColour, marginLeft, boundary.Top, marginLeft, boundary.Bottom);
                if (marginRight > boundary.Left && marginRight < boundary.Right)
                    graphics.DrawLine(marginColour, marginRight, boundary.Top, marginRight, boundary.Bottom);
            }

            // A null line array draws the margins only.
            if (lineColour.A > 0F && lineY is not null)
            {
                foreach (var ll in lineY)
                    DrawRule(graphics, boundary, ll, lineColour);
            }
        }

        static bool DrawRule(Graphics graphics, RectangleF frame, float y, Color colour)
        {
            // Lines within half a unit of the top or bottom edge are skipped. The return value
            // reports whether a line was drawn.
            if (y < frame.Top + 0.5f) return false;
            if (y > frame.Bottom - 0.5f) return false;
            graphics.DrawLine(colour, frame.Left, y, frame.Right, y);
            return true;
        }

        #endregion

        #region Dimple

        /// <summary>
        /// Draws a pivot dot as three stacked fills of the colour made fully opaque: darkened by
        /// 0.8, then lightened by 0.8, then plain. Each fill uses the circle offset one step
        /// further by CircleF.Offset, and later fills sit over earlier ones.
        /// </summary>
        public static void DrawColourPivot(this Graphics graphics, Colour colour, PointF point, float radius)
        {
            var dimple = new CircleF(point, radius);
            var opaque = colour.WithA(1F);
            graphics.FillCircle(opaque.Darken(0.8f), dimple);
            graphics.FillCircle(opaque.Lighten(0.8f), dimple.Offset(-1));
            graphics.FillCircle(opaque, dimple.Offset(-2));
        }
        public static void DrawBarDimples(this Graphics graphics, PointF centre, bool vertical)
        {
            // Offsets are in units from the centre. A vertical bar gets a column of three dimples
            // at x -1 with two more at x 2; a horizontal bar gets the same pattern with a row of
            // three at y -1 and two at y 2.
            if (vertical)
                DrawDimples(graphics, centre, (-1, -4), (-1, 0), (-1, 4), (2, -2), (2, 2));
            else
                DrawDimples(graphics, centre, (-4, -1), (0, -1), (4, -1), (-2, 2), (2, 2));
        }
        public static void DrawArrowDimples(this Graphics graphics, PointF centre, int direction)
        {
            // Draws three dimples in a triangle whose lone point is at (0,-2), (0,2), (-2,0) or
            // (2,0) for directions 0 to 3; with y pointing down these are up, down, left and
            // right. Any other value draws nothing.
            switch (direction)
            {
                case 0: DrawDimples(graphics, centre, (0, -2), (-2, 1), (2, 1)); break;
                case 1: DrawDimples(graphics, centre, (0, 2), (-2, -1), (2, -1)); break;
                case 2: DrawDimples(graphics, centre, (-2, 0), (1, -2), (1, 2)); break;
                case 3: DrawDimples(graphics, centre, (2, 0), (-1, -2), (-1, 2)); break;
            }
        }

        public static void DrawDimples(this Graphics graphics, PointF centre, params (int X, int Y)[] dimples)
        {
            // Each dimple is a dark circle nudged a quarter unit up and left plus a light circle
            // nudged a quarter unit down and right. The two brushes are shared by all dimples and
            // disposed at the end.
            using (var dark = new SolidBrush(new Colour(0f, 0f, 0f, 0.4f)))
            using (var light = new SolidBrush(new Colour(1f, 1f, 1f, 0.5f)))
            {
                foreach (var (x, y) in dimples)
                {
                    graphics.FillCircle(dark, new CircleF(centre.X + x - 0.25F, centre.Y + y - 0.25F, 1f));
                    graphics.FillCircle(light, new CircleF(centre.X + x + 0.25F, centre.Y + y + 0.25F, 1f));
                }
            }
        }

        #endregion

        #region Frame

        public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Colour colour, string text)
        {
            // Defaults to a width of 1 and square corners.
            DrawFrame(graphics, rectangle, colour, text, 1, 0);
        }

        public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Colour colour, string text, int width)
        {
            DrawFrame(graphics, rectangle, colour, text, width, 0);
        }

        public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Colour colour, string text, int width, int radius)
        {
            // The default font is a 10-point sans, created on each call.
            DrawFrame(graphics, rectangle, colour, text, Fonts.Sans(10, FontStyle.None, FontDecoration.None), width, radius);
        }

        public static void DrawFrame(this Graphics graphics, Rectangle rectangle, Colour colour, string text, Font font, int width, int radius)
        {
            if (graphics is null) throw new ArgumentNullException(nameof(graphics));

            // Negative width and radius are clamped to 0, and the radius is further limited to
            // half the shorter side of the rectangle.
            width = Math.Max(0, width);
            radius = Math.Max(0, radius);

            var side = Math.Min(rectangle.Width, rectangle.Height) / 2;
            radius = Math.Min(radius, side);

            // Without text, the frame is a closed rectangle, or a rounded rectangle when the
            // radius is positive.
            if (string.IsNullOrEmpty(text))
            {
                // draw frame without text
                var pen = new Pen(colour, (float)width);

                if (radius == 0) graphics.DrawRectangle(pen, (RectangleF)rectangle);
                else
                {
                    var path = rectangle.ToRoundedRectangle(radius);
                    graphics.DrawPath(pen, path);
                    path.Dispose();
                }

                pen.Dispose();
                return;
            }

            // get text size
            var size = graphics.MeasureString(font, text);
            // The gap in the top edge is the text width plus 4. The radius is also capped at half
            // of what is left beside the gap. Example: a 200-wide frame with 36-wide text gives a
            // 40-unit gap and a radius of at most 80.
            size.Width += 4.0F;
            side = (int)(rectangle.Width - size.Width) / 2;
            radius = Math.Min(radius, side);

            // compute frame coordinates
            float xL = rectangle.Left, xR = rectangle.Right;
            float xLr = xL + radius, xRl = xR - radius;

            float xC = rectangle.MiddleX;
            float xInL = xC - size.Width / 2, xInR = xC + size.Width / 2;

            float yT = rectangle.Top, yB = rectangle.Bottom;
            float yTb = yT + radius, yBt = yB - radius;

            // draw frame
            var frame = new GraphicsPath();
            // The path starts at the right end of the gap and runs clockwise round the frame to
            // the left end of the gap without closing, so the top edge stays open where the text
            // goes.
            if (radius <= 0)
            {
                frame.AddLines(
                    new PointF(xInR, yT),
                    new PointF(xR, yT),
                    new PointF(xR, yB),
                    new PointF(xL, yB),
                    new PointF(xL, yT),
                    new PointF(xInL, yT));
            }
            else
            {
                frame.AddLine(new PointF(xInR, yT), new PointF(xRl, yT));
                frame.AddArc(new PointF(xRl, yT), new PointF(xR, yTb), new SizeF(1, 0));

                frame.AddLine(new PointF(xR, yTb), new PointF(xR, yBt));
                frame.AddArc(new PointF(xR, yBt), new PointF(xRl, yB), new SizeF(0, 1));

                frame.AddLine(new PointF(xRl, yB), new PointF(xLr, yB));
                frame.AddArc(new PointF(xLr, yB), new PointF(xL, yBt), new SizeF(-1, 0));

                frame.AddLine(new PointF(xL, yBt), new PointF(xL, yTb));
                frame.AddArc(new PointF(xL, yTb), new PointF(xLr, yT), new SizeF(0, -1));

                frame.AddLine(new PointF(xLr, yT), new PointF(xInL, yT));
            }

            var pen1 = new Pen(colour, (float)width);

            graphics.DrawPath(pen1, frame);

            frame.Dispose();

            // The text is centred on the top edge, inside the gap.
            graphics.DrawCenteredText(new PointF(xC, yT), font, colour, text);
        }
        #endregion
        #region Function

        public static void DrawFunction(this Graphics graphics, Pen edge, FrameF frame, Function function, int samples)
        {
            // The samples start and end one hundred-thousandth of the width inside the x range, so
            // the first and last samples sit just off the exact ends of the range.
            var dx = (frame.X.Max - frame.X.Min) * 1e-5;
            var x0 = (frame.X.Min + dx);
            var x1 = (frame.X.Max - dx);
            var y0 = frame.Y.Min;
            var y1 = frame.Y.Max;

            // X holds the sample positions from x0 to x1, and Y their function values from one
            // Evaluate call on the whole array.
            var X = x0.ArrayTo(x1, samples);
            var Y = function.Evaluate(X);

            // vertices collects the current unbroken run. DrawPartialFunction strokes the run when
            // it has at least two points and always empties it, so each break starts a new
            // polyline.
            var vertices = new List<PointF>(samples);
            void DrawPartialFunction()
            {
                if (vertices.Count > 1)
                    graphics.DrawLines(edge, vertices);
                vertices.Clear();
            }

            // Each step examines the segment from sample i to sample i+1 and decides whether it
            // extends the run, ends it, or is dropped.
            for (int i = 0; i < X.Length - 1; i++)
            {
                var x = X[i];
                var x1t = X[i + 1];

                var y = Y[i];
                var y1t = Y[i + 1];

                // A NaN or infinite value breaks the curve. The current point is added only when
                // the run is not empty, which can only happen when y itself is finite, because a
                // non-finite y would already have ended the run on the previous step.
                if (double.IsNaN(y) || double.IsNaN(y1t) || double.IsInfinity(y) || double.IsInfinity(y1t))
                {
                    if (vertices.Count > 0)
                        vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(x, y)));
                    DrawPartialFunction();
                    continue;
                }

                // Segments wholly below the range, wholly above it, or jumping from one side of it
                // straight to the other contribute nothing and end the run.
                if (y < y0 && y1t < y0)
                {
                    DrawPartialFunction();
                    continue;
                }

                if (y > y1 && y1t > y1)
                {
                    DrawPartialFunction();
                    continue;
                }

                if (y < y0 && y1t > y1)
                {
                    DrawPartialFunction();
                    continue;
                }

                if (y > y1 && y1t < y0)
                {
                    DrawPartialFunction();
                    continue;
                }

                // A segment leaving through the bottom edge y0 ends the run at the interpolated
                // crossing. Example: y = 0.5, next y = -0.5 and y0 = 0 give t = 0.5, so the
                // crossing lies halfway to the next x.
                if (y >= y0 && y <= y1 && y1t < y0)
                {
                    var t = (y0 - y) / (y1t - y);
                    var xf = (1d - t) * x + t * x1t;
                    vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(x, y)));
                    vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xf, y0)));
                    DrawPartialFunction();
                    continue;
                }

                // A segment leaving through the top edge y1 is handled the same way.
                if (y >= y0 && y <= y1 && y1t > y1)
                {
                    var t = (y1 - y) / (y1t - y);
                    var xf = (1d - t) * x + t * x1t;
                    vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(x, y)));
                    vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(xf, y1)));
                    DrawPartialFunction();
                    continue;
                }

                // Any other segment, including one entering the range from outside, adds its start
                // sample. The final sample is added only on the last segment, because otherwise
                // the next step adds it as its own start.
                vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(x, y)));
                if (i == X.Length - 2)
                    vertices.Add(frame.ToBoundary(new Rhino.Geometry.Point2d(x1t, y1t)));
            }

            // Strokes whatever run is left after the loop.
            DrawPartialFunction();
        }

        #endregion

        #region Debug

        public static void DrawDebugBox(this Graphics graphics, RectangleF box, Colour colour)
        {
            // Xx of the current transform is read as the horizontal zoom. If reading it throws, a
            // scale of 1 is assumed.
            var transform = 1F;
            try { transform = graphics.CurrentTransform.Xx; }
            catch { }
            // one is the size of a device pixel in current units. At zoom 2 it is 0.5, so the pen
            // of width 2*one is always two device pixels wide, and the box is adjusted by -one on
            // its sides.
            var one = 1.0F / transform;

            box = box.AdjustSides(-one);
            using (var pen = new Pen(colour, 2.0F * one))
            {
                pen.SetDash(2F, 2F);
                graphics.DrawRectangle(pen, box);
            }
        }
        /// <summary>
        /// Fills the box solid, then adds horizontal fades width0 wide on the left and width1 wide
        /// on the right. Each fade goes from transparent at its outer edge to full colour where it
        /// meets the box.
        /// </summary>
        public static void DrawFadingColour(this Graphics graphics, Colour colour, RectangleF box, float width0, float width1)
        {
            if (graphics is null) throw new ArgumentNullException(nameof(graphics));
            if (colour.A <= 0F) return;

            graphics.FillRectangle(colour, box);

            if (width0 > 0F)
            {
                var left = RectangleF.FromSides(box.Left - width0, box.Top, box.Left, box.Bottom);
                using (var gradient = new LinearGradientBrush(colour.WithA(0F), colour, left.TopLeft, left.TopRight))
                {
                    // Pad holds the end colours beyond the gradient line rather than repeating the
                    // gradient.
                    gradient.Wrap = GradientWrapMode.Pad;
                    graphics.FillRectangle(gradient, left);
                }
            }

            if (width1 > 0F)
            {
                var right = RectangleF.FromSides(box.Right, box.Top, box.Right + width1, box.Bottom);
                using (var gradient = new LinearGradientBrush(colour, colour.WithA(0F), right.TopLeft, right.TopRight))
                {
                    gradient.Wrap = GradientWrapMode.Pad;
                    graphics.FillRectangle(gradient, right);
                }
            }
        }

        #endregion

        #region Shadows

        public static void DrawInsideShadow(this Graphics graphics, RectangleF frame, int size, float alpha)
        {
            DrawInsideShadow(graphics, frame, size, new Colour(0f, 0f, 0f, alpha));
        }
        /// <summary>
        /// Draws four strips of depth size along the inner edges, each fading from colour at the
        /// edge to transparent inward. A depth larger than the frame is clamped, so no strip
        /// extends past the opposite side. Where strips cross at the corners, their shading
        /// overlaps and compounds.
        /// </summary>
        public static void DrawInsideShadow(this Graphics graphics, RectangleF frame, int size, Colour colour)
        {
            var x0 = frame.Left;
            var y0 = frame.Top;
            var x1 = frame.Right;
            var y1 = frame.Bottom;

            var leftStrip = RectangleF.FromSides(x0, y0, Math.Min(x0 + size, x1), y1);
            var topStrip = RectangleF.FromSides(x0, y0, x1, Math.Min(y0 + size, y1));
            var rightStrip = RectangleF.FromSides(Math.Max(x0, x1 - size), y0, x1, y1);
            var bottomStrip = RectangleF.FromSides(x0, Math.Max(y0, y1 - size), x1, y1);

            var left = new LinearGradientBrush(colour, colour.WithA(0F), leftStrip.TopLeft, leftStrip.TopRight);
            var top = new LinearGradientBrush(colour, colour.WithA(0F), topStrip.TopLeft, topStrip.BottomLeft);
            var right = new LinearGradientBrush(colour, colour.WithA(0F), rightStrip.TopRight, rightStrip.TopLeft);
            var bottom = new LinearGradientBrush(colour, colour.WithA(0F), bottomStrip.BottomLeft, bottomStrip.TopLeft);

            graphics.FillRectangle(left, leftStrip);
            graphics.FillRectangle(top, topStrip);
            graphics.FillRectangle(right, rightStrip);
            graphics.FillRectangle(bottom, bottomStrip);

            left.Dispose();
            top.Dispose();
            right.Dispose();
            bottom.Dispose();
        }

        public static void DrawOutsideShadow(this Graphics graphics, RectangleF frame, int size, float alpha)
        {
            DrawOutsideShadow(graphics, frame, size, new Colour(0f, 0f, 0f, alpha));
        }

        public static void DrawOutsideShadow(this Graphics graphics, RectangleF frame, int size, Colour colour)
        {
            // Four strips of width size fade outward from the frame edges. Four corner squares use
            // radial gradients centred on the frame corners with radius size, so the shadow rounds
            // off at the corners. Example: size 8 puts the top-left square from (x0-8,y0-8) to
            // (x0,y0).
            var x0 = frame.Left;
            var y0 = frame.Top;
            var x1 = frame.Right;
            var y1 = frame.Bottom;

            var opaque = colour;
            var transparent = colour.WithA(0f);

            // strip fades
            var left = RectangleF.FromSides(x0 - size, y0, x0, y1);
            var top = RectangleF.FromSides(x0, y0 - size, x1, y0);
            var right = RectangleF.FromSides(x1, y0, x1 + size, y1);
            var bottom = RectangleF.FromSides(x0, y1, x1, y1 + size);

            // corner boxes
            var TL = RectangleF.FromSides(left.Left, top.Top, left.Right, top.Bottom);
            var TR = RectangleF.FromSides(right.Left, top.Top, right.Right, top.Bottom);
            var BR = RectangleF.FromSides(right.Left, bottom.Top, right.Right, bottom.Bottom);
            var BL = RectangleF.FromSides(left.Left, bottom.Top, left.Right, bottom.Bottom);

            // apply gradients
            var gradientL = new LinearGradientBrush(opaque, transparent, left.TopRight, left.TopLeft);
            var gradientT = new LinearGradientBrush(opaque, transparent, top.BottomLeft, top.TopLeft);
            var gradientR = new LinearGradientBrush(opaque, transparent, right.TopLeft, right.TopRight);
            var gradientB = new LinearGradientBrush(opaque, transparent, bottom.TopLeft, bottom.BottomLeft);

            var corner = new SizeF(size, size);
            var gradientTL = new RadialGradientBrush(opaque, transparent, frame.TopLeft, frame.TopLeft, corner);
            var gradientTR = new RadialGradientBrush(opaque, transparent, frame.TopRight, frame.TopRight, corner);
            var gradientBR = new RadialGradientBrush(opaque, transparent, frame.BottomRight, frame.BottomRight, corner);
            var gradientBL = new RadialGradientBrush(opaque, transparent, frame.BottomLeft, frame.BottomLeft, corner);

            // draw fades
            graphics.FillRectangle(gradientL, left);
            graphics.FillRectangle(gradientT, top);
            graphics.FillRectangle(gradientR, right);
            graphics.FillRectangle(gradientB, bottom);

            graphics.FillRectangle(gradientTL, TL);
            graphics.FillRectangle(gradientTR, TR);
            graphics.FillRectangle(gradientBR, BR);
            graphics.FillRectangle(gradientBL, BL);

            // clean up
            gradientL.Dispose();
            gradientT.Dispose();
            gradientR.Dispose();
            gradientB.Dispose();

            gradientTL.Dispose();
            gradientTR.Dispose();
            gradientBR.Dispose();
            gradientBL.Dispose();
        }

        public static void DrawEdgeShadow(this Graphics graphics, LineF edge, int size, float alpha)
        {
            // Alpha is clipped into the range 0 to 1 before the black shadow colour is made.
            DrawEdgeShadow(graphics, edge, size, new Colour(0f, 0f, 0f, alpha.Clip(0f, 1f)));
        }

        public static void DrawEdgeShadow(this Graphics graphics, LineF edge, int size, Colour colour)
        {
            // A transparent colour, zero size, or a zero-length or invalid edge draws nothing.
            if (colour.A <= 0F) return;
            if (size == 0) return;
            if (edge.IsZero) return;
            if (!edge.IsValid) return;

            // The shadow quad extends size units along the perpendicular (-TangentY, TangentX).
            // With y pointing down, an edge running left to right casts it below, and a negative
            // size puts it on the other side. The gradient fades from colour on the edge to
            // transparent at the far side.
            var outsideStartPoint = new PointF(edge.X0 - size * edge.TangentY, edge.Y0 + size * edge.TangentX);
            var outsideEndpoint = new PointF(edge.X1 - size * edge.TangentY, edge.Y1 + size * edge.TangentX);

            using (var gradient = new LinearGradientBrush(colour, colour.WithA(0), edge.Start, outsideStartPoint))
            {
                gradient.Wrap = GradientWrapMode.Pad;
                graphics.FillPolygon(gradient, edge.Start, edge.End, outsideEndpoint, outsideStartPoint);
            }
        }

        #endregion

        #region Noise

        /// <summary>
        /// Returns the shared texture for a flavour and creates it on first use. Each field is
        /// checked, then checked again under the shared lock, so a caller that waited on the lock
        /// reuses the texture the first caller built. Unknown flavours throw.
        /// </summary>
        static Bitmap NoiseTexture(NoiseFlavour flavour)
        {
            switch (flavour)
            {
                case NoiseFlavour.Coloured:
                    if (_noiseColoured is null)
                        lock (_noiseLocked)
                            if (_noiseColoured is null)
                                _noiseColoured = CreateNoiseTexture(flavour);
                    return _noiseColoured;
                case NoiseFlavour.Monochrome:
                    if (_noiseMonochrome is null)
                        lock (_noiseLocked)
                            if (_noiseMonochrome is null)
                                _noiseMonochrome = CreateNoiseTexture(flavour);
                    return _noiseMonochrome;
                case NoiseFlavour.MonochromeNonLinear:
                    if (_noiseNonLinear is null)
                        lock (_noiseLocked)
                            if (_noiseNonLinear is null)
                                _noiseNonLinear = CreateNoiseTexture(flavour);
                    return _noiseNonLinear;
            }
            throw new ArgumentException("Unrecoginised noise flavour: " + flavour.ToString());
        }

        /// <summary>
        /// One texture per flavour, built on demand and kept for the life of the process. The shown
        /// code never disposes them.
        /// </summary>
        static Eto.Drawing.Bitmap _noiseMonochrome;
        static Eto.Drawing.Bitmap _noiseNonLinear;
        static Eto.Drawing.Bitmap _noiseColoured;
        static readonly object _noiseLocked = new object();

        static Eto.Drawing.Bitmap CreateNoiseTexture(NoiseFlavour flavour)
        {
            // The fixed seed makes every texture identical from run to run.
            var random = new Random(1);
            // The texture is 200 by 200 pixels in 32-bit RGB format.
            var lockReferredImage = new Eto.Drawing.Bitmap(200, 200, PixelFormat.Format32bppRgb);
            // Pixels are written through the locked bitmap data, which is released when the using
            // block ends, before the bitmap is returned.
            using (var image = lockReferredImage.Lock())
            {
                switch (flavour)
                {
                    case NoiseFlavour.Coloured:
                        for (int i = 0; i < 200; i++)
                        {
                            for (int j = 0; j < 200; j++)
                            {
                                image.SetPixel(i, j, new Colour((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), 1f));
                            }
                        }
                        break;
                    case NoiseFlavour.Monochrome:
                        for (int i = 0; i < 200; i++)
                        {
                            for (int j = 0; j < 200; j++)
                            {
                                var x = (float)random.NextDouble();
                                image.SetPixel(i, j, new Colour(x, x, x, 1f));
                            }
                        }
                        break;
                    case NoiseFlavour.MonochromeNonLinear:
                        // strength cubed is 4, so each value v becomes 4(v-0.5)^3 + 0.5. Values in
                        // [0,1) stay in [0,1), but most are pulled toward mid grey. Example: 0.75
                        // becomes 0.5625, and values near 1 stay near 1.
                        var strength = Math.Pow(4, 1.0 / 3.0);
                        for (int i = 0; i < 200; i++)
                        {
                            for (int j = 0; j < 200; j++)
                            {
                                var value = random.NextDouble();
                                value = Math.Pow(strength * (value - 0.5), 3) + 0.5;
                                var x = (float)value;
                                image.SetPixel(i, j, new Colour(x, x, x, 1f));
                            }
                        }
                        break;
                    default:
                        throw new ArgumentException("Unrecoginised noise flavour: " + flavour.ToString());
                }
            }

            return lockReferredImage;
        }

        static Eto.Drawing.Brush CreateNoiseBrush(Graphics graphics, NoiseFlavour flavour, float strength)
        {
            // The texture brush gets the inverse of the current transform, so the noise stays
            // aligned to device pixels whatever zoom or pan is active. If inversion throws or
            // yields null, the identity matrix is used. The caller disposes the brush.
            var brush = new TextureBrush(NoiseTexture(flavour), strength);
            IMatrix inverse = null;
            try { inverse = Matrix.Inverse(graphics.CurrentTransform); }
            catch { }
            if (inverse is null) inverse = Matrix.Create();
            brush.Transform = inverse;
            return brush;
        }

        public static void AddNoise(this Context context, NoiseFlavour flavour, float strength)
        {
            // The noise covers the control's inner bounds, or else the whole bitmap, or else an
            // empty rectangle.
            var region = RectangleF.Empty;
            if (context.Control is not null) region = context.Control.InnerBounds;
            else if (context.Bitmap is not null) region = new RectangleF(0, 0, context.Bitmap.Width, context.Bitmap.Height);

            AddNoise(context.Graphics, flavour, strength, region);
        }

        public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, RectangleF region)
        {
            // The brush is created for this single fill and disposed afterwards.
            var brush = CreateNoiseBrush(graphics, flavour, strength);
            graphics.FillRectangle(brush, region);
            brush.Dispose();
        }

        public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, CircleF region)
        {
            var brush = CreateNoiseBrush(graphics, flavour, strength);
            graphics.FillCircle(brush, region);
            brush.Dispose();
        }

        public static void AddNoise(this Graphics graphics, NoiseFlavour flavour, float strength, GraphicsPath region)
        {
            var brush = CreateNoiseBrush(graphics, flavour, strength);
            graphics.FillPath(brush, region);
            brush.Dispose();
        }

        #endregion

        #region Disabled Motif

        public static void DrawDisabledMotif(this Graphics graphics, Control control)
        {
            DrawDisabledMotif(graphics, new RectangleF(0F, 0F, control.Width, control.Height));
        }

        public static void DrawDisabledMotif(this Graphics graphics, RectangleF bounds)
        {
            // Fills a lines motif between the system control colour lightened and darkened by 0.2,
            // then outlines it in the darker colour with the rectangle's right and bottom sides
            // adjusted by one unit.
            var left = SystemColors.Control.Lighten(0.2f);
            var right = SystemColors.Control.Darken(0.2f);
            var motif = new Motif(MotifFlavour.Lines, 0.5f, left, right);
            FillMotif(graphics, bounds, motif);

            graphics.DrawRectangle(right, bounds.AdjustSides(0f, 0f, -1, -1));
        }

        #endregion

        #region FillMotif

        public static void FillMotif(this Graphics graphics, RectangleF region, Motif motif)
        {
            // The motif brush is created for each call and disposed after the fill.
            using (var brush = CreateMotifBrush(graphics, motif))
                graphics.FillRectangle(brush, region);
        }
        public static void FillMotif(this Graphics graphics, GraphicsPath region, Motif motif)
        {
            using (var brush = CreateMotifBrush(graphics, motif))
                graphics.FillPath(brush, region);
        }

        public static void FillMotif(this Graphics graphics, RectangleF region, MotifFlavour flavour, MotifStrength strength, Colour colour)
        {
            // Flavour, strength and colour are looked up in the hatch cache instead of building a
            // new Motif on every call.
            FillMotif(graphics, region, CacheOrRetrieveHatch(flavour, strength, colour));
        }

        public static void FillMotif(this Graphics graphics, GraphicsPath region, MotifFlavour flavour, MotifStrength strength, Colour colour)
        {
            FillMotif(graphics, region, CacheOrRetrieveHatch(flavour, strength, colour));
        }

        static Brush CreateMotifBrush(Graphics graphics, Motif hatch)
        {
            // Like the noise brush, the inverse transform pins the texture to device pixels, and a
            // 0.25 scale is then applied on top of it.
            var brush = new TextureBrush(hatch.Texture, 1.0f);

            IMatrix inverse = null;
            try { inverse = Matrix.Inverse(graphics.CurrentTransform); }
            catch { }
            if (inverse is null) inverse = Matrix.Create();

            inverse = Matrix.Multiply(inverse, Matrix.FromScale(0.25f, 0.25f));

            brush.Transform = inverse;
            return brush;
        }

        static Motif CacheOrRetrieveHatch(MotifFlavour flavour, MotifStrength strength, Colour colour)
        {
            // The key combines each setting's hash, multiplied by a different prime, using XOR.
            int key =
              Maths.NthPrime(10) * flavour.GetHashCode() ^
              Maths.NthPrime(17) * strength.GetHashCode() ^
              Maths.NthPrime(23) * colour.R.GetHashCode() ^
              Maths.NthPrime(39) * colour.G.GetHashCode() ^
              Maths.NthPrime(43) * colour.B.GetHashCode() ^
              Maths.NthPrime(57) * colour.A.GetHashCode();

            if (_hatchCache.TryGetValue(key, out var motif))
                return motif;
            // When more than 100 motifs are cached, the whole cache is cleared before the new one
            // is added, so it never holds more than 101 entries.
            if (_hatchCache.Count > 100)
              _hatchCache.Clear();
            motif = new Motif(flavour, strength, colour);
            _hatchCache.Add(key, motif);
            return motif;
        }

        /// <summary>
        /// Shared static cache, read and written only by CacheOrRetrieveHatch.
        /// </summary>
        static readonly Dictionary<int, Motif> _hatchCache = new Dictionary<int, Motif>();

        #endregion
        #region DrawImageWithPadding

        /// <summary>
        /// Builds a brush that maps the image's inner area, excluding padding pixels on each side,
        /// exactly onto the frame, so the padding lands outside it. Non-positive alpha gives a
        /// transparent brush, and an image too small for its padding gives a deep pink brush. The
        /// caller disposes the result.
        /// </summary>
        public static Brush PaddedTextureBrush(Image image, float alpha, RectangleF frame, int padding)
        {
            if (alpha <= 0)
                return new SolidBrush(Colors.Transparent);

            int texw = image.Width - 2 * padding;
            int texh = image.Height - 2 * padding;

            if (texw <= 0 || texh <= 0)
                return new SolidBrush(Colors.DeepPink);

            // Example: a 40 by 40 image with padding 4 has a 32 by 32 inner area. For a 64 by 64
            // frame at (10,10) the scale is 2 and the offset is (2,2), so image pixel 4 lands on x
            // = 2 + 4*2 = 10, the frame's left edge.
            var sx = frame.Width / texw;
            var sy = frame.Height / texh;

            var t = Matrix.FromTranslation(frame.X - padding * sx, frame.Y - padding * sy);
            var m = Matrix.Multiply(Matrix.FromScale(sx, sy), t);

            // Opacity is clipped into the range 0 to 1.
            return new TextureBrush(image, alpha.Clip(0, 1)) { Transform = m };
        }

        public static void DrawImageWithPadding(this Graphics graphics, Image image, float opacity, RectangleF rectangle, int padding)
        {
            var brush = PaddedTextureBrush(image, opacity, rectangle, padding);
            graphics.FillRectangle(brush, rectangle);
            brush.Dispose();
        }

        public static void DrawImageWithPadding(this Graphics graphics, Image image, float opacity, CircleF circle, int padding)
        {
            // The image is fitted to the circle's bounding square, and only the circle itself is
            // filled.
            var brush = PaddedTextureBrush(image, opacity, circle.Bounds, padding);
            graphics.FillCircle(brush, circle);
            brush.Dispose();
        }

        #endregion

        #region Shading data

        /// <summary>
        /// Pointer polygon tables read index by index by DrawPointer: entry i gives one vertex's
        /// angle in radians relative to the pointer direction and its distance in units of size.
        /// Both arrays must have the same length.
        /// </summary>
        private static readonly float[] _pointerAngles = new float[] { 0f, 3.605240f, 3.338988f, 3.241261f, 3.041924f, 2.944197f, 2.677945f };
        private static readonly float[] _pointerOffsets = new float[] { 0f, 0.559017f, 0.509902f, 1.004988f, 1.004988f, 0.509902f, 0.559017f };

        #endregion

        #region Constants

        /// <summary>
        /// These are the default margin and line colours for the ruled paper overloads that take no
        /// explicit colours.
        /// </summary>
        public static readonly Colour StandardGridMargin = new Colour(0.7F, 0.2F, 0.2F, 0.7F);
        public static readonly Colour StandardGridLine = new Colour(0.1F, 0.5F, 1.0F, 0.4F);

        #endregion
    }
}
