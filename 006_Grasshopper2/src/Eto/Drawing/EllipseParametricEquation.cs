/*
 * Computes points on a possibly rotated ellipse from a parameter t in radians. The constructor
 * folds the rotation and precomputes its sine and cosine once, so each Evaluate call needs only
 * cos t and sin t.
 */
using System;

namespace Eto.Drawing {
    /// <summary>
    /// Represents an <see cref="EllipseF"/> equation in parametric form,
    /// with respect to time.
    /// </summary>
    public struct EllipseParametricEquation {

        private const float OnePi = (float) System.Math.PI;
        /// <summary>
        /// When true, Evaluate skips the rotation terms; the aligned constructor also sets sin 0
        /// and cos 1 so both branches agree.
        /// </summary>
        private readonly bool _aligned;
        private readonly float _sinTheta;
        private readonly float _cosTheta;
        private readonly float _radiusX;
        private readonly float _radiusY;
        private readonly float _centreX;
        private readonly float _centreY;


        public EllipseParametricEquation(float x, float y, float radiusX, float radiusY) {
            _aligned = true;
            _centreX = x;
            _centreY = y;
            _sinTheta = 0;
            _cosTheta = 1;
            _radiusX = radiusX;
            _radiusY = radiusY;
        }

        /// <summary>
        /// The angle is in radians and is folded into [0, 2π), so every parameter t keeps its point
        /// on the curve.
        /// </summary>
        public EllipseParametricEquation(float x, float y, float angle, float radiusX, float radiusY) {
            // Folds by 2π rather than the π the implicit form uses, because a half turn would move
            // the point for each t to the opposite side of the centre.
            if (angle >= 0) {
                angle %= 2 * OnePi;
            } else {
                angle = ((angle % (2 * OnePi)) + 2 * OnePi) % (2 * OnePi);
            }

            if (angle.Equals(0F)) {
                this = new EllipseParametricEquation(x, y, radiusX, radiusY);
                return;
            }

            _aligned = false;
            _centreX = x;
            _centreY = y;
            _sinTheta = (float)System.Math.Sin(angle);
            _cosTheta = (float)System.Math.Cos(angle);
            _radiusX = radiusX;
            _radiusY = radiusY;
        }

        public PointF Evaluate(float t) {
            float u, v;
            var cost = (float)System.Math.Cos(t);
            var sint = (float)System.Math.Sin(t);

            // E.g. centre (0, 0), radiusX 2, radiusY 1: t = π/2 gives about (0, 1), and with a
            // rotation of π/2, t = 0 gives about (0, 2).
            if (_aligned) {
                u = _radiusX * cost;
                v = _radiusY * sint;
            } else {
                u = _radiusX * cost * _cosTheta - _radiusY * sint * _sinTheta;
                v = _radiusX * cost * _sinTheta + _radiusY * sint * _cosTheta;
            }

            return new(_centreX + u, _centreY + v);
        }
    }
}
