using System;
using System.Collections.Generic;
using System.ComponentModel;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Rhino;

namespace Grasshopper2.Geometry.Clustering
{
    /// <summary>
    /// Multidimensional data subdivider and searcher.
    /// A k-d tree (k-dimensional tree) is a a space-partitioning 
    /// data structure for organizing points in a k-dimensional 
    /// space. k-d trees are a useful data structure for several 
    /// applications, such as searches involving a multidimensional 
    /// search key (e.g. range searches and nearest neighbour searches). 
    /// k-d trees are a special case of binary space partitioning trees. 
    /// K-d trees partition the SampleSet two times (one element hold 
    /// in internal node*) k dimensional space for better 
    /// query complexity O(log N + K) comparing to brute force
    /// scan (O(N) in the worst case).
    /// </summary>
    public class KdTree : IDimensional
    {
        #region constructors
        /// <summary>
        /// Creates a tree based on a ISampleSet.
        /// </summary>
        /// <param name="parentSet">IPointsSet class instance. It's allowed that
        /// instance contains more dimensions than that we are using in creating
        /// tree since we specified which dimensions to use.</param>
        public KdTree(ISampleSet parentSet)
        {
            if (parentSet == null)
            {
                throw new ArgumentNullException("parentSet");
            }

            ParentSet = parentSet;

            // The node constructor without limits applies its own default leaf size and depth.
            Root = new KdTreeNode(parentSet);
        }

        /// <summary>
        /// Creates a tree based on a ISampleSet.
        /// </summary>
        /// <param name="parentSet">IPointsSet class instance. It's allowed that
        /// instance contains more dimensions than that we are using in creating
        /// tree since we specified which dimensions to use.</param>
        /// <param name="maximumCount">Maximum amount of indices per leaf.</param>
        /// <param name="maximumDepth">Maximal depth of the tree.</param>
        public KdTree(ISampleSet parentSet, int maximumCount, int maximumDepth)
        {
            if (parentSet == null)
            {
                throw new ArgumentNullException("parentSet");
            }

            ParentSet = parentSet;

            Root = new KdTreeNode(parentSet, maximumCount, maximumDepth);
        }

        /// <summary>
        /// Internal constructor for topology shallow copies.
        /// </summary>
        internal KdTree(ISampleSet newSet, KdTree oldTree)
        {
            if (newSet == null)
            {
                throw new ArgumentNullException("newSet");
            }
            if (oldTree == null)
            {
                throw new ArgumentNullException("oldTree");
            }

            ParentSet = newSet;
            // The node hierarchy is shared with oldTree, not copied; newSet must index the same
            // points in the same order for the stored indices to stay meaningful.
            Root = oldTree.Root;
        }

        /// <summary>
        /// Internal constructor for internal cloning.
        /// </summary>
        internal KdTree(ISampleSet set, KdTreeNode root)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            ParentSet = set;
            Root = root;
        }

        #endregion

        #region properties
        /// <summary>
        /// The sampleset of which this tree is an index structure.
        /// </summary>
        public ISampleSet ParentSet { get; }

        /// <summary>
        /// The root node holding the whole coordinate space.
        /// </summary>
        internal KdTreeNode Root { get; }
        #endregion
        #region IDimensional Members
        /// <summary>
        /// See <see cref="IDimensional.Dimensionality"/>. Note that while the 
        /// tree owns simple indices internally, the dimensionality exposed
        /// is that of the underlying SampleSet.
        /// </summary>
        public int Dimensionality { get { return ParentSet.Dimensionality; } }

        /// <summary>
        /// Get an object description.
        /// </summary>
        public string Description { get { return "k-d tree"; } }
        #endregion
        #region node manipulation methods
        /// <summary>
        /// Counts all nodes in the tree.
        /// </summary>
        public int NodeCount
        {
            get
            {
                if (Root == null)
                {
                    return 0;
                }

                return Root.TotalNodeCount;
            }
        }

