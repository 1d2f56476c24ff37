using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Extensions;

using GH2 = Grasshopper2;

namespace Grasshopper2.Geometry.Clustering
{
    /// <summary>
    /// Immutable set of items, each paired with the point its projection delegate gave. Every
    /// method that changes anything returns a new set. The cached bounds and tree stay valid
    /// because no method here writes to the arrays after construction.
    /// </summary>
    public sealed class SampleSet<T> 
        : ISampleSet, IDimensional
    {
        #region Backing fields

        /// <summary>
        /// Parallel to _points: _items[i] projects to _points[i], and both always have the same
        /// length.
        /// </summary>
        private readonly T[] _items;
        private readonly PointN[] _points;

        // Cache for speed
        private BoxN _cachedBounds;
        private KdTree _cachedTree;

        #endregion

        #region Projection methods

        /// <summary>
        /// Identity projection, used for sets whose items already are the points.
        /// </summary>
        static PointN ProjectPointN(PointN point)
        {
            return point;
        }

        #endregion

        public SampleSet(int dimensionality, ProjectItem<T> project)
        {
            if (dimensionality <= 0)
                throw new ArgumentException("Dimensionality may not be zero or negative.");

            if (project == null)
                throw new ArgumentNullException("project");

            // Get information from project delegate
            this.Dimensionality = dimensionality;
            // Checked before the second constructor enumerates samples, so a null delegate fails
            // before any projection runs.
            this.ProjectionDelegate = project;
            this._cachedBounds = BoxN.CreateUnset(dimensionality);

            // Internal arrays
            this._items = new T[0];
             this._points = new PointN[0];
        }

        /// <summary>
        /// Projects every sample once, up front. Later queries read _points and never call the
        /// delegate again.
        /// </summary>
        public SampleSet(int dimensionality, ProjectItem<T> project, IEnumerable<T> samples)
            : this(dimensionality, project)
        {
            if (samples == null)
                throw new ArgumentNullException("samples");

            // Get information from project delegate
            this._cachedBounds = BoxN.CreateUnset(dimensionality);

            // Internal arrays
            this._items = samples.ToArray();
            this._points = new PointN[this._items.Length];

            // Get projected point for each sample
            for (int i = 0; i < this._items.Length; i++)
            {
                // Checked per sample: one bad projection throws and no set is returned.
                this._points[i] = project(this._items[i]);

                // Throw if project had other idea about dimensionality
                if (this._points[i].Dimensionality != dimensionality)
                {
                    throw new ArgumentException(
                        "Projection delegate is not compliant with the specified dimensionality.");
                }
            }
        }

        /// <summary>
        /// Takes both arrays as given, with no projection or dimensionality check. Callers must
        /// pass equal-length arrays whose points already match the dimensionality.
        /// </summary>
        private SampleSet(int dimensionality, ProjectItem<T> project, T[] items, PointN[] points)
            : this(dimensionality, project)
        {
            // Internal arrays
            this._items = items;
            this._points = points;
        }

        #region Properties

        public int Dimensionality { get; }

        public string Description
        {
            get { return "Sample-set"; }
        }

        public ProjectItem<T> ProjectionDelegate { get; }

        /// <summary>
        /// Total number of sample items in this sample set.
        /// </summary>
        public int Count
        {
            get { return this._items.Length; }
        }

        /// <summary>
        /// Untyped access to set items.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        object ISampleSet.this[int index]
        {
            // Fast!
            get { return this._items[index]; }
        }

        /// <summary>
        /// Typed access to individual set items.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T this[int index]
        {
            // Fast!
            get { return this._items[index]; }
        }

        /// <summary>
        /// Return Point according to the Set's projection delegate.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PointN Point(int index)
        {
            return this._points[index];
        }

        /// <summary>
        /// Return all relevant points according to the Set's projection delegate.
        /// </summary>
        /// <param name="indices"></param>
        /// <returns></returns>
        public PointN[] Points(int[] indices)
        {
            PointN[] points = new PointN[indices.Length];
            for (int i = 0; i < indices.Length; i++)
                points[i] = this._points[indices[i]];
            return points;
        }

        #endregion

        #region Modifying sample sets

        public SampleSet<T> AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            T[] newItems = items.ToArray();
            int oldCount = this._items.Length;
            int number = newItems.Length;
            // Adding nothing returns this same instance rather than a copy.
            if (number == 0)
                return this;
            PointN[] newPoints = new PointN[number];

            // Fill array of new points
            for (int i = 0; i < number; i++)
            {
                // All new items are projected and checked before anything is copied, so a mismatch
                // throws and nothing is built.
                newPoints[i] = this.ProjectionDelegate(newItems[i]);

                if (newPoints[i].Dimensionality != this.Dimensionality)
                    throw new DimensionalityMismatchException(this, newPoints[i]);
            }

            T[] finalItems = new T[oldCount + number];
            PointN[] finalPoints = new PointN[oldCount + number];

            Array.Copy(this._items, finalItems, oldCount);
            Array.Copy(newItems, 0, finalItems, oldCount, number);
            Array.Copy(this._points, finalPoints, oldCount);
            Array.Copy(newPoints, 0, finalPoints, oldCount, number);

            // The new set starts with no cached bounds or tree, since its points differ.
            return new SampleSet<T>(this.Dimensionality, this.ProjectionDelegate, finalItems, finalPoints);
        }

