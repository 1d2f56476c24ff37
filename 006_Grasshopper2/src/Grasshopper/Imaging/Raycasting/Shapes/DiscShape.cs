using System;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Imaging.Raycasting.Shapes
{
    /// <summary>
    /// Provides a Shape-derived class that constructs a circular disc around a central point.
    /// </summary>
    /// <since>2.0</since>
    public sealed class DiscShape : Shape
    {
        #region Fields
        /// <summary>
        /// The squared radius is cached so containment tests avoid a square root.
        /// </summary>
        readonly double _x, _y;
        readonly double _r2;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Creates a new disc shape at the specified centre point with the designated radius.
        /// </summary>
        /// <param name="centre">The centre for the circular disc.</param>
        /// <param name="radius">The radius for the circular disc.</param>
        /// <since>2.0</since>
        public DiscShape(PointF centre, double radius) : this(centre.X, centre.Y, radius)
        {
        }
        /// <summary>
        /// Creates a new disc shape at the specified centre point with the designated radius.
        /// </summary>
        /// <param name="centre">The centre for the circular disc.</param>
        /// <param name="radius">The radius for the circular disc.</param>
        /// <since>2.0</since>
        public DiscShape(Point2d centre, double radius) : this(centre.X, centre.Y, radius)
        {
        }
        /// <summary>
        /// Creates a new disc shape at the specified centre point with the designated radius.
        /// </summary>
        /// <param name="x">The X-axis position of the centre for the circular disc.</param>
        /// <param name="y">The Y-axis position of the centre for the circular disc.</param>
        /// <param name="r">The radius for the circular disc.</param>
        /// <since>2.0</since>
        public DiscShape(double x, double y, double r)
        {
            _x = x;
            _y = y;
            // A negative radius is accepted and treated as its absolute value.
            Radius = Math.Abs(r);
            _r2 = Radius * Radius;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Returns the centre point of this disc shape.
        /// </summary>
        /// <value>A Point2d value equal to the centre of this disc shape.</value>
        /// <since>2.0</since>
        public Point2d Centre => new Point2d(_x, _y);
        /// <summary>
        /// Returns the radius of this disc shape.
        /// </summary>
        /// <value>A floating-point value equal to the radius of this disc shape.</value>
        /// <since>2.0</since>
        public double Radius { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this shape.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public override bool IsCoincident(double x, double y)
        {
            double dx = x - _x;
            double dy = y - _y;
            // Points exactly on the circle count as inside.
            return dx * dx + dy * dy <= _r2;
        }
        /// <summary>
        /// Determine box position with respect to this disc shape : <see cref="Overlap"/>
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public override Overlap Overlap(Box box)
        {
            // Corners are compared with a strict < test, unlike IsCoincident, so a corner exactly
            // on the circle counts as outside here.
            bool topLeft = (box.X0 - _x) * (box.X0 - _x) + (box.Y0 - _y) * (box.Y0 - _y) < _r2;
            bool topRight = (box.X1 - _x) * (box.X1 - _x) + (box.Y0 - _y) * (box.Y0 - _y) < _r2;
            // Any disagreement between corners means the boundary crosses the box, and the test
            // returns as soon as one is found.
            if (topLeft != topRight) return Raycasting.Overlap.Partial;
            bool bottomRight = (box.X1 - _x) * (box.X1 - _x) + (box.Y1 - _y) * (box.Y1 - _y) < _r2;
            if (topLeft != bottomRight) return Raycasting.Overlap.Partial;
            bool bottomLeft = (box.X0 - _x) * (box.X0 - _x) + (box.Y1 - _y) * (box.Y1 - _y) < _r2;
            if (topLeft != bottomLeft) return Raycasting.Overlap.Partial;
            // When all four corners lie inside, the box lies inside the disc. When all lie outside,
            // the box still meets the disc if its point nearest to the centre lies inside.
            if (topLeft) return Raycasting.Overlap.Total;
            double nx = Math.Max(Math.Min(box.X0, box.X1), Math.Min(_x, Math.Max(box.X0, box.X1)));
            double ny = Math.Max(Math.Min(box.Y0, box.Y1), Math.Min(_y, Math.Max(box.Y0, box.Y1)));
            return ((nx - _x) * (nx - _x) + (ny - _y) * (ny - _y) < _r2) ? Raycasting.Overlap.Partial : Raycasting.Overlap.None;
        }
        /// <summary>
        /// Get the bounding box of a disc shape <see cref="Bounds"/>
        /// </summary>
        /// <since>2.0</since>
        public override Box Bounds => new Box(_x - Radius, _x + Radius, _y - Radius, _y + Radius);


        #endregion Methods
    }
}