        /// <summary>
        /// Counts all leaves in the tree.
        /// </summary>
        public int LeafCount
        {
            get
            {
                if (Root == null)
                {
                    return 0;
                }

                return Root.TotalLeafCount;
            }
        }
        #endregion

        #region UI and debugging
        /// <summary>
        /// Adds all the tree nodes to a specified Rhino document.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid[] AddToRhino(RhinoDoc doc)
        {
            List<Guid> guids = new List<Guid>();
            Root.AddToRhino(doc, ParentSet, guids);
            return guids.ToArray();
        }
        #endregion

        #region search methods
        /// <summary>
        /// Searches the tree for the set-point nearest to a given position.
        /// </summary>
        /// <param name="location">The point to start seeking from.</param>
        /// <param name="minimumQuadrance">The minimum length of the search radius.</param>
        /// <param name="maximumQuadrance">The maximum length of the search radius.</param>
        /// <param name="indexFilter">
        /// Hashing dictionary that contains indices that may not be considered 
        /// by the search algorithm.
        /// To create a novel filter, use an empty HashSet.
        /// </param>
        /// <returns>
        /// The index corresponding to the closes ISampleSet index
        /// according to the specified criteria or -1 if failed.
        /// </returns>
        public int Find(PointN location, double minimumQuadrance, double maximumQuadrance, HashSet<int> indexFilter)
        {
            // Unset or infinite locations give -1 instead of an exception, unlike FindMultiple,
            // which checks dimensionality first.
            if (location.IsUnset || location.IsInfinite)
            {
                return -1;
            }

            if (minimumQuadrance <= 0)
            {
                // A non-positive minimum means no lower limit; MinValue is the most negative
                // double, so every distance passes.
                minimumQuadrance = double.MinValue;
            }

            if (maximumQuadrance <= 0)
            {
                // Zero is rejected here, whereas FindMultiple accepts a maximum of zero.
                throw new ArgumentException("maximumQuadrance must be larger than zero.");
            }

            if (indexFilter == null)
            {
                // The filter is never modified here, so a fresh empty set just means no
                // exclusions.
                indexFilter = new HashSet<int>();
            }
            int best = -1;
            // Best starts at -1 and is only replaced by an index the node search accepts, so -1
            // means no candidate met the limits and filter.
            double bestQuad = double.MaxValue;

            Root.NearSearchSingular(location, minimumQuadrance, maximumQuadrance, indexFilter, ParentSet, ref best, ref bestQuad);

            return best;
        }

        /// <summary>
        /// Searches the tree for the set-points nearest to a given position.
        /// A simplified overload without search limits or filter.
        /// </summary>
        public KdTreeSearchResults FindMultiple(PointN location, int maximumCount)
        {
            return FindMultiple(location, maximumCount, double.MinValue, double.MaxValue, null);
        }

        /// <summary>
        /// Searches the tree for the set-points nearest to a given position.
        /// A simplified overload without a filter.
        /// </summary>
        /// <param name="location">The reference point to start seeking from.</param>
        /// <param name="maximumCount">The maximum amount of results to return.</param>
        /// <param name="minimumQuadrance">The minimum length of the search radius.</param>
        /// <param name="maximumQuadrance">The maximum length of the search radius.</param>
        public KdTreeSearchResults FindMultiple(PointN location, int maximumCount, double minimumQuadrance, double maximumQuadrance)
        {
            return FindMultiple(location, maximumCount, minimumQuadrance, maximumQuadrance, null);
        }

