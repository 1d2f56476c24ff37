/*
 * Holds a sorted, duplicate-free, immutable list of paths and derives new lists from it. Public
 * constructors validate order and uniqueness. Internal factories that already know the order is
 * kept skip validation through the private constructor with validate set to false. Shortest,
 * Longest and the leading and trailing overlap arrays are computed lazily and cached, which
 * depends on _paths never changing after construction. Simplify and CanSimplify use the overlap
 * arrays to find columns that hold the same value in every path, and then strip them. The list is
 * stored and read through the IStorable interface as a single path array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Grasshopper2.Extensions;
using GrasshopperIO;


namespace Grasshopper2.Data
{
  [IoId("00000000-955f-4788-8d91-8c0271508d9a")]
  [DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
  public sealed class Paths : IEnumerable<Path>, IStorable
  {
    #region fields

    /// <summary>
    /// Strictly increasing and free of duplicates; every method that returns a new Paths builds a
    /// new array rather than writing into this one.
    /// </summary>
    private readonly Path[] _paths;
    /// <summary>
    /// Lazily computed by LeadingOverlaps and TrailingOverlaps; null means not yet computed.
    /// </summary>
    private PathOverlap[] _leading;
    private int _leadingCount;
    private PathOverlap[] _trailing;
    private int _trailingCount;

    public static Paths Empty => new Paths(Array.Empty<Path>());
    public static Paths Zero => new Paths(new[] { Path.Zero });

    void IStorable.Store(IWriter writer)
    {
      writer.StorableArray<Path>(new Name("Paths"), _paths);
    }
    #endregion

    #region (de)construction

    /// <summary>
    /// Cached indices into _paths for Shortest and Longest; -1 means not yet computed.
    /// </summary>
    private int _shortest = -1;
    private int _longest = -1;

    public Paths(IReader reader)
    {
      // Stored data is re-sorted and checked for duplicates rather than trusted to be in order.
      var paths = FromUnsorted(reader.StorableArray<Path>(new Name("Paths")));
      _paths = paths._paths;
    }

    public Paths(IEnumerable<Path> paths)
    : this(true, paths.ToArray())
    {
    }

    public Paths(params Path[] paths)
     : this(true, paths)
    {
    }

    private Paths(bool validate, params Path[] paths)
    {
      if (paths.IsNullOrEmpty())
      {
        _paths = Array.Empty<Path>();
        return;
      }

      // A defensive copy is made, so later changes to the caller's array cannot break the ordering
      // invariant.
      _paths = paths.Duplicate();

      if (validate)
      {
        ValidatePathOrdering(_paths);
        ValidatePathUniqueness(_paths);
      }
    }

    private static void ValidatePathOrdering(Path[] paths)
    {
      if (paths.Length < 2) { return; }

      var prev = paths[0];
      for (var i = 1; i < paths.Length; i++)
      {
        var curr = paths[i];
        if (curr <= prev) { ThrowOrderingViolation(); }

        prev = curr;
      }
    }

    private static void ValidatePathUniqueness(Path[] paths)
    {
      if (paths.Length < 2) { return; }

      // Small arrays are checked pairwise, which avoids allocating a set; larger arrays rely on a
      // HashSet and compare its size with the array's length.
      if (paths.Length < 16)
      {
        for (var i = 2; i < paths.Length; i++)                  // Exclude comparison of element 0 with 1, safe to assume they are unique after ordering has been validated.
        {
          for (var j = i - 1; j >= 0; j--)
          {
            if (paths[i] != paths[j]) { continue; }

            ThrowUniquenessViolation();
          }
        }

        return;
      }

      var hashes = new HashSet<Path>(paths);
      if (hashes.Count != paths.Length) { ThrowUniquenessViolation(); }
    }

    private static void ThrowOrderingViolation()
    {
      throw new PathException("Paths in trees must be ordered in a strictly increasing fashion.");
    }

    private static void ThrowUniquenessViolation()
    {
      throw new PathException("Paths in trees must all be different.");
    }

    public static Paths FromUnsorted(IEnumerable<Path> paths)
    {
      return FromUnsorted(paths, null, out bool[] _);
    }

    /// <summary>
    /// Construct a new Paths object from an unordered sequence of paths. The paths are ordered during construction
    /// and any data attached to the sequence is sorted in an identical fashion.
    /// </summary>
    /// <typeparam name="T">The type of data.</typeparam>
    /// <param name="paths">The paths to sort</param>
    /// <param name="data">Data to sort along with the paths.</param>
    /// <param name="sortedData">The data resulting from the sorting process.</param>
    /// <exception cref="PathException">Paths are null, or contain duplicate values.</exception>
    public static Paths FromUnsorted<T>(IEnumerable<Path> paths, IEnumerable<T> data, out T[] sortedData)
    {
      // When data is given, Array.Sort(keys, items) moves each data element together with its
      // path, so sortedData[i] still belongs to the returned path i.
      var pathArray = paths.ToArray();

      if (data is null)
      {
        sortedData = null;
        Array.Sort(pathArray);
      }
      else
      {
        sortedData = data.ToArray();
        Array.Sort(pathArray, sortedData);
      }

      // After sorting, equal paths sit next to each other, so comparing neighbours is enough to
      // find any duplicate.
      for (var i = 1; i < pathArray.Length; i++)
      {
        if (pathArray[i] != pathArray[i - 1]) { continue; }

        ThrowUniquenessViolation();
        return null;
      }

      return new Paths(false, pathArray);
    }

    internal static Paths FromSortedUnchecked(Path[] paths)
    {
      return new Paths(false, paths);
    }

    public static Paths FromUnchecked(IEnumerable<Path> paths)
    {
      // Nulls are dropped and duplicates collapse in the set, so this factory accepts any sequence
      // of paths; the result is then sorted and validated.
      HashSet<Path> hashes = new HashSet<Path>();

      foreach (var path in paths)
      {
        if (path is null) { continue; }

        hashes.Add(path);
      }

      var result = hashes.ToArray();
      Array.Sort(result);

      return new Paths(result);
    }

    public static Paths CreateConsecutive(int count, Path template, int index)
    {
      // Each path is template.Offset(index, i) for i from 0 to count-1; validation is skipped, so
      // the order depends on what Offset produces.
      var paths = new Path[count];
      for (var i = 0; i < paths.Length; i++)
      {
        paths[i] = template.Offset(index, i);
      }

      return new Paths(false, paths);
    }
    #endregion

    #region operators

    /// <summary>
    /// The prefix operators skip validation because adding the same prefix to every path keeps the
    /// order and uniqueness. The suffix operators re-sort their result, because a suffix can move a
    /// path past a longer path it is a prefix of.
    /// </summary>
    public static Paths operator +(Paths paths, int suffix)
    {
      var concat = paths._paths.Convert(p => p + suffix);
      return FromUnsorted(concat);
    }

    public static Paths operator +(Paths paths, Path suffix)
    {
      if (suffix is null) { throw new ArgumentNullException(nameof(suffix)); }

      var concat = paths._paths.Convert(p => p + suffix);
      return FromUnsorted(concat);
    }

    public static Paths operator +(int prefix, Paths paths)
    {
      var concat = paths._paths.Convert(p => prefix + p);
      return new Paths(false, concat);
    }

    public static Paths operator +(Path prefix, Paths paths)
    {
      if (prefix is null) { throw new ArgumentNullException(nameof(prefix)); }

      var concat = paths._paths.Convert(p => prefix + p);
      return new Paths(false, concat);
    }

    public static bool operator ==(Paths a, Paths b)
    {
      // Equality is element-wise and order-sensitive, which the sorted invariant makes equivalent
      // to set equality.
      if (a is null && b is null) { return true; }
      if (a is null || b is null) { return false; }
      if (a.Count != b.Count) { return false; }

      for (var i = 0; i < a.Count; i++)
      {
        if (a[i] != b[i]) { return false; }
      }

      return true;
    }

    public static bool operator !=(Paths a, Paths b)
    {
      if (a is null && b is null) { return false; }
      if (a is null || b is null) { return true; }
      if (a.Count != b.Count) { return true; }

      for (var i = 0; i < a.Count; i++)
      {
        if (a[i] != b[i]) { return true; }
      }

      return false;
    }

    /// <summary>
    /// Determines whether this paths object is a strict sub-set of the supplied path set.
    /// </summary>
    public bool PartialEquals(Paths superSet)
    {
      // Returns true only if every path here equals, or is a prefix of, some path in superSet. For
      // example, {0} against {0;1},{2} gives true, while {3} against the same set gives false. An
      // empty receiver with a non-empty superSet gives true.
      if (superSet is null || superSet.Count == 0) { return false; }

      for (var i = 0; i < Count; i++)
      {
        var covered = true;
        var path = _paths[i];
        for (var j = 0; j < superSet.Count; j++)
        {
          var super = superSet._paths[j];
          if (super.Length < path.Length) { continue; }
          if (!super.StartsWith(path)) { continue; }

          covered = false;
          break;
        }

        if (covered) { return false; }
      }

      return true;
    }

    public override bool Equals(object obj)
    {
      return obj is Paths paths && this == paths;
    }

    public override int GetHashCode()
    {
      // Each path's hash is multiplied by a prime chosen by its position, so the same paths in a
      // different position mix differently; equal instances still hash alike because == is
      // element-wise.
      var hash = Count.GetHashCode();
      for (var i = 0; i < _paths.Length; i++)
      {
        hash ^= _paths[i].GetHashCode() * Maths.NthPrime(i);
      }

      return hash;
    }
    #endregion

    #region implied paths

    /// <summary>
    /// In the event the specified <see cref="Paths"/> object does not contain the required item, extrapolate a Path that would have been
    /// in the correct order if it had been there. 
    /// </summary>
    /// <exception cref="IndexOutOfRangeException">If <paramref name="index"/> is less than zero.</exception>
    internal static Path ResolveImpliedPath(Path[] paths, int index)
    {
      if (index < 0) { throw new IndexOutOfRangeException("Index may not be negative."); }

      // With no paths, the implied path is simply the single-element path holding index.
      if (paths.Length == 0) { return new Path(index); }

      int last = paths.Length;

      if (index < last) { return paths[index]; }

      // Past the end, the last path is incremented by the distance beyond it. For example, with
      // three paths and index 5, last becomes 2 and paths[2].Increment(3) is returned.
      last--;
      return paths[last].Increment(index - last);
    }
    #endregion

    #region properties

    public int Count => _paths.Length;

    public Path this[int index] => _paths[index];

    public Path this[int index, PathsIndexing method]
    {
      get
      {
        switch (method)
        {
          // Null mode returns null for any out-of-range index instead of throwing; Throw mode
          // leaves the bounds check to the array.
          case PathsIndexing.Null:
            if (index < 0 || index >= Count) { return null; }
            return _paths[index];

          case PathsIndexing.Throw:
            return _paths[index];

          case PathsIndexing.Implied:
            return ResolveImpliedPath(_paths, index);

          default:
            throw new ArgumentException($"Unrecognised {nameof(PathsIndexing)} value: {method}");
        }
      }
    }

    public Path First => _paths.Length == 0 ? null : _paths[0];

    public Path Last => _paths.Length == 0 ? null : _paths[_paths.Length - 1];

    public Path Shortest
    {
      get
      {
        if (_paths.Length == 0) { return null; }

        // The scan keeps the earliest of equally short paths, because ties skip on >=.
        if (_shortest < 0)
        {
          var index = 0;
          var length = _paths[index].Length;

          for (var i = 1; i < _paths.Length; i++)
          {
            var path = _paths[i];
            var ln = path.Length;
            if (ln >= length) { continue; }

            index = i;
            length = ln;
          }

          _shortest = index;
        }

        return _paths[_shortest];
      }
    }

    public Path Longest
    {
      get
      {
        if (_paths.Length == 0) { return null; }

        if (_longest < 0)
        {
          // The scan runs backwards and skips on <=, so the latest of equally long paths wins.
          var index = _paths.Length - 1;
          var length = _paths[index].Length;

          for (var i = _paths.Length - 2; i >= 0; i--)
          {
            var path = _paths[i];
            var ln = path.Length;
            if (ln <= length) { continue; }

            index = i;
            length = ln;
          }

          _longest = index;
        }

        return _paths[_longest];
      }
    }

    public IEnumerable<Path> Forwards
    {
      get
      {
        for (var i = 0; i < _paths.Length; i++)
        {
          yield return _paths[i];
        }
      }
    }

    public IEnumerable<Path> Backwards
    {
      get
      {
        for (var i = _paths.Length - 1; i >= 0; i--)
        {
          yield return _paths[i];
        }
      }
    }


    public PathNode ToNodeHierarchy()
    {
      // Each path is inserted from the root, so the result has one node per distinct prefix and
      // marks every stored path as Leaf.
      var root = new PathNode();
      foreach (var path in _paths)
      {
        root.Insert(path);
      }

      return root;
    }
    #endregion

    #region methods

    public string DebuggerDisplay
    {
      get
      {
        var sb = new System.Text.StringBuilder();

        for (var i = 0; i < _paths.Length; i++)
        {
          if (sb.Length > 0) { sb.Append(", "); }
          // Once more than 25 characters are written and paths still remain after this one, the
          // rest collapse to an ellipsis followed by the final path.
          if (sb.Length > 25 && i < _paths.Length - 1)
          {
            sb.Append("…, ");
            sb.Append(_paths.Last().ToString());
            break;
          }

          sb.Append(_paths[i].ToString());
        }

        return sb.ToString();
      }
    }

    public override string ToString()
    {
      var sb = new System.Text.StringBuilder();
      foreach (var path in _paths)
      {
        sb.AppendLine(path.ToString());
      }

      return sb.ToString();
    }

    /// <summary>
    /// Append a single path to the end of this <see cref="Paths"/>
    /// </summary>
    /// <param name="path">Path to append.</param>
    /// <returns>A copy of the current paths, with the specified path appended to the end.</returns>
    /// <exception cref="ArgumentException">The specified path does not sort after the current ultimate path.</exception>
    public Paths Append(Path path)
    {
      if (path is null) { throw new ArgumentNullException(nameof(path)); }
      if (_paths.Length == 0) { return new Paths(false, path); }

      // A strictly greater path keeps the ordering and uniqueness, so the unvalidated constructor
      // is enough.
      if (path <= Last) { throw new ArgumentException("Appended path must sort higher than the current ultimate path."); }

      var next = _paths.Append(path);
      return new Paths(false, next);
    }

    /// <summary>
    /// Insert a single path in a sorted list of paths.
    /// </summary>
    /// <param name="path">Paths to add.</param>
    /// <returns>A new Paths object containing references to all items in the original, including the new item.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
    public Paths Insert(Path path)
    {
      if (path is null) { throw new ArgumentNullException(nameof(path)); }
      if (_paths.Length == 0) { return new Paths(false, path); }

      // A negative result is the bitwise complement of the insertion point. For example, with
      // {0},{2} and path {1} the search returns -2, and ~(-2) = 1 puts {1} between them. A
      // non-negative result means the path exists and a uniqueness exception is thrown.
      var index = Array.BinarySearch(_paths, path);
      if (index >= 0) { ThrowUniquenessViolation(); }

      var paths = _paths.Insert(~index, path);
      return new Paths(false, paths);
    }

    /// <summary>
    /// Ensure that this path collection contains a particular item, and return a copy
    /// with or without the included item.
    /// </summary>
    /// <param name="path">Path to add if not already existing.</param>
    /// <returns>A new Paths object containing references to all items in the original, including the new item.</returns>
    public Paths Ensure(Path path)
    {
      if (path is null) { throw new ArgumentNullException(nameof(path)); }
      if (_paths.Length == 0) { return new Paths(false, path); }

      var index = Array.BinarySearch(_paths, path);
      // When the path already exists, the same instance is returned rather than a copy.
      if (index >= 0) { return this; }

      var paths = _paths.Insert(~index, path);
      return new Paths(false, paths);
    }

    public int Index(Path path)
    {
      if (path is null) { return -1; }

      // The search's negative "not found" codes are clipped so that every miss reports -1.
      return Array.BinarySearch(_paths, path).Clip(-1, int.MaxValue);
    }

    public bool Exists(Path path)
    {
      return Index(path) >= 0;
    }

    public Paths Remove(Path path)
    {
      var index = Index(path);
      // Missing or null paths return this instance unchanged.
      if (index < 0) { return this; }

      return RemoveAt(index);
    }

    public Paths RemoveAt(int index)
    {
      return new Paths(false, _paths.RemoveAt(index));
    }

    public Paths Cull(bool[] pattern)
    {
      return new Paths(false, _paths.Cull(pattern));
    }

    public bool CanSimplify(PathAlignment align)
    {
      // A single path can be simplified only if it is longer than one element and contains a zero,
      // because Simplify strips zeros in that case. With several paths, simplification needs at
      // least one column shared by all of them; an alignment other than Leading or Trailing leaves
      // redundant at 0.
      if (Count == 0) { return false; }

      if (Count == 1)
      {
        if (_paths[0].Length == 1) { return false; }

        return _paths[0].CountElements(0) > 0;
      }

      int redundant = 0;

      switch (align)
      {
        case PathAlignment.Leading:
          LeadingOverlaps(out redundant);
          break;

        case PathAlignment.Trailing:
          TrailingOverlaps(out redundant);
          break;
      }

      return redundant > 0;
    }

    public Paths Simplify(PathAlignment align)
    {
      if (_paths.Length == 0) { return this; }

      if (_paths.Length == 1)
      {
        // Stripping all zeros from a single path. A path of only zeros keeps a single zero, so
        // the result is never left empty.
        if (_paths[0].OnlyZeroes) { return _paths[0].Length == 1 ? this : new Paths(false, new Path(0)); }
        // Returns the same instance when the path holds no zeros to strip.
        if (_paths[0].RemoveElements(0) == _paths[0]) { return this; }
        return new Paths(false, _paths[0].RemoveElements(0));
      }

      switch (align)
      {
        case PathAlignment.Leading:
          return SimplifyLeading();

        case PathAlignment.Trailing:
          return SimplifyTrailing();

        default:
          throw new ArgumentException($"Unrecognised path alignment: {align}");
      }
    }

    private Paths SimplifyLeading()
    {
      var overlaps = LeadingOverlaps(out int redundant);
      // The null check covers the case of no shared columns, which leaves the paths unchanged.
      if (redundant == 0 || overlaps is null) { return this; }

      // If at least one branch is identical on all fields, we must keep at least one value!
      if (redundant == Shortest.Length)
      {
        overlaps = overlaps.ReplaceFirst(PathOverlap.Identical, PathOverlap.Different);
      }

      var paths = RemoveElementsLeading(_paths, overlaps);
      return new Paths(false, paths);
    }

    private Paths SimplifyTrailing()
    {
      var overlaps = TrailingOverlaps(out int redundant);
      if (redundant == 0 || overlaps is null) { return this; }

      // If at least one branch is identical on all fields, we must keep at least one value!
      if (redundant == Shortest.Length)
      {
        // The trailing version keeps the last shared column instead, so the value nearest the
        // right end survives.
        overlaps = overlaps.ReplaceLast(PathOverlap.Identical, PathOverlap.Different);
      }

      var paths = RemoveElementsTrailing(_paths, overlaps);
      return new Paths(false, paths);
    }

    private PathOverlap[] LeadingOverlaps(out int count)
    {
      if (_paths.Length == 0)
      {
        count = 0;
        return new PathOverlap[0];
      }

      if (_leading is not null)
      {
        count = _leadingCount;
        return _leading;
      }

      count = 0;
      // The array covers the longest path, but only the first `shortest` columns can be shared.
      // Each column is compared against path 0. For example, {0;1},{0;2} gives [Identical,
      // Different] with count 1.
      var longest = Longest.Length;
      var shortest = Shortest.Length;

      // Columns beyond the shortest path stay Different and are never removed. Only the
      // first `shortest` columns are compared across all paths.
      var overlaps = ArrayEx.Create(PathOverlap.Different, longest);

      for (var i = 0; i < shortest; i++)
      {
        overlaps[i] = PathOverlap.Identical;
        for (var j = 1; j < _paths.Length; j++)
        {
          if (_paths[0][i] == _paths[j][i]) { continue; }

          overlaps[i] = PathOverlap.Different;
          break;
        }

        if (overlaps[i] == PathOverlap.Identical) { count++; }
      }

      _leading = overlaps;
      _leadingCount = count;

      return overlaps;
    }

    private PathOverlap[] TrailingOverlaps(out int count)
    {
      if (_paths.Length == 0)
      {
        count = 0;
        return new PathOverlap[0];
      }

      if (_trailing is not null)
      {
        count = _trailingCount;
        return _trailing;
      }

      count = 0;
      var longest = Longest.Length;
      var shortest = Shortest.Length;

      var overlaps = ArrayEx.Create(PathOverlap.Different, longest);

      // Paths are aligned at their right ends. Column i of the longest-length frame maps to index
      // i minus that path's shortfall. For example, {1;5},{2;5} gives [Different, Identical], and
      // removing the shared column leaves {1},{2}.
      for (var i = longest - shortest; i < longest; i++)
      {
        overlaps[i] = PathOverlap.Identical;
        for (var j = 1; j < _paths.Length; j++)
        {
          var alignA = i - (longest - _paths[0].Length);
          var alignB = i - (longest - _paths[j].Length);
          if (_paths[0][alignA] == _paths[j][alignB]) { continue; }

          overlaps[i] = PathOverlap.Different;
          break;
        }

        if (overlaps[i] == PathOverlap.Identical) { count++; }
      }

      _trailing = overlaps;
      _trailingCount = count;

      return overlaps;
    }

    /// <summary>
    /// Renumbers the paths into a compact counting sequence, each as long as the longest path. Each
    /// path is compared with the previous one to find the first column where it is larger. That
    /// column in the running sequence is incremented and the columns after it are zeroed. For
    /// example, {0;3},{0;7},{2;1} becomes {0;0},{0;1},{1;0}.
    /// </summary>
    public Paths MakeIncremental()
    {
      if (Count == 0) { return this; }

      if (Count == 1)
      {
        if (First.OnlyZeroes) { return this; }
      }

      var basePath = Path.CreateFromZeroes(Longest.Length);
      // With one path that is not all zeros, the result is a single all-zero path of the same
      // length.
      if (Count == 1) { return new Paths(basePath); }

      var paths = new Path[Count];
      paths[0] = basePath;

      var seq = basePath.ToArray();
      for (var i = 1; i < _paths.Length; i++)
      {
        for (var j = 0; j < basePath.Length; j++)
        {
          var curr = At(_paths[i], j);
          var prev = At(_paths[i - 1], j);

          if (curr > prev)
          {
            seq[j]++;
            seq.SetAll(0, j + 1, seq.Length - j - 1);
            break;
          }

          if (curr < prev)
          {
            throw new InvalidOperationException("Invalid line reached in Paths.MakeIncremental()");
          }
        }

        paths[i] = new Path(seq);
      }

      return new Paths(false, paths);
    }

    /// <summary>
    /// Positions beyond a path's end read as -1, so a shorter path ranks below any value a longer
    /// path holds at that position.
    /// </summary>
    private static int At(Path path, int index)
    {
      if (index < path.Length) { return path[index]; }

      return -1;
    }

    #endregion

    #region private

    /// <summary>
    /// Keeps only the columns flagged Different. Columns past the shortest path are always
    /// Different in the overlap array, so they always survive. A path that would end up empty
    /// raises an exception.
    /// </summary>
    private static Path[] RemoveElementsLeading(Path[] paths, PathOverlap[] overlaps)
    {
      var trim = new Path[paths.Length];
      for (var i = 0; i < paths.Length; i++)
      {
        var path = paths[i];
        var seq = new int[path.Length];

        int index = 0;
        for (var j = 0; j < path.Length; j++)
        {
          if (overlaps[j] != PathOverlap.Different) { continue; }

          seq[index++] = path[j];
        }

        if (index == 0)
        {
          throw new ArgumentException("Overlap array contains too many culling flags.");
        }

        Array.Resize(ref seq, index);
        trim[i] = new Path(seq);
      }

      return trim;
    }

    private static Path[] RemoveElementsTrailing(Path[] paths, PathOverlap[] overlaps)
    {
      var trim = new Path[paths.Length];
      for (var i = 0; i < paths.Length; i++)
      {
        var path = paths[i];
        var seq = new int[path.Length];
        // The correction shifts this path's indices right, so its last element lines up with the
        // last entry of the overlap array.
        int correction = overlaps.Length - path.Length;

        int index = 0;
        for (var j = 0; j < path.Length; j++)
        {
          if (overlaps[correction + j] != PathOverlap.Different) { continue; }

          seq[index++] = path[j];
        }

        if (index == 0)
        {
          throw new ArgumentException("Overlap array contains too many culling flags.");
        }

        Array.Resize(ref seq, index);
        trim[i] = new Path(seq);
      }

      return trim;
    }
    #endregion

    #region IEnumerable
    IEnumerator<Path> IEnumerable<Path>.GetEnumerator()
    {
      return ((IEnumerable<Path>) _paths).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _paths.GetEnumerator();
    }
    #endregion
  }
}
