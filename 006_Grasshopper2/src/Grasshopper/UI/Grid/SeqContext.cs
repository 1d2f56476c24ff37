/*
 * Holds the fixed inputs of one gridline sequence computation, rejecting a non-positive unit and a
 * singleton range, and normalising the range so T0 is never above T1.
 */
using System;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Holds the settings shared by all steps of a gridline sequence computation.
    /// </summary>
    internal struct SeqContext
    {
        public SeqContext(double origin, double unit, double t0, double t1, double span, int orderOfMagnitude)
        {
            if (unit <= 0.0)
                throw new ArgumentException("Unit must be strictly positive.");
            if (t0.Equals(t1))
                throw new ArgumentException("[t0,t1] range may not be singleton.");

            Magnitude = orderOfMagnitude;
            Origin = origin;
            Unit = unit;
            Span = span;
            // Swapped endpoints are accepted, e.g. (5, 2) is stored as T0 = 2 and T1 = 5.
            T0 = Math.Min(t0, t1);
            T1 = Math.Max(t0, t1);
        }

        public int Magnitude { get; }
        public double Origin { get; }
        public double Unit { get; }
        public double Span { get; }
        public double T0 { get; }
        public double T1 { get; }

        public bool IsInRange(double t)
        {
            return t >= T0 && t <= T1;
        }
        /// <summary>
        /// Widens the range by padding on both sides; InsertZeroElement uses it to tell whether the
        /// origin lies within one span of the visible range.
        /// </summary>
        public bool IsInRange(double t, double padding)
        {
            return t >= T0 - padding && t <= T1 + padding;
        }
    }
}
