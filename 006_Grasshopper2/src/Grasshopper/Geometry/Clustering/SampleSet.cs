using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using MathNet.Numerics.Random;

namespace Grasshopper.Geometry.Clustering
{
    /// <summary>
    /// Basic class for managing a set of data objects in n-dimensional space.
    /// </summary>
    public sealed class SampleSet<T> : ISampleSet, IDimensional
    {
        #region [Miscellaneous]

        /// <summary>
        /// Identity projection for point samples.
        /// </summary>
        static PointN ProjectPointN(PointN point)
        {
            return point;
        }

        /// <summary>
        /// Samples and their projected points are parallel arrays, so _points[i] is the projection
        /// of _items[i]. No member writes into either array after construction. Every operation
        /// that changes the set returns a new instance.
        /// </summary>
        readonly T[] _items;
        readonly PointN[] _points;

        /// <summary>
        /// These caches are filled lazily. The bounds stay unset until ComputeBoundingBox runs on a
        /// non-empty set, and the tree stays null until ComputeKdTree builds it.
        /// </summary>
        BoxN _cachedBounds;
        KdTree _cachedTree;

        #endregion

        #region [Proporties]

        /// <summary>
        /// Gets the dimensionality of this instance.
        /// </summary>
        public int Dimensionality { get; }
        /// <summary>
        /// Gets a description for this instance.
        /// </summary>
        public string Description { get { return "Sample-set"; } }

        /// <summary>
        /// Gets the projection delegate.
        /// </summary>
        public ProjectItem<T> ProjectionDelegate { get; }

        /// <summary>
        /// Gets the number of items stored in this sampling-instance.
        /// </summary>
        public int Count { get { return _items.Length; } }

        /// <summary>
        /// Gets a sample point by its index.
        /// 
        /// This function will not check indices for nulls, so it won't verify if the indices are valid.
        /// </summary>
        /// <param name="index">Sample point index.</param>
        /// <returns>Sample point coordinate.</returns>
        public PointN Point(int index)
        {
            return _points[index];
        }

        /// <summary>
        /// Obtains multiple sample point coordinates.
        /// 
        /// This function will not check indices for nulls, so it won't verify if the indices are valid.
        /// </summary>
        /// <param name="indices">Sample point indices.</param>
        /// <returns>Array of sample point coordinates.</returns>
        public PointN[] Points(int[] indices)
        {
            PointN[] tt = new PointN[indices.Length];

            for (int i = 0; i < indices.Length; i++)
                tt[i] = _points[indices[i]];

            return tt;
        }

        #endregion

        #region [Constructors]
        
