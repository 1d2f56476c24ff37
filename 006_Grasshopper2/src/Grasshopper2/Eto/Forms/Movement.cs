/*
 * Turns pointer movement over a pixel rectangle into new parameter ranges. It covers panning,
 * zooming about a point, soft limiting against bounds, and equalising units per pixel, and it also
 * accumulates rotations. Most float and decimal overloads convert to double and call the double
 * version; the decimal HorizontalLimitPan computes in decimal instead. Each method returns new
 * values, through a tuple or out parameters, and keeps no state between calls.
 */
using System;

using Eto.Drawing;

using Rhino.Geometry;

using static Grasshopper2.Extensions.FloatingPointExtensionMethods;

namespace Grasshopper2.Eto.Forms
{
    /// <summary>
    /// Consistent parameter transforms for a horizontal track.
    /// </summary>
    public static class Movement
    {
        public static (float, float) HorizontalLimitPan(RectangleF bounds, TrackF motion, (float, float) initial)
        {
            (var parMin, var parMax) = HorizontalLimitPan(bounds, motion, ((double)initial.Item1, (double)initial.Item2));
            return ((float)parMin, (float)parMax);
        }

        public static (double, double) HorizontalLimitPan(RectangleF bounds, TrackF motion, (double, double) initial)
        {
            // This is the fraction of the width that was dragged. For a width of 200 and ΔX of 50,
            // m is 0.25, so the range (0, 10) shifts by 2.5 to (-2.5, 7.5). The range moves
            // opposite to the pointer so the content follows it.
            float m = (motion.ΔX / bounds.Width);
            if (m.Equals(0)) { return initial; }

            double range = initial.Item2 - initial.Item1;
            double offset = m * range;

            return (initial.Item1 - offset, initial.Item2 - offset);
        }

        public static (decimal, decimal) HorizontalLimitPan(RectangleF bounds, TrackF motion, (decimal, decimal) initial)
        {
            float m = (motion.ΔX / bounds.Width);
            if (m.Equals(0)) { return initial; }

            decimal range = initial.Item2 - initial.Item1;
            decimal offset = (decimal)m * range;

            return (initial.Item1 - offset, initial.Item2 - offset);
        }

        public static (float, float) LimitZoom(RectangleF bounds, TrackF motion, (float, float) initial)
        {
            (var parMin, var parMax) = LimitZoom(bounds, motion, ((double)initial.Item1, (double)initial.Item2));
            return ((float)parMin, (float)parMax);
        }

        public static (double, double) LimitZoom(RectangleF bounds, TrackF motion, (double, double) initial)
        {
            if (motion.ΔY.Equals(0)) { return initial; }

            // origin is the pointer's start as a fraction of the width. pivot is the parameter
            // under the pointer, which stays fixed while the ends scale about it.
            float origin = (motion.Origin.X - bounds.X) / bounds.Width;

            double pivot = initial.Item1 + origin * (initial.Item2 - initial.Item1);

            double offsetMin = initial.Item1 - pivot;
            double offsetMax = initial.Item2 - pivot;

            // Each 50 pixels of vertical drag doubles or halves the range. For example, ΔY of 50
            // gives a factor of 2, so (0, 10) zoomed about 5 becomes (-5, 15). The clip keeps the
            // factor between 1e-32 and 1e+32.
            double relativeMovement = (motion.ΔY / 50f);
            relativeMovement = Math.Pow(2, relativeMovement);
            relativeMovement = relativeMovement.Clip(1e-32, 1e+32);

            return (pivot + offsetMin * relativeMovement, pivot + offsetMax * relativeMovement);
        }

        public static (decimal, decimal) LimitZoom(RectangleF bounds, TrackF motion, (decimal, decimal) initial)
        {
            (var parMin, var parMax) = LimitZoom(bounds, motion, ((double)initial.Item1, (double)initial.Item2));
            return ((decimal)parMin, (decimal)parMax);
        }

        public static (double, double, double, double) DollyZoom(RectangleF bounds, PointF point, float delta, (double, double, double, double) initial)
        {
            if (delta.Equals(0f)) { return initial; }

            // Each unit of delta scales the extents by 2^-0.25. A delta of 4 halves both ranges,
            // and negative deltas widen them.
            float relativeMovement = (float)Math.Pow(2, -0.25 * delta);

            double originX = (point.X - bounds.Left) / bounds.Width;
            double originY = (point.Y - bounds.Top) / bounds.Height;

            originX = initial.Item1 + (0 + originX) * (initial.Item2 - initial.Item1);
            // Pixel Y is measured from the top, so 1 - originY maps the top edge to Item4. A point
            // on the top edge therefore pivots on Item4.
            originY = initial.Item3 + (1 - originY) * (initial.Item4 - initial.Item3);

            double x0 = initial.Item1 - originX;
            double x1 = initial.Item2 - originX;
            double y0 = initial.Item3 - originY;
            double y1 = initial.Item4 - originY;

            return (originX + relativeMovement * x0, originX + relativeMovement * x1, originY + relativeMovement * y0, originY + relativeMovement * y1);
        }

