using System;
using Grasshopper2.Extensions;

namespace Eto.Drawing {
    public struct LineF {

        #region Common Constructs

        public static LineF Unset {
            get { return new LineF(float.NaN, float.NaN, float.NaN, float.NaN); }
        }

        #endregion

        /// <summary>
        /// The tangent is the unit direction from start to end. A zero-length line gets a zero
        /// tangent, and an invalid point leaves length and tangent as NaN, which makes IsValid
        /// false.
        /// </summary>
        public LineF(PointF start, PointF end) {
            Start = start;
            End = end;
            this.Length = float.NaN;
            this.TangentX = float.NaN;
            this.TangentY = float.NaN;

            if (start.IsValid() && end.IsValid()) {
                Length = start.Distance(end);

                if (Length.Equals(0)) {
                    TangentX = 0;
                    TangentY = 0;
                } else {
                    TangentX = (end.X - start.X) / Length;
                    TangentY = (end.Y - start.Y) / Length;
                }
            }
        }

        public LineF(float x0, float y0, float x1, float y1)
            : this(new PointF(x0, y0), new PointF(x1, y1)) {
        }

        /// <summary>
        /// Angle is in degrees. A negative length makes Length its absolute value, while End and
        /// the tangent point opposite to the direction given by the angle.
        /// </summary>
        public LineF(PointF start, float length, float angle) {
            Start = start;
            Length = System.Math.Abs(length);
            angle = (float)((System.Math.PI / 180d) * angle);
            var cos = (float)System.Math.Cos(angle);
            var sin = (float)System.Math.Sin(angle);
            TangentX = length < 0 ? -cos : cos;
            TangentY = length < 0 ? -sin : sin;
            End = new PointF(start.X + (length * cos), start.Y + (length * sin));
        }