        /// <summary>
        /// Performance! A SampleSet in which the items are equal to the underlying points.
        /// </summary>
        public SampleSet<PointN> ToPointSet()
        {
            // Items and points get separate arrays.
            PointN[] pointItems = this._points.Duplicate();
            PointN[] points = this._points.Duplicate();
            SampleSet<PointN> set = new SampleSet<PointN>(this.Dimensionality, ProjectPointN, pointItems, points);
            // Same points, so cached bounds and tree carry over instead of being recomputed.
            if (!this._cachedBounds.IsUnset)
                set._cachedBounds = this._cachedBounds;
            if (this._cachedTree != null)
                set._cachedTree = new KdTree(set, this._cachedTree);
            return set;
        }

        #endregion

        #region Normalize projection

        /// <summary>
        /// Normalize projection to a unit hypercube.
        /// </summary>
        ISampleSet ISampleSet.NormaliseProjection()
        {
            return this.NormaliseProjection();
        }

        /// <summary>
        /// Normalize projection to a hypercube with sides of the provided size.
        /// </summary>
        ISampleSet ISampleSet.NormaliseProjection(double size)
        {
            return this.NormaliseProjection(size);
        }

        /// <summary>
        /// Normalize projection to a hypercube with sides of the provided size.
        /// </summary>
        ISampleSet ISampleSet.NormaliseProjection(double min, double max)
        {
            return this.NormaliseProjection(min, max);
        }

        /// <summary>
        /// Normalize projection to a unit hypercube.
        /// </summary>
        public SampleSet<T> NormaliseProjection()
        {
            return this.NormaliseProjection(0, 1);
        }

        /// <summary>
        /// Normalize projection to a hypercube with sides of the provided size.
        /// </summary>
        public SampleSet<T> NormaliseProjection(double size)
        {
            return this.NormaliseProjection(0, size);
        }