        public static (float, float) BoundsLimiting(RectangleF bounds, float buffer, (float, float) limits, (float, float) initial)
        {
            (var parMin, var parMax) = BoundsLimiting(bounds, buffer, ((double)limits.Item1, (double)limits.Item2), ((double)initial.Item1, (double)initial.Item2));
            return ((float)parMin, (float)parMax);
        }

        public static (double, double) BoundsLimiting(RectangleF bounds, float buffer, (double, double) limits, (double, double) initial)
        {
            double a = initial.Item1;
            double b = initial.Item2;

            // Converts buffer pixels into parameter units at the current scale. A width of 100, a
            // buffer of 10 and a range of 50 allow 5 units.
            var allowedOvershoot = (buffer / bounds.Width) * (initial.Item2 - initial.Item1);

            // The range is shifted, not resized, so the lower end sits past the limit by only the
            // damped overshoot.
            if (a < limits.Item1)
            {
                double overshoot = ComputeOvershoot(limits.Item1 - a, allowedOvershoot);
                double relative = limits.Item1 - overshoot - a;

                a += relative;
                b += relative;
            }

            // Here the overshoot is negative, so b ends up beyond the upper limit by the damped
            // amount. When the range is wider than the limits, both branches run and the upper end
            // wins.
            if (b > limits.Item2)
            {
                double overshoot = ComputeOvershoot(limits.Item2 - b, allowedOvershoot);
                double relative = limits.Item2 - overshoot - b;

                a += relative;
                b += relative;
            }

            return (a, b);
        }

        public static (decimal, decimal) BoundsLimiting(RectangleF bounds, float buffer, (decimal, decimal) limits, (decimal, decimal) initial)
        {
            (var parMin, var parMax) = BoundsLimiting(bounds, buffer, ((double)limits.Item1, (double)limits.Item2), ((double)initial.Item1, (double)initial.Item2));
            return ((decimal)parMin, (decimal)parMax);
        }

        static double ComputeOvershoot(double overshoot, double allowedOvershoot)
        {
            // Avoid a division by zero when (almost) no overshoot is allowed.
            if (allowedOvershoot < 1e-12) { return allowedOvershoot; }

            // Arctangent maps any overshoot into (-1, 1), so the result never exceeds
            // allowedOvershoot in size. An overshoot equal to the allowance yields half of it.
            overshoot = Math.Atan(overshoot / allowedOvershoot) / (Math.PI / 2);
            return allowedOvershoot * overshoot;
        }

        /// <summary>
        /// Use direct track displacement to incrementally rotate a shape about its centroid.
        /// </summary>
        public static RotationF Rotate3D(TrackF motion, RotationF initial)
        {
            // Pixel displacement becomes degrees one for one. The + operator clips the vertical
            // sum and drops invalid operands.
            RotationF update = new RotationF(motion.Origin, motion.Destination);
            return initial + update;
        }

        /// <summary>
        /// Compute limits equivalent to the given ones, with equal units per pixel in both directions of <i>frame</i>.
        /// </summary>
        /// <param name="frame">The input rectangle.</param>
        /// <returns>True if the limits were changed.</returns>
        public static bool NormaliseScaling(RectangleF frame, double x0, double x1, double y0, double y1, out double x0ʹ, out double x1ʹ, out double y0ʹ, out double y1ʹ)
        {
            x0ʹ = x0;
            x1ʹ = x1;
            y0ʹ = y0;
            y1ʹ = y1;

            // Equivalent frame with 1:1 aspect ratio.
            if (frame.Width <= 1f || frame.Height <= 1f) { return false; }

            double rx = (x1 - x0) / frame.Width;
            double ry = (y1 - y0) / frame.Height;
            // r is the mean of the two units-per-pixel values, and both extents are rescaled about
            // their midpoints. For a 200x100 frame with x (0, 20) and y (0, 20), rx = 0.1, ry =
            // 0.2 and r = 0.15. That gives x (-5, 25) and y (2.5, 17.5).
            double r = 0.5 * (rx + ry);

            double width = frame.Width * r;
            double height = frame.Height * r;
            double xMid = 0.5 * x0 + 0.5 * x1;
            double yMid = 0.5 * y0 + 0.5 * y1;

            // Units per pixel must be equivalent in both directions.
            x0ʹ = xMid - 0.5 * width;
            x1ʹ = xMid + 0.5 * width;
            y0ʹ = yMid - 0.5 * height;
            y1ʹ = yMid + 0.5 * height;

            // Exact equality is used, so this returns false only when the limits came out
            // identical.
            return !(x0.Equals(x0ʹ) && x1.Equals(x1ʹ) && y0.Equals(y0ʹ) && y1.Equals(y1ʹ));
        }
    }
}