        /// <summary>
        /// Searches the tree for the nearest set-points.
        /// </summary>
        /// <param name="location">The reference point to start seeking from.</param>
        /// <param name="maximumCount">The maximum amount of results to return.</param>
        /// <param name="minimumQuadrance">The minimum length of the search radius.</param>
        /// <param name="maximumQuadrance">The maximum length of the search radius.</param>
        /// <param name="indexFilter">
        /// Hashing dictionary that contains indices that may not be considered
        /// by the search algorithm.
        /// To create a novel filter, use an empty HashSet.
        /// </param>
        public KdTreeSearchResults FindMultiple(PointN location, int maximumCount, double minimumQuadrance, double maximumQuadrance, HashSet<int> indexFilter)
        {
            if (location.Dimensionality != ParentSet.Dimensionality)
            {
                throw new DimensionalityMismatchException(this, location);
            }

            if (double.IsNaN(minimumQuadrance) || double.IsNaN(maximumQuadrance))
            {
                throw new ArgumentException("Search limits must be valid numbers.");
            }

            if (maximumCount <= 0)
            {
                throw new ArgumentException("maximumCount must be a number larger than zero.");
            }

            if (indexFilter == null)
            {
                indexFilter = new HashSet<int>();
            }

            // Limits are swapped if given in reverse order instead of rejected.
            double min = Math.Min(minimumQuadrance, maximumQuadrance);
            double max = Math.Max(minimumQuadrance, maximumQuadrance);

            if (min <= 0)
            {
                min = double.MinValue;
            }

            if (max < 0)
            {
                throw new ArgumentException("Maximum search limit must be a positive value.");
            }

            // Capping at the set size keeps the results container from exceeding the number of
            // points available.
            maximumCount = Math.Min(maximumCount, ParentSet.Count);

            KdTreeSearchResults results = new KdTreeSearchResults(ParentSet, maximumCount);

            Root.NearSearchPlural(location, min, max, indexFilter, results);

            return results;
        }

        /// <summary>
        /// Performs a tree superposition by locating the set point 
        /// inside the target tree corresponding to each set point 
        /// inside this tree.
        /// This yields a result array that has the exact size 
        /// of this tree, not the target tree.
        /// </summary>
        public int[] SuperImpose(KdTree otherTree)
        {
            if (Dimensionality != otherTree.Dimensionality)
            {
                throw new DimensionalityMismatchException(this, otherTree);
            }

            SuperPositionProcess process = new SuperPositionProcess(this, otherTree);

            // One query per source index, 0 to Count - 1, so the result is indexed like this
            // tree's set.
            int[] indices = process.Perform(IntegerExtensionMethods.ArrayTo(0, ParentSet.Count));

            return indices;
        }

        /// <summary>
        /// Implements SuperPosition.
        /// </summary>
        class SuperPositionProcess : ParallelProcess<int, int>
        {
            #region fields
            readonly KdTree _treeSource;
            readonly KdTree _treeTarget;
            #endregion
            #region constructors
            public SuperPositionProcess(KdTree source, KdTree target)
            {
                _treeSource = source;
                _treeTarget = target;
            }
            #endregion

            /// <summary>
            /// Shared across all parallel workers; Find only reads it, so it must never be
            /// modified.
            /// </summary>
            static readonly HashSet<int> _empty = new HashSet<int>();

            #region overrides
            protected override int Process(int sourceIndex, System.Threading.CancellationToken token)
            {
                PointN sourcePoint = _treeSource.ParentSet.Point(sourceIndex);
                // Unbounded limits, so -1 appears only when the target search finds no point at
                // all.
                return _treeTarget.Find(sourcePoint, double.MinValue, double.MaxValue, _empty);
            }
            #endregion
        }

        /// <summary>
        /// Similar to SuperPosition, this method projects an array of points onto this KdTree value,
        /// returning an array of indices that describes for each input point the index of the nearest
        /// point inside this tree.
        /// 
        /// Input array size and return array size are equal.
        /// 
        /// This method is inherently non-parallel because it compounds points usage in search indices,
        /// and new searches need the processing from all previous searches to be completed.
        /// 
        /// Apply the method repeatedly when large amounts of points need to be pulled, to mitigate the
        /// overhead of this method.
        /// </summary>
        public int[] Pull(PointN[] points, bool reusePoints)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            if (points.Length == 0)
            {
                return new int[0];
            }