        /// <summary>
        /// Constructs a line from an edge of a rectangle.
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        /// <remarks>The line will be sense as representing quadrant IV relative
        /// to the rectangle's centre.</remarks>
        public LineF(RectangleF rectangle, RectangleLine line) {
            // The edges LeftEdge, TopEdge, RightEdge and BottomEdge are chained so that each one
            // ends where the next begins.
            switch (line) {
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
                    this = new LineF(new PointF(rectangle.Left, rectangle.MiddleY),
                                     new PointF(rectangle.Right, rectangle.MiddleY));
                    break;
                case RectangleLine.VerticalAxis:
                    this = new LineF(new PointF(rectangle.MiddleX, rectangle.Top),
                                     new PointF(rectangle.MiddleX, rectangle.Bottom));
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

        public static implicit operator LineF(Rhino.Geometry.Line line)
            => new(line.From.ToPointF(), line.To.ToPointF());

        public PointF Start { get; }
        public PointF End { get; }
        public float X0 => Start.X;
        public float Y0 => Start.Y;
        public float X1 => End.X;
        public float Y1 => End.Y;

        public RectangleF Bounds {
            get {
                var xmin = X0;
                var xmax = X1;
                var ymin = Y0;
                var ymax = Y1;
                Grasshopper2.Maths.Sort(ref xmin, ref xmax);
                Grasshopper2.Maths.Sort(ref ymin, ref ymax);
                return RectangleF.FromSides(xmin, ymin, xmax, ymax);
            }
        }

        public float Length { get; }
        public bool IsZero => Start == End;
        /// <summary>
        /// Only the NaN length set by the two-point constructor marks a line as invalid.
        /// </summary>
        public bool IsValid => !double.IsNaN(Length);
        public float TangentX { get; }
        public float TangentY { get; }

        public PointF PointAt(float parameter) {
            var x = (1 - parameter) * Start.X + (parameter * End.X);
            var y = (1 - parameter) * Start.Y + (parameter * End.Y);
            return new PointF(x, y);
        }

        public PointF ClosestPoint(PointF point, bool finiteSegment) {
            return PointAt(ClosestParameter(point, finiteSegment));
        }

        /// <summary>
        /// Projects the point onto the line and returns the result as a parameter, where 0 is the
        /// start and 1 is the end. Dividing by Length scales the projected distance into this
        /// range.
        /// </summary>
        public float ClosestParameter(PointF point, bool finiteSegment) {
            if (Length.Equals(0)) {
                return 0f;
            }
            var px = point.X - Start.X;
            var py = point.Y - Start.Y;
            // For a line from (0,0) to (10,0) and the point (5,3), this gives 0.5.
            var d = ((TangentX * px) + (TangentY * py)) / Length;

            // When finiteSegment is true, the parameter is held between 0 and 1 so that the point
            // stays on the segment.
            return finiteSegment ? d.Clip(0, 1) : d;
        }

        /// <summary>
        /// Calculates the intersection between this line and the <paramref name="other"/> line
        /// in parameter space.
        /// </summary>
        /// <param name="other">Line to compare against.</param>
        /// <param name="parameter0"></param>
        /// <param name="parameter1"></param>
        /// <returns></returns>
        /// <remarks><paramref name="parameter0"/> and <paramref name="parameter1"/> can be
        /// evaluated as follows:
        /// <example>
        /// <code>
        /// var lineOne = this;
        /// var lineTwo = other;
        /// var pointOne = lineOne.PointAt(parameter0);
        /// var pointTwo = lineTwo.PointAt(parameter1);
        /// if(pointOne.Equals(pointTwo)){
        ///     return true;
        /// }
        /// </code></example></remarks>
        public bool Intersect(LineF other, out float parameter0, out float parameter1) {
            // The parameters are those of infinite lines, so a true result does not mean the
            // segments themselves cross.
            if (!IsValid || !other.IsValid) {
                parameter0 = parameter1 = float.NaN;
                return false;
            }

            // Checks for shared end-points of both lines first,
            // so that the value outputted is not non-finite.
            if (IntersectEndPoints(other, out parameter0, out parameter1)) {
                return true;
            }

            var x0 = X0;
            var x1 = X1;
            var x2 = other.X0;
            var x3 = other.X1;

            var y0 = Y0;
            var y1 = Y1;
            var y2 = other.Y0;
            var y3 = other.Y1;

            // A near-zero denominator means the lines are parallel, or one line has zero length.
            // In that case the out parameters stay at the zero values from IntersectEndPoints.
            var den = ((x0 - x1) * (y2 - y3)) - ((y0 - y1) * (x2 - x3));
            if (System.Math.Abs(den) < 1E-32) {
                return false;
            }

            var uA = ((x0 - x2) * (y2 - y3)) - ((y0 - y2) * (x2 - x3));
            var uB = ((x0 - x1) * (y0 - y2)) - ((y0 - y1) * (x0 - x2));

            // parameter0 is measured along this line and parameter1 along other.
            parameter0 = uA / den;
            parameter1 = -uB / den;

            return true;
        }

        /// <summary>
        /// Exact shared end points are handled first. This covers collinear lines that meet at an
        /// end, where the denominator would be zero, and it returns exact parameters.
        /// </summary>
        private bool IntersectEndPoints(LineF other, out float parameter0, out float parameter1) {
            parameter0 = 0;
            parameter1 = 0;

            if (Start.Equals(other.Start)) {
                parameter0 = 0;
                parameter1 = 0;
                return true;
            }

            if (Start.Equals(other.End)) {
                parameter0 = 0;
                parameter1 = 1;
                return true;
            }

            if (End.Equals(other.Start)) {
                parameter0 = 1;
                parameter1 = 0;
                return true;
            }

            if (End.Equals(other.End)) {
                parameter0 = 1;
                parameter1 = 1;
                return true;
            }

            return false;
        }

        /// <see cref="https://stackoverflow.com/questions/4977491/determining-if-two-line-segments-intersect"/>
        /// <see cref="https://mathworld.wolfram.com/Line-LineIntersection.html"/>
        /// <see cref="https://en.wikipedia.org/wiki/Line%E2%80%93line_intersection"/>
        /// <see cref="https://stackoverflow.com/questions/3838329/how-can-i-check-if-two-segments-intersect"/>
        /// <see cref="https://www.tutorialspoint.com/Check-if-two-given-line-segments-intersect"/>
        public int Intersect(RectangleF box, out float parameter0, out float parameter1) {
            parameter0 = parameter1 = float.NaN;
            var min = new Grasshopper2.Maths.MinimumSearch<float>();
            var max = new Grasshopper2.Maths.MaximumSearch<float>();

            float p0, p1;
            if (Intersect(box.Edge(Grasshopper2.Extensions.RectangleEdge.Left, true), out p0, out p1)) {
                // Only this line's parameter is checked. Where it falls on the box edge is not
                // tested, so crossings with an edge's extension beyond the box also count.
                if (p0 >= 0 && p0 <= 1) {
                    min.Consider(p0, p0);
                    max.Consider(p0, p0);
                }
            }

            if (Intersect(box.Edge(Grasshopper2.Extensions.RectangleEdge.Top, true), out p0, out p1)) {
                if (p0 >= 0 && p0 <= 1) {
                    min.Consider(p0, p0);
                    max.Consider(p0, p0);
                }
            }

            if (Intersect(box.Edge(Grasshopper2.Extensions.RectangleEdge.Right, true), out p0, out p1)) {
                if (p0 >= 0 && p0 <= 1) {
                    min.Consider(p0, p0);
                    max.Consider(p0, p0);
                }
            }

            if (Intersect(box.Edge(Grasshopper2.Extensions.RectangleEdge.Bottom, true), out p0, out p1)) {
                if (p0 >= 0 && p0 <= 1) {
                    min.Consider(p0, p0);
                    max.Consider(p0, p0);
                }
            }

            if (!min.HasInstance) {
                return 0;
            }

            parameter0 = min.Instance;
            parameter1 = max.Instance;
            // A single hit, such as touching a corner, returns the same parameter in both outputs.
            return parameter0.Equals(parameter1) ? 1 : 2;
        }

        /// <summary>
        /// Create a new line that fills the given <paramref name="box"/>.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public LineF FillBox(RectangleF box) {
            if (!IsValid) {
                return this;
            }

            if (Length.Equals(0)) {
                return this;
            }

            // An exactly vertical or exactly horizontal line is handled on its own path. Its
            // parallel box edges would give no intersection and could skew the result.
            if (X0.Equals(X1)) {
                return FillBoxVertical(box);
            }

            if (Y0.Equals(Y1)) {
                return FillBoxHorizontal(box);
            }

            // A box with no width or height has degenerate edges. These are handled separately so
            // that the edge intersection below has real lines to test.
            if (box.Width.Equals(0)) {
                return FillZeroWidthBox(box);
            }

            if (box.Height.Equals(0)) {
                return FillZeroHeightBox(box);
            }

            var min = new Grasshopper2.Maths.MinimumSearch<float>();
            var max = new Grasshopper2.Maths.MaximumSearch<float>();

            IntersectLineEdge(new LineF(box.TopLeft, box.BottomLeft), min, max);
            IntersectLineEdge(new LineF(box.TopRight, box.BottomRight), min, max);
            IntersectLineEdge(new LineF(box.TopLeft, box.TopRight), min, max);
            IntersectLineEdge(new LineF(box.BottomLeft, box.BottomRight), min, max);

            // If the line misses every edge, the result is a zero-length line at the foot of the
            // perpendicular from the box centre.
            if (!min.HasInstance) {
                var p = ClosestPoint(box.Center, false);
                return new LineF(p, p);
            }

            // The result keeps this line's direction and spans from the first to the last edge
            // crossing.
            return new LineF(PointAt(min.Instance), PointAt(max.Instance));
        }

        /// <summary>
        /// Fills a given box with a vertical line, given that the start and end
        /// points of this line have the same X-coordinate.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private LineF FillBoxVertical(RectangleF box) {
            // A line outside the box collapses to a single point level with the box's middle.
            if (X0 < box.Left) {
                return new LineF(X0, box.MiddleY, X0, box.MiddleY);
            }

            if (X0 > box.Right) {
                return new LineF(X0, box.MiddleY, X0, box.MiddleY);
            }
            
            // Keeps the direction of the original line.
            return Y0 < Y1
                ? new LineF(X0, box.Top, X0, box.Bottom)
                : new LineF(X0, box.Bottom, X0, box.Top);
        }

