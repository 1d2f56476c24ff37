using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Fixed-capacity list of nearest results kept sorted by ascending quadrance, paired index and
  /// squared distance.
  /// </summary>
  public class KdTreeSearchResults
  {
    private readonly int[] _index;
    private readonly double[] _quadrance;

    public KdTreeSearchResults(ISampleSet set, int count)
    {
      ParentSet = set ?? throw new ArgumentNullException(nameof(set));
      if (count <= 0)
        throw new ArgumentException("Count must be a positive integer.");

      _index = new int[count];
      _quadrance = new double[count];

      // Unused slots hold -1 and MaxValue; only the first Count entries are meaningful.
      _index.SetAll(-1);
      _quadrance.SetAll(double.MaxValue);

      Count = 0;
    }

    public ISampleSet ParentSet { get; }
    public int Count { get; private set; }

    public int Capacity => _index.Length;

    public double SmallestQuadrance => (Count == 0) ? double.NaN : _quadrance[0];
    /// <summary>
    /// The last kept entry is the current worst, used by searches to prune once Count reaches
    /// Capacity.
    /// </summary>
    public double LargestQuadrance => (Count == 0) ? double.NaN : _quadrance[Count - 1];

    public double SmallestDistance => Math.Sqrt(SmallestQuadrance);
    public double LargestDistance => Math.Sqrt(LargestQuadrance);

    public int IndexAt(int index)
    {
      if (index < 0 || index >= Count)
        throw new IndexOutOfRangeException("Index must be larger than or equal to zero and less than the Count of this collection.");

      return _index[index];
    }

    public double DistanceAt(int index)
    {
      if (index < 0 || index >= Count)
        throw new IndexOutOfRangeException("Index must be larger than or equal to zero and less than the Count of this collection.");

      return Math.Sqrt(_quadrance[index]);
    }

    public IEnumerable<KeyValuePair<int, double>> Results
    {
      get
      {
        for (int i = 0; i < Count; i++)
        {
          yield return new KeyValuePair<int, double>(_index[i], Math.Sqrt(_quadrance[i]));
        }
      }
    }

    /// <summary>
    /// Adds a search result and maintains the result set.
    /// </summary>
    /// <returns>True if the result was added, or false otherwise.</returns>
    internal bool AddResult(int index, double quadrance)
    {
      //The hope it'll fail here.
      if (Count > 0 && quadrance >= _quadrance[Count - 1])
      {
        // A candidate no better than the worst is only appended while room remains, so ties keep
        // earlier results ahead.
        if (Count == _quadrance.Length) //We're saturated.
          return false;

        _index[Count] = index; //Just append a result.
        _quadrance[Count] = quadrance;
        Count++;
        return true;
      }

      int idx;
      // The threshold reuses the node capacity constant as the switch point between linear and
      // binary search.
      if (Count < KdTreeNode.NodeCapacity)
      {
        //For small result sets a linear search is faster.
        for (idx = 0; idx < Count; idx++)
        {
          if (quadrance < _quadrance[idx])
            break;
        }
      }
      else
      {
        //For large result sets, a binary search is faster.
        idx = Array.BinarySearch(_quadrance, quadrance);
        if (idx < 0)
        {
          idx = ~idx;
        }
        else
        {
          //Both index and idx are now valid insertion points.
          //In a k nearest search, a zero distance is always at zero because no duplicate points are allowed.
          idx++;
        }
      }

      // Inject shifts later entries down; when full the last entry is pushed out, which is why
      // Count stops at capacity.
      _index.Inject(idx, index);
      _quadrance.Inject(idx, quadrance);
      if (Count < _index.Length)
        Count++;

      return true;
    }
  }
}
