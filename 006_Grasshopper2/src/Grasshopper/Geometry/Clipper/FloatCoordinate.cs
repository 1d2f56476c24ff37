/*
 * Immutable double-precision 2D point that records at construction whether both coordinates are
 * finite numbers.
 */
namespace Grasshopper.Geometry.Clipper
{
    public struct FloatCoordinate
    {
        public FloatCoordinate(double x = 0, double y = 0)
        {
            X = x;
            Y = y;
            IsValid = true;

            // Any NaN or infinite coordinate clears IsValid, so (1, NaN) is invalid, but X and Y
            // are still stored unchanged.
            if (double.IsNaN(x) || double.IsNaN(y) ||
                double.IsInfinity(x) || double.IsInfinity(y))
            {
                IsValid = false;
            }
        }

        public FloatCoordinate(IntegerCoordinate integerCoordinate) : this(integerCoordinate.X, integerCoordinate.Y) { }

        public bool IsValid { get; }
        public double X { get; }
        public double Y { get; }
    }
}
