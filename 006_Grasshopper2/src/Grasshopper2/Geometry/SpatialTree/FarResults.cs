using System;
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper2.Geometry.SpatialTree
{
    /// <summary>
    /// Fixed-size pool of the best far results, kept sorted from largest to smallest metric;
    /// unfilled slots hold invalid sentinels at the end.
    /// </summary>
    class FarResults
    {
        internal readonly int _size;
        internal readonly FarResult[] _group;
        readonly object _syncRoot = new object();

        internal FarResults(int groupSize)
        {
            if (groupSize <= 0) throw new ArgumentException("groupSize must be a positive integer");
            _size = groupSize;
            _group = new FarResult[groupSize];
            for (int i = 0; i < groupSize; i++) _group[i] = new FarResult();
        }

        /// <summary>
        /// Smallest metric possible in this pool.
        /// </summary>
        internal double SmallestMetric => _group[_size - 1]._metric;
        internal double LargestMetric => _group[0]._metric;

        [SuppressMessage("Style", "IDE0042:Deconstruct variable declaration")]
        internal bool Insert(FarResult result)
        {
            // Quick reject outside the lock; a tie with the weakest kept entry is not inserted.
            if (result._metric <= SmallestMetric) return false;

            lock (_syncRoot)
            {
                int index = Array.BinarySearch(_group, result);
                // For example a complement of -3 becomes insert position 2.
                if (index < 0) index ^= -1; // Negative indices are the bitwise complement of the insert location!

                if (index >= _size) return false; // This insert was a dud! (should usually not happen)

                // Shifting right drops the last entry off the end, which is the weakest result and
                // the one being replaced.
                if (index < _size - 1)
                {
                    // Inject into _group at index needs de-valuated items moved forward!
                    Array.Copy(_group, index, _group, index + 1, _size - index - 1);
                }

                _group[index] = result; // Element @ index is no longer copied, hence _group[index] = assignment
                return true;
            }
        }

        internal int[] Indices
        {
            get
            {
                int[] result = new int[_size];

                int i = 0;
                foreach (FarResult item in _group)
                {
                    // Valid entries are contiguous at the front because sentinels sort last, so
                    // the first invalid one ends the list.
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