            if (ParentSet.Count == 0)
            {
                throw new ArgumentException("Cannot pull to an empty set.");
            }

            // Without reuse each set point can be taken once, so more queries than points would
            // exhaust the set.
            if (points.Length > ParentSet.Count && reusePoints == false)
            {
                throw new ArgumentException("If points may not be re-used, then the number of points to project may not exceed the count of the sample set.");
            }

            HashSet<int> pulledPoints = new HashSet<int>();
            int[] array = new int[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                if (Dimensionality != points[i].Dimensionality)
                {
                    throw new DimensionalityMismatchException(this, points[i]);
                }

                // A minimum of 0 is turned into no lower limit inside Find, so coincident points
                // are still found.
                int index = Find(points[i], 0, double.MaxValue, pulledPoints);

                if (index < 0)
                {
                    // Occurs when all remaining candidates are already in pulledPoints or the
                    // search finds nothing.
                    throw new IndexOutOfRangeException("Not all points can be pulled.");
                }

                array[i] = index;

                if (!reusePoints)
                {
                    // Marking after the search makes each later query skip points already
                    // assigned, so order of the input array affects the result.
                    pulledPoints.Add(index);
                }
            }

            return array;
        }
        #endregion

        #region compression methods
        /// <summary>
        /// Merges leaves based on a specified number of leaves as target.
        /// </summary>
        public KdTree MergeLeaves(int leafTarget, KdLeafMergePrecedence precedence)
        {
            if (leafTarget < 1)
            {
                throw new ArgumentException("Leaf target may not be zero or negative.");
            }

            do
            {

            } while (LeafCount > leafTarget);

            return this;
        }
        #endregion

        /// <summary>
        /// Extract mean points from tree leaves.
        /// </summary>
        /// <param name="precedence">
        /// Apply precedence to the mean selection. 
        /// This means that mean points will be sorted based on the method.
        /// </param>
        /// <param name="type">Type of mean points that will be extracted.</param>
        public PointN[] LeafMeans(KdMeanSelectionPrecedence precedence, KdMeanType type)
        {
            if (Root == null)
            {
                return new PointN[0];
            }

            List<KdTreeNode> leaves = new List<KdTreeNode>(1000);
            // Leaves are collected in the order AppendLeaves visits them, which is the output
            // order when precedence is Recursive.
            Root.AppendLeaves(leaves);

            if (leaves.Count == 0)
            {
                return new PointN[0];
            }

            KdTreeNode[] nodes = leaves.ToArray();

            if (precedence != KdMeanSelectionPrecedence.Recursive)
            {
                double[] values = new double[nodes.Length];

                switch (precedence)
                {
                    case KdMeanSelectionPrecedence.Small:
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            values[i] = nodes[i].Bounds.Volume;
                        }
                        break;
                    case KdMeanSelectionPrecedence.Large:
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            values[i] = -nodes[i].Bounds.Volume;
                        }
                        break;
                    case KdMeanSelectionPrecedence.Empty:
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            values[i] = nodes[i].Count;
                        }
                        break;
                    case KdMeanSelectionPrecedence.Full:
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            values[i] = -nodes[i].Count;
                        }
                        break;
                    default:
                        break;
                }

                // Keys are negated for Large and Full so one ascending sort serves both
                // directions; nodes are reordered in step with values.
                Array.Sort(values, nodes);
            }

            PointN[] means = new PointN[nodes.Length];

            switch (type)
            {
                case KdMeanType.Middle:
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        means[i] = nodes[i].Bounds.Centre;
                    }
                    break;
                case KdMeanType.ExactMean:
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        means[i] = ParentSet.ComputeMean(nodes[i].Indices);
                    }
                    break;
                case KdMeanType.EstimatedMean:
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        // Passes 50 to ComputeMean together with the leaf indices for an
                        // approximate mean.
                        means[i] = ParentSet.ComputeMean(50, nodes[i].Indices);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unrecognised mean type: " + type.ToString());
            }

            return means;
        }
    }
}
