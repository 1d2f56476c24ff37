using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Imaging.Raycasting.Shapes
{
    /// <summary>
    /// Provides a Shape-derived class that constructs a 2D path across space, of exactly four corners.
    /// </summary>
    /// <since>2.0</since>
    public sealed class QuadShape : Shape
    {
        #region Fields
        /// <summary>
        /// The corners are kept in order a, b, c, d. Edges run a-b, b-c, c-d and d-a, so the
        /// corners must be in sequence around a convex outline.
        /// </summary>
        readonly double _ax, _ay;
        readonly double _bx, _by;
        readonly double _cx, _cy;
        readonly double _dx, _dy;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Creates a new quad shape from the specified corners, listed in place order.
        /// </summary>
        /// <param name="a">The first 2D point.</param>
        /// <param name="b">The second 2D point.</param>
        /// <param name="c">The third 2D point.</param>
        /// <param name="d">The fourth 2D point.</param>
        /// <since>2.0</since>
        public QuadShape(PointF a, PointF b, PointF c, PointF d)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
        {
        }
        /// <summary>
        /// Creates a new quad shape from the specified corners, listed in place order.
        /// </summary>
        /// <param name="a">The first 2D point.</param>
        /// <param name="b">The second 2D point.</param>
        /// <param name="c">The third 2D point.</param>
        /// <param name="d">The fourth 2D point.</param>
        /// <since>2.0</since>
        public QuadShape(Point2d a, Point2d b, Point2d c, Point2d d)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
        {
        }
        /// <summary>
        /// Creates a new quad shape from the specified corners, listed in place order.
        /// </summary>
        /// <param name="a">The first 2D point.</param>
        /// <param name="b">The second 2D point.</param>
        /// <param name="c">The third 2D point.</param>
        /// <param name="d">The fourth 2D point.</param>
        /// <since>2.0</since>
        public QuadShape(Point3d a, Point3d b, Point3d c, Point3d d)
            : this(a.X, a.Y, b.X, b.Y, c.X, c.Y, d.X, d.Y)
        {
        }
        /// <summary>
        /// Creates a new quad shape from the specified corners, listed in place order.
        /// </summary>
        /// <param name="ax">The X value for the first 2D point.</param>
        /// <param name="ay">The Y value for the first 2D point.</param>
        /// <param name="bx">The X value for the second 2D point.</param>
        /// <param name="by">The Y value for the second 2D point.</param>
        /// <param name="cx">The X value for the third 2D point.</param>
        /// <param name="cy">The Y value for the third 2D point.</param>
        /// <param name="dx">The X value for the fourth 2D point.</param>
        /// <param name="dy">The Y value for the fourth 2D point.</param>
        /// <since>2.0</since>
        public QuadShape(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
        {
            _ax = ax;
            _ay = ay;
            _bx = bx;
            _by = by;
            _cx = cx;
            _cy = cy;
            _dx = dx;
            _dy = dy;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets the 'a' point of this quad shape, which may touch points 'b' and 'd'.
        /// </summary>
        /// <value>A Point2D instance representing the first corner of the quad shape.</value>
        /// <since>2.0</since>
        public Point2d A => new Point2d(_ax, _ay);
        /// <summary>
        /// Gets the 'b' point of this quad shape, which may touch points 'a' and 'c'.
        /// </summary>
        /// <value>A Point2D instance representing the second corner of the quad shape.</value>
        /// <since>2.0</since>
        public Point2d B => new Point2d(_bx, _by);
        /// <summary>
        /// Gets the 'c' point of this quad shape, which may touch points 'b' and 'd'.
        /// </summary>
        /// <value>A Point2D instance representing the third corner of the quad shape.</value>
        /// <since>2.0</since>
        public Point2d C => new Point2d(_cx, _cy);
        /// <summary>
        /// Gets the 'd' point of this quad shape, which may touch points 'a' and 'c'.
        /// </summary>
        /// <value>A Point2D instance representing the fourth corner of the quad shape.</value>
        /// <since>2.0</since>
        public Point2d D => new Point2d(_dx, _dy);

        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this shape.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public override bool IsCoincident(double x, double y)
        {
            // This implementation uses cross product signs to return true only if all results agree.
            // When any result disagrees the shape is not coincident - otherwise it is.
            // Any result that returns zero can be safely disregarded.

            var top = Transform2D.CrossSign(x - _ax, y - _ay, _bx - _ax, _by - _ay);
            // Each edge gives the side the point lies on. Inside means all non-zero signs agree,
            // whatever the winding direction.
            var right = Transform2D.CrossSign(x - _bx, y - _by, _cx - _bx, _cy - _by);
            if (top == 0)
            {
                if (right == 0)
                    return true; //We are above a vector
                // When the point lies on the first edge's line, the second edge sets the sign the
                // rest must match.
                top = right; //Take the side we're over now
            }
            else if (right != 0 && top != right)
                return false; //I.E. Not on a line already, and behind this line

            var bottom = Transform2D.CrossSign(x - _cx, y - _cy, _dx - _cx, _dy - _cy);
            if (bottom != 0 && bottom != top)
                return false; //I.E. Not on a line already, and behind this line
            var left = Transform2D.CrossSign(x - _dx, y - _dy, _ax - _dx, _ay - _dy);
            if (left != 0 && left != top)
                return false; //I.E. Not on a line already, and behind this line

            // A zero sign counts as on the line and passes. Points on an edge's extension beyond
            // the quad can still pass some tests.
            return true;
        }
        /// <summary>
        /// Determine box position with respect to this quad shape : <see cref="Overlap"/>
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public override Overlap Overlap(Box box)
        {
            //Early cull
            if (box.X1 < Maths.Min(_ax, _bx, _cx, _dx))
                return Overlap.None;
            // The culls use a strict comparison, so boxes that only touch the quad's extent go on
            // to the corner tests.
            if (box.X0 > Maths.Max(_ax, _bx, _cx, _dx))
                return Overlap.None;
            if (box.Y1 < Maths.Min(_ay, _by, _cy, _dy))
                return Overlap.None;
            if (box.Y0 > Maths.Max(_ay, _by, _cy, _dy))
                return Overlap.None;

            // Corners are tested first. When all corners lie outside, the quad edges are checked
            // for one that separates the box from the quad.
            var topLeft = IsCoincident(box.X0, box.Y0);
            var topRight = IsCoincident(box.X1, box.Y0);
            if (topLeft != topRight) return Overlap.Partial;
            var bottomRight = IsCoincident(box.X1, box.Y1);
            if (topLeft != bottomRight) return Overlap.Partial;
            var bottomLeft = IsCoincident(box.X0, box.Y1);
            if (topLeft != bottomLeft) return Overlap.Partial;
            if (!topLeft && !IsSeparated(box)) return Overlap.Partial;
            return (topLeft) ? Raycasting.Overlap.Total : Raycasting.Overlap.None;
        }
        private bool IsSeparated(Box box)
        {
            var area = (_ax * _by - _bx * _ay) + (_bx * _cy - _cx * _by) + (_cx * _dy - _dx * _cy) + (_dx * _ay - _ax * _dy);
            return IsOutside(box, area, _ax, _ay, _bx, _by) || IsOutside(box, area, _bx, _by, _cx, _cy)
                || IsOutside(box, area, _cx, _cy, _dx, _dy) || IsOutside(box, area, _dx, _dy, _ax, _ay);
        }
        private static bool IsOutside(Box box, double area, double px, double py, double qx, double qy)
        {
            double ex = qx - px, ey = qy - py;
            return area * (ex * (box.Y0 - py) - ey * (box.X0 - px)) < 0
                && area * (ex * (box.Y0 - py) - ey * (box.X1 - px)) < 0
                && area * (ex * (box.Y1 - py) - ey * (box.X0 - px)) < 0
                && area * (ex * (box.Y1 - py) - ey * (box.X1 - px)) < 0;
        }
        /// <summary>
        /// Gets the bounding box of this quad shape, which includes all four shape points.
        /// </summary>
        /// <since>2.0</since>
        public override Box Bounds => new Box(
            Maths.Min(_ax, _bx, _cx, _dx), Maths.Max(_ax, _bx, _cx, _dx),
            Maths.Min(_ay, _by, _cy, _dy), Maths.Max(_ay, _by, _cy, _dy));
        #endregion Methods
    }
}
