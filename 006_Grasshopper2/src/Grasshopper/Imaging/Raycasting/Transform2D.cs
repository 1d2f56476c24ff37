using System;
using System.Diagnostics.CodeAnalysis;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Imaging.Raycasting
{
    /// <summary>
    /// Provides 2D affine transforms in an elegant, syntactically sugary wrapper.
    /// </summary>
    /// <since>2.0</since>
    public struct Transform2D
    {
        #region Fields
        /// <summary>
        /// False only when every component equals the identity values, which lets Apply and the
        /// operators skip the arithmetic.
        /// </summary>
        readonly bool _set;

        readonly double _dx, _dy;
        readonly double _sx, _sy;
        readonly double _ra, _rb;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// The matrix maps x' = x*sx + y*ra + dx and y' = x*rb + y*sy + dy.
        /// </summary>
        Transform2D(Double dx, Double dy, Double sx, Double sy, Double ra, Double rb)
        {
            //This is not a full check as it cannot effectively check that matrix is still invertable.
            //By nature, this is an imperfect computation.
            _set = !dx.Equals(0.0) || !dy.Equals(0.0) || !sx.Equals(1.0) || !sy.Equals(1.0) || !ra.Equals(0.0) || !rb.Equals(0.0);
            _dx = dx;
            _dy = dy;
            _sx = sx;
            _sy = sy;
            _ra = ra;
            _rb = rb;
        }
        #endregion Constructors

        #region Statics
        /// <summary>
        /// Creates a new move transform that translates all points by the same motion vector.
        /// </summary>
        /// <param name="motionX">The move distance along the X axis.</param>
        /// <param name="motionY">The move distance along the Y axis.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Move(double motionX, double motionY)
        {
            return new Transform2D(motionX, motionY, 1, 1, 0, 0);
        }
        /// <summary>
        /// Creates a new scale transform that scales all points proportionately, anchored to the world origin.
        /// </summary>
        /// <param name="factor">The scale distance to use along both the X and Y axes.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Scale(double factor)
        {
            return Scale(factor, factor, 0, 0);
        }
        /// <summary>
        /// Creates a new scale transform that scales all points by the axis factors provided, anchored to the world origin.
        /// </summary>
        /// <param name="factorX">The scale distance to use along the X axes.</param>
        /// <param name="factorY">The scale distance to use along the Y axes.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Scale(double factorX, double factorY)
        {
            return Scale(factorX, factorY, 0, 0);
        }
        /// <summary>
        /// Creates a new scale transform that scales all points by the axis factors provided, anchored at the given point.
        /// </summary>
        /// <param name="factorX">The scale distance to use along the X axes.</param>
        /// <param name="factorY">The scale distance to use along the Y axes.</param>
        /// <param name="anchorX">The X value to use for the world anchor.</param>
        /// <param name="anchorY">The Y value to use for the world anchor.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Scale(double factorX, double factorY, double anchorX, double anchorY)
        {
            // Scaling about an anchor keeps the anchor fixed. For example, anchor (2, 0) with
            // factor 3 gives dx = 2 - 6 = -4, and the anchor maps to 2*3 - 4 = 2.
            if (anchorX.Equals(0.0) && anchorY.Equals(0.0))
                return new Transform2D(0, 0, factorX, factorY, 0, 0);
            else
                return new Transform2D(anchorX - (anchorX * factorX), anchorY - (anchorY * factorY), factorX, factorY, 0, 0);
        }
        /// <summary>
        /// Creates a new rotatation transform that rotates all points around the world origin.
        /// </summary>
        /// <param name="angle">The angle around which the transform should operate.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Rotate(Angle angle)
        {
            return Rotate(angle, 0, 0);
        }
        /// <summary>
        /// Creates a new rotatation transform that rotates all points around the given anchor.
        /// </summary>
        /// <param name="angle">The angle around which to rotate.</param>
        /// <param name="anchorX">The X value to use for the world anchor.</param>
        /// <param name="anchorY">The Y value to use for the world anchor.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Rotate(Angle angle, double anchorX, double anchorY)
        {
            var cos = Math.Cos(angle.Radians);
            var sin = Math.Sin(angle.Radians);
            if (anchorX.Equals(0.0) && anchorY.Equals(0.0))
                return new Transform2D(0, 0, cos, cos, -sin, sin);
            else
            {
                // Rotating about an anchor moves the anchor to the origin, rotates, and moves it
                // back. The order in Chain matters, because the product is not commutative.
                var a = Move(-anchorX, -anchorY);
                var b = new Transform2D(0, 0, cos, cos, -sin, sin);
                var c = Move(anchorX, anchorY);
                return Chain(a, b, c);
            }
        }
        /// <summary>
        /// Creates a new transform that maps the X and Y axes to different vectors.
        /// </summary>
        /// <param name="xAxis">The X-Axis to use, as a tuple of X and Y point values.</param>
        /// <param name="yAxis">The Y-Axis to use, as a tuple of X and Y point values.</param>
        /// <returns>A new Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Change((double X, double Y) xAxis, (double X, double Y) yAxis)
        {
            // The X axis fills (sx, rb) and the Y axis fills (ra, sy), so the point (1, 0) maps to
            // xAxis and (0, 1) maps to yAxis.
            return new Transform2D(0, 0, xAxis.X, yAxis.Y, yAxis.X, xAxis.Y);
        }
        /// <summary>
        /// Returns a transform that represents the application of a sequence of multiple transforms.
        /// </summary>
        /// <param name="transforms">The transforms to apply in sequence.</param>
        /// <returns>A Transform2D instance.</returns>
        /// <since>2.0</since>
        public static Transform2D Chain(params Transform2D[] transforms)
        {
            // A default struct has _set false and is treated as the identity. An empty array
            // therefore returns the identity, and the first transform is taken as it is.
            var result = default(Transform2D);
            for (var i = 0; i < transforms.Length; i++)
            {
                result *= transforms[i];
            }
            return result;
        }

        /// <summary>
        /// In the result a is applied first and b second, so Chain(a, b) applies a and then b.
        /// </summary>
        public static Transform2D operator *(Transform2D a, Transform2D b)
        {
            // Returning early also avoids reading the zero components of a default struct as a
            // real matrix.
            if (a.IsIdentity) return b;
            if (b.IsIdentity) return a;

            var sx = a._sx * b._sx + a._rb * b._ra;
            var ra = a._ra * b._sx + a._sy * b._ra;
            var dx = a._dx * b._sx + a._dy * b._ra + b._dx;
            var rb = a._sx * b._rb + a._rb * b._sy;
            var sy = a._ra * b._rb + a._sy * b._sy;
            var dy = a._dx * b._rb + a._dy * b._sy + b._dy;

            return new Transform2D(dx, dy, sx, sy, ra, rb);
        }

        public static Transform2D operator -(Transform2D transform)
        {
            if (transform.IsIdentity)
                return transform;

            var sx = transform._sx;
            var ra = transform._ra;
            var rb = transform._rb;
            var sy = transform._sy;
            var dx = transform._dx;
            var dy = transform._dy;
            // DenseMatrix takes its values in column-major order, so column 0 is (sx, rb, 0). The
            // translation therefore sits in the right column, and the inverse's translation is read
            // from inv[0,2] and inv[1,2] on that layout.
            var mat = new DenseMatrix(3, 3, new[] { sx, rb, 0, ra, sy, 0, dx, dy, 1 });
            var inv = mat.Inverse();

            // For a singular matrix the result is the identity (default), not an exception or NaN
            // values.
            if (inv is null)
                return default;
            else
            {
                sx = inv[0, 0];
                sy = inv[1, 1];
                ra = inv[0, 1];
                rb = inv[1, 0];
                dx = inv[0, 2];
                dy = inv[1, 2];
                return new Transform2D(dx, dy, sx, sy, ra, rb);
            }
        }
        #endregion Statics

        #region Properties
        /// <summary>
        /// A transform is the Identity when it applies no changes at all.
        /// </summary>
        /// <since>2.0</since>
        public bool IsIdentity => !_set;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Applies this transform to a coordinate.
        /// </summary>
        public void Apply(double x, double y, out double xPrime, out double yPrime)
        {
            if (!_set)
            {
                xPrime = x;
                yPrime = y;
            }
            else
            {
                xPrime = x * this._sx + y * this._ra + this._dx;
                yPrime = x * this._rb + y * this._sy + this._dy;
            }
        }
        /// <summary>
        /// A positive result means the second vector lies counter-clockwise from the first. For
        /// example, (1,0) x (0,1) = 1.
        /// </summary>
        public static double CrossProd(double x1, double y1, double x2, double y2) => x1 * y2 - x2 * y1;
        public static int CrossSign(double x1, double y1, double x2, double y2)
        {
            var cp = x1 * y2 - x2 * y1;
            // Rounding to 12 places snaps near-zero products to zero, so points within about 1e-12
            // of a line count as on the line and the result is 0.
            cp = Math.Round(cp, 12);
            if (cp > 1e-12) return 1;
            if (cp < -1e-12) return -1;
            return 0;
        }
        #endregion Methods
    }
}