        /// <summary>
        /// Fills a given box with a horizontal line, given that the start and end
        /// points of this line have the same Y-coordinate.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private LineF FillBoxHorizontal(RectangleF box) {
            if (Y0 < box.Top) {
                return new LineF(box.MiddleX, Y0, box.MiddleX, Y0);
            }

            if (Y1 > box.Bottom) {
                return new LineF(box.MiddleX, Y0, box.MiddleX, Y0);
            }
            return X0 < X1
                ? new LineF(box.Left, Y0, box.Right, Y0)
                : new LineF(box.Right, Y0, box.Left, Y0);
        }

        /// <summary>
        /// Fills a given box which has zero width with a zero-length line
        /// at the intersection with its edge.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private LineF FillZeroWidthBox(RectangleF box) {
            var width = new LineF(box.TopLeft, box.BottomLeft);
            float p0, p1;
            // The output arguments are swapped, so p0 receives the parameter along the box edge.
            if (!Intersect(width, out p1, out p0)) {
                return Unset;
            }

            var p = width.PointAt(p0);
            return new LineF(p, p);
        }

        /// <summary>
        /// Fills a given box which has zero height with a zero-length line
        /// at the intersection with its edge.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private LineF FillZeroHeightBox(RectangleF box) {
            var height = new LineF(box.TopLeft, box.TopRight);
            float p0, p1;
            if (!Intersect(height, out p1, out p0)) {
                return Unset;
            }

            var p = height.PointAt(p0);
            return new LineF(p, p);
        }

        /// <summary>
        /// Records this line's parameter only when the crossing lies within the edge segment
        /// itself.
        /// </summary>
        private void IntersectLineEdge(LineF edge, Grasshopper2.Maths.MinimumSearch<float> minimum, Grasshopper2.Maths.MaximumSearch<float> maximum) {
            float par;
            float o;
            if (!Intersect(edge, out par, out o)) {
                return;
            }

            if (o >= 0 && o <= 1) {
                minimum.Consider(par, par);
                maximum.Consider(par, par);
            }
        }

        /// <summary>
        /// Create a new line that is moved in the direction of the x/y axis by a given amount.
        /// </summary>
        /// <param name="dx">The amount of movement along the x axis.</param>
        /// <param name="dy">The amount of movement along the y axis.</param>
        /// <returns>A new Line that was moved by a given amount.</returns>
        public LineF Move(float dx, float dy) {
            return new LineF(Start.Move(dx, dy), End.Move(dx, dy));
        }

        /// <summary>
        /// Create a new line that is extended by the given amounts beyond its
        /// <paramref name="start"/> and its <paramref name="end"/>.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public LineF Extend(float start, float end) {
            // The amounts are distances added beyond each end. A negative amount shortens that
            // end. A zero-length line cannot be extended because it has no direction.
            PointF s = Start, e = End;
            var len = Length;
            if (len.Equals(0F)) {
                return this;
            }

            if (start != 0) {
                // Converts the distance to a parameter. For a line of length 10, extending the
                // start by 5 places it at parameter -0.5.
                var paramStart = start / len;
                s = PointAt(-paramStart);
            }

            if (end != 0) {
                var paramEnd = end / len;
                e = PointAt(1 + paramEnd);
            }

            return new LineF(s, e);
        }
    }
}
