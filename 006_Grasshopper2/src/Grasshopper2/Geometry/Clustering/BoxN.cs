using System;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.Geometry.Clustering
{
    /// <summary>
    /// Represents a N-Dimensional box in a fixed dimensional space.
    /// </summary>
    public struct BoxN : IDimensional, IEquatable<BoxN>, IComparable<BoxN>
    {
        /// <summary>
        /// Create the box from <c>[0, 0, 0, ...]</c> -> <c>[0, 0, 0, ...]</c>.
        /// </summary>
        public static BoxN CreateOrigin(int dimensionality)
        {
            // The same point instance is used for both corners; this is harmless because points
            // are immutable.
            PointN p = PointN.CreateOrigin(dimensionality);
            return new BoxN(p, p);
        }

        /// <summary>
        /// Create the box from <c>[0, 0, 0, ...]</c> -> <c>[1, 1, 1, ...]</c>.
        /// </summary>
        public static BoxN CreateUnit(int dimensionality)
        {
            // A non-positive dimensionality makes this allocation throw before CreateOrigin can
            // raise its own exception.
            double[] coordinates = new double[dimensionality];
            coordinates.SetAll(1.0);

            PointN min = PointN.CreateOrigin(dimensionality);
            PointN max = new PointN(coordinates);

            return new BoxN(min, max);
        }

        /// <summary>
        /// Create the box from <c>[-Infinity, -Infinity, -Infinity, ...]</c> ->
        /// <c>[+Infinity, +Infinity, +Infinity, ...]</c>.
        /// </summary>
        public static BoxN CreateInfinite(int dimensionality)
        {
            PointN min = PointN.CreateInfinite(dimensionality, false);
            PointN max = PointN.CreateInfinite(dimensionality, true);

            return new BoxN(min, max);
        }

        /// <summary>
        /// Create the box from <c>[NaN, NaN, NaN, ...]</c> -> <c>[NaN, NaN, NaN, ...]</c>.
        /// </summary>
        public static BoxN CreateUnset(int dimensionality)
        {
            PointN p = PointN.CreateUnset(dimensionality);
            return new BoxN(p, p);
        }

        public BoxN(params PointN[] points)
        {
            if (points == null || points.Length == 0)
                throw new ArgumentNullException(nameof(points));

            this.Dimensionality = points[0].Dimensionality;

            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].Dimensionality != Dimensionality)
                    throw new DimensionalityMismatchException(points[0], points[i]);
            }

            // Unset wins over infinite: if any input has a NaN, the whole box is unset, whatever
            // the others hold.
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].IsUnset)
                {
                    this = CreateUnset(Dimensionality);
                    return;
                }
            }

            // Any infinite coordinate in any point turns the whole box into the full infinite box,
            // not just that axis.
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].IsInfinite)
                {
                    this = CreateInfinite(Dimensionality);
                    return;
                }
            }

            if (points.Length == 1)
            {
                Min = points[0];
                Max = points[0];
                return;
            }

            // ToArray returns copies, so the working arrays can be narrowed in place without
            // touching the inputs.
            double[] mins = points[0].ToArray();
            double[] maxes = points[0].ToArray();

            for (int p = 1; p < points.Length; p++)
            {
                for (int i = 0; i < Dimensionality; i++)
                {
                    mins[i] = Math.Min(mins[i], points[p][i]);
                    maxes[i] = Math.Max(maxes[i], points[p][i]);
                }
            }

            this.Min = new PointN(mins);
            this.Max = new PointN(maxes);
        }

        public BoxN(params BoxN[] boxes)
        {
            if (boxes == null || boxes.Length == 0)
                throw new ArgumentNullException(nameof(boxes));

            // A single box is returned as is, so the dimension and unset/infinite checks below are
            // skipped.
            if (boxes.Length == 1)
            {
                this = boxes[0];
                return;
            }

            this.Dimensionality = boxes[0].Dimensionality;
            for (int i = 1; i < boxes.Length; i++)
            {
                if (boxes[i].Dimensionality != Dimensionality)
                    throw new DimensionalityMismatchException(boxes[0], boxes[i]);
            }

            // As with points, unset has priority. The first unset box found becomes the result.
            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i].IsUnset)
                {
                    this = boxes[i];
                    return;
                }
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i].IsInfinite)
                {
                    this = boxes[i];
                    return;
                }
            }

            double[] mins = boxes[0].Min.ToArray();
            double[] maxes = boxes[0].Max.ToArray();

            for (int p = 1; p < boxes.Length; p++)
            {
                for (int d = 0; d < Dimensionality; d++)
                {
                    mins[d] = Math.Min(mins[d], boxes[p].Min[d]);
                    maxes[d] = Math.Max(maxes[d], boxes[p].Max[d]);
                }
            }

            this.Min = new PointN(mins);
            this.Max = new PointN(maxes);
        }

        /// <summary>
        /// No ordering check is made, so callers must pass min &lt;= max on every axis.
        /// </summary>
        BoxN(PointN min, PointN max)
        {
            this.Dimensionality = min.Dimensionality;
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Number of dimensions for this box.
        /// </summary>
        public int Dimensionality { get; }

        /// <inheritdoc/>
        public string Description => "Box";

        /// <summary>
        /// Lowest point of the box, inclusive.
        /// </summary>
        public PointN Min { get; }

        /// <summary>
        /// Upper point of the box, inclusive.
        /// </summary>
        public PointN Max { get; }

        /// <summary>
        /// Gets the centroid of this box.
        /// </summary>
        public PointN Centre
        {
            get
            {
                double[] coordinates = new double[Dimensionality];
                for (int i = 0; i < Dimensionality; i++)
                    coordinates[i] = (0.5 * Min[i]) + (0.5 * Max[i]);

                return new PointN(coordinates);
            }
        }

        /// <summary>
        /// Gets the shortest edge in this box.
        /// </summary>
        public double ShortestEdge
        {
            get
            {
                // With a dimensionality of at least one, the seed is always replaced. Infinite
                // boxes give NaN or infinity here.
                double shortest = double.MaxValue;
                for (int i = 0; i < Dimensionality; i++)
                    shortest = Math.Min(shortest, Max[i] - Min[i]);

                return shortest;
            }
        }

        /// <summary>
        /// Gets the longest edge in this box.
        /// </summary>
        public double LongestEdge
        {
            get
            {
                // double.MinValue is the most negative finite double, so any real edge length
                // replaces it.
                double longest = double.MinValue;
                for (int i = 0; i < Dimensionality; i++)
                    longest = Math.Max(longest, Max[i] - Min[i]);

                return longest;
            }
        }

        /// <summary>
        /// Gets the N-dimensional, N-volume of this box.
        /// </summary>
        public double Volume
        {
            get
            {
                double volume = 1.0;
                for (int i = 0; i < Dimensionality; i++)
                    volume *= Max[i] - Min[i];

                return volume;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this box represents [NaN:NaN].
        /// These boxes are also "unbounded", and do not contain any points.
        /// </summary>
        public bool IsUnset => Min.IsUnset || Max.IsUnset;

        /// <summary>
        /// Gets a value indicating whether this box represents [-Infinity:+Infinity].
        /// </summary>
        public bool IsInfinite => Min.IsInfinite || Max.IsInfinite;

        /// <summary>
        /// Gets a value indicating whether this box represents a single point.
        /// Infinite and Unset boxes are never singletons.
        /// </summary>
        public bool IsSingleton
        {
            get
            {
                if (IsUnset || IsInfinite)
                    return false;

                // This relies on PointN equality, which includes the cached tags.
                return Min.Equals(Max);
            }
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Dimensionality ^ (Min.GetHashCode() * Maths.NthPrime(15)) ^ (Max.GetHashCode() * Maths.NthPrime(73));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"({Min} : {Max})";
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            return obj is BoxN other && Equals(other);
        }

        /// <inheritdoc/>
        public bool Equals(BoxN other)
        {
            int dim = this.Dimensionality;

            if (other.Dimensionality != dim)
                return false;

            // Unset boxes all equal each other only if their corners also match, which they do for
            // CreateUnset.
            if (IsUnset != other.IsUnset)
                return false;

            if (IsInfinite != other.IsInfinite)
                return false;

            if (!Min.Equals(other.Min))
                return false;

            if (!Max.Equals(other.Max))
                return false;

            return true;
        }

        /// <inheritdoc/>
        public int CompareTo(BoxN other)
        {
            int comparison = Min.CompareTo(other.Min);
            if (comparison != 0)
                return comparison;

            comparison = Max.CompareTo(other.Max);
            if (comparison != 0)
                return comparison;

            // Reached only when both corners compare equal, which already implies equal
            // dimensionality by the point ordering.
            return Dimensionality.CompareTo(other.Dimensionality);
        }

        /// <summary>
        /// Project <paramref name="point"/> onto the boundary of this box.
        /// </summary>
        /// <param name="point">Point to be projected.</param>
        /// <returns>Closest point on the boundary of this box to <paramref name="point"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="point"/> is different.</exception>
        public PointN ClosestPointOn(PointN point)
        {
            int dim = Dimensionality;
            if (point.Dimensionality != dim)
                throw new DimensionalityMismatchException(this, point);

            double[] coordinates = point.ToArray();
            bool inside = true;
            for (int i = 0; i < dim; i++)
            {
                double c = coordinates[i].Clip(Min[i], Max[i]);
                if (c != coordinates[i])
                    inside = false;
                coordinates[i] = c;
            }

            if (inside)
            {
                // A point inside the box moves only along the axis whose nearer face is closest.
                // For example, box [0, 10] x [0, 10] with (3, 5) gives (0, 5).
                int axis = -1;
                double face = 0.0;
                double best = double.PositiveInfinity;
                for (int i = 0; i < dim; i++)
                {
                    double m = (0.5 * Min[i]) + (0.5 * Max[i]);
                    double f = coordinates[i] < m ? Min[i] : Max[i];
                    double d = Math.Abs(coordinates[i] - f);
                    if (d < best)
                    {
                        best = d;
                        axis = i;
                        face = f;
                    }
                }

                if (axis >= 0)
                    coordinates[axis] = face;
            }

            return new PointN(coordinates);
        }

        /// <summary>
        /// Project <paramref name="point"/> onto the interior of this box.
        /// </summary>
        /// <param name="point">Point to be projected.</param>
        /// <returns>Closest point on the interior of this box to <paramref name="point"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="point"/> is different.</exception>
        public PointN ClosestPointIn(PointN point)
        {
            int dim = Dimensionality;
            if (point.Dimensionality != dim)
                throw new DimensionalityMismatchException(this, point);

            double[] coordinates = point.ToArray();
            for (int i = 0; i < dim; i++)
                coordinates[i] = coordinates[i].Clip(Min[i], Max[i]);

            return new PointN(coordinates);
        }

        /// <summary>
        /// Project <paramref name="point"/> onto the boundary of this box.
        /// </summary>
        /// <param name="point">Point to be projected.</param>
        /// <returns>Furthest point on the boundary of this box from <paramref name="point"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="point"/> is different.</exception>
        public PointN FurthestPointOn(PointN point)
        {
            int dim = Dimensionality;
            if (point.Dimensionality != dim)
                throw new DimensionalityMismatchException(this, point);

            double[] coordinates = point.ToArray();
            for (int i = 0; i < dim; i++)
            {
                double m = (0.5 * Min[i]) + (0.5 * Max[i]);
                // Ties at the midpoint go to Min, the reverse of ClosestPointOn, so the two never
                // pick the same face.
                if (coordinates[i] < m)
                    coordinates[i] = Max[i];
                else
                    coordinates[i] = Min[i];
            }

            return new PointN(coordinates);
        }

        /// <summary>
        /// Grow this box to include <paramref name="point"/>.
        /// </summary>
        /// <param name="point">Point to grow.</param>
        /// <returns>A new box that grown to include <paramref name="point"/>.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="point"/> is different.</exception>
        public BoxN Grow(PointN point)
        {
            int dim = Dimensionality;
            if (dim != point.Dimensionality)
                throw new DimensionalityMismatchException(this, point);

            // An unset box has no extent, so growing it yields a box holding only the point. An
            // unset point keeps it unset.
            if (IsUnset)
                return new BoxN(point);

            // Growing an infinite box never changes it.
            if (IsInfinite)
                return this;

            // The arrays are allocated lazily, so when nothing moves the existing box is returned
            // without allocation.
            double[] min = null;
            double[] max = null;

            for (int i = 0; i < dim; i++)
            {
                if (point[i] < Min[i])
                {
                    if (min == null)
                        min = Min.ToArray();

                    min[i] = point[i];
                }
                else if (point[i] > Max[i])
                {
                    if (max == null)
                        max = Max.ToArray();

                    max[i] = point[i];
                }
            }

            if (min == null && max == null)
                return this;

            if (min == null)
                return new BoxN(Min, new PointN(max));

            if (max == null)
                return new BoxN(new PointN(min), Max);

            return new BoxN(new PointN(min), new PointN(max));
        }

        /// <summary>
        /// Grow this box to include <paramref name="box"/>.
        /// </summary>
        /// <param name="box">Box to grow.</param>
        /// <returns>A new box that grown to include <paramref name="box"/>.</returns>
        /// <exception cref="ArgumentException">Thrown when the dimensionality
        /// of this and <paramref name="box"/> is different.</exception>
        public BoxN Grow(BoxN box)
        {
            int dim = Dimensionality;
            if (dim != box.Dimensionality)
                throw new ArgumentException("Dimensionality of both boxes must be the same.");

            // Infinite checks come before unset ones, so infinite absorbs everything, including an
            // unset box.
            if (this.IsInfinite)
                return this; // Already infinite, can't expand.

            if (box.IsInfinite)
                return box;  // Other box was infinite, and must engulf this box.

            if (this.IsUnset)
                return box;  // Was already empty. We got nothing.

            if (box.IsUnset)
                return this; // Was already empty. We lost nothing.

            double[] min = null;
            double[] max = null;

            for (int i = 0; i < dim; i++)
            {
                if (box.Min[i] < Min[i])
                {
                    if (min == null)
                        min = Min.ToArray();

                    min[i] = box.Min[i];
                }
                // Not an else-if here: the other box can extend past both faces on the same axis.
                if (box.Max[i] > Max[i])
                {
                    if (max == null)
                        max = Max.ToArray();

                    max[i] = box.Max[i];
                }
            }

            if (min == null && max == null)
                return this; // No expansion was necessary.

            if (min == null)
                return new BoxN(Min, new PointN(max));

            if (max == null)
                return new BoxN(new PointN(min), Max);

            return new BoxN(new PointN(min), new PointN(max));
        }

        /// <summary>
        /// Check whether this box includes <paramref name="point"/>.
        /// </summary>
        /// <param name="point">Point to test.</param>
        /// <returns><c>true</c> if this box includes <paramref name="point"/>.
        /// <c>false</c> as well as when <paramref name="point"/> is unset.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="point"/> is different.</exception>
        public bool Contains(PointN point)
        {
            int dim = Dimensionality;
            if (point.Dimensionality != dim)
                throw new DimensionalityMismatchException(this, point);

            // This is checked before the point, so an unset box rejects everything, including an
            // infinite point.
            if (IsUnset)
                return false; // Empty boxes cannot contain anything.

            if (point.IsUnset)
                return false;

            if (IsInfinite)
                return true; // This box contains everything.

            for (int i = 0; i < dim; i++)
            {
                if (point[i] < Min[i])
                    return false;

                if (point[i] > Max[i])
                    return false;
            }

            return true; // Point included in this box.
        }

        /// <summary>
        /// Check whether this box includes <paramref name="box"/>.
        /// </summary>
        /// <param name="box">Box to test.</param>
        /// <returns><c>true</c> if this box includes <paramref name="box"/>.
        /// If this box is unset, <c>true</c> only when <paramref name="box"/> is unset too.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="box"/> is different.</exception>
        public bool Contains(BoxN box)
        {
            int dim = Dimensionality;
            if (box.Dimensionality != dim)
                throw new DimensionalityMismatchException(this, box);

            // Unset boxes are only contained in unset boxes, so an unset box contains another
            // unset box even though both are empty.
            if (IsUnset)
                return box.IsUnset; // Empty boxes cannot contain anything, aside from other empty boxes.

            if (IsInfinite)
                return true; // This box contains everything.

            for (int i = 0; i < dim; i++)
            {
                if (box.Min[i] < Min[i])
                    return false;

                if (box.Max[i] > Max[i])
                    return false;
            }

            return true; // Box included.
        }

        /// <summary>
        /// Check whether this box and another box intersect.
        /// </summary>
        /// <param name="box">Other box.</param>
        /// <returns><c>true</c> if this box and <paramref name="box"/> intersect,
        /// <c>false</c> otherwise.</returns>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="box"/> is different.</exception>
        public bool Intersects(BoxN box)
        {
            if (Dimensionality != box.Dimensionality)
                throw new DimensionalityMismatchException(this, box);

            // Touching faces count as intersecting because the bounds are inclusive. With NaN
            // corners every comparison is false, so unset boxes report true.
            for (int i = 0; i < Dimensionality; i++)
            {
                if (Min[i] > box.Max[i])
                    return false;

                if (Max[i] < box.Min[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the intersection of two boxes.
        /// If the boxes do not intersect, an unset box is returned.
        /// You may test this by calling <see cref="Intersects(BoxN)"/>,
        /// or by simply checking <see cref="IsUnset"/>.
        /// </summary>
        /// <param name="a">First box.</param>
        /// <param name="b">Second box.</param>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of <paramref name="a"/> and <paramref name="b"/> is different.</exception>
        public static BoxN Intersection(BoxN a, BoxN b)
        {
            int da = a.Dimensionality;
            int db = b.Dimensionality;

            if (da != db)
                throw new DimensionalityMismatchException(a, b);

            if (a.IsUnset) return a;
            if (b.IsUnset) return b;

            // An infinite box is the identity for intersection, so the other box is returned
            // unchanged.
            if (a.IsInfinite)
                return b;

            if (b.IsInfinite)
                return a;

            double[] min = a.Min.ToArray();
            double[] max = a.Max.ToArray();

            for (int i = 0; i < da; i++)
            {
                min[i] = Math.Max(min[i], b.Min[i]);
                max[i] = Math.Min(max[i], b.Max[i]);

                // Any axis with an empty overlap makes the whole intersection empty. A shared face
                // still leaves min equal to max and is kept.
                if (min[i] > max[i])
                    return CreateUnset(da);
            }

            // The arrays are fresh copies from ToArray, so they are handed over without cloning.
            PointN pMin = new PointN(min, false, PointN.ComputeTags(min));
            PointN pMax = new PointN(max, false, PointN.ComputeTags(max));

            return new BoxN(pMin, pMax);
        }

        /// <summary>
        /// Gets the union of two boxes.
        /// </summary>
        /// <param name="a">First box.</param>
        /// <param name="b">Second box.</param>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of <paramref name="a"/> and <paramref name="b"/> is different.</exception>
        public static BoxN Union(BoxN a, BoxN b)
        {
            // This follows the multi-box constructor's rules: any unset input gives unset, then
            // any infinite input gives infinite.
            return new BoxN(a, b);
        }

        /// <summary>
        /// Split this box along a specific axis, at a specific value.
        /// </summary>
        /// <param name="axis">Axis (dimension) to split along.</param>
        /// <param name="value">Value to split at. This value must lie within this box.</param>
        /// <param name="left">Output - Leftmost box about <paramref name="axis"/>.</param>
        /// <param name="right">Output - Rightmost box about <paramref name="axis"/>.</param>
        /// <exception cref="IndexOutOfRangeException">Thrown when <paramref name="axis"/> does
        /// not lie between zero and the number of dimensions of this box.</exception>
        /// <exception cref="InvalidOperationException">Thrown when this box is unset or infinite.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="value"/> does not lie within
        /// the interval spanned by this box on <paramref name="axis"/>.</exception>
        public void Split(int axis, double value, out BoxN left, out BoxN right)
        {
            if (axis < 0 || axis >= Dimensionality)
                throw new IndexOutOfRangeException("Dimension index must lie between zero and the dimensionality of the box.");

            if (IsUnset)
                throw new InvalidOperationException("None boxes cannot be split.");

            if (IsInfinite)
                throw new InvalidOperationException("Infinite boxes cannot be split.");

            if (value < Min[axis])
                throw new ArgumentException("Cannot split a box to the left of its interior.");

            if (value > Max[axis])
                throw new ArgumentException("Cannot split a box to the right of its interior.");

            double[] leftMin = this.Min.ToArray();
            double[] leftMax = this.Max.ToArray();
            double[] rightMin = this.Min.ToArray();
            double[] rightMax = this.Max.ToArray();

            // Both halves share the split plane, so a point on it is contained in both. A split at
            // Min gives a flat left box.
            leftMax[axis] = value;
            rightMin[axis] = value;

            left = new BoxN(new PointN(leftMin), new PointN(leftMax));
            right = new BoxN(new PointN(rightMin), new PointN(rightMax));
        }

        /// <summary>
        /// Get a point within this box at specific parameters.
        /// Box parameters are defined as 0.0 equalling the minimum boundary in an axis and 1.0 equalling the maximum.
        /// </summary>
        /// <param name="parameters">Array of box parameters.</param>
        /// <returns>An interior point at specified parameters.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="parameters"/> is null.</exception>
        /// <exception cref="DimensionalityMismatchException">Thrown when the dimensionality
        /// of this and <paramref name="parameters"/> is different.</exception>
        public PointN PointAt(double[] parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            if (parameters.Length != Dimensionality)
                throw new DimensionalityMismatchException(this, PointN.CreateUnset(parameters.Length));

            if (IsUnset)
                return PointN.CreateUnset(Dimensionality);

            if (IsInfinite)
                return PointN.CreateInfinite(Dimensionality, true);

            double[] coordinates = new double[Dimensionality];
            for (int i = 0; i < parameters.Length; i++)
            {
                double delta = Max[i] - Min[i];
                // Parameters are not clamped, so values outside 0 to 1 yield points outside the
                // box. For example, 1.5 on [0, 10] gives 15.
                double coordinate = Min[i] + (parameters[i] * delta);
                coordinates[i] = coordinate;
            }

            return new PointN(coordinates);
        }

        /// <summary>
        /// Get a randomly chosen point within this box.
        /// </summary>
        /// <param name="random">Random number generator.</param>
        /// <returns>An interior point.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="random"/> is null.</exception>
        public PointN RandomPointIn(Random random)
        {
            if (random == null)
                throw new ArgumentNullException(nameof(random));

            if (IsUnset)
                return PointN.CreateUnset(Dimensionality);

            if (IsInfinite)
                return PointN.CreateInfinite(Dimensionality, true);

            double[] coordinates = new double[Dimensionality];
            for (int i = 0; i < Dimensionality; i++)
            {
                double delta = Max[i] - Min[i];
                // NextDouble is in [0, 1), so Max is never reached on an axis with nonzero length.
                double coordinate = Min[i] + (random.NextDouble() * delta);
                coordinates[i] = coordinate;
            }

            return new PointN(coordinates);
        }
    }
}