        /// <summary>
        /// Initialises a new instance of the <see cref="SampleSet{T}"/> class
        /// for the given dimensionality.
        /// </summary>
        /// <param name="dimensionality">Dimensionality of returned PointN instances.</param>
        /// <param name="project">Projection delegate.</param>
        public SampleSet(int dimensionality, ProjectItem<T> project)
        {
            if (dimensionality <= 0) throw new ArgumentException("Dimensionality may not be zero or negative.");
            if (project == null) throw new ArgumentNullException(nameof(project));

            Dimensionality = dimensionality;
            ProjectionDelegate = project;

            _cachedBounds = BoxN.CreateUnset(dimensionality);

            _items = new T[0];
            _points = new PointN[0];
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SampleSet{T}"/> class
        /// for the given dimensionality and sample set.
        /// </summary>
        /// <param name="dimensionality">Dimensionality of returned PointN instances.</param>
        /// <param name="project">Projection delegate.</param>
        /// <param name="samples">Sample container.</param>
        public SampleSet(int dimensionality, ProjectItem<T> project, IEnumerable<T> samples)
            : this(dimensionality, project)
        {
            if (samples == null) throw new ArgumentNullException(nameof(samples));

            _cachedBounds = BoxN.CreateUnset(dimensionality);

            // The sequence is enumerated only once, so a lazy source runs a single time.
            _items = samples.ToArray();
            _points = new PointN[_items.Length];

            for (int i = 0; i < _items.Length; i++)
            {
                // Every projection is checked against the declared dimensionality. A single
                // mismatch aborts construction with ArgumentException.
                _points[i] = project(_items[i]);

                if (_points[i].Dimensionality != dimensionality)
                    throw new ArgumentException("Projection delegate is not compliant with the specified dimensionality.");
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SampleSet{T}"/> class
        /// for the given dimensionality, projections, project delegate and input and item arrays.
        /// This constructor does not verify if the given values are correct!
        /// </summary>
        /// <param name="dimensionality">Dimensionality of returned PointN instances.</param>
        /// <param name="project">Projection delegate.</param>
        /// <param name="items">Array of items that were used to construct the sample set.</param>
        private SampleSet(int dimensionality, ProjectItem<T> project, T[] items, PointN[] points)
            : this(dimensionality, project)
        {
            // Both arrays are taken as they are, without copying or checks. Callers must pass
            // arrays of equal length whose points already match the dimensionality. The empty
            // arrays set by the chained constructor are replaced here.
            _items = items;
            _points = points;
        }

        #endregion

        #region [Group indexers]

        /// <summary>
        /// Explicit implementation of <see cref="ISampleSet"/> interface.
        /// </summary>
        /// <param name="index">Index of sample object.</param>
        /// <returns>Value of sample at given index.</returns>
        object ISampleSet.this[int index] => _items[index];

        /// <summary>
        /// Obtains a sample by its index.
        /// This function will not check indices, it's recommended to keep track of your
        /// indices manually.
        /// </summary>
        /// <param name="index">Sample index.</param>
        /// <returns>Sample object.</returns>
        public T this[int index] => _items[index];

        /// <summary>
        /// Explicity provide all samples for <see cref="ISampleSet"/> interface.
        /// Provides samples in insertion order.
        /// </summary>
        IEnumerable<object> ISampleSet.Samples
        {
            get { foreach (T t in _items) yield return t; }
        }

        /// <summary>
        /// Provides all sample points.
        /// Provides samples in insertion order.
        /// </summary>
        public IEnumerable<T> Samples
        {
            get { foreach (T t in _items) yield return t; }
        }

        /// <summary>
        /// Provides a sequence of sample point coordinates.
        /// Provides points in insertion order.
        /// </summary>
        public IEnumerator<PointN> Coordinates
        {
            get { foreach (PointN pt in _points) yield return pt; }
        }

        #endregion

        #region [Grow/Extract]

        /// <summary>
        /// Adds source objects to this sample set.
        /// The underlying sample set is not modified at all.
        /// </summary>
        /// <param name="items">Source items that need to be added.</param>
        /// <returns>
        /// New sample set with all samples from this instance, plus
        /// the additional objects from the specified source.
        /// </returns>
        public SampleSet<T> AddRange(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            // The source is enumerated only once.
            T[] arr = items.ToArray();

            int oldCount = _items.Length;
            int addCount = arr.Length;

            // An empty addition returns this same instance, not a copy.
            if (addCount == 0) return this;

            PointN[] projection = new PointN[addCount];

            // All new items are projected and checked before the combined arrays are built.
            for (int i = 0; i < addCount; i++)
            {
                projection[i] = ProjectionDelegate(arr[i]);

                if (projection[i].Dimensionality != Dimensionality)
                    throw new DimensionalityMismatchException(this, projection[i]);
            }

            // Old samples keep their indices and new ones follow from oldCount. For example, 5 old
            // samples plus 3 new ones places the new ones at 5, 6 and 7.
            T[] tt = new T[oldCount + addCount];
            PointN[] pp = new PointN[oldCount + addCount];

            Array.Copy(_items, tt, oldCount);
            Array.Copy(arr, 0, tt, oldCount, addCount);

            Array.Copy(_points, pp, oldCount);
            Array.Copy(projection, 0, pp, oldCount, addCount);

            // Cached bounds and tree are not carried over. The new set computes its own.
            return new SampleSet<T>(Dimensionality, ProjectionDelegate, tt, pp);
        }

        /// <summary>
        /// Converts this sample-set into a point-set.
        /// </summary>
        public SampleSet<PointN> ToPointSet()
        {
            PointN[] items = _points.Duplicate();
            PointN[] projections = _points.Duplicate();

            // Each point projects to itself, so items and projections hold the same coordinates.
            var groupd = new SampleSet<PointN>(Dimensionality, ProjectPointN, items, projections);

            // The points are unchanged, so an already computed bounding box stays valid and is
            // reused.
            if (!_cachedBounds.IsUnset)
                groupd._cachedBounds = _cachedBounds;

            // An existing tree is carried over by building a KdTree bound to the new set from the
            // cached one.
            if (_cachedTree != null)
                groupd._cachedTree = new KdTree(groupd, _cachedTree);

            return groupd;
        }

        #endregion

        #region [Normalisation]

        /// <summary>
        /// Explicit implementation of <see cref="ISampleSet"/> interface.
        /// </summary>
        /// <returns>Normalised sample set.</returns>
        ISampleSet ISampleSet.NormaliseProjection() => NormaliseProjection();

        /// <summary>
        /// Explicit implementation of <see cref="ISampleSet"/> interface.
        /// </summary>
        /// <param name="size">Size of each boxed hypercube.</param>
        /// <returns>Normalised sample set.</returns>
        ISampleSet ISampleSet.NormaliseProjection(double size) => NormaliseProjection(size);

        /// <summary>
        /// Explicit implementation of <see cref="ISampleSet"/> interface.
        /// </summary>
        /// <param name="min">Domain minimum.</param>
        /// <param name="max">Domain maximum.</param>
        /// <returns>Normalised sample set.</returns>
        ISampleSet ISampleSet.NormaliseProjection(double min, double max) => NormaliseProjection(min, max);

        /// <summary>
        /// Returns a new, normalised version, of the current <see cref="SampleSet{T}"/>.
        /// That is, all point coordinates are moved into a hypercube, which has (0,0,...,0) at its bottom-left corner,
        /// and (1,1,...,1) at its top right corner.
        /// </summary>
        public SampleSet<T> NormaliseProjection()
        {
            return NormaliseProjection(0.0, 1.0);
        }

        /// <summary>
        /// Returns a new, normalised version, of the current <see cref="SampleSet{T}"/>.
        /// That is, all point coordinates are moved into a hypercube, which has
        /// (0,0,...,0) at its bottom-left corner, and (size,size,...,size) at its
        /// top right corner.
        /// </summary>
        public SampleSet<T> NormaliseProjection(double size)
        {
            return NormaliseProjection(0.0, size);
        }

        /// <summary>
        /// Returns a new, normalised version, of the current <see cref="SampleSet{T}"/>.
        /// That is, all point coordinates are moved into a hypercube, which has (min,min,...,min) at its bottom-left corner,
        /// and (max,max,...,max) at its top right corner.
        /// </summary>
        public SampleSet<T> NormaliseProjection(double min, double max)
        {
            if (double.IsNaN(min) || double.IsNaN(max))
                throw new ArgumentException("Hypercube domain limits must be genuine numbers, not NaNs.");
            if (double.IsInfinity(min) || double.IsInfinity(max))
                throw new ArgumentException("Hypercube domain limits must be genuine numbers, not infinities.");

            // An empty set returns this same instance.
            if (Count == 0) return this;

            // A single sample has no spread on any axis, so it goes to the domain centre. For
            // example, min 0 and max 10 give 5 on every axis.
            if (Count == 1)
            {
                double[] midrange = new double[Dimensionality];
                midrange.SetAll(0.5 * min + 0.5 * max);

                // The item array is shared with this instance. Only the points are new.
                return new SampleSet<T>(Dimensionality, ProjectionDelegate, _items, new[] { new PointN(midrange, false, PointN.ComputeTags(midrange)) });
            }
            else
            {
                // This is an exact comparison, so any nonzero domain width takes the scaling path.
                if (!min.Equals(max))
                {
                    double[][] arr = new double[Count][];

                    for (int i = 0; i < _points.Length; i++)
                        arr[i] = _points[i].ToArray();

                    // If min exceeds max, the span is negative and every axis comes out mirrored.
                    double DomainSpan = max - min;

                    for (int di = 0; di < Dimensionality; di++)
                    {
                        double dimMin = double.MaxValue;
                        double dimMax = double.MinValue;

                        for (int i = 0; i < arr.Length; i++)
                        {
                            dimMin = Math.Min(dimMin, arr[i][di]);
                            dimMax = Math.Max(dimMax, arr[i][di]);
                        }

                        // dimSpan holds the reciprocal of the axis extent. It is 0 when all
                        // samples share the same coordinate on this axis.
                        double dimSpan = dimMax > dimMin ? 1.0 / (dimMax - dimMin) : 0.0;

                        for(int i = 0; i < arr.Length; i++)
                        {
                            double val = arr[i][di];

                            // Example with min 0, max 10 and axis values from 2 to 6: value 3 maps
                            // to (3 - 2) / 4 = 0.25, then to 2.5. A flat axis maps every sample to
                            // 0.5, which becomes the domain centre.
                            val = dimSpan > 0.0 ? (val - dimMin) * dimSpan : 0.5;
                            val = min + val * DomainSpan;

                            arr[i][di] = val;
                        }
                    }

                    PointN[] pp = new PointN[Count];

                    for (int i = 0; i < arr.Length; i++)
                        pp[i] = new PointN(arr[i], false, PointN.ComputeTags(arr[i]));

                    return new SampleSet<T>(Dimensionality, ProjectionDelegate, _items, pp);
                }
                else // target domain has zero size.
                {
                    // A zero-size domain collapses every sample onto (min, min, ..., min).
                    double[] projection = new double[Dimensionality];
                    projection.SetAll(min);

                    PointN[] pp = new PointN[Count];

                    for (int i = 0; i < _points.Length; i++)
                        pp[i] = new PointN(projection, false, PointN.ComputeTags(projection));

                    return new SampleSet<T>(Dimensionality, ProjectionDelegate, _items, pp);
                }
            }
        }

        #endregion

        #region [Statistics]

        /// <summary>
        /// Computes the bounding box around all sample points.
        /// The result is cached.
        /// </summary>
        /// <returns>Set domain bounding box.</returns>
        public BoxN ComputeBoundingBox()
        {
            // An empty set returns an unset box and caches nothing.
            if (_points == null || _points.Length == 0)
                return BoxN.CreateUnset(Dimensionality);

            // The box is computed once. Later calls return the cached value.
            if (_cachedBounds.IsUnset)
                _cachedBounds = new BoxN(_points);

            return _cachedBounds;
        }

        /// <summary>
        /// Computes the bounding box around the sample points with the given indices.
        /// </summary>
        /// <returns>N-dimensional bounding box around the specified points in this instance.</returns>
        public BoxN ComputeBoundingBox(IEnumerable<int> indices)
        {
            // Indices are not checked, and an out-of-range index throws from the array access.
            // Duplicate indices do not change the result. The sequence is enumerated only once.
            int hyperMax = this.Dimensionality;

            double[] arrayMin = new double[hyperMax];
            double[] arrayMax = new double[hyperMax];

            arrayMin.SetAll(double.MaxValue);
            arrayMax.SetAll(double.MinValue);

            int totalSamples = 0;

            foreach (int index in indices)
            {
                totalSamples++;
                var pt = _points[index];

                for (int i = 0; i < hyperMax; i++)
                {
                    if (pt[i] < arrayMin[i]) arrayMin[i] = pt[i];
                    if (pt[i] > arrayMax[i]) arrayMax[i] = pt[i];
                }
            }

            // No indices at all give an unset box.
            if (totalSamples == 0)
                return BoxN.CreateUnset(hyperMax);

            return new BoxN(new[] { new PointN(arrayMin), new PointN(arrayMax) });
        }

        /// <summary>
        /// Computes the mean i.e. centroid of all samples in this instance.
        /// </summary>
        /// <returns>N-dimensional mean point of all PointN instances.</returns>
        public PointN ComputeMean()
        {
            return ComputeMean(0.ArrayTo(Count));
        }

        /// <summary>
        /// Computes the mean i.e. centroid of specific samples in this instance.
        /// </summary>
        /// <param name="indices">Indices to use for mean calculation.</param>
        /// <returns>N-dimensional mean point of specified PointN instances.</returns>
        public PointN ComputeMean(int[] indices)
        {
            // An empty index list gives an unset point rather than NaN coordinates.
            if (indices.Length == 0)
                return PointN.CreateUnset(Dimensionality);

            // Each coordinate is scaled by 1/n before it is added. Duplicate indices are counted
            // twice.
            double recip = 1.0 / indices.Length;
            double[] mean = new double[Dimensionality];
            double[] min = new double[Dimensionality];
            double[] max = new double[Dimensionality];
            mean.SetAll(0d);
            min.SetAll(double.MaxValue);
            max.SetAll(double.MinValue);

            for (int i = 0; i < indices.Length; i++)
            {
                PointN pt = _points[indices[i]];

                for (int a = 0; a < Dimensionality; a++)
                {
                    mean[a] += (pt[a] * recip);
                    min[a] = Math.Min(min[a], pt[a]);
                    max[a] = Math.Max(max[a], pt[a]);
                }
            }

            // Summing pre-scaled terms can leave rounding error that pushes the mean just outside
            // the sampled range. Clipping to the per-axis minimum and maximum keeps it inside, so
            // identical coordinates give exactly that coordinate.
            for (int i = 0; i < Dimensionality; i++)
                mean[i] = mean[i].Clip(min[i], max[i]);

            return new PointN(mean);
        }

        /// <summary>
        /// Computes the mean i.e. centrid of a subset of samples in this instance.
        /// </summary>
        /// <param name="maxSamples">The maximum number of samples to use in mean matrix calculation.</param>
        /// <param name="indices">Sample indices to use.</param>
        /// <returns>N-dimensional mean point of specified PointN instances.</returns>
        public PointN ComputeMean(int maxSamples, int[] indices)
        {
            // Subsampling needs a cap of at least two samples.
            if (maxSamples <= 1)
                throw new ArgumentException("maxSamples must be higher than 1.");

            // When the cap is not below the index count, every index is used through the full
            // overload.
            if (maxSamples >= indices.Length)
                return ComputeMean(indices);

            double recip = 1.0f / maxSamples;
            double[] mean = new double[Dimensionality];
            double[] min = new double[Dimensionality];
            double[] max = new double[Dimensionality];
            mean.SetAll(0d);
            min.SetAll(double.MaxValue);
            max.SetAll(double.MinValue);

            for (int i = 0; i < maxSamples; i++)
            {
                // Samples are taken at even strides. With 10 indices and maxSamples 4, positions
                // 0, 2, 5 and 7 are used. Because i < maxSamples, the position stays below
                // indices.Length.
                int index = (int)(indices.Length * i * recip);

                for (int a = 0; a < Dimensionality; a++)
                {
                    double cooord = _points[indices[index]][a];

                    mean[a] += (cooord * recip);
                    min[a] = Math.Min(min[a], cooord);
                    max[a] = Math.Max(max[a], cooord);
                }
            }

            for (int i = 0; i < Dimensionality; i++)
                mean[i] = mean[i].Clip(min[i], max[i]);

            return new PointN(mean);
        }

        /// <summary>
        /// Computes the mean for a single axis of all samples in this instance.
        /// If maxSamples is smaller than the total sample count, samples are subsampled.
        /// </summary>
        /// <param name="axis">Axis to use for mean calculation.</param>
        /// <param name="maxSamples">Maximum number of samples to involve in the calculation.</param>
        /// <returns>Axial mean of specified dimension.</returns>
        public double ComputeAxisMean(int axis, int maxSamples)
        {
            return ComputeAxisMean(axis, maxSamples, 0.ArrayTo(Count));
        }

        /// <summary>
        /// Computes the mean for a single axis of specific samples in this instance.
        /// If maxSamples is smaller than the total sample count, samples are subsampled.
        /// </summary>
        /// <param name="axis">Axis to use for mean calculation.</param>
        /// <param name="maxSamples">Maximum number of samples to involve in the calculation.</param>
        /// <param name="indices">Indices of sample points to use.</param>
        /// <returns>Axial mean of specified dimension.</returns>
        public double ComputeAxisMean(int axis, int maxSamples, int[] indices)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Dimension for mean calculation must be equal to or larger than zero.");
            if (axis >= Dimensionality)
                throw new IndexOutOfRangeException("Dimension for mean calculation must be smaller than the dimensionality of the sample set.");
            if (maxSamples <= 1)
                throw new ArgumentException("maxSamples must be higher than 1.");

            int realSamples = Math.Min(maxSamples, indices.Length);
            double recip = 1.0f / realSamples;


            // When every index fits under the cap, all are used in order. Otherwise the strided
            // subsample below applies, with the same spacing as ComputeMean.
            if (realSamples == indices.Length)
            {
                double mean = 0;
                double min = double.MaxValue, max = double.MinValue;

                for (int i = 0; i < realSamples; i++)
                {
                    double coord = _points[indices[i]][axis];

                    mean += coord * recip;
                    min = Math.Min(min, coord);
                    max = Math.Max(max, coord);
                }

                return mean.Clip(min, max);
            }
            else
            {
                double mean = 0;
                double min = double.MaxValue, max = double.MinValue;

                for (int i = 0; i < realSamples; i++)
                {
                    int index = (int)(indices.Length * i * recip);
                    double coord = _points[indices[index]][axis];

                    mean += coord * recip;
                    min = Math.Min(min, coord);
                    max = Math.Max(max, coord);
                }

                return mean.Clip(min, max);
            }
        }

        /// <summary>
        /// Computes the axial mean, minimum and maximum value for the given axis.
        /// </summary>
        /// <param name="axis">Axis to compute axial domain for. Must be between 0 and (<see cref="Dimensionality"/> - 1).</param>
        /// <param name="min">Minimum value for given axis.</param>
        /// <param name="mean">Axial mean value.</param>
        /// <param name="max">Maximum value for given axis.</param>
        /// <returns><para>True on succcess, false if no points are defined.</para></returns>
        public bool ComputeAxisDomain(int axis, out double min, out double mean, out double max)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Axis must be equal to or larger than zero.");
            if (axis >= Dimensionality)
                throw new IndexOutOfRangeException("Axis must be less than the dimensionality of the set.");

            // An empty set reports NaN for all three outputs and returns false.
            if (Count == 0)
            {
                min = double.NaN;
                max = double.NaN;
                mean = double.NaN;
                return false;
            }

            // Min and max start from the first sample, so no sentinel values are needed.
            double recip = 1.0 / Count;
            min = _points[0][axis];
            max = min;
            mean = min * recip;

            for (int i = 1; i < Count; i++)
            {
                double coord = _points[i][axis];

                if (coord < min) min = coord;
                else if (coord > max) max = coord;

                mean += (coord * recip);
            }

            return true;
        }

        /// <summary>
        /// Computes the axial mean, minimum and maximum value for a given axis, for the given cluster indices.
        /// </summary>
        /// <param name="axis">Axis to compute axial domain for. Must be between 0 and (<see cref="Dimensionality"/> - 1).</param>
        /// <param name="indices">Mask containing all the sample indices that belong to the parent cluster.</param>
        /// <param name="min">Minimum value for given axis.</param>
        /// <param name="mean">Axial mean value.</param>
        /// <param name="max">Maximum value for given axis.</param>
        /// <returns><para>True on succcess, false if no points are defined.</para></returns>
        public bool ComputeAxisDomain(int axis, int[] indices, out double min, out double mean, out double max)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Axis must be equal to or larger than zero.");
            if (axis >= Dimensionality)
                throw new IndexOutOfRangeException("Axis must be less than the dimensionality of the set.");

            // An empty index list reports NaN for all three outputs and returns false.
            if (indices.Length == 0)
            {
                min = double.NaN;
                max = double.NaN;
                mean = double.NaN;
                return false;
            }

            double recip = 1.0 / indices.Length;
            min = _points[indices[0]][axis];
            max = min;
            mean = min * recip;

            for (int i = 1; i < indices.Length; i++)
            {
                double coord = _points[indices[i]][axis];

                if (coord < min) min = coord;
                else if (coord > max) max = coord;

                mean += (coord * recip);
            }

            return true;
        }