        /// <summary>
        /// Normalize projection to a hypercube with sides of the provided limits.
        /// </summary>
        public SampleSet<T> NormaliseProjection(double min, double max)
        {
            if (double.IsNaN(min) || double.IsNaN(max))
                throw new ArgumentException("Hypercube domain limits must be genuine numbers, not NaNs.");

            if (double.IsInfinity(min) || double.IsInfinity(max))
                throw new ArgumentException("Hypercube domain limits must be genuine numbers, not infinities.");

            // An empty set has nothing to rescale and is returned as is.
            if (this.Count == 0)
            {
                return this;
            }
            else if (this.Count == 1)
            {
                // A single point has no spread to scale. It goes to the centre of the target
                // range, e.g. min 0 and max 10 put it at 5 in every dimension.
                double[] coords = new double[this.Dimensionality];
                coords.SetAll(0.5 * min + 0.5 * max);
                return
                    new SampleSet<T>(
                        this.Dimensionality,
                        this.ProjectionDelegate,
                        this._items,
                        new PointN[]
                        {
                            new PointN(coords, clone: false, tags: PointN.ComputeTags(coords)),
                        });
            }
            else if (min.Equals(max))
            {
                // A zero-width target collapses every point onto min in every dimension.
                double[] coords = new double[this.Dimensionality];
                coords.SetAll(min);
                PointN[] pts = new PointN[this.Count];
                for (int i = 0; i < this._points.Length; i++)
                    pts[i] = new PointN(coords, clone: false, tags: PointN.ComputeTags(coords));
                return new SampleSet<T>(this.Dimensionality, this.ProjectionDelegate, this._items, pts);
            }

            // Matrix
            double[][] xs = new double[this.Count][];
            for (int i = 0; i < this._points.Length; i++)
                xs[i] = this._points[i].ToArray();

            // A negative range (min > max) is allowed and flips each axis.
            double range = max - min;

            for (int d = 0; d < this.Dimensionality; d++)
            {
                // Detect min / max per dimension
                double gmin = double.MaxValue;
                double gmax = double.MinValue;
                for (int j = 0; j < xs.Length; j++)
                {
                    gmin = Math.Min(gmin, xs[j][d]);
                    gmax = Math.Max(gmax, xs[j][d]);
                }

                // Rescale this dimension based on min/max
                double delta = 1 / (gmax - gmin);
                for (int j = 0; j < xs.Length; j++)
                {
                    double x = xs[j][d];
                    x = gmax > gmin ? (x - gmin) * delta : 0.5;
                    x = min + x * range;
                    xs[j][d] = x;
                }
            }

            PointN[] results = new PointN[this.Count];
            for (int i = 0; i < xs.Length; i++)
                results[i] = new PointN(xs[i], clone: false, tags: PointN.ComputeTags(xs[i]));
            // The items array is shared with the new set. The original delegate is kept, so items
            // added later through AddRange are projected without this rescaling.
            return
                new SampleSet<T>(
                    this.Dimensionality,
                    this.ProjectionDelegate,
                    this._items,
                    results);
        }


        #endregion

        #region Domains, ranges and averages

        /// <summary>
        /// Compute the bounding box around all points in this sample set.
        /// </summary>
        /// <returns></returns>
        public BoxN ComputeBoundingBox()
        {
            // An empty set yields an unset box, which is never cached.
            if (this._points == null || this._points.Length == 0)
                return BoxN.CreateUnset(this.Dimensionality);

            // Compute once and cache
            if (this._cachedBounds.IsUnset)
                    this._cachedBounds = new BoxN(this._points);

            return this._cachedBounds;
        }

        /// <summary>
        /// Compute bounding box around only the selected points in the sample set.
        /// </summary>
        public BoxN ComputeBoundingBox(IEnumerable<int> indices)
        {
            int w = this.Dimensionality;
            double[] min = new double[w];
            double[] max = new double[w];
            // Inverted start values let the first point replace both bounds.
            min.SetAll(double.MaxValue);
            max.SetAll(double.MinValue);

            int number = 0;
            foreach (var i in indices)
            {
                ++number;
                PointN point = this._points[i];
                for (int j = 0; j < w; j++)
                {
                    if (point[j] < min[j])
                        min[j] = point[j];

                    if (point[j] > max[j])
                        max[j] = point[j];
                }
            }

            // No indices gives an unset box rather than the inverted extremes.
            if (number == 0)
                return BoxN.CreateUnset(w);

            return new BoxN(new PointN[] { new PointN(min), new PointN(max) });
        }

        /// <summary>
        /// Compute mean average of all cluster samples.
        /// </summary>
        public PointN ComputeMean()
        {
            return this.ComputeMean(0.ArrayTo(this.Count));
        }

