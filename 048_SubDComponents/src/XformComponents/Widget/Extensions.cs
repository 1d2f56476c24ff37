/*
 * Helpers that clamp a value into an interval, round a world point to its viewport pixel, and
 * compare numbers within a tolerance.
 */
using System;
using Rhino.Geometry;

namespace XformComponents.Widget
{
    internal static class Extensions
    {
        public static double Clamp(this Interval interval, double value)
        {
            // Raising to Min then capping at Max: with an interval from 0 to 10, -3 gives 0 and 12
            // gives 10.
            return Math.Min(Math.Max(interval.Min, value), interval.Max);
        }

        /// <summary>
        /// Where the world point is drawn in the viewport, to the nearest pixel.
        /// </summary>
        public static System.Drawing.Point ToScreenPoint(this Point3d point, Rhino.Display.RhinoViewport viewport)
        {
            var client = viewport.WorldToClient(point);
            return new System.Drawing.Point((int)Math.Round(client.X), (int)Math.Round(client.Y));
        }

        public static bool AlmostEqual(double a, double b, double tol) => Math.Abs(a - b) <= tol;

        public static bool IsMultipleOfStep(double value, double step, double tolerance)
        {
            double offset = value % step;
            // A value just under a multiple leaves a remainder near step, so both ends are tested:
            // 2.9999 % 1 is 0.9999, within 0.001 of 1.
            return Math.Abs(offset) < tolerance || Math.Abs(offset - step) < tolerance;
        }
    }
}