        #endregion

        #region [Kd-tree]

        /// <summary>
        /// Generates a KdTree from the current sample set.
        /// This function caches the KdTree, so subsequent calls will be faster.
        /// </summary>
        /// <returns>KdTree instance, or null on failure.</returns>
        public KdTree ComputeKdTree()
        {
            // The cached tree is read once without the lock. Only a missing tree takes the lock,
            // and it is checked again inside.
            var temp = _cachedTree;

            if (temp != null) return temp;

            // An empty set returns null and caches nothing.
            if (Count == 0) return null;

            // The lock is taken on the items array. Sets produced by NormaliseProjection share
            // that array and therefore the same lock.
            lock (_items)
            {
                if (_cachedTree == null)
                    _cachedTree = new KdTree(this);
            }

            return _cachedTree;
        }

        /// <summary>
        /// Generates a KdTree from the current sample set.
        /// Unlike <see cref="ComputeKdTree()"/>, this
        /// overload doesn't cache.
        /// </summary>
        /// <param name="divisionThreshold">Threshold for itnernal cell splitting.</param>
        /// <param name="maximumLeafCount">Maximum number of points per terminal cell.</param>
        /// <returns>KdTree instance, or null on failure.</returns>
        public KdTree ComputeKdTree(int divisionThreshold, int maximumLeafCount)
        {
            // The leaf count is turned into a base-2 exponent, rounded up. For example, 100 gives
            // log2(100) ≈ 6.64, so 7.
            int tMax = (int)Math.Ceiling(Math.Log(maximumLeafCount, 2.0));

            return new KdTree(this, divisionThreshold, tMax);
        }

