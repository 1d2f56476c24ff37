/*
 * Turns pointer input over a frame into new axis ranges or rotations. Pans shift a range by the
 * dragged fraction of the frame width. Zooms scale a range about the value under the pointer.
 * BoundsLimiting then softly pushes a range back inside its limits. The float overloads, and the
 * decimal zoom and limiting overloads, convert to double, run the double version and convert the
 * result back.
 */
using Grasshopper2.Extensions;
using Eto.Drawing;
using System;

namespace Eto.Forms
{
    public static class Movement
    {
        public static (float lower, float upper) HorizontalLimitPan(RectangleF bounds, TrackF motion, (float lower, float upper) initial)
        {
            var (lower, upper) = HorizontalLimitPan(bounds, motion, ((double lower, double upper))initial);
            return ((float)lower, (float)upper);
        }

        public static (double lower, double upper) HorizontalLimitPan(RectangleF bounds, TrackF motion, (double lower, double upper) initial)
        {
            // r is the drag as a fraction of the frame width, and the range moves the opposite way
            // by that fraction of its own width. Example: width 200, ΔX 50 and range (0, 10) give
            // r 0.25, Δ 2.5 and (-2.5, 7.5).
            var r = motion.ΔX / bounds.Width;
            if (r.Equals(0f))
                return initial;

            var rWidth = initial.upper - initial.lower;
            var Δ = r * rWidth;
            return (initial.lower - Δ, initial.upper - Δ);
        }

        public static (decimal lower, decimal upper) HorizontalLimitPan(RectangleF bounds, TrackF motion, (decimal lower, decimal upper) initial)
        {
            var r = motion.ΔX / bounds.Width;
            if (r.Equals(0f))
                return initial;

            var rWidth = initial.upper - initial.lower;
            var Δ = (decimal)r * rWidth;
            return (initial.lower - Δ, initial.upper - Δ);
        }

        public static (float lower, float upper) LimitZoom(RectangleF bounds, TrackF motion, (float lower, float upper) initial)
        {
            var (lower, upper) = LimitZoom(bounds, motion, ((double lower, double upper))initial);
            return ((float)lower, (float)upper);
        }

        public static (double lower, double upper) LimitZoom(RectangleF bounds, TrackF motion, (double lower, double upper) initial)
        {
            if (motion.ΔY.Equals(0f))
                return initial;

            // anchor is the range value under the drag origin; it is the one value that stays
            // fixed while the range is scaled about it.
            var r = (motion.Origin.X - bounds.X) / bounds.Width;
            var anchor = initial.lower + r * (initial.upper - initial.lower);
            var lower = initial.lower - anchor;
            var upper = initial.upper - anchor;

            // Every 50 pixels of positive ΔY doubles the range width, and negative ΔY shrinks it;
            // the factor is clipped to 1e-32..1e32. Example: range (0, 10), origin at mid-frame
            // and ΔY 50 give anchor 5, ζ 2 and (-5, 15).
            double ζ = motion.ΔY / 50f;
            ζ = Math.Pow(2, ζ);
            ζ = ζ.Clip(1E-32, 1E+32);

            return (anchor + lower * ζ, anchor + upper * ζ);
        }

        public static (decimal lower, decimal upper) LimitZoom(RectangleF bounds, TrackF motion, (decimal lower, decimal upper) initial)
        {
            var (lower, upper) = LimitZoom(bounds, motion, ((double, double))initial);
            return ((decimal)lower, (decimal)upper);
        }

        public static (double lower, double upper, double minimum, double maximum) DollyZoom(RectangleF bounds, PointF point, float delta, (double lower, double upper, double minimum, double maximum) initial)
        {
            if (delta.Equals(0f))
                return initial;

            // Each unit of delta scales both ranges by 2^-0.25, so a delta of 4 halves them about
            // the point. y is flipped so that the frame's top edge maps to maximum.
            var ζ = (float)Math.Pow(2, -0.25 * delta);
            double x = (point.X - bounds.Left) / bounds.Width;
            double y = (point.Y - bounds.Top) / bounds.Height;

            x = initial.lower + (0 + x) * (initial.upper - initial.lower);
            y = initial.minimum + (1 - y) * (initial.maximum - initial.minimum);

            var Δⁿ = initial.lower - x;
            var Δᵗ = initial.upper - x;
            var Δʷ = initial.minimum - y;
            var Δᵏ = initial.maximum - y;
            return (x + ζ * Δⁿ, x + ζ * Δᵗ, y + ζ * Δʷ, y + ζ * Δᵏ);
        }

