using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Eto.Drawing
{
    /// <summary>
    /// Defines a finite 2D line in Cartesian space.
    /// </summary>
    public struct LineF
    {
        /// <summary>
        /// Gets an undefined two-dimensional line.
        /// </summary>
        /// <since>7.0</since>
        public static LineF Unset => new LineF(float.NaN, float.NaN, float.NaN, float.NaN);

        /// <summary>
        /// Initializes a new two-dimensional line by end points.
        /// </summary>
        /// <param name="start"> The start point of the line.</param>
        /// <param name="end"> The end point of the line.</param>
        /// <since>7.0</since>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public LineF(PointF start, PointF end)
        {
            Start = start;
            End = end;

            // Length and tangent start as NaN so a line with a non-finite end point stays invalid;
            // IsValid tests only Length.
            Length = float.NaN;

            TangentX = float.NaN;
            TangentY = float.NaN;

            if (start.IsValid() && end.IsValid())
            {
                Length = start.Distance(end);

                // A zero-length line keeps a zero tangent instead of dividing by zero, so IsZero
                // lines stay valid and ClosestParameter can test Length alone.
                if (Length.Equals(0f))
                {
                    TangentX = 0f;
                    TangentY = 0f;
                }
                else
                {
                    // The tangent is a unit vector. For example, (0,0) to (3,4) gives Length 5 and
                    // tangent (0.6, 0.8).
                    TangentX = (end.X - start.X) / Length;
                    TangentY = (end.Y - start.Y) / Length;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineF"/> class.
        /// </summary>
        /// <param name="x0"> The abscissa of the start point of the 2D line.</param>
        /// <param name="y0"> The ordinate of the start point of the 2D line.</param>
        /// <param name="x1"> The abscissa of the end point of 2D the line.</param>
        /// <param name="y1"> The ordinate of the end point of the 2D line.</param>
        /// <since>7.0</since>
        public LineF(float x0, float y0, float x1, float y1)
        : this(new PointF(x0, y0), new PointF(x1, y1))
        {
        }

        /// <summary>
        /// Initializes a new two-dimensional line given a start point, a length, and an angle.
        /// </summary>
        /// <param name="start"> The coordinate of the start point.</param>
        /// <param name="length"> The length of the line.</param>
        /// <param name="angle"> The angle of the line above or below the X-axis in degrees.</param>
        /// <since> 7.0</since>
        public LineF(PointF start, float length, float angle)
        {
            Start = start;
            // Length is stored as an absolute value, but End is built from the signed length. A
            // negative length therefore points End and the tangent opposite the angle, with a
            // positive Length.
            Length = Math.Abs(length);
            // The angle is converted from degrees to radians, so 90 gives a tangent of (0, 1) and
            // End lies straight along +Y.
            angle = (float)((Math.PI / 180.0) * angle);

            float cos = (float) Math.Cos(angle);
            float sin = (float) Math.Sin(angle);

            TangentX = length < 0 ? -cos : cos;
            TangentY = length < 0 ? -sin : sin;

            End = new PointF(start.X + (length * cos), start.Y + (length * sin));
        }

        /// <summary>
        /// Initializes a new <see cref="LineF"/> between a rectangle's corners.
        /// </summary>
        /// <param name="rectangle"> The rectangle.</param>
        /// <param name="line"> The rectangle edge to calculate.</param>
        /// <exception cref="ArgumentException">Enumeration value not declared.</exception>
        /// <since>7.0</since>
        public LineF(RectangleF rectangle, RectangleLine line)
        {
            // Edges are oriented round the rectangle (left goes up, top goes right, right goes
            // down, bottom goes left), so start and end follow one winding rather than always
            // running left to right or top to bottom.
            switch (line)
            {
                case RectangleLine.LeftEdge:
                    this = new LineF(rectangle.BottomLeft, rectangle.TopLeft);
                    break;
                case RectangleLine.RightEdge:
                    this = new LineF(rectangle.TopRight, rectangle.BottomRight);
                    break;
                case RectangleLine.TopEdge:
                    this = new LineF(rectangle.TopLeft, rectangle.TopRight);
                    break;
                case RectangleLine.BottomEdge:
                    this = new LineF(rectangle.BottomRight, rectangle.BottomLeft);
                    break;
                case RectangleLine.HorizontalAxis:
                    this = new LineF(new PointF(rectangle.Left, rectangle.MiddleY), new PointF(rectangle.Right, rectangle.MiddleY));
                    break;
                case RectangleLine.VerticalAxis:
                    this = new LineF(new PointF(rectangle.MiddleX, rectangle.Top), new PointF(rectangle.MiddleX, rectangle.Bottom));
                    break;
                case RectangleLine.DownwardDiagonal:
                    this = new LineF(rectangle.TopLeft, rectangle.BottomRight);
                    break;
                case RectangleLine.UpwardDiagonal:
                    this = new LineF(rectangle.BottomLeft, rectangle.TopRight);
                    break;
                default:
                    throw new ArgumentException($"Unknown rectangle element: {line}");
            }
        }

        #region implicit conversions
        /// <summary> Converts a 2D Rhino line into an Eto one.</summary>
        /// <since>7.0</since>
        public static implicit operator LineF(Line line)
        {
            return new LineF(line.From.ToPointF(), line.To.ToPointF());
        }
        #endregion

        /// <returns> The start point of the line.</returns>
        /// <since>7.0</since>
        public PointF Start
        {
            get;
        }

        /// <returns> The end point of the line.</returns>
        /// <since>7.0</since>
        public PointF End
        {
            get;
        }

        #region properties

        /// <returns> The X value of From.</returns>
        /// <since>7.0</since>
        public float X0 => Start.X;

        /// <returns> The Y value of From.</returns>
        /// <since>7.0</since>
        public float Y0 => Start.Y;

        /// <returns> The X value of To.</returns>
        /// <since>7.0</since>
        public float X1 => End.X;

        /// <returns> The Y value of To.</returns>
        /// <since>7.0</since>
        public float Y1 => End.Y;

        /// <returns> A rectangle bounding the extents of the line.</returns>
        /// <since> 7.0</since>
        public RectangleF Bounds
        {
            get
            {
                float xmin = X0;
                float xmax = X1;
                float ymin = Y0;
                float ymax = Y1;
                // End points may come in either order, so each axis is sorted before the bounds
                // are built.
                Maths.Sort(ref xmin, ref xmax);
                Maths.Sort(ref ymin, ref ymax);
                return RectangleF.FromSides(xmin, ymin, xmax, ymax);
            }
        }

        /// <returns> The length of the line.</returns>
        /// <since>7.0</since>
        public float Length
        {
            get;
        }

        /// <returns>True if the line is a point; otherwise, false.</returns>
        /// <since>7.0</since>
        public bool IsZero => Start == End;

        /// <returns>True if this is a valid line; otherwise, false.</returns>
        /// <since>7.0</since>
        public bool IsValid => !double.IsNaN(Length);

        /// <returns> X value of the tangent of the line.</returns>
        public float TangentX
        {
            get;
        }

        /// <returns> Y value of the tangent of the line.</returns>
        public float TangentY
        {
            get;
        }
        #endregion

        #region methods

        /// <summary>
        /// Gets the point on the line at a certain parameter.
        /// </summary>
        /// <param name="parameter">The line parameter.</param>
        /// <returns>The point on the line.</returns>
        /// <since>7.0</since>
        public PointF PointAt(float parameter)
        {
            // Parameter 0 is Start and 1 is End. Values outside 0..1 extrapolate beyond the ends,
            // which Extend relies on.
            float x = ((1 - parameter) * Start.X) + (parameter * End.X);
            float y = ((1 - parameter) * Start.Y) + (parameter * End.Y);
            return new PointF(x, y);
        }

        /// <summary>
        /// Determines the point on this line that is closest to a point. This point is considered
        /// to lie either "on" the line or "on" the line segment.
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <param name="finiteSegment">
        /// True to test this as a finite line segment; otherwise, false to consider
        /// the segment to be an infinite line. Default is false.</param>
        /// <since>7.0</since>
        public PointF ClosestPoint(PointF point, bool finiteSegment)
        {
            float t = ClosestParameter(point, finiteSegment);
            return PointAt(t);
        }

        /// <summary> Determines the closest <see cref="PointF"/>.</summary>
        /// <param name="point"> The point.</param>
        /// <param name="finiteSegment"> True if finite.</param>
        ///<since>7.0</since>
        public float ClosestParameter(PointF point, bool finiteSegment)
        {
            if (Length.Equals(0f))
            {
                // The line is a zero length line segment and t does not matter.
                return 0f;
            }

            float ax = point.X - Start.X;
            float ay = point.Y - Start.Y;
            // The projection onto the unit tangent is divided by Length to give a parameter in
            // line units. For example, with Start (0,0), End (10,0) and point (5,3), t is 5/10 =
            // 0.5.
            float t = ((TangentX * ax) + (TangentY * ay)) / Length;

            if (finiteSegment)
            {
                return t.Clip(0f, 1f);
            }

            return t;
        }

        /// <summary>
        /// Determines the intersection of this line with another in the XY plane.
        /// </summary>
        /// <param name="other">Another line to intersection with.</param>
        /// <param name="parameter0"> The parameter on this line.</param>
        /// <param name="parameter1"> The parameter on the other line.</param>
        /// <returns> True if there is a single intersection point; otherwise, false.</returns>
        /// <since>7.0</since>
        public bool Intersect(LineF other, out float parameter0, out float parameter1)
        {
            if (!IsValid || !other.IsValid)
            {
                parameter0 = float.NaN;
                parameter1 = float.NaN;
                return false;
            }

            // When two lines share an end point, exact 0/1 parameters are returned. This skips the
            // division, and it also catches lines that are collinear and touch end to end, which
            // the parallel test below would reject.
            if (IntersectEndPoints(other, out parameter0, out parameter1))
            {
                // for speed, when there is an obvious intersection at an end point, use that.
                return true;
            }

            float x0 = X0;
            float x1 = X1;
            float x2 = other.X0;
            float x3 = other.X1;

            float y0 = Y0;
            float y1 = Y1;
            float y2 = other.Y0;
            float y3 = other.Y1;

            // This is the 2D cross product of the two directions. Zero means they are parallel or
            // collinear, and no single intersection exists.
            float denominator = ((x0 - x1) * (y2 - y3)) - ((y0 - y1) * (x2 - x3));
            // The threshold is far below float precision, so in practice only an exactly zero
            // denominator is treated as parallel.
            if (Math.Abs(denominator) < 1e-32)
            {
                // Parallel lines.
                return false;
            }

            float numerator0 = ((x0 - x2) * (y2 - y3)) - ((y0 - y2) * (x2 - x3));
            float numerator1 = ((x0 - x1) * (y0 - y2)) - ((y0 - y1) * (x0 - x2));

            parameter0 = numerator0 / denominator;
            // Both parameters are infinite-line parameters and are not clipped. Callers must
            // range-check them themselves.
            parameter1 = -numerator1 / denominator;
            return true;
        }

        private bool IntersectEndPoints(LineF other, out float parameter0, out float parameter1)
        {
            parameter0 = 0;
            parameter1 = 0;

            if (Start.Equals(other.Start))
            {
                parameter0 = 0;
                parameter1 = 0;
                return true;
            }

            if (Start.Equals(other.End))
            {
                parameter0 = 0;
                parameter1 = 1;
                return true;
            }

            if (End.Equals(other.Start))
            {
                parameter0 = 1;
                parameter1 = 0;
                return true;
            }

            if (End.Equals(other.End))
            {
                parameter0 = 1;
                parameter1 = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines the intersection of this finite line segment with a rectangle.
        /// </summary>
        /// <param name="box">A rectangle.</param>
        /// <param name="parameter0"> The parameter on this line.</param>
        /// <param name="parameter1"> The parameter on this line.</param>
        /// <returns> 0 if no intersections were found;
        /// 1 if one single intersection was found;
        /// 2 if the line overlapped an edge.
        /// </returns>
        /// <since>7.0</since>
        public int Intersect(RectangleF box, out float parameter0, out float parameter1)
        {
            parameter0 = float.NaN;
            parameter1 = float.NaN;

            Maths.MinimumSearch<float> min = new Maths.MinimumSearch<float>();
            Maths.MaximumSearch<float> max = new Maths.MaximumSearch<float>();

            if (Intersect(box.Edge(RectangleEdge.Left, clockwise: true), out float lineParameter, out float boxParameter))
            {
                // Only hits within this segment count. The edge's own parameter is not checked, so
                // a hit on an edge's infinite extension still counts here.
                if (lineParameter >= 0 && lineParameter <= 1)
                {
                    min.Consider(lineParameter, lineParameter);
                    max.Consider(lineParameter, lineParameter);
                }
            }

            if (Intersect(box.Edge(RectangleEdge.Top, clockwise: true), out lineParameter, out boxParameter))
            {
                if (lineParameter >= 0 && lineParameter <= 1)
                {
                    min.Consider(lineParameter, lineParameter);
                    max.Consider(lineParameter, lineParameter);
                }
            }

            if (Intersect(box.Edge(RectangleEdge.Right, clockwise: true), out lineParameter, out boxParameter))
            {
                if (lineParameter >= 0 && lineParameter <= 1)
                {
                    min.Consider(lineParameter, lineParameter);
                    max.Consider(lineParameter, lineParameter);
                }
            }

            if (Intersect(box.Edge(RectangleEdge.Bottom, clockwise: true), out lineParameter, out boxParameter))
            {
                if (lineParameter >= 0 && lineParameter <= 1)
                {
                    min.Consider(lineParameter, lineParameter);
                    max.Consider(lineParameter, lineParameter);
                }
            }

            if (!min.HasInstance)
            {
                return 0;
            }

            parameter0 = min.Instance;
            parameter1 = max.Instance;

            // Two hits at the same parameter (for example through a corner shared by two edges)
            // collapse to a single intersection.
            return parameter0.Equals(parameter1)
                ? 1
                : 2;
        }


        /// <summary>See if we can intersect, else return our line or calculate a new one if we don't.</summary>
        public LineF FillBox(RectangleF box)
        {
            if (!IsValid)
            {
                return this;
            }

            if (Length.Equals(0))
            {
                return this;
            }

            // Axis-aligned lines are handled apart, because two of the box edges would be parallel
            // to them and give no intersection.
            if (X0.Equals(X1))
            {
                return FillBoxVertical(box);
            }

            if (Y0.Equals(Y1))
            {
                return FillBoxHorizontal(box);
            }

            // A degenerate box has parallel opposite edges that coincide, so only one edge is
            // intersected.
            if (box.Width.Equals(0))
            {
                return FillZeroWidthBox(box);
            }

            if (box.Height.Equals(0))
            {
                return FillZeroHeightBox(box);
            }

            Maths.MinimumSearch<float> min = new Maths.MinimumSearch<float>();
            Maths.MaximumSearch<float> max = new Maths.MaximumSearch<float>();

            // left edge
            IntersectLineEdge(new LineF(box.TopLeft, box.BottomLeft), min, max);

            // right edge
            IntersectLineEdge(new LineF(box.TopRight, box.BottomRight), min, max);

            // top edge
            IntersectLineEdge(new LineF(box.TopLeft, box.TopRight), min, max);

            // bottom edge
            IntersectLineEdge(new LineF(box.BottomLeft, box.BottomRight), min, max);

            // No edge was hit, collapse onto the point closest to the box centre.
            if (!min.HasInstance)
            {
                // No edge was hit, so the line collapses to the point on the infinite line nearest
                // the box centre.
                PointF point = ClosestPoint(box.Center, false);
                return new LineF(point, point);
            }

            // The result keeps this line's direction, because the smaller parameter becomes the
            // start.
            return new LineF(PointAt(min.Instance), PointAt(max.Instance));
        }

        #region private - fill funcs

        private LineF FillBoxVertical(RectangleF box)
        {
            // Box is Left Right Top Bottom

            //        |
            // LEFT ->|
            //        |
            if (X0 < box.Left)
            {
                // A vertical line outside the box collapses to a point at the box's mid-height on
                // the line's own X.
                return new LineF(X0, box.MiddleY, X0, box.MiddleY);
            }

            // RIGHT ->|
            //         |
            if (X0 > box.Right)
            {
                return new LineF(X0, box.MiddleY, X0, box.MiddleY);
            }

            // TOP          BOTTOM
            // A->   -->V     V
            // |     -->V
            // V     -->V   -->A
            if (Y0 < Y1)
            {
                // The filled line keeps the original direction: downward if Y0 is less than Y1,
                // otherwise upward.
                return new LineF(X0, box.Top, X0, box.Bottom);
            }
            return new LineF(X0, box.Bottom, X0, box.Top);
        }

        private LineF FillBoxHorizontal(RectangleF box)
        {
            //  TOP
            //  A->  V->
            //  |   _____
            //  ->A |    |
            //      |    |
            if (Y0 < box.Top)
            {
                return new LineF(box.MiddleX, Y0, box.MiddleX, Y0);
            }

            //      |    |
            //      |____|   ->V
            //        <-V    ->V
            //        <-V    ->A
            if (Y1 > box.Bottom)
            {
                return new LineF(box.MiddleX, Y0, box.MiddleX, Y0);
            }


            //      |______|
            //      -------->
            if (X0 < X1)
            {
                return new LineF(box.Left, Y0, box.Right, Y0);
            }

            //      |______|
            //      <---------
            return new LineF(box.Right, Y0, box.Left, Y0);
        }

        private LineF FillZeroWidthBox(RectangleF box)
        {
            LineF edge = new LineF(box.TopLeft, box.BottomLeft);
            // Only the first edge is used; the out parameter for this line is ignored, because the
            // whole result is one point on the edge.
            if (!Intersect(edge, out float _, out float parameter1))
            {
                // Nothing intersected so there are no solutions.
                return LineF.Unset;
            }

            PointF point = edge.PointAt(parameter1);
            return new LineF(point, point);
        }

        private LineF FillZeroHeightBox(RectangleF box)
        {
            LineF edge = new LineF(box.TopLeft, box.TopRight);
            if (!Intersect(edge, out float _, out float parameter1))
            {
                // Nothing intersected so there are no solutions.
                return LineF.Unset;
            }

            PointF point = edge.PointAt(parameter1);
            return new LineF(point, point);
        }

        private void IntersectLineEdge(LineF edge, Maths.MinimumSearch<float> minimum, Maths.MaximumSearch<float> maximum)
        {
            if (!Intersect(edge, out float lineParameter, out float edgeParameter))
            {
                return;
            }

            // Unlike Intersect(RectangleF), this filters on the edge parameter, so the line is
            // treated as infinite and hits are kept only where they fall on the box boundary.
            if (edgeParameter >= 0 && edgeParameter <= 1)
            {
                minimum.Consider(lineParameter, lineParameter);
                maximum.Consider(lineParameter, lineParameter);
            }
        }
        #endregion

        #endregion

        #region functionality

        /// <summary>
        /// Moves the end points of the line by a translation vector.
        /// </summary>
        /// <param name="dx">The displacement along the x direction.</param>
        /// <param name="dy">The displacement along the y direction.</param>
        /// <since>7.0</since>
        public LineF Move(float dx, float dy)
        {
            return new LineF(Start.Move(dx, dy), End.Move(dx, dy));
        }

        /// <summary>
        /// Extends one or both ends of the line by a length measured in screen units.
        /// </summary>
        /// <param name="start">The start extension towards start</param>
        /// <param name="end">The end extension towards end</param>
        /// <since>7.0</since>
        public LineF Extend(float start, float end)
        {
            PointF s = Start;
            PointF e = End;
            float len = Length;

            // A zero-length line has no direction to extend along, so it is returned unchanged.
            if (len.Equals(0))
            {
                return this;
            }

            if (start != 0)
            {
                // Distances are converted to parameters. For example, extending a 10-unit line by
                // 2 at the start gives t 0.2, and PointAt(-0.2) is 2 units before Start. Negative
                // values shorten the line.
                float t = start / len;
                s = PointAt(-t);
            }

            if (end != 0)
            {
                float t = end / len;
                e = PointAt(1 + t);
            }

            return new LineF(s, e);
        }

        #endregion
    }
}
