/*
 * Fixed-size pool of the best results from a nearest search. It is kept sorted by ascending
 * metric, with empty MaxValue slots at the end; searches call Insert and the caller reads Indices
 * afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Extensions;

namespace Grasshopper2.Geometry.SpatialTree
{
    class NearResults
    {
        internal readonly int _size;
        internal readonly NearResult[] _group;
        readonly object _syncRoot = new object();

        internal NearResults(int groupSize)
        {
            if (groupSize <= 0) throw new ArgumentException("groupSize must be a positive integer");
            _size = groupSize;
            _group = new NearResult[groupSize];
            for (int i = 0; i < groupSize; i++) _group[i] = new NearResult();
        }

        /// <summary>
        /// Smallest metric possible in this pool.
        /// </summary>
        internal double SmallestMetric => _group[0]._metric;
        /// <summary>
        /// The last slot holds the worst kept entry and stays double.MaxValue until the pool is
        /// full.
        /// </summary>
        internal double LargestMetric => _group[_size - 1]._metric;

        [SuppressMessage("Style", "IDE0042:Deconstruct variable declaration")]
        internal bool Insert(NearResult result)
        {
            if (result._metric >= LargestMetric) return false;

            lock (_syncRoot)
            {
                int index = Array.BinarySearch(_group, result);
                // A miss that returns -3 becomes insert position 2.
                if (index < 0) index ^= -1; // Negative indices are the bitwise complement of the insert location!

                if (index >= _size) return false; // This insert was a dud! (should usually not happen)

                // The Inject extension receives the position that keeps the array in ascending
                // order.
                _group.Inject(index, result);
                return true;
            }
        }

        internal int[] Indices
        {
            get
            {
                int[] result = new int[_size];

                int i = 0;
                // Reading stops at the first invalid entry, so a pool of size 3 holding metrics
                // {4, 9, MaxValue} returns two indices.
                foreach (NearResult item in _group)
                {
                    if (!item.IsValid) break;

                    result[i] = item._index;
                    i++;
                }

                Array.Resize(ref result, i);
                return result;
            }
        }
    }
}