        #endregion

        #region [Point allocation]

        /// <summary>
        /// Distributes points through Mitchell's Best Candidate algorithm (also called Dart throw algorithm).
        /// </summary>
        /// <param name="count">Total number of points required.</param>
        /// <param name="limitToSet">If count is larger than the number of points in the current sample set, set this to true for an optimal subset of sample set points.</param>
        /// <returns>Array of PointN instances as generated.</returns>
        public PointN[] DistributePoints(int count, bool limitToSet)
        {
            if (count < 0) throw new ArgumentException("Count must be a positive number.");
            if (count == 0) return new PointN[0];

            BoxN bounds = ComputeBoundingBox();
            // The seed is fixed at 1, so the same bounds and count always produce the same points.
            var RNG = new MersenneTwister(1);

            PointN[] result_pt = new PointN[count];

            result_pt[0] = bounds.RandomPointIn(RNG);

            for (int i = 1; i < count; i++)
            {
                // Each step draws max(10, count) candidates and scores each against every point
                // placed so far. Work therefore grows roughly with the cube of count. For example,
                // count 20 means 20 candidates, each checked against up to 19 points.
                PointN[] samples = new PointN[Math.Max(10, result_pt.Length)];

                for (int j = 0; j < samples.Length; j++)
                    samples[j] = bounds.RandomPointIn(RNG);

                // The candidate whose nearest placed point is farthest away wins. Squared
                // distances keep the same order as distances.
                double sample_fq = double.MinValue;
                int sample_i = -1;

                for (int j = 0; j < samples.Length; j++)
                {
                    double minQQ = MinQuadranceToPointArray(result_pt, i, samples[j]);

                    if (minQQ > sample_fq)
                    {
                        sample_fq = minQQ;
                        sample_i = j;
                    }
                }

                result_pt[i] = samples[sample_i];
            }

            if (limitToSet)
            {
                // Each generated point is replaced by the sample point at the index Pull returns.
                // The second argument is true only when more points are requested than the set
                // holds.
                int[] indices = ComputeKdTree().Pull(result_pt, count > this.Count);
                for (int i = 0; i < count; i++)
                    result_pt[i] = this.Point(indices[i]);
            }

            return result_pt;
        }

