#region Header

using System;

#endregion

namespace Grasshopper2.UI.Grid
{
    /// <summary>
    /// Represents all the inputs required to insert one element into a grid line sequence.
    /// </summary>
    internal struct SeqContext
    {
        /// <summary>
        /// Span is stored as given and is not validated; a zero span would make the index
        /// arithmetic in LineStyle divide by zero.
        /// </summary>
        public SeqContext(double origin, double unit, double t0, double t1, double span, int orderOfMagnitude)
        {
            if (unit <= 0.0)
                throw new ArgumentException("Unit must be strictly positive.");
            // Only an exact singleton is rejected; the bounds may arrive in either order and are
            // sorted below, so T0 is never greater than T1.
            if (t0.Equals(t1))
                throw new ArgumentException("[t0,t1] range may not be singleton.");

            Magnitude = orderOfMagnitude;
            Origin = origin;
            Unit = unit;
            Span = span;
            // Callers such as CreateXLines pass negated frame edges, which arrive reversed;
            // sorting here keeps IsInRange correct for them.
            T0 = Math.Min(t0, t1);
            T1 = Math.Max(t0, t1);
        }

        /// <summary>
        /// Get the order of magnitude for the inscribed element. Higher order of magnitude correspond
		/// to larger values.
        /// </summary>
        public int Magnitude { get; }
        /// <summary>
        /// Get the parameter value at which the element should be positioned.
        /// </summary>
        public double Origin { get; }
        /// <summary>
        /// Get the unit size. This should never equal zero.
        /// </summary>
        public double Unit { get; }
        /// <summary>
        /// Get the desired pixel distance between elements of this magnitude.
        /// </summary>
        public double Span { get; }
        /// <summary>
        /// Get the lower value of the parameter [t0,t1] range.
        /// </summary>
        public double T0 { get; }
        /// <summary>
        /// Get the upper value of the parameter [t0,t1] range.
        /// </summary>
        public double T1 { get; }
        
        /// <summary>
        /// Return true if t is inside of the range.
        /// </summary>
        public bool IsInRange(double t) => t >= T0 && t <= T1;
        /// <summary>
        /// Return true if t is inside of the range, where the range is padded by a certain amount.
        /// </summary>
        public bool IsInRange(double t, double padding) => t >= T0-padding && t <= T1+padding;
    }
}
