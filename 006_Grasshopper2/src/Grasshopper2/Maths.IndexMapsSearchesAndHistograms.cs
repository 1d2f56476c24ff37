using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region index maps
    /// <summary>
    /// A permutation: entry i holds the index of the original item that goes to place i.
    /// </summary>
    public sealed class IndexMap
    {
      public IndexMap(int[] map)
      {
        Array = map ?? throw new ArgumentNullException(nameof(map));
      }

      /// <summary>
      /// The map that leaves every item in place.
      /// </summary>
      public static IndexMap Identity(int length)
      {
        var map = new int[length];
        for (int i = 0; i < length; i++)
          map[i] = i;
        return new IndexMap(map);
      }

      /// <summary>
      /// The underlying array. It may be permuted in place, for example by Array.Sort with keys.
      /// </summary>
      public int[] Array { get; }

      public int Length => Array.Length;

      /// <summary>
      /// The items in mapped order. A null array gives null.
      /// </summary>
      public T[] Apply<T>(T[] items)
      {
        if (items == null) return null;
        var result = new T[Array.Length];
        for (int i = 0; i < result.Length; i++)
          result[i] = items[Array[i]];
        return result;
      }

      /// <summary>
      /// The map that undoes this one: applied to mapped items it restores the original order.
      /// </summary>
      public IndexMap Invert()
      {
        var map = new int[Array.Length];
        for (int i = 0; i < map.Length; i++)
          map[Array[i]] = i;
        return new IndexMap(map);
      }

      /// <summary>
      /// One map that does what the maps do one after the other (null maps are skipped):
      /// applying it equals applying the first map, then the second, and so on.
      /// No maps give an empty map.
      /// </summary>
      public static IndexMap Combine(IndexMap[] maps)
      {
        int[] combined = null;
        foreach (var map in maps)
        {
          if (map == null) continue;
          if (combined == null) { combined = (int[])map.Array.Clone(); continue; }
          if (map.Length != combined.Length)
            throw new ArgumentException("Index maps of different lengths cannot be combined.", nameof(maps));

          var next = new int[combined.Length];
          for (int i = 0; i < next.Length; i++)
            next[i] = combined[map.Array[i]];
          combined = next;
        }
        return new IndexMap(combined ?? System.Array.Empty<int>());
      }
    }

    /// <summary>
    /// The distinct orderings of n items, at most n! of them. Without a random generator they come in
    /// lexicographic order starting at the identity; with one they come in random order.
    /// The token is checked between orderings.
    /// </summary>
    public static IEnumerable<IndexMap> Permutations(int n, System.Threading.CancellationToken token, Random random)
    {
      if (n < 0) throw new ArgumentOutOfRangeException(nameof(n));
      if (random == null)
      {
        var map = IndexMap.Identity(n).Array;
        while (true)
        {
          token.ThrowIfCancellationRequested();
          yield return new IndexMap((int[])map.Clone());

          // Next permutation: the last ascent, swapped with the last larger item, then the tail reversed.
          int k = n - 2;
          while (k >= 0 && map[k] >= map[k + 1]) k--;
          if (k < 0) yield break;
          int l = n - 1;
          while (map[l] <= map[k]) l--;
          (map[k], map[l]) = (map[l], map[k]);
          System.Array.Reverse(map, k + 1, n - k - 1);
        }
      }

      var total = Factorial(n, token);
      var seen = new HashSet<string>();
      while (seen.Count < total)
      {
        token.ThrowIfCancellationRequested();
        var map = IndexMap.Identity(n).Array;
        for (int i = n - 1; i > 0; i--)
        {
          int j = random.Next(i + 1);
          (map[i], map[j]) = (map[j], map[i]);
        }
        if (seen.Add(string.Join(",", map)))
          yield return new IndexMap(map);
      }
    }

    /// <summary>
    /// Orders items so that every item comes after the items it depends on. depends[i] lists the
    /// indices item i depends on, or is null. Items in a dependency cycle keep their relative
    /// index order after all other items they allow.
    /// </summary>
    public static IndexMap SortTopological(int[][] depends)
    {
      int n = depends.Length;
      var remaining = new int[n];
      var dependents = new List<int>[n];
      for (int i = 0; i < n; i++)
      {
        if (depends[i] == null) continue;
        foreach (int j in depends[i])
        {
          if (j < 0 || j >= n || j == i) continue;
          remaining[i]++;
          (dependents[j] ??= new List<int>()).Add(i);
        }
      }

      var order = new List<int>(n);
      var done = new bool[n];
      var ready = new SortedSet<int>();
      for (int i = 0; i < n; i++)
        if (remaining[i] == 0) ready.Add(i);

      while (order.Count < n)
      {
        if (ready.Count == 0)
        {
          // A cycle: release the first item still waiting.
          for (int i = 0; i < n; i++)
            if (!done[i]) { ready.Add(i); break; }
        }

        int next = ready.Min;
        ready.Remove(next);
        if (done[next]) continue;
        done[next] = true;
        order.Add(next);
        if (dependents[next] == null) continue;
        foreach (int d in dependents[next])
          if (!done[d] && --remaining[d] <= 0)
            ready.Add(d);
      }

      return new IndexMap(order.ToArray());
    }
    #endregion

    #region searches
    /// <summary>
    /// Keeps the instance with the smallest value considered so far. Only values at or above the
    /// lower limit and below the boundary are accepted; the boundary then becomes that value.
    /// </summary>
    public sealed class MinimumSearch<T>
    {
      private readonly double _lower;

      public MinimumSearch() : this((double.NegativeInfinity, double.PositiveInfinity)) { }

      public MinimumSearch((double lower, double upper) range)
      {
        _lower = range.lower;
        Boundary = range.upper;
      }

      /// <summary>
      /// Starts with a boundary and an instance that stand until a smaller value comes along.
      /// </summary>
      public MinimumSearch((double lower, double upper) range, double boundary, T instance) : this(range)
      {
        Boundary = boundary;
        Instance = instance;
      }

      /// <summary>
      /// The smallest value accepted so far, or the initial boundary.
      /// </summary>
      public double Boundary { get; private set; }
      public T Instance { get; private set; }
      public bool HasInstance { get; private set; }

      /// <summary>
      /// The boundary, that is the best value found so far.
      /// </summary>
      public static explicit operator double(MinimumSearch<T> search) => search.Boundary;

      public bool Consider(double value, T instance)
      {
        if (double.IsNaN(value) || value < _lower || !(value < Boundary))
          return false;

        Boundary = value;
        Instance = instance;
        HasInstance = true;
        return true;
      }
    }

    /// <summary>
    /// Keeps the instance with the largest value considered so far. Only values at or below the
    /// upper limit and above the boundary are accepted; the boundary then becomes that value.
    /// </summary>
    public sealed class MaximumSearch<T>
    {
      private readonly double _upper;

      public MaximumSearch() : this((double.NegativeInfinity, double.PositiveInfinity)) { }

      public MaximumSearch((double lower, double upper) range)
      {
        _upper = range.upper;
        Boundary = range.lower;
      }

      /// <summary>
      /// Starts with a boundary and an instance that stand until a larger value comes along.
      /// </summary>
      public MaximumSearch((double lower, double upper) range, double boundary, T instance) : this(range)
      {
        Boundary = boundary;
        Instance = instance;
      }

      /// <summary>
      /// The largest value accepted so far, or the initial boundary.
      /// </summary>
      public double Boundary { get; private set; }
      public T Instance { get; private set; }
      public bool HasInstance { get; private set; }

      /// <summary>
      /// The boundary, that is the best value found so far.
      /// </summary>
      public static explicit operator double(MaximumSearch<T> search) => search.Boundary;

      public bool Consider(double value, T instance)
      {
        if (double.IsNaN(value) || value > _upper || !(value > Boundary))
          return false;

        Boundary = value;
        Instance = instance;
        HasInstance = true;
        return true;
      }
    }

    /// <summary>
    /// Keeps the instances with the largest values, at most a given number, best first. Equal
    /// values keep the order in which they were considered.
    /// </summary>
    public sealed class MaximumSearchMultiple<T>
    {
      private readonly int _capacity;
      private readonly List<(double value, T instance)> _items = new List<(double, T)>();

      public MaximumSearchMultiple(int capacity)
      {
        _capacity = Math.Max(capacity, 0);
      }

      public bool Consider(double value, T instance)
      {
        if (double.IsNaN(value) || _capacity == 0) return false;
        if (_items.Count == _capacity && !(value > _items[_items.Count - 1].value)) return false;

        int i = _items.Count;
        while (i > 0 && _items[i - 1].value < value) i--;
        _items.Insert(i, (value, instance));
        if (_items.Count > _capacity) _items.RemoveAt(_items.Count - 1);
        return true;
      }

      public T[] Values => _items.Select(item => item.instance).ToArray();
    }

    /// <summary>
    /// Keeps the instances with the smallest values no larger than a limit, at most a given
    /// number, best first.
    /// </summary>
    public sealed class MinimumSearchMultiple<T>
    {
      private readonly int _capacity;
      private readonly double _limit;
      private readonly List<(double value, T instance)> _items = new List<(double, T)>();

      public MinimumSearchMultiple(int capacity, double limit = double.PositiveInfinity)
      {
        _capacity = Math.Max(capacity, 0);
        _limit = limit;
      }

      public bool Consider(double value, T instance)
      {
        if (double.IsNaN(value) || value > _limit || _capacity == 0) return false;
        if (_items.Count == _capacity && !(value < _items[_items.Count - 1].value)) return false;

        int i = _items.Count;
        while (i > 0 && _items[i - 1].value > value) i--;
        _items.Insert(i, (value, instance));
        if (_items.Count > _capacity) _items.RemoveAt(_items.Count - 1);
        return true;
      }

      public T[] Values => _items.Select(item => item.instance).ToArray();

      /// <summary>
      /// The number of instances kept so far.
      /// </summary>
      public int Count => _items.Count;

      /// <summary>
      /// The kept value and instance at a rank, best first.
      /// </summary>
      public (double Boundary, T Instance) this[int index] => _items[index];
    }
    #endregion

    #region histograms
    /// <summary>
    /// Decides the number of buckets for values from min to max, given how many values there are.
    /// </summary>
    public delegate int HowManyBuckets(double min, double max, int count);

    /// <summary>
    /// One bar of a histogram: the values from Lower up to Upper.
    /// </summary>
    public sealed class HistogramBucket
    {
      internal HistogramBucket(double lower, double upper)
      {
        Lower = lower;
        Upper = upper;
      }

      public double Lower { get; }
      public double Upper { get; }
      public int Count { get; internal set; }
    }

    /// <summary>
    /// Values counted in equal buckets between two limits, with the statistics of the values.
    /// Values outside the limits are not counted; the upper limit itself goes in the last bucket.
    /// </summary>
    public sealed class Histogram
    {
      private readonly HistogramBucket[] _buckets;

      private Histogram(double[] values, double lower, double upper, int buckets)
      {
        LowerLimit = lower;
        UpperLimit = upper;
        buckets = Math.Max(buckets, 1);

        _buckets = new HistogramBucket[buckets];
        double width = (upper - lower) / buckets;
        for (int i = 0; i < buckets; i++)
          _buckets[i] = new HistogramBucket(lower + i * width, i == buckets - 1 ? upper : lower + (i + 1) * width);

        var sorted = values.Where(v => !double.IsNaN(v)).OrderBy(v => v).ToArray();
        foreach (double v in sorted)
        {
          if (v < lower || v > upper) continue;
          int index = width > 0 ? (int)((v - lower) / width) : 0;
          _buckets[Math.Min(Math.Max(index, 0), buckets - 1)].Count++;
        }

        Count = sorted.Length;
        if (sorted.Length > 0)
        {
          Minimum = sorted[0];
          Maximum = sorted[sorted.Length - 1];
          Mean = sorted.Average();
          Q1 = Quantile(sorted, 0.25);
          Q2 = Quantile(sorted, 0.50);
          Q3 = Quantile(sorted, 0.75);
        }
        else
        {
          Minimum = Maximum = Mean = Q1 = Q2 = Q3 = double.NaN;
        }
      }

      private static double Quantile(double[] sorted, double q)
      {
        double position = q * (sorted.Length - 1);
        int i = (int)Math.Floor(position);
        if (i >= sorted.Length - 1) return sorted[sorted.Length - 1];
        double f = position - i;
        return sorted[i] + f * (sorted[i + 1] - sorted[i]);
      }

      /// <summary>
      /// A histogram of whole numbers, as Create(IEnumerable&lt;double&gt;).
      /// </summary>
      public static Histogram Create(IEnumerable<int> values) => Create(values.Select(v => (double)v));

      /// <summary>
      /// A histogram over the range of the values, with a bucket count by Sturges' rule.
      /// </summary>
      public static Histogram Create(IEnumerable<double> values)
      {
        var array = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToArray();
        double min = array.Length > 0 ? array.Min() : 0.0;
        double max = array.Length > 0 ? array.Max() : 0.0;
        return new Histogram(array, min, max, BucketsAccordingToSturges(min, max, array.Length));
      }

      /// <summary>
      /// One histogram per set of values, all with the same limits and bucket count. The method
      /// gets the total number of values.
      /// </summary>
      public static Histogram[] CreateMultiple(IEnumerable<double>[] data, double min, double max, HowManyBuckets method)
      {
        var arrays = data.Select(d => d?.ToArray() ?? System.Array.Empty<double>()).ToArray();
        int total = arrays.Sum(a => a.Length);
        int buckets = method(min, max, total);
        return arrays.Select(a => new Histogram(a, min, max, buckets)).ToArray();
      }

      /// <summary>
      /// Sturges' rule: ⌈log₂ n⌉ + 1 buckets for n values.
      /// </summary>
      public static int BucketsAccordingToSturges(double min, double max, int count)
      {
        if (count <= 1 || !(max > min)) return 1;
        return (int)Math.Ceiling(Math.Log2(count)) + 1;
      }

      /// <summary>
      /// The nearest of 1, 2, 5, 10, 20, 50, ...
      /// </summary>
      public static int RoundBucketsToNiceNumber(int count)
      {
        if (count <= 1) return 1;
        int best = 1;
        for (long decade = 1; decade <= int.MaxValue / 10; decade *= 10)
          foreach (int m in new[] { 1, 2, 5 })
          {
            long nice = m * decade;
            if (Math.Abs(nice - count) < Math.Abs(best - count)) best = (int)nice;
          }
        return best;
      }

      public double LowerLimit { get; }
      public double UpperLimit { get; }
      public int BucketCount => _buckets.Length;
      public HistogramBucket this[int index] => _buckets[index];

      /// <summary>
      /// The count of the fullest bucket.
      /// </summary>
      public int Highest => _buckets.Max(b => b.Count);

      /// <summary>
      /// The number of values, including those outside the limits.
      /// </summary>
      public int Count { get; }
      public double Minimum { get; }
      public double Maximum { get; }
      public double Mean { get; }
      /// <summary>
      /// The first, second (the median) and third quartiles of the values.
      /// </summary>
      public double Q1 { get; }
      public double Q2 { get; }
      public double Q3 { get; }
      public double Median => Q2;
    }
    #endregion
  }
}