        /// <summary>
        /// Internal function.
        /// </summary>
        private static double MinQuadranceToPointArray(PointN[] array, int length, PointN point)
        {
            // Only the first length entries are scanned, because later slots are not filled yet.
            double zz = double.MaxValue;
            for (int i = 0; i < length; i++) zz = Math.Min(zz, array[i].Quadrance(point));
            return zz;
        }

        #endregion

        #region [K-means]

        /// <summary>
        /// Performs K-Means clustering.
        /// </summary>
        /// <param name="count">Number of clusters to generate.</param>
        /// <returns>Array of K-Means clusters if successful.</returns>
        public KMeansCluster[] ComputeKMeansClusters(int count)
        {
            return ComputeKMeansClusters(count, DefaultKMeansDelegate);
        }

        /// <summary>
        /// Performs K-Means clustering.
        /// </summary>
        /// <param name="count">Number of clusters to generate.</param>
        /// <param name="callback">Callback, which will be called on every cycle.</param>
        /// <returns>Array of K-Means clusters if successful.</returns>
        public KMeansCluster[] ComputeKMeansClusters(int count, KMeansIteration callback)
        {
            if (count <= 0) throw new ArgumentException("Cluster count may not be negative or zero.");
            if (count > this.Count) throw new ArgumentException("Cluster count may not be larger than the sampling set count.");

            // When every sample needs its own cluster, each sample becomes a cluster centred on
            // itself, without iterating.
            if (count == Count)
            {
                KMeansCluster[] clusters = new KMeansCluster[Count];

                for (int i = 0; i < Count; i++)
                    clusters[i] = new KMeansCluster(this, _points[i], new[] { i });

                return clusters;
            }

            // The seeds come from DistributePoints limited to the set, so each seed is one of the
            // sample points.
            PointN[] initialMeans = this.DistributePoints(count, true);

            return ComputeKMeansClusters(initialMeans, callback);
        }

