/*
 * Pairs an item index with its metric for searches that look for the farthest item. The
 * parameterless constructor makes an empty slot with index -1 and metric double.MinValue; IsValid
 * rejects it, as well as double.MaxValue and NaN.
 */
using System;

namespace Grasshopper2.Geometry.SpatialTree
{
    class FarResult : IComparable<FarResult>
    {
        internal readonly double _metric;
        internal readonly int _index;

        internal FarResult()
        {
            _index = -1;
            _metric = double.MinValue;
        }

        internal FarResult(double metric, int index)
        {
            _metric = metric;
            _index = index;
        }

        internal bool IsValid
        {
            get
            {
                if (_index < 0) return false;
                if (_metric == double.MinValue) return false;
                if (_metric == double.MaxValue) return false;
                if (double.IsNaN(_metric)) return false;
                return true;
            }
        }

        #region IComparable

        /// <summary>
        /// The comparison is negated, so a sorted array or a binary search puts larger metrics
        /// first, 9 before 4.
        /// </summary>
        public int CompareTo(FarResult other)
        {
            return -_metric.CompareTo(other._metric);
        }

        #endregion
    }
}