        /// <summary>
        /// Compute mean average of the relevant cluster samples.
        /// </summary>
        public PointN ComputeMean(int[] indices)
        {
            // No indices gives an unset point. k-means relies on this for clusters left without
            // samples.
            if (indices.Length == 0)
                return PointN.CreateUnset(this.Dimensionality);

            double oneover = 1.0 / indices.Length;

            double[] xmean = new double[this.Dimensionality];
            double[] xmin = new double[this.Dimensionality];
            double[] xmax = new double[this.Dimensionality];
            xmean.SetAll(0.0);
            xmin.SetAll(double.MaxValue);
            xmax.SetAll(double.MinValue);

            for (int i = 0; i < indices.Length; i++)
            {
                PointN pt = this._points[indices[i]];
                for (int j = 0; j < this.Dimensionality; j++)
                {
                    // Each value is scaled by 1/n before adding, so no large running sum builds
                    // up.
                    xmean[j] += pt[j] * oneover;
                    xmin[j] = Math.Min(xmin[j], pt[j]);
                    xmax[j] = Math.Max(xmax[j], pt[j]);
                }
            }

            // Clips to the observed range so rounding cannot put the mean outside the data. For
            // example, three equal values summed as thirds may land just off that value.
            for (int i = 0; i < this.Dimensionality; i++)
                xmean[i] = xmean[i].Clip(xmin[i], xmax[i]);

            return new PointN(xmean);
        }

        /// <summary>
        /// Compute ProjectionDelegate mean on a set reduced maximally to the provided number of samples.
        /// Reduced set will take visual precedence over set sequence.
        /// </summary>
        public PointN ComputeMean(int maxSamples, int[] indices)
        {
            if (maxSamples <= 1)
                throw new ArgumentException("maxSamples must be higher than 1.");

            // Fewer indices than the cap: use them all.
            if (maxSamples >= indices.Length)
                return this.ComputeMean(indices);

            double oneover = 1f / maxSamples;

            double[] xmean = new double[this.Dimensionality];
            double[] xmin = new double[this.Dimensionality];
            double[] xmax = new double[this.Dimensionality];
            xmean.SetAll(0.0);
            xmin.SetAll(double.MaxValue);
            xmax.SetAll(double.MinValue);

            for (int i = 0; i < maxSamples; i++)
            {
                // Evenly strided subsample. With 10 indices and maxSamples 4, it reads positions
                // 0, 2, 5 and 7.
                int j = (int)(indices.Length * i * oneover);
                for (int k = 0; k < this.Dimensionality; k++)
                {
                    double value = this._points[indices[j]][k];
                    xmean[k] += value * oneover;
                    xmin[k] = Math.Min(xmin[k], value);
                    xmax[k] = Math.Max(xmax[k], value);
                }
            }

            for (int i = 0; i < this.Dimensionality; i++)
                xmean[i] = xmean[i].Clip(xmin[i], xmax[i]);

            return new PointN(xmean);
        }

        /// <summary>
        /// Compute mean average along a single axis, matching the provided number of samples.
        /// </summary>
        public double ComputeAxisMean(int axis, int maxSamples)
        {
            return
                this.ComputeAxisMean(
                    axis,
                    maxSamples,
                    0.ArrayTo(this.Count));
        }

        /// <summary>
        /// Compute mean average along a single axis, matching the provided number of samples.
        /// </summary>
        public double ComputeAxisMean(int axis, int maxSamples, int[] indices)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Dimension for mean calculation must be equal to or larger than zero.");

            if (axis >= this.Dimensionality)
                throw new IndexOutOfRangeException("Dimension for mean calculation must be smaller than the dimensionality of the sample set.");

            if (maxSamples <= 1)
                throw new ArgumentException("maxSamples must be higher than 1.");

            // When the cap exceeds the index count, all indices are read in order. Otherwise the
            // same stride as ComputeMean(maxSamples, indices) is used.
            int count = Math.Min(maxSamples, indices.Length);
            double oneover = 1f / count;