        public static (float lower, float upper) BoundsLimiting(RectangleF bounds, float buffer, (float lower, float upper) limits, (float lower, float upper) initial)
        {
            var (lower, upper) = BoundsLimiting(bounds, buffer, ((double, double))limits, ((double, double))initial);
            return ((float)lower, (float)upper);
        }

        public static (double lower, double upper) BoundsLimiting(RectangleF bounds, float buffer, (double lower, double upper) limits, (double lower, double upper) initial)
        {
            var (lower, upper) = initial;
            // Converts buffer pixels into range units; this is the furthest the range may end up
            // past a limit.
            var allowedOvershoot = (buffer / bounds.Width) * (initial.upper - initial.lower);
            if (lower < limits.lower)
            {
                // The range slides so that it ends overshoot past the limit. The upper check runs
                // second, so when the range is wider than the limits, the upper limit decides.
                var overshoot = ComputeOvershoot(limits.lower - lower, allowedOvershoot);
                var Δ = limits.lower - overshoot - lower;
                lower += Δ;
                upper += Δ;
            }
            if (upper > limits.upper)
            {
                var overshoot = ComputeOvershoot(limits.upper - upper, allowedOvershoot);
                var Δ = limits.upper - overshoot - upper;
                lower += Δ;
                upper += Δ;
            }

            return (lower, upper);
        }

        public static (decimal lower, decimal upper) BoundsLimiting(RectangleF bounds, float buffer, (decimal lower, decimal upper) limits, (decimal lower, decimal upper) initial)
        {
            var (lower, upper) = BoundsLimiting(bounds, buffer, ((double, double))limits, ((double, double))initial);
            return ((decimal)lower, (decimal)upper);
        }

        private static double ComputeOvershoot(double overshoot, double allowedOvershoot)
        {
            const double HalfPi = Math.PI / 2.0;

            if (allowedOvershoot < 1e-12)
                return allowedOvershoot;

            // atan squashes any excess to less than allowedOvershoot and keeps its sign. Example:
            // an excess equal to allowedOvershoot gives atan(1)/(π/2) = 0.5, so the range ends
            // half a buffer past the limit.
            overshoot = Math.Atan(overshoot / allowedOvershoot) / HalfPi;
            return allowedOvershoot * overshoot;
        }

        /// <summary>
        /// Reads the drag vector in pixels as degrees: ΔX is added to the horizontal angle and ΔY
        /// to the vertical one, which the + operator clips.
        /// </summary>
        public static RotationF Rotate3D(TrackF motion, RotationF initial)
        {
            var rotation = new RotationF(motion.Origin, motion.Destination);
            return initial + rotation;
        }

        /// <summary>
        /// Gives both axes the same units per pixel, the mean of the two, while keeping each range
        /// centred. Returns false for frames of 1 pixel or less, and otherwise whether any bound
        /// changed. Example: a 100×50 frame with both ranges 0..10 gives ρ 0.15, x −2.5..12.5 and y
        /// 1.25..8.75.
        /// </summary>
        public static bool NormaliseScaling(RectangleF frame, double x0, double x1, double y0, double y1, out double x0ʹ, out double x1ʹ, out double y0ʹ, out double y1ʹ)
        {
            x0ʹ = x0;
            x1ʹ = x1;
            y0ʹ = y0;
            y1ʹ = y1;

            if (frame.Width <= 1 || frame.Height <= 1)
                return false;

            var ρx = (x1 - x0) / frame.Width;
            var ρy = (y1 - y0) / frame.Height;
            var ρ = 0.5 * ρx + 0.5 * ρy;

            var width = frame.Width * ρ;
            var height = frame.Height * ρ;
            var x = 0.5 * x0 + 0.5 * x1;
            var y = 0.5 * y0 + 0.5 * y1;

            x0ʹ = x - 0.5 * width;
            x1ʹ = x + 0.5 * width;
            y0ʹ = y - 0.5 * height;
            y1ʹ = y + 0.5 * height;

            return !x0.Equals(x0ʹ) || !x1.Equals(x1ʹ) || !y0.Equals(y0ʹ) || !y1.Equals(y1ʹ);
        }
    }
}
