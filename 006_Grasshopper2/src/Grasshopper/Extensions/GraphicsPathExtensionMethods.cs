/*
 * Extension methods that append lines, arcs, ellipses, Béziers and flattened Rhino curves to an
 * Eto GraphicsPath, plus builders for rounded-rectangle outlines. The four corner helpers each add
 * one quarter arc that is convex for a positive radius and concave for a negative one. The outline
 * builders chain these helpers with straight segments, and each new piece carries on from the
 * path's current point. RoundedTopPath and RoundedBottomPath cut a rounded rectangle with a
 * horizontal line and keep the part above or below it, using CircleComplement to find where the
 * cut meets a corner circle. The figures these builders draw themselves end with CloseFigure,
 * which supplies the last straight edge.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
    public static class GraphicsPathExtensionMethods
    {
        /// <summary>
        /// Degenerate input is dropped rather than drawn: a zero line, or one that fails
        /// LineF.IsValid, adds nothing.
        /// </summary>
        public static void AddLine(this GraphicsPath path, LineF line)
        {
            if (line.IsZero)
                return;
            if (!line.IsValid)
                return;
            path.AddLine(line.Start, line.End);
        }

        /// <summary>
        /// The bounding square is 2*radius on each side and centred on centre, so radius 5 at
        /// (10,10) gives the square from (5,5) to (15,15); the angles are passed on in degrees.
        /// </summary>
        public static void AddArc(this GraphicsPath path, PointF centre, float radius, float startAngle, float sweepAngle)
        {
            var rect = RectangleF.FromCenter(centre, new SizeF(2f * radius, 2f * radius));
            path.AddArc(rect, startAngle, sweepAngle);
        }

        /// <summary>
        /// ArcF.CreateTangent gets start, end and the tangent direction given for start; when it
        /// reports IsUnset, a straight line from start to end is added instead, so the path still
        /// reaches end.
        /// </summary>
        public static void AddArc(this GraphicsPath path, PointF start, PointF end, SizeF tangent)
        {
            var arc = ArcF.CreateTangent(start, end, tangent);
            if (arc.IsUnset)
            {
                path.AddLine(start, end);
                return;
            }

            path.AddArc(arc);
        }

        /// <summary>
        /// A sweep beyond ±359.99 degrees is drawn as the whole circle on CircleBounds. An arc
        /// whose Length is 0.1 or less adds nothing, so the current point stays where it was.
        /// </summary>
        public static void AddArc(this GraphicsPath path, ArcF arc)
        {
            if (arc.Sweep > 359.99f || arc.Sweep < -359.99f)
            {
                path.AddEllipse(arc.CircleBounds);
                return;
            }

            if (arc.Length > 0.1)
                path.AddArc(arc.CircleBounds, arc.Start, arc.Sweep);
        }

        /// <summary>
        /// Adds the quarter arc at the top-left corner of rectangle. A positive radius uses the
        /// square of side 2*radius tucked into the corner, rounding between (Left, Top+radius) and
        /// (Left+radius, Top). A negative radius centres a square of side 2*|radius| on the corner
        /// point itself, giving a concave notch between (Left, Top+|radius|) and (Left+|radius|,
        /// Top). The clockwise flag only picks which endpoint the arc starts from, since both
        /// branches trace the same quarter circle.
        /// </summary>
        public static void AddArcUpperLeft(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
        {
            // A radius within 0.01 of zero, of either sign, counts as a sharp corner, and a line
            // runs from the current point to TopLeft instead.
            if (Math.Abs(radius) < 0.01)
            {
                path.AddLine(path.CurrentPoint, rectangle.TopLeft);
                return;
            }

            float diameter;
            RectangleF rect;

            if (radius < 0)
            {
                diameter = radius * -2f;
                rect = new RectangleF(
                    rectangle.Left + radius,
                    rectangle.Top + radius,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 90f, -90f);
                    return;
                }

                path.AddArc(rect, 0f, 90f);
            }
            else
            {
                diameter = radius * 2;
                rect = new RectangleF(
                    rectangle.Left,
                    rectangle.Top,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 180f, 90f);
                    return;
                }

                path.AddArc(rect, 270f, -90f);
            }
        }

        /// <summary>
        /// Mirrors AddArcUpperLeft at the top-right corner: clockwise, a positive radius runs from
        /// (Right-radius, Top) to (Right, Top+radius), and a negative radius notches around the
        /// corner point.
        /// </summary>
        public static void AddArcUpperRight(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
        {
            // Only an exact zero takes the sharp-corner line here, so a radius such as 0.005 still
            // produces a tiny arc.
            if (radius.Equals(0))
            {
                path.AddLine(path.CurrentPoint, rectangle.TopRight);
                return;
            }

            float diameter;
            RectangleF rect;

            if (radius < 0)
            {
                diameter = radius * -2f;
                rect = new RectangleF(
                    rectangle.Right + radius,
                    rectangle.Top + radius,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 180f, -90f);
                    return;
                }

                path.AddArc(rect, 90f, 90f);
            }
            else
            {
                diameter = radius * 2;
                rect = new RectangleF(
                    rectangle.Right - diameter,
                    rectangle.Top,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 270f, 90f);
                    return;
                }

                path.AddArc(rect, 0f, -90f);
            }
        }

        /// <summary>
        /// Lower-right corner: clockwise, a positive radius runs from (Right, Bottom-radius) to
        /// (Right-radius, Bottom); the zero test is exact, as in AddArcUpperRight.
        /// </summary>
        public static void AddArcLowerRight(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
        {
            if (radius.Equals(0))
            {
                path.AddLine(path.CurrentPoint, rectangle.BottomRight);
                return;
            }

            float diameter;
            RectangleF rect;

            if (radius < 0)
            {
                diameter = radius * -2f;
                rect = new RectangleF(
                    rectangle.Right + radius,
                    rectangle.Bottom + radius,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 270f, -90f);
                    return;
                }

                path.AddArc(rect, 180f, 90f);
            }
            else
            {
                diameter = radius * 2;
                rect = new RectangleF(
                    rectangle.Right - diameter,
                    rectangle.Bottom - diameter,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 0f, 90f);
                    return;
                }

                path.AddArc(rect, 90f, -90f);
            }
        }

        /// <summary>
        /// Lower-left corner: clockwise, a positive radius runs from (Left+radius, Bottom) to
        /// (Left, Bottom-radius). That is the order RoundedBottomPath uses when it starts at the
        /// bottom edge and climbs the left side.
        /// </summary>
        public static void AddArcLowerLeft(this GraphicsPath path, RectangleF rectangle, float radius, bool clockwise)
        {
            if (radius.Equals(0))
            {
                path.AddLine(path.CurrentPoint, rectangle.BottomLeft);
                return;
            }

            float diameter;
            RectangleF rect;

            if (radius < 0)
            {
                diameter = radius * -2f;
                rect = new RectangleF(
                    rectangle.Left + radius,
                    rectangle.Bottom + radius,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 0f, -90f);
                    return;
                }

                path.AddArc(rect, 270f, 90f);
            }
            else
            {
                diameter = radius * 2;
                rect = new RectangleF(
                    rectangle.Left,
                    rectangle.Bottom - diameter,
                    diameter,
                    diameter);

                if (clockwise)
                {
                    path.AddArc(rect, 90f, 90f);
                    return;
                }

                path.AddArc(rect, 180f, -90f);
            }
        }

        /// <summary>
        /// The circle goes through its conversion to RectangleF, so it is drawn as the ellipse
        /// inscribed in that rectangle.
        /// </summary>
        public static void AddCircle(this GraphicsPath path, CircleF circle)
        {
            path.AddEllipse((RectangleF)circle);
        }

        public static void AddEllipse(this GraphicsPath path, EllipseF ellipse)
        {
            // Passing false for connect keeps the ellipse as its own figure rather than joining it
            // to the current point.
            path.AddPath(ellipse.ToPath(), false);
        }

        public static void AddBezier(this GraphicsPath path, BezierF bezier)
        {
            path.AddBezier(bezier.P0, bezier.P1, bezier.P2, bezier.P3);
        }

        /// <summary>
        /// Flattens a Rhino curve into straight segments and appends them as one polyline; Z is
        /// dropped and X and Y are cast to float.
        /// </summary>
        public static void AddCurve(this GraphicsPath path, Curve curve, float accuracy)
        {
            if (curve == null)
                throw new ArgumentNullException(nameof(curve));

            // This ToPolyline call allows at most 5 degrees of turn per segment and a chord length
            // ratio of 0.1. It uses accuracy both as the tolerance and as the minimum edge length,
            // so a larger accuracy gives fewer, coarser segments. A null result means the
            // conversion failed, and nothing is added.
            var polyCurve = curve.ToPolyline(0, 0, RhinoMath.ToRadians(5), 0.1, 0, accuracy, accuracy, 0, true);
            if (polyCurve == null)
                return;

            // The null and count checks below cover a polyline that could not be read or has no
            // segment to draw.
            polyCurve.TryGetPolyline(out var polyline);

            if (polyline == null)
                return;
            if (polyline.Count < 2)
                return;

            var points = new PointF[polyline.Count];

            for (int i = 0; i < polyline.Count; i++)
            {
                var point = polyline[i];
                points[i] = new PointF((float)point.X, (float)point.Y);
            }

            path.AddLines(points);
        }

        /// <summary>
        /// Builds the part of the rounded rectangle rec that lies above the horizontal cut at
        /// Top+height. The outline starts where the cut meets the left side, climbs around the
        /// upper-left corner, crosses the top, and comes down the right side to the cut. Each side
        /// falls into one of four cases: the cut lies inside the lower corner rounding, on the
        /// straight edge, at the start of the upper rounding, or inside the upper rounding.
        /// </summary>
        public static GraphicsPath RoundedTopPath(this RectangleF rec, CornerRadii radii, float height)
        {
            // These guards also keep every offset passed to CircleComplement below its radius: the
            // cut lies strictly between Top and Bottom, so CircleComplement's exception is not
            // reached from this method.
            if (height <= 0)
                return null;
            if (height >= rec.Height)
                return rec.ToRoundedRectangle(radii);

            // Upper
            var path = new GraphicsPath();

            var top = rec.Top;
            var upL = rec.Top + radii.UpperLeft;
            var lowL = rec.Bottom - radii.LowerLeft;
            var bot = rec.Bottom;

            var height_from_top = rec.Top + height;

            // Cut inside the lower-left rounding: CircleComplement gives that circle's half-width
            // at the cut depth. With LowerLeft 10 and the cut 6 below lowL it returns 8, so the
            // cut meets the outline at Left+2. The arc from (Left, lowL) down to that point is
            // reversed so the path runs upward from the cut.
            if (height_from_top > lowL + 0.001)
            {
                var comp_left = CircleComplement(radii.LowerLeft, height_from_top - lowL);
                var arc_left = ArcF.CreateTangent(
                    new PointF(rec.Left, lowL),
                    new PointF(rec.Left + radii.LowerLeft - comp_left, height_from_top),
                    new SizeF(0, 1));

                path.AddArc(arc_left.Reverse());
                path.AddLine(path.CurrentPoint, new PointF(rec.Left, upL));
                path.AddArcUpperLeft(rec, radii.UpperLeft, true);
            }
            else if (height_from_top > upL + 0.01)
            {
                // Cut on the straight part of the left edge: a vertical line runs from the cut up
                // to where the upper-left rounding begins, then the corner arc follows.
                path.AddLine(new PointF(rec.Left, height_from_top), new PointF(rec.Left, upL));
                path.AddArcUpperLeft(rec, radii.UpperLeft, true);
            }
            else if (height_from_top > upL - 0.01)
            {
                // Cut within 0.01 of where the upper-left rounding begins: the corner arc alone
                // begins the figure.
                path.AddArcUpperLeft(rec, radii.UpperLeft, true);
            }
            else
            {
                // Cut inside the upper-left rounding: the offset is measured up from the corner
                // centre's height upL. The arc from the top tangent point (Left+UpperLeft, Top) to
                // the cut point is reversed so the path again travels from the cut toward the top
                // edge.
                var comp_top_left = CircleComplement(radii.UpperLeft, upL - height_from_top);
                var arc_left = ArcF.CreateTangent(
                    new PointF(rec.Left + radii.UpperLeft, top),
                    new PointF(rec.Left + radii.UpperLeft - comp_top_left, height_from_top),
                    new SizeF(-1, 0));

                path.AddArc(arc_left.Reverse());
            }

            // The top edge runs to TopRight moved by -UpperRight, where the upper-right rounding
            // begins.
            path.AddLine(path.CurrentPoint, rec.TopRight.Move(-radii.UpperRight, 0));

            // The limits are recomputed from the right-hand radii because each corner has its own
            // radius.
            upL = rec.Top + radii.UpperRight;
            lowL = rec.Bottom - radii.LowerRight;


            // The right side repeats the left side's four cases, but its arcs are added forward,
            // not reversed, because the path now runs downward toward the cut.
            if (height_from_top > lowL + 0.001)
            {
                path.AddArcUpperRight(rec, radii.UpperRight, true);
                path.AddLine(path.CurrentPoint, new PointF(rec.Right, lowL));

                var comp_right = CircleComplement(radii.LowerRight, height_from_top - lowL);
                var arc_right = ArcF.CreateTangent(
                    new PointF(rec.Right, lowL),
                    new PointF(rec.Right - radii.LowerRight + comp_right, height_from_top),
                    new SizeF(0, 1));

                path.AddArc(arc_right);
            }
            else if (height_from_top > upL + 0.01)
            {
                path.AddArcUpperRight(rec, radii.UpperRight, true);
                path.AddLine(new PointF(rec.Right, upL), new PointF(rec.Right, height_from_top));
            }
            else if (height_from_top > upL - 0.01)
            {
                path.AddArcUpperRight(rec, radii.UpperRight, true);
            }
            else
            {
                var comp_top_left = CircleComplement(radii.UpperRight, upL - height_from_top);
                var arc_right = ArcF.CreateTangent(
                    new PointF(rec.Right - radii.UpperRight, top),
                    new PointF(rec.Right - radii.UpperRight + comp_top_left, height_from_top),
                    new SizeF(1, 0));

                path.AddArc(arc_right);
            }

            // CloseFigure adds the straight cut from the right-side end back to the left-side
            // start.
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Builds the part of rec below the horizontal cut at Bottom-height. The figure starts at
        /// the bottom end of the lower-left corner, rises on the left to the cut, crosses it, and
        /// comes down the right side around the lower-right corner. CloseFigure then draws the
        /// bottom edge back to the start; the early returns and offset bounds work as in
        /// RoundedTopPath.
        /// </summary>
        public static GraphicsPath RoundedBottomPath(this RectangleF rec, CornerRadii radii, float height)
        {
            if (height <= 0)
                return null;
            if (height >= rec.Height)
                return rec.ToRoundedRectangle(radii);

            var path = new GraphicsPath();

            var top = rec.Top;
            var upL = rec.Top + radii.UpperLeft;
            var lowL = rec.Bottom - radii.LowerLeft;
            var bot = rec.Bottom;

            var height_from_bot = rec.Bottom - height;

            // Cut inside the lower-left rounding: the arc leaves the bottom tangent point
            // (Left+LowerLeft, Bottom) and stops where the cut meets that corner circle, so this
            // side has no straight part.
            if (height_from_bot > lowL + 0.01)
            {
                var comp_left = CircleComplement(radii.LowerLeft, height_from_bot - lowL);
                var arc_left = ArcF.CreateTangent(
                    new PointF(rec.Left + radii.LowerLeft, bot),
                    new PointF(rec.Left + radii.LowerLeft - comp_left, height_from_bot),
                    new SizeF(-1, 0));

                path.AddArc(arc_left);
            }
            else if (height_from_bot > upL - 0.01)
            {
                // Cut on the straight left edge. A zero LowerLeft skips the corner arc, so the
                // figure starts with the vertical line at (Left, Bottom).
                if (!radii.LowerLeft.Equals(0))
                    path.AddArcLowerLeft(rec, radii.LowerLeft, true);
                path.AddLine(new PointF(rec.Left, lowL), new PointF(rec.Left, height_from_bot));
            }
            else
            {
                if (!radii.LowerLeft.Equals(0))
                    path.AddArcLowerLeft(rec, radii.LowerLeft, true);
                path.AddLine(new PointF(rec.Left, lowL), new PointF(rec.Left, upL));

                // Cut inside the upper-left rounding: after the full left edge, the arc climbs
                // from (Left, upL) into that corner and stops where the cut meets its circle.
                var comp_top_left = CircleComplement(radii.UpperLeft, upL - height_from_bot);
                var arc_left_top = ArcF.CreateTangent(
                    new PointF(rec.Left, upL),
                    new PointF(rec.Left + radii.UpperLeft - comp_top_left, height_from_bot),
                    new SizeF(0, -1));

                path.AddArc(arc_left_top);
            }

            upL = rec.Top + radii.UpperRight;
            lowL = rec.Bottom - radii.LowerRight;

            // The current point is now the left end of the cut, so the first line added on this
            // side draws the cut itself.
            if (height_from_bot > lowL + 0.01)
            {
                // Inside the lower-right rounding, the arc is built from the bottom tangent point
                // to the cut point and then reversed, so the path descends from the cut to the
                // bottom edge.
                var comp_right = CircleComplement(radii.LowerRight, height_from_bot - lowL);
                var point_right = new PointF(rec.Right - radii.LowerRight + comp_right, height_from_bot);
                path.AddLine(path.CurrentPoint, point_right);

                var arc_right = ArcF.CreateTangent(
                    new PointF(rec.Right - radii.LowerRight, bot),
                    point_right,
                    new SizeF(1, 0));

                path.AddArc(arc_right.Reverse());
            }
            else if (height_from_bot > upL + 0.01)
            {
                // Straight right edge: the first line draws the cut across to the side, and the
                // second goes down to where the lower-right rounding begins.
                path.AddLine(path.CurrentPoint, new PointF(rec.Right, height_from_bot));
                path.AddLine(path.CurrentPoint, new PointF(rec.Right, lowL));
                path.AddArcLowerRight(rec, radii.LowerRight, true);
            }
            else
            {
                // Inside the upper-right rounding: the cut ends on that corner's circle. The
                // reversed arc descends to (Right, upL), and the rest of the right edge and the
                // lower-right corner follow.
                var comp_top_right = CircleComplement(radii.UpperRight, upL - height_from_bot);
                var point_right = new PointF(rec.Right - radii.UpperRight + comp_top_right, height_from_bot);

                path.AddLine(path.CurrentPoint, point_right);

                var arc_right_top = ArcF.CreateTangent(
                    new PointF(rec.Right, upL),
                    point_right,
                    new SizeF(0, -1));

                path.AddArc(arc_right_top.Reverse());
                path.AddLine(path.CurrentPoint, new PointF(rec.Right, lowL));
                path.AddArcLowerRight(rec, radii.LowerRight, true);
            }

            // CloseFigure draws the bottom edge back to the starting point.
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Adds a closed bar filling bounds whose upper corners are rounded with radiusLeft and
        /// radiusRight; either radius may exceed the bar's height. The left side is drawn bottom to
        /// top, then the top edge, then the right side top to bottom, and CloseFigure closes along
        /// the bottom.
        /// </summary>
        public static void AddRoundedUpperBar(this GraphicsPath path,
            RectangleF bounds, float radiusLeft, float radiusRight)
        {
            // Each side has four cases: no rounding, a quarter arc that exactly spans the height,
            // an arc above a straight segment, or a radius taller than the bar, where only the
            // upper part of the corner circle fits inside bounds.
            if (radiusLeft <= 0.01f)
                path.AddLine(bounds.BottomLeft, bounds.TopLeft);
            else if (Math.Abs(radiusLeft - bounds.Height) < 0.01f) // equal
                path.AddArcUpperLeft(bounds, radiusLeft, true);
            else if (radiusLeft < bounds.Height)
            {
                path.AddLine(bounds.BottomLeft,
                    bounds.TopLeft.Move(0, radiusLeft));
                path.AddArcUpperLeft(bounds, radiusLeft, true);
            }
            else
            {
                // Radius taller than the bar: the corner circle's centre lies radiusLeft below
                // Top, so the bottom edge is radiusLeft-Height below the centre. With radius 10
                // and height 4 the offset is 6, CircleComplement returns 8, and the arc meets the
                // bottom at Left+2; reversing it makes it run upward to the top edge.
                var comp = CircleComplement(radiusLeft, radiusLeft - bounds.Height);
                var pointTop = bounds.TopLeft.Move(radiusLeft, 0);
                var pointBot = bounds.BottomLeft.Move(radiusLeft - comp, 0);

                var tan = ArcF.CreateTangent(pointTop, pointBot, new SizeF(-1, 0));
                tan = tan.Reverse();
                path.AddArc(tan);
            }

            path.AddLine(path.CurrentPoint, bounds.TopRight.Move(-radiusRight, 0));

            // These cases mirror the left side's, except that the no-rounding test is strictly
            // below 0.01.
            if (radiusRight < 0.01f)
                path.AddLine(bounds.TopRight, bounds.BottomRight);
            else if (Math.Abs(radiusRight - bounds.Height) < 0.01f) // equal
                path.AddArcUpperRight(bounds, radiusRight, true);
            else if (radiusRight < bounds.Height)
            {
                path.AddArcUpperRight(bounds, radiusRight, true);
                path.AddLine(bounds.TopRight.Move(0, radiusRight), bounds.BottomRight);
            }
            else
            {
                // This is the same tall-radius construction as on the left, but added without
                // reversal because the path is descending.
                var comp = CircleComplement(radiusRight, radiusRight - bounds.Height);
                var pointTop = bounds.TopRight.Move(-radiusRight, 0);
                var pointBot = bounds.BottomRight.Move(-radiusRight + comp, 0);

                var tan = ArcF.CreateTangent(pointTop, pointBot, new SizeF(1, 0));
                path.AddArc(tan);
            }

            path.CloseFigure();
        }

        #region Helpers

        /// <summary>
        /// Returns a circle's horizontal half-width at vertical distance offset from its centre,
        /// sqrt(radius² - offset²); callers subtract it from the radius to find how far in from the
        /// side the circle meets a horizontal line.
        /// </summary>
        static float CircleComplement(float radius, float offset)
        {
            // An offset larger than the radius lies outside the circle and throws; an offset
            // within 0.01 of the radius returns 0, the circle's top or bottom point.
            if (offset > radius)
                throw new InvalidOperationException("The offset must be equal to " +
                                                    "or smaller than the radius.");
            if (offset > radius - 0.01)
                return 0;

            // The result is computed as radius * sqrt(1 - (offset/radius)²); for example, radius 5
            // and offset 3 give ratio 0.6 and 5 * 0.8 = 4.
            var ratio = (offset / radius);
            return (float)Math.Sqrt(Math.Abs(1 - ratio * ratio)) * radius;
        }

        #endregion
    }
}
