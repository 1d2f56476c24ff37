/*
 * Evaluates the implicit form of a possibly rotated ellipse. The constructors fold the angle and
 * precompute the centre, the squared radii and the angle's tangent. Evaluate combines these with a
 * point's offset from the centre, giving zero on the curve, below zero inside and above zero
 * outside.
 */
using System;

namespace Eto.Drawing {
    /// <summary>
    /// Represents an <see cref="EllipseF"/> equation in implicit form.
    /// </summary>
    public struct EllipseImplicitEquation {
        private const float OnePi = (float) System.Math.PI;
        /// <summary>
        /// When true, Evaluate uses the axis-aligned form and ignores _s and _s2.
        /// </summary>
        private readonly bool _aligned;
        private readonly float _h;
        private readonly float _k;
        private readonly float _s;
        private readonly float _s2;
        private readonly float _rx2;
        private readonly float _ry2;

        /// <summary>
        /// Initialises a new instance of the <see cref="EllipseImplicitEquation"/> structure.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="radiusX"></param>
        /// <param name="radiusY"></param>
        public EllipseImplicitEquation(float x, float y, float radiusX, float radiusY) {
            _aligned = true;
            _s = 0;
            _s2 = 0;
            _h = x;
            _k = y;
            _rx2 = radiusX * radiusX;
            _ry2 = radiusY * radiusY;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="EllipseImplicitEquation"/> structure.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="angle">In <i>radians</i>.</param>
        /// <param name="radiusX"></param>
        /// <param name="radiusY"></param>
        public EllipseImplicitEquation(float x, float y, float angle, float radiusX, float radiusY) {
            // A half turn maps an ellipse onto itself, so angles fold into [0, π); e.g. −π/4
            // becomes 3π/4.
            if (angle >= 0) {
                angle %= OnePi;
            } else {
                angle = ((angle % OnePi) + OnePi) % OnePi;
            }

            if (angle.Equals(0F)) {
                this = new EllipseImplicitEquation(x, y, radiusX, radiusY);
                return;
            }

            // The result is the same ellipse with its angle in (3π/4, 5π/4), where the tangent
            // stays between −1 and 1 instead of growing without bound near π/2.
            if (angle > (0.25F * OnePi) && angle < (0.75F * OnePi)) {
                // Rotate by a quarter turn and swap the radii.
                angle = angle + (0.5F * OnePi);
                var value = radiusX;
                radiusX = radiusY;
                radiusY = value;
            }

            _aligned = false;
            _s = (float)System.Math.Tan(angle);
            _s2 = _s * _s;
            _h = x;
            _k = y;
            _rx2 = radiusX * radiusX;
            _ry2 = radiusY * radiusY;
        }

        public float Evaluate(float x, float y) {
            var dx = x - _h;
            var dy = y - _k;

            if (_aligned) {
                var vy = dy * dy / _ry2;
                var vx = dx * dx / _rx2;
                return vy + vx - 1F;
            }

            // Dividing the rotated-frame terms by cos α yields these forms, since 1 + tan²α =
            // 1/cos²α; e.g. s = 1, dx = 1, dy = 0 and unit radii give 1/2 + 1/2 − 1 = 0.
            var uy = _s * dy + dx;
            var yd = _rx2 * (1F + _s2);
            var yv = uy * uy / yd;

            var ux = dy - _s * dx;
            var xd = _ry2 * (1F + _s2);
            var xv = ux * ux / xd;

            return yv + xv - 1F;
        }

        public override string ToString() {
            // Only squared radii are stored, so the text takes their square roots; the slope is
            // formatted once and shared by both terms.
            var m = string.Format("{0:0.00}", _s);
            var formatString =
                    "({3}*(y-{1:0.00})+(x-{0:0.00}))²/({2:0.00}²*(1+{3}²))";
            var ypart = string.Format(formatString, _h, _k, System.Math.Sqrt(_ry2), m);
            formatString =
                    "((y-{1:0.00})-{3}*(x-{0:0.00}))²/({2:0.00}²*(1+{3}²))";
            var xpart = string.Format(formatString, _h, _k, System.Math.Sqrt(_rx2), m);
            return ypart + " + " + xpart + " - 1 = 0";
        }
    }
}