            if (count == indices.Length)
            {
                double xmean = 0.0;
                double xmin = double.MaxValue;
                double xmax = double.MinValue;

                for (int i = 0; i < count; i++)
                {
                    double value = this._points[indices[i]][axis];
                    xmean += value * oneover;
                    xmin = Math.Min(xmin, value);
                    xmax = Math.Max(xmax, value);
                }

                return xmean.Clip(xmin, xmax);
            }
            else
            {
                double xmean = 0.0;
                double xmin = double.MaxValue;
                double xmax = double.MinValue;

                for (int i = 0; i < count; i++)
                {
                    int j = (int)(indices.Length * i * oneover);
                    double value = this._points[indices[j]][axis];
                    xmean += value * oneover;
                    xmin = Math.Min(xmin, value);
                    xmax = Math.Max(xmax, value);
                }

                return xmean.Clip(xmin, xmax);
            }
        }

        /// <summary>
        /// Compute min, max and mean data along a single axis.
        /// </summary>
        /// <returns>
        /// True if values are OK, false if value collection is empty.
        /// </returns>
        public bool ComputeAxisDomain(int axis, out double min, out double mean, out double max)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Axis must be equal to or larger than zero.");

            if (axis >= this.Dimensionality)
                throw new IndexOutOfRangeException("Axis must be less than the dimensionality of the set.");

            if (this.Count == 0)
            {
                min = double.NaN;
                mean = double.NaN;
                max = double.NaN;
                return false;
            }

            // The first sample seeds min, max and mean, so the loop starts at 1. The else-if is
            // enough because a value below min cannot also be above max.
            double oneover = 1.0 / this.Count;

            min = this._points[0][axis];
            max = min;
            mean = min * oneover;
            for (int i = 1; i < this.Count; i++)
            {
                double value = this._points[i][axis];
                if (value < min)
                    min = value;
                else if (value > max)
                    max = value;
                mean += value * oneover;
            }

            return true;
        }

        /// <summary>
        /// Compute min, max and mean data along a single axis.
        /// </summary>
        /// <returns>
        /// True if values are OK, false if value collection is empty.
        /// </returns>
        public bool ComputeAxisDomain(int axis, int[] indices, out double min, out double mean, out double max)
        {
            if (axis < 0)
                throw new IndexOutOfRangeException("Axis must be equal to or larger than zero.");

            if (axis >= this.Dimensionality)
                throw new IndexOutOfRangeException("Axis must be less than the dimensionality of the set.");

            if (indices.Length == 0)
            {
                min = double.NaN;
                mean = double.NaN;
                max = double.NaN;
                return false;
            }

            double oneover = 1.0 / indices.Length;

            min = this._points[indices[0]][axis];
            max = min;
            mean = min * oneover;
            for (int i = 1; i < indices.Length; i++)
            {
                double value = this._points[indices[i]][axis];
                if (value < min)
                    min = value;
                else if (value > max)
                    max = value;
                mean += value * oneover;
            }

            return true;
        }


        #endregion

        #region Spatial analysis

        /// <summary>
        /// Compute the internal KD-Tree.
        /// </summary>
        public KdTree ComputeKdTree()
        {
            // Read without the lock on the fast path. The lock below only guards the first build,
            // so concurrent callers share one tree.
            KdTree tree = this._cachedTree;
            if (tree != null)
                return tree;

            // An empty set has no tree, and null is returned. Callers must handle it.
            if (this.Count == 0)
                return null;

            // The lock is on the items array, which NormaliseProjection shares with the sets it
            // returns.
            lock (this._items)
            {
                if (this._cachedTree == null)
                    this._cachedTree = new KdTree(this);
            }
            
            return this._cachedTree;
        }

        /// <summary>
        /// Builds a new tree on every call and never touches the cache.
        /// </summary>
        public KdTree ComputeKdTree(int divisionThreshold, int maximumLeafCount)
        {
            // Depth is the number of halvings needed for the leaf count. For example 100 leaves
            // give log2 100 ≈ 6.64, rounded up to 7, allowing up to 128 leaves.
            int maximumDepth = (int)Math.Ceiling(Math.Log(maximumLeafCount, 2.0));
            return
                new KdTree(
                    this,
                    divisionThreshold,
                    maximumDepth);
        }

        /// <summary>
        /// Generate random points in the bounding box of the sampling set.
        /// These points are well distributed,
        /// but not necessarily an actual part of the set.
        /// </summary>
        /// <param name="count">Total number of points to select.</param>
        /// <param name="limitToSet">If true, return a list of points that are all actually IN the sampling set.</param>
        /// <returns></returns>
        public PointN[] DistributePoints(int count, bool limitToSet)
        {
            if (count < 0)
                throw new ArgumentException("Count must be a positive number.");

            if (count == 0)
                return new PointN[0];

            BoxN box = this.ComputeBoundingBox();

            // Start
            Random rng = new MathNet.Numerics.Random.MersenneTwister(1);
            PointN[] list = new PointN[count];
            list[0] = box.RandomPointIn(rng);

            // Iterate
            for (int i = 1; i < count; i++)
            {
                // The batch size is max(10, count) and stays the same every step: count 4 uses 10
                // candidates, count 50 uses 50.
                PointN[] random = new PointN[Math.Max(10, list.Length)];
                for (int r = 0; r < random.Length; r++)
                    random[r] = box.RandomPointIn(rng);

                double maximum = double.MinValue;
                int relevantIndex = -1;
                for (int j = 0; j < random.Length; j++)
                {
                    double closest = SampleSet<T>.MinQuadranceToPointArray(list, i, random[j]);
                    if (closest > maximum)
                    {
                        maximum = closest;
                        relevantIndex = j;
                    }
                }

                list[i] = random[relevantIndex];
            }

            // Force to real set points
            if (limitToSet)
            {
                // Replaces each spread point with a set point found through the tree.
                int[] neighbours = this.ComputeKdTree().Pull(list, (count > this.Count));
                for (int i = 0; i < count; i++)
                    list[i] = this.Point(neighbours[i]);
            }

            return list;
        }

        /// <summary>
        /// Only the first length entries are compared, since the rest of the array is not filled
        /// yet.
        /// </summary>
        static double MinQuadranceToPointArray(PointN[] array, int length, PointN point)
        {
            double minimum = double.MaxValue;
            for (int i = 0; i < length; i++)
                minimum = Math.Min(minimum, array[i].Quadrance(point));
            return minimum;
        }

        /// <summary>
        /// Perform K-Means clustering on a sample set.
        /// Iterate every time a cluster is potentially identified.
        /// </summary>
        /// <param name="count">Number of clusters.</param>
        public KMeansCluster[] ComputeKMeansClusters(int count)
        {
            return
                this.ComputeKMeansClusters(
                    count,
                    SampleSet<T>.DefaultKMeansDelegate);
        }

        /// <summary>
        /// Perform K-Means clustering on a sample set.
        /// Stop iteration when callback returns false.
        /// </summary>
        public KMeansCluster[] ComputeKMeansClusters(int count, KMeansIteration callback)
        {
            if (count <= 0)
                throw new ArgumentException("Cluster count may not be negative or zero.");

            if (count > this.Count)
                throw new ArgumentException("Cluster count may not be larger than the sampling set count.");

            // With as many clusters as samples, every sample is its own cluster and no iteration
            // is needed.
            if (count == this.Count)
            {
                // Fast exit -- every point is its own cluster
                KMeansCluster[] clusters = new KMeansCluster[this.Count];
                for (int index = 0; index < this.Count; index++)
                    clusters[index] = new KMeansCluster(this, this._points[index], new int[] { index });
                return clusters;
            }

            // Seeds are actual set points and deterministic, because DistributePoints uses a fixed
            // seed.
            PointN[] initial = this.DistributePoints(count, limitToSet: true);
            return this.ComputeKMeansClusters(initial, callback);
        }

        /// <summary>
        /// Perform K-Means clustering on a sample set.
        /// </summary>
        /// <param name="initialMeans">
        /// Initial K cluster locations in the sample set.
        /// </param>
        public KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans)
        {
            return
                this.ComputeKMeansClusters(
                    initialMeans,
                    SampleSet<T>.DefaultKMeansDelegate);
        }

        /// <summary>
        /// Perform K-Means clustering on a sample set.
        /// </summary>
        /// <param name="initialMeans">
        /// Initial K cluster locations in the sample set.
        /// </param>
        public KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans, KMeansIteration callback)
        {
            // An empty array is reported with ArgumentNullException as well.
            if (initialMeans == null || initialMeans.Length == 0)
                throw new ArgumentNullException("initialMeans");

            if (callback == null)
                throw new ArgumentNullException("callback");

            if (this.Count == 0)
                return new KMeansCluster[0];

            // A single sample always yields one cluster, however many means were given.
            if (this.Count == 1)
            {
                // Fast exit -- there is but one sample
                KMeansCluster cluster = new KMeansCluster(this, this._points[0], new int[] { 0 });
                return new KMeansCluster[] { cluster };
            }

            if (initialMeans.Length == 1)
            {
                // Fast exit -- all samples become part of one cluster
                KMeansCluster cluster =
                    new KMeansCluster(
                        this,
                        this.ComputeMean(),
                        0.ArrayTo(this.Count));
                return new KMeansCluster[] { cluster };
            }

            // The given mean positions are ignored here. Each sample becomes its own cluster
            // centred on itself.
            if (initialMeans.Length == this.Count)
            {
                // Fast exit -- every point is its own cluster
                KMeansCluster[] singles = new KMeansCluster[this.Count];
                for (int index = 0; index < this.Count; index++)
                    singles[index] = new KMeansCluster(this, this._points[index], new int[] { index });
                return singles;
            }

            // kD-Tree for lookup
            int[] results;
            KdTree kdTree = this.ComputeKdTree();

            // Create duplicate array -- we'll use this to iterate towards
            // our solution.
            PointN[] means = initialMeans.Duplicate();

            KMeansCluster[] clusters = null;
            // Outer cap, so a callback that never aborts still terminates. The default callback
            // aborts after iteration 10000.
            for (int i = 0; i < 1000000; i++)
            {
                // Create SampleSet wrapper around list of means for this iteration
                SampleSet<PointN> pointSet = new SampleSet<PointN>(this.Dimensionality, ProjectPointN, means);

                // Identify clusters for this iteration
                results = kdTree.SuperImpose(pointSet.ComputeKdTree());

                // Re-compute cluster means
                KMeansCluster[] newClusters = new KMeansCluster[means.Length];
                for (int j = 0; j < means.Length; j++)
                {
                    // Sized for the worst case, then trimmed to the actual count.
                    int[] relevantIndices = new int[this.Count];
                    int number = 0;
                    for (int n = 0; n < results.Length; n++)
                        if (results[n] == j)
                            relevantIndices[number++] = n;
                    Array.Resize(ref relevantIndices, number);

                    PointN cm = this.ComputeMean(relevantIndices);
                    // Overwrites means in place, so the next iteration's point set uses the
                    // updated centres.
                    means[j] = cm;

                    // Re-compute cluster parameters
                    newClusters[j] = new KMeansCluster(this, cm, relevantIndices);
                }

                // Check for convergence
                if (clusters == null)
                {
                    // Set up for first iteration
                    clusters = newClusters;
                }
                else 
                {
                    bool change = false;
                    for (int j = 0; j < clusters.Length; j++)
                    {
                        if (!clusters[j].Equals(newClusters[j]))
                        {
                            change = true;
                            clusters = newClusters;
                            break;
                        }
                    }
                    // The callback is consulted only after a pass that changed something, and it
                    // sees the clusters just adopted.
                    if (!change)
                        break;
                    else if (callback(this, clusters, i) == ProcessInstruction.Abort)
                        break;
                }
            }

            return clusters;
        }

        /// <summary>
        /// Continues until iteration 10000, then aborts.
        /// </summary>
        private static ProcessInstruction DefaultKMeansDelegate(ISampleSet set, KMeansCluster[] clusters, int iteration)
        {
            if (iteration > 10000)
                return ProcessInstruction.Abort;

            return ProcessInstruction.Continue;
        }

        #endregion

        #region Linear sample access

        /// <summary>
        /// Yields one item at a time rather than returning the internal array.
        /// </summary>
        IEnumerable<object> ISampleSet.Samples
        {
            get
            {
                foreach (T item in this._items)
                    yield return item;
            }
        }

        /// <summary>
        /// Return all sample items in this result set.
        /// </summary>
        public IEnumerable<T> Samples
        {
            get 
            {
                foreach(var item in _items)
                    yield return item;
            }
        }

        /// <summary>
        /// Return all coordinate list values for the sample items in this result set,
        /// as projected by the associated Projection Delegate.
        /// </summary>
        public IEnumerator<PointN> Coordinates
        {
            get 
            {
                foreach (var item in _points)
                    yield return item;
            }
        }


#endregion
    }
}
