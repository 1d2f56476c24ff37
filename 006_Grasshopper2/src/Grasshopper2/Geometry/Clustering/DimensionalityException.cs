/*
 * Defines exceptions raised when dimensional objects disagree on their number of dimensions, or
 * when a dimension count is zero or negative.
 */
using System;

namespace Grasshopper2.Geometry.Clustering
{
    public sealed class DimensionalityMismatchException : Exception
    {
        /// <summary>
        /// The message names the violating object's Description and Dimensionality first, then
        /// those of the constraint.
        /// </summary>
        public DimensionalityMismatchException(IDimensional constraint, IDimensional violation)
          : base($"The dimensionality of the {violation.Description}[{violation.Dimensionality}] " +
                 $"violates that of the {constraint.Description}[{constraint.Dimensionality}].")
        { }
    }

    public class DimensionalityNumberException : Exception
    {
        public DimensionalityNumberException()
          : base("Dimensionality may not be zero or negative.")
        { }
    }
}
