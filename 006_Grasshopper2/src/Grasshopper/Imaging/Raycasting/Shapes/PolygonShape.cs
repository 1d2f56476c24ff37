using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Imaging.Raycasting.Shapes
{
    /// <summary>
    /// Provides a Shape-derived class that constructs a 2D n-gon path across space.
    /// </summary>
    /// <since>2.0</since>
    public sealed class PolygonShape : Shape
    {
        #region Fields
        readonly double[] _x, _y;
        readonly double _x0, _x1, _y0, _y1;
        #endregion Fields

        #region Conversions
        static double[] ToX(PointF[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].X;
            return result;
        }
        static double[] ToY(PointF[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].Y;
            return result;
        }
        static double[] ToX(Point2d[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].X;
            return result;
        }
        static double[] ToY(Point2d[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].Y;
            return result;
        }
        static double[] ToX(Point3d[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].X;
            return result;
        }
        static double[] ToY(Point3d[] p)
        {
            var result = new double[p.Length];
            for (var i = 0; i < p.Length; i++)
                result[i] = p[i].Y;
            return result;
        }
        #endregion Conversions

        #region Constructors
        /// <summary>
        /// Creates a new Polygon shape from an array of Point2D corners, in place order.
        /// </summary>
        /// <param name="corners">A collection of point2D objects to create an n-gon shape from.</param>
        /// <since>2.0</since>
        public PolygonShape(params PointF[] corners) : this(ToX(corners), ToY(corners))
        {
        }
        /// <summary>
        /// Creates a new Polygon shape from an array of Point2D corners, in place order.
        /// </summary>
        /// <param name="corners">A collection of point2D objects to create an n-gon shape from.</param>
        /// <since>2.0</since>
        public PolygonShape(params Point2d[] corners) : this(ToX(corners), ToY(corners))
        {
        }
        /// <summary>
        /// Creates a new Polygon shape from an array of Point2D corners, in place order.
        /// </summary>
        /// <param name="corners">A collection of point2D objects to create an n-gon shape from.</param>
        /// <since>2.0</since>
        public PolygonShape(params Point3d[] corners) : this(ToX(corners), ToY(corners))
        {
        }
        /// <summary>
        /// Creates a new Polygon shape from corresponding collections of X and Y values, listed in place order.
        /// </summary>
        /// <param name="x">An enumeration of X values to create an n-gon shape from.</param>
        /// <param name="y">An enumeration of Y values to create an n-gon shape from.</param>
        /// <exception cref="System.ArgumentException">When collections X and Y do not return identical element counts.</exception>
        /// <since>2.0</since>
        public PolygonShape(IEnumerable<double> x, IEnumerable<double> y) : this(x.ToArray(), y.ToArray())
        {
        }
        PolygonShape(double[] x, double[] y)
        {
            if (x.Length != y.Length)
                throw new System.ArgumentException("X and Y arrays must have the same length.");
            // The corner count is checked before the arrays are stored. Fewer than three corners
            // throws, but collinear or repeated corners are accepted and may give a zero-area
            // bounding box.
            if (x.Length < 3)
                throw new System.ArgumentException("An n-gon must contain at least three corners.");

            _x = x;
            _y = y;

            _x0 = _y0 = double.MaxValue;
            _x1 = _y1 = double.MinValue;
            for (var i = 0; i < x.Length; i++)
            {
                _x0 = Math.Min(_x0, x[i]);
                _x1 = Math.Max(_x1, x[i]);
                _y0 = Math.Min(_y0, y[i]);
                _y1 = Math.Max(_y1, y[i]);
            }

            // A polygon is empty when its bounding box has zero width or height. Such a polygon
            // never contains any point.
            IsEmpty = _x0.Equals(_x1) || _y0.Equals(_y1);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Returns the count of corners in this polygon.
        /// </summary>
        /// <since>2.0</since>
        public int Count => _x.Length;
        /// <summary>
        /// Returns the 2D corner of this polygon at the specified index.
        /// </summary>
        /// <param name="index">The index of the corner.</param>
        /// <returns>A new Point2D instance.</returns>
        /// <since>2.0</since>
        public Point2d Corner(int index)
        {
            return new Point2d(_x[index], _y[index]);
        }
        /// <summary>
        /// <c>true</c> if this polygon is empty, <c>false</c> otherwise.
        /// </summary>
        /// <since>2.0</since>
        public bool IsEmpty { get; }

        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this polygon.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public override bool IsCoincident(double x, double y)
        {
            //Return false if the shape is empty
            if (IsEmpty) return false;
            //Return false if the point is definitely outside the bounds
            if (x < _x0 || x > _x1) return false;
            // Points on the bounding edges pass this test; the ray cast decides whether they are
            // inside.
            if (y < _y0 || y > _y1) return false;
            //Shoot and count intersections
            var shoot = ShootXPositive(x, y);
            //Return result
            return shoot % 2 == 1;
        }
        /// <summary>
        /// Determine box position with respect to this polygon shape : <see cref="Overlap"/>
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public override Overlap Overlap(Box box)
        {
            // Only the bounding box is used: a box fully inside still reports Partial, and None is
            // returned only when the boxes do not touch.
            if (box.X0 > _x1) return Overlap.None;
            if (box.X1 < _x0) return Overlap.None;
            if (box.Y0 > _y1) return Overlap.None;
            if (box.Y1 < _y0) return Overlap.None;
            return Overlap.Partial;
        }
        /// <summary>
        /// Returns the bounding box of this shape, which is the smallest possible axis-aligned box containing all corners.
        /// </summary>
        /// <since>2.0</since>
        public override Box Bounds => new Box(_x0, _x1, _y0, _y1);

        #region Raycasting Algorithm
        /// <summary>
        /// Casts a ray towards +X and counts the edges it crosses; an odd count means the point is
        /// inside. The edge j wraps to 0, so the last corner connects back to the first.
        /// </summary>
        int ShootXPositive(double x, double y)
        {
            var cnt = 0;
            for (var i = 0; i < _x.Length; i++)
            {
                var j = (i + 1) % _x.Length;
                var xi = _x[i]; var xj = _x[j];
                var yi = _y[i]; var yj = _y[j];

                // A horizontal edge adds no crossing. The point counts as on the boundary only
                // when xi <= x <= xj, so an edge that runs right to left is missed.
                if (yi.Equals(yj)) //Horizontal edge
                {
                    // A return of 1 is odd, so the caller reports inside.
                    if (yi.Equals(y) && xi <= x && xj >= x)
                        return 1;
                    continue;
                }
                if (yi > y && yj > y) continue; //Skip above Y
                if (yi < y && yj < y) continue; //Skip below Y
                // A vertex lying exactly on the ray is handled once, as the end j of the edge
                // before it, so it is not counted twice.
                if (yi.Equals(y)) continue; //Skip coincident cast-A-G
                // When the ray grazes a vertex (the path goes down to it and back up), no crossing
                // is counted. The direction is taken from the next corner with a different Y, so
                // flat runs are skipped.
                if (yj.Equals(y) && xj >= x)
                {
                    var yn = FindNextDifferentY(j);
                    if (Math.Sign(yi - yj) != Math.Sign(yj - yn))
                        continue;
                }
                if (xi < x && xj < x) continue; //Skip left of X
                // An edge wholly right of the point that crosses the ray's Y must cross the ray,
                // so the intersection is skipped.
                if (!yj.Equals(y) && xi >= x && xj >= x) //Cross both X and Y
                {
                    cnt++;
                    continue;
                }
                //Find where point on line resides versus X-cast
                var dy = yj - yi;
                var dx = xj - xi;
                // dy is non-zero here because horizontal edges were filtered out above.
                var t = ((y - yi) / dy);
                var xp = xi + t * dx;
                if (xp < x) continue; //Beyond point in question
                cnt++;
            }

            return cnt;
        }
        /// <summary>
        /// The search wraps with a modulo. It throws only when every Y is equal, which the IsEmpty
        /// check rules out before any ray is cast.
        /// </summary>
        double FindNextDifferentY(int index)
        {
            //Cast A-G closed earlier, so staying in-bounds isn't important
            //Thus, we can use a modulo instead of a conditional
            var next = index;
            do
            {
                next = (next + 1) % _y.Length;
                if (next == index)
                    throw new InvalidOperationException("Different Y could not be found. This should never have happened.");
            } while (_y[next].Equals(_y[index]));
            return _y[next];
        }
        #endregion Raycasting Algorithm
        #endregion Methods
    }
}
