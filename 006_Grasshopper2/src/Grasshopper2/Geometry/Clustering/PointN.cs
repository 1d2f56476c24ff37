using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Geometry.Clustering
{
    /// <summary>
    /// Represents a N-Dimensional point in a fixed dimensional space.
    /// </summary>
    public struct PointN : IDimensional, IEquatable<PointN>, IComparable<PointN>
    {
        /// <summary>
        /// Coordinates beyond this magnitude set the far-away tag, and such points are never tagged
        /// as unit length.
        /// </summary>
        const double FarAwayThreshold = 1e101;

        const byte BitUnset = 1 << 0;    // At least one coordinate is NaN.
        const byte BitInfinite = 1 << 1;    // At least one coordinate is +Infinity or -Infinity.
        const byte BitPositive = 1 << 2;    // At least one coordinate is positive.
        const byte BitNegative = 1 << 3;    // At least one coordinate is negative.
        const byte BitAnyZero = 1 << 4;    // At least one coordinate is zero.
        const byte BitAllZero = 1 << 5;    // All coordinates are zero.
        const byte BitFarAway = 1 << 6;    // At least one coordinate is |x| > 10^101.
        /// <summary>
        /// The flags are computed once when the point is built, so every constructor that takes
        /// tags from its caller must pass values that match the coordinates.
        /// </summary>
        const byte BitUnit = 1 << 7;    // Point is within 1000 ULPS of length 1.

        /// <summary>
        /// Shared with nothing outside this struct: the public constructor and ToArray both copy,
        /// so the array is never mutated after construction.
        /// </summary>
        readonly double[] _coord;
        readonly byte _tags;

        /// <summary>
        /// Create the point <c>[0, 0, 0, ...]</c>.
        /// </summary>
        public static PointN CreateOrigin(int dimensionality)
        {
            if (dimensionality <= 0)
                throw new DimensionalityNumberException();

            // Tags are passed in directly rather than computed. An all-zero point has length 0, so
            // it correctly lacks the unit tag.
            return new PointN(new double[dimensionality], false, (byte) (BitAllZero | BitAnyZero));
        }

        /// <summary>
        /// Create the point <c>[NaN, NaN, NaN, ...]</c>.
        /// </summary>
        public static PointN CreateUnset(int dimensionality)
        {
            if (dimensionality <= 0)
                throw new DimensionalityNumberException();

            double[] coordinates = new double[dimensionality];
            coordinates.SetAll(double.NaN);

            // Only the unset tag is set; NaN coordinates are neither positive, negative nor zero.
            return new PointN(coordinates, false, (byte) BitUnset);
        }

        /// <summary>
        /// Create the point <c>[+Infinity, +Infinity, +Infinity, ...]</c>.
        /// </summary>
        public static PointN CreateInfinite(int dimensionality, bool positive)
        {
            if (dimensionality <= 0)
                throw new DimensionalityNumberException();

            double[] coordinates = new double[dimensionality];
            if (positive)
                coordinates.SetAll(double.PositiveInfinity);
            else
                coordinates.SetAll(double.NegativeInfinity);

            // Only the infinite tag is set; the sign is not recorded, so IsPositive and IsNegative
            // are false even for a +Infinity point.
            return new PointN(coordinates, false, (byte) BitInfinite);
        }

        public PointN(IEnumerable<double> coordinates)
          : this(coordinates.ToArray())
        { }

        public PointN(params double[] coordinates)
        {
            // An empty array is rejected along with null, so every point has at least one
            // dimension.
            if (coordinates == null || coordinates.Length == 0)
                throw new ArgumentNullException(nameof(coordinates));

            _coord = coordinates.Duplicate();
            _tags = ComputeTags(_coord);
        }

        /// <summary>
        /// The caller owns the rules here. With clone false the array is taken over and must not be
        /// changed afterwards, and the tags must match the coordinates.
        /// </summary>
        internal PointN(double[] coordinates, bool clone, byte tags)
        {
            if (clone)
                _coord = coordinates.Duplicate();
            else
                _coord = coordinates;

            _tags = tags;
        }

        internal static byte ComputeTags(double[] coordinates)
        {
            bool anyNaN = false;
            bool anyInf = false;
            bool anyPos = false;
            bool anyNeg = false;
            bool anyZero = false;
            bool anyPeripheral = false;

            for (int i = 0; i < coordinates.Length; i++)
            {
                double c = coordinates[i];
                // The order of tests matters. NaN and infinities are caught first so they never
                // count as positive, negative or zero.
                if (double.IsNaN(c))
                {
                    anyNaN = true;
                }
                else if (double.IsInfinity(c))
                {
                    anyInf = true;
                }
                else if (c.Equals(0.0))
                {
                    anyZero = true;
                }
                else if (c > 0)
                {
                    anyPos = true;
                    if (c > FarAwayThreshold)
                        anyPeripheral = true;
                }
                else if (c < 0)
                {
                    anyNeg = true;
                    if (c < -FarAwayThreshold)
                        anyPeripheral = true;
                }
            }

            byte info = 0;
            if (anyNaN) info |= BitUnset;
            if (anyInf) info |= BitInfinite;
            if (anyPos) info |= BitPositive;
            if (anyNeg) info |= BitNegative;
            if (anyZero) info |= BitAnyZero;
            if (anyPeripheral) info |= BitFarAway;

            // All-zero needs every coordinate to be zero, which here means no other category was
            // seen. For example, [0, 0] qualifies and [0, NaN] does not.
            if (anyZero && !anyPos && !anyNeg && !anyNaN && !anyInf) info |= BitAllZero;

            // The length is only computed for finite, moderate coordinates, so squaring cannot
            // overflow to infinity. For example, 1e200 squared would.
            if (!anyNaN && !anyInf && !anyPeripheral)
            {
                double length = 0.0;
                for (int i = 0; i < coordinates.Length; i++)
                    length += (coordinates[i] * coordinates[i]);
                length = Math.Sqrt(length);

                // Within fewer than 1000 representable doubles of 1.0 counts as unit length, so
                // [0.6, 0.8] qualifies despite rounding.
                if (MathNet.Numerics.Precision.NumbersBetween(length, 1.0) < 1000)
                    info |= BitUnit;
            }

            return info;
        }

        public static PointN operator +(PointN a, PointN b)
        {
            int ad = a.Dimensionality;
            int bd = b.Dimensionality;
            if (ad != bd)
                throw new DimensionalityMismatchException(a, b);

            double[] coordinates = new double[ad];
            for (int i = 0; i < ad; i++)
                coordinates[i] = a._coord[i] + b._coord[i];

            // Tags are recomputed because the sum can change every category, for example
            // overflowing to infinity or cancelling to zero.
            return new PointN(coordinates, false, ComputeTags(coordinates));
        }

        public static PointN operator -(PointN a, PointN b)
        {
            int ad = a.Dimensionality;
            int bd = b.Dimensionality;
            if (ad != bd)
                throw new DimensionalityMismatchException(a, b);

            double[] coordinates = new double[ad];
            for (int i = 0; i < ad; i++)
                coordinates[i] = a._coord[i] - b._coord[i];

            return new PointN(coordinates, false, ComputeTags(coordinates));
        }

        public static PointN operator *(PointN point, double multiplicand)
        {
            // The source array is copied before scaling so the operand's coordinates stay
            // unchanged.
            double[] coordinates = point._coord.Duplicate();
            for (int i = 0; i < coordinates.Length; i++)
                coordinates[i] *= multiplicand;

            return new PointN(coordinates, false, ComputeTags(coordinates));
        }

        public static PointN operator /(PointN point, double divisor)
        {
            // Only an exact zero throws. A tiny divisor can still overflow to infinity through the
            // reciprocal, and the tags will reflect that.
            if (divisor.Equals(0.0)) throw new DivideByZeroException();

            double multiplicand = 1.0 / divisor;
            return point * multiplicand;
        }

        /// <summary>
        /// Number of coordinates in this point.
        /// </summary>
        public int Dimensionality => _coord.Length;

        /// <inheritdoc/>
        public string Description => "Point";

        /// <summary>
        /// Gets the coordinate value in the specified dimension.
        /// </summary>
        /// <param name="dimension">Dimensional index.</param>
        /// <returns>Coordinate value in the specified dimension.</returns>
        public double this[int dimension] => _coord[dimension];

        public bool IsUnset => (_tags & BitUnset) != 0;

        public bool IsInfinite => (_tags & BitInfinite) != 0;

        public bool IsPositive => (_tags & BitPositive) != 0;

        public bool IsNegative => (_tags & BitNegative) != 0;

        /// <summary>
        /// True when any coordinate is zero, not only when all are; IsOrigin is the all-zero test.
        /// </summary>
        public bool IsZero => (_tags & BitAnyZero) != 0;

        public bool IsOrigin => (_tags & BitAllZero) != 0;

        public bool IsUnit => (_tags & BitUnit) != 0;

        public bool IsLarge => (_tags & BitFarAway) != 0;

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = Dimensionality;
            for (int i = 0; i < _coord.Length; i++)
                hash ^= (_coord[i].GetHashCode() * Maths.NthPrime(i + 50));

            return hash;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            const int MaxLength = 60;

            NumberFormat fmt = NumberFormat.Honest;

            string[] args = new string[Dimensionality];
            for (int i = 0; i < _coord.Length; i++)
                args[i] = fmt.Format(_coord[i]);

            string pointStr = String.Join(" , ", args);
            pointStr = pointStr.Trim(MaxLength, TrimmingMethod.EllipsisEnd);

            return $"Point[{Dimensionality}] {{ {pointStr} }}";
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            return ((obj is PointN) && Equals((PointN) obj));
        }

        /// <inheritdoc/>
        public bool Equals(PointN other)
        {
            // Comparing the cached tags first is a cheap early exit. Equal coordinates always
            // yield equal tags.
            if (_tags != other._tags)
                return false;

            int dim = Dimensionality;
            if (dim != other.Dimensionality)
                return false;

            // We're now established to have exactly the same characteristics.
            // Now iterate through the coordinates and compare like with like.
            for (int i = 0; i < dim; i++)
            {
                // double.Equals treats NaN as equal to NaN, so two unset points of the same size
                // are equal, unlike with ==.
                if (_coord[i].Equals(other._coord[i]) == false)
                    return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public int CompareTo(PointN other)
        {
            // This is a lexicographic order over the shared prefix, and the shorter point sorts
            // first on ties. For example, [1, 2] < [1, 2, 0].
            int bound = Math.Min(Dimensionality, other.Dimensionality);
            for (int i = 0; i < bound; i++)
            {
                // double.CompareTo sorts NaN below every number, so unset coordinates order first.
                int comparison = _coord[i].CompareTo(other._coord[i]);
                if (comparison != 0)
                    return comparison;
            }

            return Dimensionality.CompareTo(other.Dimensionality);
        }

        /// <summary>
        /// Gets the quadrance between this and another point.
        /// </summary>
        /// <param name="other">The other point.</param>
        /// <returns>Quadrance between this and <paramref name="other"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="other"/> is different.</exception>
        public double Quadrance(PointN other)
        {
            int dimensionality = this.Dimensionality;
            int otherDimensionality = other.Dimensionality;

            if (dimensionality != otherDimensionality)
                throw new DimensionalityMismatchException(this, other);

            double q = 0.0;
            for (int i = 0; i < _coord.Length; i++)
            {
                double d = other._coord[i] - _coord[i];
                q += d * d;
            }

            return q;
        }

        /// <summary>
        /// Gets the distance between this and another point.
        /// </summary>
        /// <param name="other">The other point.</param>
        /// <returns>Distance between this and <paramref name="other"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="other"/> is different.</exception>
        public double Distance(PointN other)
        {
            return Math.Sqrt(Quadrance(other));
        }

        /// <summary>
        /// Gets the coordinates of this point as an array of doubles.
        /// The returned array is always a copy, so you're free to modify it.
        /// </summary>
        /// <returns>Array of coordinate values.</returns>
        public double[] ToArray()
        {
            return _coord.Duplicate();
        }
    }
}
