/*
 * Fills the plane of a triangle with barycentric colour interpolation: each vertex carries a
 * colour and each ray position becomes three weights that mix the colours per channel. Edge
 * vectors and their dot products are precomputed in the constructor, so Barycentric needs only two
 * dot products per ray. Negative weights are clamped to zero and the rest renormalised, so points
 * outside the triangle blend at most two vertex colours instead of extrapolating.
 */
using System;
using Grasshopper.Extensions;
using Eto.Drawing;
using Rhino.Geometry;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class InterpolateTriangularShader : ColourShader
    {
        private readonly double _anchorX;
        private readonly double _anchorY;
        private readonly double _abX;
        private readonly double _abY;
        private readonly double _acX;
        private readonly double _acY;
        private readonly double _d00;
        private readonly double _d01;
        private readonly double _d11;
        private readonly double _factor;
        private readonly Color _colourA;
        private readonly Color _colourB;
        private readonly Color _colourC;

        /// <inheritdoc />
        public InterpolateTriangularShader(Point2d pointA, Point2d pointB, Point2d pointC, Color colourA, Color colourB, Color colourC)
        {
            _colourA = colourA;
            _colourB = colourB;
            _colourC = colourC;
            _anchorX = pointA.X;
            _anchorY = pointA.Y;
            _abX = pointB.X - pointA.X;
            _abY = pointB.Y - pointA.Y;
            _acX = pointC.X - pointA.X;
            _acY = pointC.Y - pointA.Y;
            _d00 = Dot(_abX, _abY, _abX, _abY);
            _d01 = Dot(_abX, _abY, _acX, _acY);
            _d11 = Dot(_acX, _acY, _acX, _acY);
            // g is the Gram determinant of the two edge vectors and is zero when the three points
            // are collinear or coincident.
            double g = _d00 * _d11 - _d01 * _d01;
            // A degenerate triangle gets a tiny factor rather than a division by zero, and tiny
            // non-zero determinants are capped at ±1e128 so 1/g never overflows to infinity.
            if (g.Equals(0.0)) {
                _factor = 1.0e-128;
            }
            else if (Math.Abs(g) < 1.0e-128) {
                _factor = 1.0e+128 * Math.Sign(g);
            }
            else {
                _factor = 1.0 / g;
            }
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            Barycentric(ray.X, ray.Y, out double u, out double v, out double w);
            double r = u * _colourA.R + v * _colourB.R + w * _colourC.R;
            double g = u * _colourA.G + v * _colourB.G + w * _colourC.G;
            double b = u * _colourA.B + v * _colourB.B + w * _colourC.B;
            double a = u * _colourA.A + v * _colourB.A + w * _colourC.A;
            var t = new Color((float)r, (float)g, (float)b, (float)a);
            // Colours with alpha at most 1 are composited over the sample continued through the
            // stack, so translucent vertex colours let the layers beneath show.
            if (t.A <= 1.0f) {
                t = stack.ContinueAndSample(ray).Composite(t);
            }
            return t;
        }

        private static double Dot(double x0, double y0, double x1, double y1)
        {
            return x0 * x1 + y0 * y1;
        }

        private void Barycentric(double x, double y, out double u, out double v, out double w)
        {
            x = x - _anchorX;
            y = y - _anchorY;
            double d20 = Dot(x, y, _abX, _abY);
            double d21 = Dot(x, y, _acX, _acY);
            // Cramer's rule on the 2x2 system from projecting the point onto both edges: v weights
            // B, w weights C and u weights A. Example: A(0,0), B(1,0), C(0,1) and point
            // (0.25,0.25) give factor 1, v 0.25, w 0.25, u 0.5.
            v = (_d11 * d20 - _d01 * d21) * _factor;
            w = (_d00 * d21 - _d01 * d20) * _factor;
            u = 1.0 - v - w;
            // Clamping and dividing by the sum keeps the weights summing to 1. Example: point
            // (2,0) in that triangle gives u -1, v 2, w 0; after clamping n is 0.5, v becomes 1,
            // and the colour is B's.
            if (u < 0.0) {
                u = 0.0;
            }
            if (v < 0.0) {
                v = 0.0;
            }
            if (w < 0.0) {
                w = 0.0;
            }
            double n = 1.0 / (u + v + w);
            u = u * n;
            v = v * n;
            w = w * n;
        }
    }
}
