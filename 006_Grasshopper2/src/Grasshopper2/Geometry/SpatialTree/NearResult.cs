/*
 * Pairs an item index with its metric for nearest-item searches. The parameterless constructor
 * makes an empty slot with index -1 and metric double.MaxValue, which IsValid rejects and which
 * sorts after every real result.
 */
using System;

namespace Grasshopper2.Geometry.SpatialTree
{
    class NearResult : IComparable<NearResult>
    {
        internal readonly double _metric;
        internal readonly int _index;

        internal NearResult()
        {
            _index = -1;
            _metric = double.MaxValue;
        }

        internal NearResult(double metric, int index)
        {
            _metric = metric;
            _index = index;
        }

        internal bool IsValid
        {
            get
            {
                if (_index < 0) return false;
                if (_metric == double.MaxValue) return false;
                if (_metric == double.MinValue) return false;
                if (double.IsNaN(_metric)) return false;
                return true;
            }
        }

        #region IComparable

        /// <summary>
        /// Plain ascending order, so the smallest metric comes first in a sorted array.
        /// </summary>
        public int CompareTo(NearResult other)
        {
            return _metric.CompareTo(other._metric);
        }

        #endregion
    }
}