        /// <summary>
        /// Performs K-Means clustering.
        /// </summary>
        /// <param name="initialMeans">Mean points, which will be used to initialise the clustering algorithm.</param>
        /// <returns>Array of K-Means clusters if successful.</returns>
        public KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans)
        {
            return ComputeKMeansClusters(initialMeans, DefaultKMeansDelegate);
        }

        /// <summary>
        /// Performs K-Means clustering.
        /// </summary>
        /// <param name="initialMeans">Mean points, which will be used to initialise the clustering algorithm.</param>
        /// <param name="callback">Callback, which will be called on every cycle.</param>
        /// <returns>Array of K-Means clusters if successful.</returns>
        public KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans, KMeansIteration callback)
        {
            // An empty array is rejected with the same exception as null.
            if (initialMeans == null || initialMeans.Length == 0) throw new ArgumentNullException("initialMeans");
            if (callback == null) throw new ArgumentNullException("callback");

            if (Count == 0) return new KMeansCluster[0];

            // A single sample yields one cluster, whatever the number of initial means.
            if (Count == 1)
            {
                var c1 = new KMeansCluster(this, _points[0], new[] { 0 });
                return new[] { c1 };
            }
            // One initial mean gives a single cluster of all samples around the overall mean.
            if (initialMeans.Length == 1)
            {
                var c1 = new KMeansCluster(this, ComputeMean(), 0.ArrayTo(Count));
                return new[] { c1 };
            }
            // As many means as samples gives one cluster per sample. The mean values themselves
            // are not used.
            if (initialMeans.Length == Count)
            {
                KMeansCluster[] clusters = new KMeansCluster[Count];

                for (int i = 0; i < Count; i++)
                    clusters[i] = new KMeansCluster(this, _points[i], new[] { i });

                return clusters;
            }

            KdTree setTree = ComputeKdTree();
            PointN[] means = initialMeans.Duplicate();
            KMeansCluster[] clusters_ = null;

            for (int cycle = 0; cycle < 1000000; cycle++)
            {
                SampleSet<PointN> meanSample = new SampleSet<PointN>(this.Dimensionality, ProjectPointN, means);
                // clusterIndices[j] is read as the cluster number of sample j.
                int[] clusterIndices = setTree.SuperImpose(meanSample.ComputeKdTree());
                KMeansCluster[] clusters = new KMeansCluster[means.Length];

                for (int i = 0; i < means.Length; i++)
                {
                    int[] indices = new int[this.Count];
                    int pcount = 0;

                    for (int j = 0; j < clusterIndices.Length; j++)
                        if (clusterIndices[j] == i)
                            indices[pcount++] = j;

                    // The buffer is sized for the worst case, then trimmed. A mean that receives
                    // no samples gets an empty cluster and an unset mean.
                    Array.Resize(ref indices, pcount);

                    PointN mean = this.ComputeMean(indices);

                    means[i] = mean;
                    clusters[i] = new KMeansCluster(this, mean, indices);
                }

                // The first cycle only records its result. Comparison starts with the second
                // cycle.
                if (clusters_ == null)
                    clusters_ = clusters;
                else
                {
                    bool differences = false;

                    for (int j = 0; j < clusters_.Length; j++)
                        if (!clusters_[j].Equals(clusters[j]))
                        {
                            differences = true;
                            clusters_ = clusters;
                            break;
                        }

                    // The loop ends when no cluster changed or when the callback returns Abort.
                    // The callback runs only after a change, so it is never called for cycle 0.
                    if (!differences || callback(this, clusters_, cycle) == ProcessInstruction.Abort)
                        break;
                }
            }

            return clusters_;
        }

        /// <summary>
        /// The default callback stops once the iteration count passes 10000, well before the hard
        /// cap of 1000000 cycles.
        /// </summary>
        private static ProcessInstruction DefaultKMeansDelegate(ISampleSet set, KMeansCluster[] clusters, int iteration)
        {
            if (iteration > 10000)
                return ProcessInstruction.Abort;

            return ProcessInstruction.Continue;
        }
        #endregion
    }
}
