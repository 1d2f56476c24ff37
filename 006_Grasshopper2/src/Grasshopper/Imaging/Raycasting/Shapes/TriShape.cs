using Rhino.Geometry;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shapes
{
    /// <summary>
    /// Represents a triangle.
    /// </summary>
    public sealed class TriShape : Shape
    {
        private readonly double _ax;
        private readonly double _ay;
        private readonly double _bx;
        private readonly double _by;
        private readonly double _cx;
        private readonly double _cy;

        /// <summary>
        /// Initialises a new instance of the <see cref="TriShape"/> class.
        /// </summary>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="c">Third vertex.</param>
        public TriShape(Eto.Drawing.PointF a, Eto.Drawing.PointF b, Eto.Drawing.PointF c)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TriShape"/> class.
        /// </summary>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="c">Third vertex.</param>
        public TriShape(Point2d a, Point2d b, Point2d c)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TriShape"/> class.
        /// </summary>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="c">Third vertex.</param>
        public TriShape(Point3d a, Point3d b, Point3d c)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TriShape"/> class.
        /// </summary>
        /// <param name="ax">The x component of the first vertex.</param>
        /// <param name="ay">The y component of the first vertex.</param>
        /// <param name="bx">The x component of the second vertex.</param>
        /// <param name="by">The y component of the second vertex.</param>
        /// <param name="cx">The x component of the third vertex.</param>
        /// <param name="cy">The y component of the third vertex.</param>
        public TriShape(double ax, double ay, double bx, double by, double cx, double cy)
        {
            _ax = ax;
            _ay = ay;
            _bx = bx;
            _by = by;
            _cx = cx;
            _cy = cy;
        }

        /// <summary>
        /// The first vertex.
        /// </summary>
        public Point2d A => new Point2d(_ax, _ay);

        /// <summary>
        /// The second vertex.
        /// </summary>
        public Point2d B => new Point2d(_bx, _by);

        /// <summary>
        /// The third vertex.
        /// </summary>
        public Point2d C => new Point2d(_cx, _cy);

        /// <inheritdoc />
        public override bool IsCoincident(double x, double y)
        {
            // Each sign says which side of an edge the point lies on. A point is inside when all
            // non-zero signs agree, so the test works for either winding order.
            int d1 = Transform2D.CrossSign(x - _ax, y - _ay, _bx - _ax, _by - _ay);
            int d2 = Transform2D.CrossSign(x - _bx, y - _by, _cx - _bx, _cy - _by);
            // A zero sign means the point is on that edge's line. If it is on two edge lines it is
            // at their shared vertex, which counts as inside.
            if (d1 == 0) {
                if (d2 == 0) {
                    return true;
                }
                // Carry the non-zero sign forward so the third edge is compared against it.
                d1 = d2;
            } else if (d2 != 0 && d1 != d2) {
                return false;
            }
            // The third edge is only evaluated once the first two agree, or one of them is zero.
            int d3 = Transform2D.CrossSign(x - _cx, y - _cy, _ax - _cx, _ay - _cy);
            if (d3 == 0) {
                return true;
            }
            return d3 == d1;
        }

        /// <inheritdoc />
        public override Overlap Overlap(Box box)
        {
            // Bounding-box rejection runs first so the four corner containment tests only happen
            // for boxes near the triangle.
            if (box.X1 < Maths.Min(_ax, _bx, _cx)) {
                return Raycasting.Overlap.None;
            }
            if (box.X0 > Maths.Max(_ax, _bx, _cx)) {
                return Raycasting.Overlap.None;
            }
            if (box.Y1 < Maths.Min(_ay, _by, _cy)) {
                return Raycasting.Overlap.None;
            }
            if (box.Y0 > Maths.Max(_ay, _by, _cy)) {
                return Raycasting.Overlap.None;
            }
            // Any disagreement between corners means an edge crosses the box. Corner tests stop
            // early on the first mismatch.
            bool p0 = IsCoincident(box.X0, box.Y0);
            bool p1 = IsCoincident(box.X1, box.Y0);
            if (p0 != p1) {
                return Raycasting.Overlap.Partial;
            }
            bool p2 = IsCoincident(box.X1, box.Y1);
            if (p0 != p2) {
                return Raycasting.Overlap.Partial;
            }
            bool p3 = IsCoincident(box.X0, box.Y1);
            if (p0 != p3) {
                return Raycasting.Overlap.Partial;
            }
            // All corners agreeing can still miss a triangle vertex poking into the box, so a box
            // with all corners outside reports None only when a triangle edge separates it.
            if (p0) {
                return Raycasting.Overlap.Total;
            }
            if (IsSeparated(box, _ax, _ay, _bx, _by, _cx, _cy) ||
                IsSeparated(box, _bx, _by, _cx, _cy, _ax, _ay) ||
                IsSeparated(box, _cx, _cy, _ax, _ay, _bx, _by)) {
                return Raycasting.Overlap.None;
            }
            return Raycasting.Overlap.Partial;
        }

        private static bool IsSeparated(Box box, double px, double py, double qx, double qy, double rx, double ry)
        {
            double ex = qx - px;
            double ey = qy - py;
            int side = Transform2D.CrossSign(box.X0 - px, box.Y0 - py, ex, ey);
            if (side == 0 || side == Transform2D.CrossSign(rx - px, ry - py, ex, ey)) {
                return false;
            }
            return Transform2D.CrossSign(box.X1 - px, box.Y0 - py, ex, ey) == side
                && Transform2D.CrossSign(box.X1 - px, box.Y1 - py, ex, ey) == side
                && Transform2D.CrossSign(box.X0 - px, box.Y1 - py, ex, ey) == side;
        }

        /// <inheritdoc />
        public override Box Bounds
        {
            get
            {
                return new Box(
                    x0: Maths.Min(_ax, _bx, _cx),
                    x1: Maths.Max(_ax, _bx, _cx),
                    y0: Maths.Min(_ay, _by, _cy),
                    y1: Maths.Max(_ay, _by, _cy)
                );
            }
        }
    }
}
