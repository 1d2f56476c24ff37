using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Collections;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.Data
{
    /// <summary>
    /// Lightweight container class for Paths, for storage, transport or validation.
    /// </summary>
    [IoId("00000000-955f-4788-8d91-8c0271508d9a")]
    public sealed class Paths : IEnumerable<Path>, IStorable
    {
        /// <summary>
        /// An empty (zero length) Paths object.
        /// </summary>
        public static Paths Empty => new Paths(new Path[0]);

        /// <summary>
        /// An single dimensional path object with length 1 containing the {0} path.
        /// </summary>
        public static Paths Zero => new Paths(Path.Zero);

        /// <summary>
        /// Sorted ascending with no duplicates; every public construction path either validates
        /// this or builds from input that already keeps it. Never mutated after construction, which
        /// is what lets the lazy caches below stay valid.
        /// </summary>
        private readonly Path[] _paths;

        /// <summary>
        /// Reads a paths collection from a reader.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public Paths(IReader reader)
        {
            // Stored arrays are re-sorted and checked for duplicates on load rather than trusted
            // to arrive in order.
            var rebuild = FromUnsorted(reader.StorableArray<Path>("Paths"));
            _paths = rebuild._paths;
        }

        void IStorable.Store(IWriter writer) => writer.StorableArray("Paths", _paths);

        /// <summary>
        /// Creates a new paths collection from an IEnumerable. The path enumeration will be weakly validated and re-ordered if it is not already sorted.
        /// </summary>
        /// <param name="paths">Paths to validate and sort.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Paths(IEnumerable<Path> paths) : this(true, paths.ToArray())
        {
        }

        /// <summary>
        /// Creates a new paths collection from a param array. The path enumeration will be weakly validated and re-ordered if it is not already sorted.
        /// </summary>
        /// <param name="paths">Paths to validate and sort.</param>
        public Paths(params Path[] paths) : this(true, paths)
        {
        }

        /// <summary>
        /// Internal constructor for optional path validation.
        /// </summary>
        /// <param name="validate">If true, the collection is validated.</param>
        /// <param name="paths">Ordered collection of paths.</param>
        private Paths(bool validate, params Path[] paths)
        {
            // Null and empty input both give an empty collection, so the params constructor
            // accepts a null array.
            if (paths.IsNullOrEmpty())
            {
                _paths = new Path[0]; 
                return;
            }
            // Copied so later changes to the caller's array cannot break the ordering invariant.
            _paths = paths.Duplicate();
            if (validate)
            {
                // Ordering is checked first; a strictly increasing array cannot hold duplicates,
                // so the uniqueness pass only matters if ordering were relaxed.
                ValidatePathOrdering(_paths);
                ValidatePathUniqueness(_paths);
            }
        }

        private static void ValidatePathOrdering(Path[] paths)
        {
            if (paths.Length < 2)
                return;

            // Uses <= so equal neighbours also fail, making this a strictly-increasing check.
            for (int i = 1; i < paths.Length; i++)
                if (paths[i] <= paths[i - 1])
                    ThrowOrderingViolation();
        }

        private static void ValidatePathUniqueness(Path[] paths)
        {
            if (paths.Length < 2)
                return;

            // Below 16 paths a nested pairwise scan avoids allocating a hash set; above that
            // hashing is cheaper than the quadratic scan.
            if (paths.Length < 16)
            {
                // Starts at 2 and compares each path with all earlier ones, so the pair at indices
                // 0 and 1 is only compared when i is 2 or more. With exactly two paths nothing is
                // compared.
                for (int i = 2; i < paths.Length; i++)
                    for (int j = i - 1; j >= 0; j--)
                        if (paths[i] == paths[j])
                            ThrowUniquenessViolation();
            }
            else
            {
                // Relies on Path equality and hashing agreeing; duplicates collapse and make the
                // count smaller than the array length.
                var hashSet = new HashSet<Path>(paths);
                if (hashSet.Count != paths.Length)
                    ThrowUniquenessViolation();
            }
        }

        private static void ThrowOrderingViolation() => 
            throw new PathException("Paths in trees must be ordered in a strictly increasing fashion.");

        private static void ThrowUniquenessViolation() => 
            throw new PathException("Paths in trees must all be different.");

        /// <summary>
        /// Creates a new path collection from an unsorted enumerable.
        /// </summary>
        /// <param name="paths">Unsorted enumerable of paths (paths are not allowed to repeat).</param>
        /// <returns>Paths object.</returns>
        /// <seealso cref="FromUnsorted{T}"/>
        /// <exception cref="PathException">if paths are not completely unique.</exception>
        /// <exception cref="ArgumentNullException">if <paramref name="paths"/> is null.</exception>
        public static Paths FromUnsorted(IEnumerable<Path> paths) => FromUnsorted<bool>(paths, null, out _);

        /// <summary>
        /// Creates a new path collection from an unsorted enumerable, and sorts an auxiliary array along.
        /// </summary>
        /// <param name="paths">Unsorted enumerable of paths (paths are not allowed to repeat).</param>
        /// <param name="data">Unsorted enumerable of data values.</param>
        /// <param name="sortedData">Sorted array of data values.</param>
        /// <typeparam name="T">Type of data values to pair with paths.</typeparam>
        /// <returns>Paths object.</returns>
        /// <exception cref="PathException">if paths are not completely unique.</exception>
        /// <exception cref="ArgumentNullException">if <paramref name="paths"/> is null.</exception>
        public static Paths FromUnsorted<T>(IEnumerable<Path> paths, IEnumerable<T> data, out T[] sortedData)
        {
            // A null enumerable throws from ToArray, which matches the documented
            // ArgumentNullException.
            var arrP = paths.ToArray();

            if (data is null)
            {
                sortedData = null;
                Array.Sort(arrP);
            }
            else
            {
                sortedData = data.ToArray();
                // Sorts the data array with the paths as keys so each value stays paired with its
                // path. Arrays of different lengths make Array.Sort throw.
                Array.Sort(arrP, sortedData);
            }

            // After sorting, duplicates sit next to each other, so one linear pass finds them.
            for (int i = 1; i < arrP.Length; i++)
                if (arrP[i] == arrP[i - 1])
                {
                    ThrowUniquenessViolation();
                    // Never reached, because the call above always throws; it only satisfies the
                    // compiler.
                    return null;
                }

            // Validation is skipped because the array was just sorted and checked above.
            return new Paths(false, arrP);
        }

        /// <summary>
        /// Creates a new path collection from a list of unsorted and possibly repeating paths. 
        /// Duplicates are removed.
        /// </summary>
        /// <param name="paths">Unsorted, possibly repeating enumerable of paths.</param>
        /// <returns>Paths object, guaranteed to be sorted and unique.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="paths"/> is null.</exception>
        public static Paths FromUnchecked(IEnumerable<Path> paths)
        {
            var hashSet = new HashSet<Path>();

            // Null paths are dropped silently rather than rejected.
            foreach (var path in paths)
                if (path != null)
                    hashSet.Add(path);

            var arrP = hashSet.ToArray();

            Array.Sort(arrP);

            // Goes through the validating constructor even though the input is already sorted and
            // distinct, so each result is checked a second time.
            return new Paths(arrP);
        }

        /// <summary>
        /// Creates a Paths collection that represents a single branch with numerically increasing paths.
        /// </summary>
        /// <param name="count">Number of paths to create in total.</param>
        /// <param name="template">Starting path whose index will be increased.</param>
        /// <param name="index">Numeric index to increase.</param>
        /// <returns></returns>
        public static Paths CreateConsecutive(int count, Path template, int index)
        {
            // A negative count throws here. Zero gives an empty collection.
            var paths = new Path[count];

            for (int i = 0; i < paths.Length; i++)
                paths[i] = template.Offset(index, i);

            return new Paths(false, paths);
        }

        /// <summary>
        /// Append a path suffix to a collection of paths.
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static Paths operator +(Paths paths, int suffix)
        {
            // A suffix can move a path past a longer path it is a prefix of, so the result is
            // re-sorted.
            var arrP = paths._paths.Convert(p => p + suffix);
            return FromUnsorted(arrP);
        }

        /// <summary>
        /// Append a path suffix to a collection of paths.
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">if <paramref name="suffix"/> is null.</exception>
        public static Paths operator +(Paths paths, Path suffix)
        {
            if (suffix is null)
                throw new ArgumentNullException(nameof(suffix));

            var arrP = paths._paths.Convert(p => p + suffix);
            return FromUnsorted(arrP);
        }

        /// <summary>
        /// Prepend a collection of paths with a path prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static Paths operator +(int prefix, Paths paths)
        {
            // Validation is skipped because a shared prefix keeps the original order and
            // distinctness.
            var arrP = paths._paths.Convert(p => prefix + p);
            return new Paths(false, arrP);
        }

        /// <summary>
        /// Prepend a collection of paths with a path prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">if <paramref name="prefix"/> is null.</exception>
        public static Paths operator +(Path prefix, Paths paths)
        {
            if (prefix is null)
                throw new ArgumentNullException(nameof(prefix));

            var arrP = paths._paths.Convert(p => prefix + p);
            return new Paths(false, arrP);
        }

        /// <summary>
        /// Determine equivalence between two sets of paths.
        /// </summary>
        /// <param name="a">Left hand side of equality.</param>
        /// <param name="b">Right hand side of equality.</param>
        /// <returns>True if the sets contain the same paths, in the same order, else false.</returns>
        public static bool operator ==(Paths a, Paths b)
        {
            if (a is null && b is null)
                return true;

            if (a is null)
                return false;

            if (b is null)
                return false;

            // Paths are stored sorted, so an element-by-element comparison is the same as set
            // equality.
            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Determine inequivalence between two sets of paths.
        /// </summary>
        /// <param name="a">Left hand side of inequality.</param>
        /// <param name="b">Right hand side of inequality.</param>
        /// <returns>True if the sets do not contain exactly the same paths in the same order, else false.</returns>
        public static bool operator !=(Paths a, Paths b)
        {
            if (a is null && b is null)
                return false;

            if (a is null || b is null)
                return true;

            if (a.Length != b.Length)
                return true;

            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return true;

            return false;
        }

        /// <summary>
        /// Determines copy-by-value equality between this and another object.
        /// </summary>
        /// <param name="obj">Other object.</param>
        /// <returns>True if <paramref name="obj"/> is a Paths object and matches this one.</returns>
        public override bool Equals(object obj)
        {
            return obj is Paths paths && this == paths;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            var hash = Length.GetHashCode();
            for (int i = 0; i < _paths.Length; i++)
                hash ^= _paths[i].GetHashCode() * Maths.NthPrime(i);
            return hash;
        }

        /// <summary>
        /// Create a new path by resolving an integer index with a given path collection using <see cref="PathsIndexing.Implied" /> indexing.
        /// </summary>
        /// <param name="paths">Set of paths to resolve from.</param>
        /// <param name="index">Index to resolve.</param>
        /// <returns>New resolved path. Not part of the original collection.</returns>
        internal static Path ResolveImpliedPath(Path[] paths, int index)
        {
            if (index < 0)
                throw new IndexOutOfRangeException("Index may not be negative.");

            // With no paths, index n resolves to the single-element path {n}.
            if (paths.Length == 0)
                return new Path(index);

            var ultimate = paths.Length;

            // Inside range, the stored path is returned as is.
            if (index < ultimate)
                return paths[index];

            ultimate--;

            // Past the end, the last path is incremented by the overshoot; with 3 paths and index
            // 5, the last path is incremented by 3.
            return paths[ultimate].Increment(index - ultimate);
        }

        // **** ACCESSORS ****

        /// <inheritdoc cref="List{T}.Count" />
        public int Length => _paths.Length;

        /// <inheritdoc cref="List{T}.this[int]" />
        /// <exception cref="IndexOutOfRangeException">if <paramref name="index"/> is out-of-range.</exception>
        public Path this[int index] => _paths[index];

        /// <summary>
        /// Gets the path at the given index using the given method.
        /// </summary>
        /// <param name="index">Integer path index.</param>
        /// <param name="method">Indexing method.</param>
        /// <returns></returns>
        public Path this[int index, PathsIndexing method]
        {
            get
            {
                switch (method)
                {
                    case PathsIndexing.Null:
                        if (index < 0 || index >= Length)
                            return null;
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

        /// <summary>
        /// Gets the first-sorting path in the set.
        /// </summary>
        public Path First => _paths.Length > 0 ? _paths[0] : null;

        /// <summary>
        /// Gets the last-sorting path in the set.
        /// </summary>
        public Path Last => _paths.Length > 0 ? _paths[_paths.Length - 1] : null;

        /// <summary>
        /// Lazy caches of indices into _paths, with -1 meaning not yet computed. The collection
        /// never changes, so once set they stay correct.
        /// </summary>
        private int _shortest = -1, _longest = -1;

        /// <summary>
        /// Gets the shortest path in the set (length is calculated as total number of elements in all branches).
        /// </summary>
        public Path Shortest
        {
            get
            {
                if (_paths.Length == 0)
                    return null;

                if (_shortest < 0)
                {
                    int index = 0;
                    int length = _paths[index].Length;
                    // Strict < keeps the earliest of several equally short paths.
                    for (int i = 1; i < _paths.Length; i++)
                        if (_paths[i].Length < length)
                        {
                            index = i;
                            length = _paths[i].Length;
                        }

                    _shortest = index;
                }
                return _paths[_shortest];
            }
        }

        /// <summary>
        /// Gets the longest path in the set (length is calculated as total number of elements in all branches).
        /// </summary>
        public Path Longest
        {
            get
            {
                if (_paths.Length == 0)
                    return null;

                if (_longest < 0)
                {
                    int index = _paths.Length - 1;
                    int length = _paths[index].Length;
                    // Scans backwards with strict >, so ties resolve to the latest path among the
                    // longest ones.
                    for (int i = _paths.Length - 2; i >= 0; i--)
                        if (_paths[i].Length > length)
                        {
                            index = i;
                            length = _paths[i].Length;
                        }

                    _longest = index;
                }
                return _paths[_longest];
            }
        }

        /// <summary>
        /// Iterates through the paths in their stored order.
        /// </summary>
        public IEnumerable<Path> Forwards
        {
            get
            {
                for (int i = 0; i < _paths.Length; i++)
                    yield return _paths[i];
            }
        }
        /// <summary>
        /// Iterates through the paths in the reverse of their stored order.
        /// </summary>
        public IEnumerable<Path> Backwards
        {
            get
            {
                for (int i = _paths.Length - 1; i >= 0; i--)
                    yield return _paths[i];
            }
        }

        /// <summary>
        /// Convert the path data to a string representation of its contents.
        /// </summary>
        /// <returns>String representation of contents.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var path in _paths)
                sb.AppendLine(path.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Create a new path collection by appending a new sorted-highest path to the existing one.
        /// </summary>
        /// <param name="path">Sorted-highest path to add.</param>
        /// <returns>New path collection that contains <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="path"/> is null.</exception>
        /// <exception cref="ArgumentException">if <paramref name="path"/> doesn't sort higher than the current highest path.</exception>
        public Paths Append(Path path)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));

            if (_paths.Length == 0)
                return new Paths(false, path);

            // Requiring a strictly higher path keeps the array sorted and unique without a full
            // revalidation.
            if (path <= Last)
                throw new ArgumentException("Appended path must sort higher than the current ultimate path.");

            var newPaths = _paths.Append(path);
            return new Paths(false, newPaths);
        }

        /// <summary>
        /// Create a new paths collection by inserting a new unique path.
        /// </summary>
        /// <param name="path">New unique path.</param>
        /// <returns>New paths collection.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="path"/> is null.</exception>
        /// <exception cref="PathException">if <paramref name="path"/> already exists.</exception>
        public Paths Insert(Path path)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));

            if (_paths.Length == 0)
                return new Paths(false, path);

            // A binary search is correct only because _paths is kept sorted.
            var i = Array.BinarySearch(_paths, path);
            if (i >= 0)
                ThrowUniquenessViolation();

            // The complement of a negative BinarySearch result is the insertion point that keeps
            // the order.
            var newPaths = _paths.Insert(~i, path);
            return new Paths(false, newPaths);
        }

        /// <summary>
        /// Adds a new path to the collection if it doesn't already exist. Existing paths are ignored.
        /// </summary>
        /// <param name="path">Path to ensure.</param>
        /// <returns>Paths collection containing (or not containing) <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="path"/> is null.</exception>
        public Paths Ensure(Path path)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));

            if (_paths.Length == 0)
                return new Paths(false, path);

            var i = Array.BinarySearch(_paths, path);
            // Returns the same instance when nothing changes, so callers can compare by reference.
            if (i >= 0)
                return this;

            var newPaths = _paths.Insert(~i, path);
            return new Paths(false, newPaths);
        }

        /// <summary>
        /// Finds the index of a given path.
        /// </summary>
        /// <param name="path">Path to find.</param>
        /// <returns>
        /// (0 .. Length-1) if the path exists in the set.
        /// <para>-1 if the path does not exist in the set or is null.</para>
        /// </returns>
        public int Index(Path path)
        {
            if (path is null)
                return -1;

            // Missing paths give a negative complement from BinarySearch; clipping maps every such
            // value to -1.
            return Array.BinarySearch(_paths, path).Clip(-1, int.MaxValue);
        }

        /// <summary>
        /// Determines whether a path exists in the collection.
        /// </summary>
        /// <param name="path">Path to check for existance.</param>
        /// <returns>True if the path exists, else false.</returns>
        public bool Exists(Path path) => Index(path) >= 0;

        /// <summary>
        /// Create a new path collection where all the specified path has been removed.
        /// </summary>
        /// <param name="path">Path to remove.</param>
        /// <returns>New path collection that does not contain <paramref name="path"/>.</returns>
        public Paths Remove(Path path)
        {
            var i = Index(path);
            if (i < 0)
                return this;
            return RemoveAt(i);
        }

        /// <summary>
        /// Create a new path collection without the element at a given index.
        /// </summary>
        /// <param name="index">Index of path to remove.</param>
        /// <returns>New path collection.</returns>
        public Paths RemoveAt(int index)
        {
            // Removing an element cannot break order or uniqueness, so validation is skipped.
            var newPaths = _paths.RemoveAt(index);
            return new Paths(false, newPaths);
        }

        /// <summary>
        /// Create a new path collection from the current collection, omitting any elements that correspond to culled booleans. True values cull, False values passthrough.
        /// </summary>
        /// <param name="pattern">Pattern to judge paths against.</param>
        /// <returns>A new reff object where all the paths that corresponded to 'true' values in the culling pattern have been removed.</returns>
        /// <exception cref="ArgumentException">if the culling pattern does not correspond in length to the path collection.</exception>
        /// <exception cref="ArgumentNullException">if <paramref name="pattern"/> is <see langword="null"/>.</exception>
        public Paths Cull(bool[] pattern)
        {
            // Pattern length and null checks are left to the Cull extension, as documented above.
            var newPaths = _paths.Cull(pattern);
            return new Paths(false, newPaths);
        }

        // **** MANIPULATORS ****

        /// <summary>
        /// Queries whether the collection can be simplified in a given way.
        /// </summary>
        /// <param name="align">Align mode to test against.</param>
        /// <returns>True if the set can be simplified, false otherwise.</returns>
        public bool CanSimplify(PathAlignment align)
        {
            if (Length == 0)
                return false;

            // A single path can be simplified only when it has more than one element and removing
            // element 0 removes something.
            if (Length == 1)
            {
                if (_paths[0].Length == 1)
                    return false;
                return _paths[0].CountElements(0) > 0;
            }

            // Any align value other than Leading or Trailing leaves n at 0 and reports false,
            // whereas Simplify throws for such values.
            var n = 0;
            if (align == PathAlignment.Leading)
                LeadingOverlaps(out n);
            else if (align == PathAlignment.Trailing)
                TrailingOverlaps(out n);

            return n > 0;
        }

        /// <inheritdoc cref="PathSet.Simplify"/>
        public Paths Simplify(PathAlignment align)
        {
            if (_paths.Length == 0)
                return this;

            if (_paths.Length == 1)
            {
                // Calls RemoveElements(0) twice; the first call only tests whether it changes the
                // path. A path of only zeros keeps a single zero.
                if (_paths[0].OnlyZeroes)
                    return _paths[0].Length == 1 ? this : new Paths(false, new Path(0));
                if (_paths[0].RemoveElements(0) == _paths[0])
                    return this;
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
            PathOverlap[] overlaps;
            int count;

            overlaps = LeadingOverlaps(out count);

            if (count == 0 || overlaps is null)
                return this;

            // When every element of the shortest path is shared, removing all of them would leave
            // an empty path, so the first shared position is kept.
            if (count == Shortest.Length)
                overlaps = overlaps.ReplaceFirst(PathOverlap.Identical, PathOverlap.Different);

            return new Paths(false, RemoveElementsLeading(_paths, overlaps));
        }

        private Paths SimplifyTrailing()
        {
            PathOverlap[] overlaps;
            int count;

            overlaps = TrailingOverlaps(out count);

            if (count == 0 || overlaps is null)
                return this;

            // Same rule as leading: the last shared position is kept so no path becomes empty.
            if (count == Shortest.Length)
                overlaps = overlaps.ReplaceLast(PathOverlap.Identical, PathOverlap.Different);

            return new Paths(false, RemoveElementsTrailing(_paths, overlaps));
        }

        private PathOverlap[] _leading = null;
        private int _leadingCount = 0;

        /// <summary>
        /// Marks, from the front, which positions hold the same number in every path. Positions
        /// past the shortest length stay Unknown and count as removable only when marked Different.
        /// The result is cached because the collection is immutable.
        /// </summary>
        private PathOverlap[] LeadingOverlaps(out int count)
        {
            if (_paths.Length == 0)
            {
                count = 0;
                return new PathOverlap[0];
            }

            if (_leading is object)
            {
                count = _leadingCount;
                return _leading;
            }

            // Set up array
            count = 0;
            var n = Longest.Length; // <-- This is the index to end on
            var m = Shortest.Length; // <-- This is the index to stop counting at
            // The array is as long as the longest path so RemoveElementsLeading can index it by
            // each path's own positions.
            var overlaps = ArrayEx.Create(PathOverlap.Unknown, n);

            for (int i = 0; i < m; i++)
            {
                overlaps[i] = PathOverlap.Identical;
                for (int j = 1; j < _paths.Length; j++)
                {
                    // Check equality at all branches for a given index.
                    if (_paths[0][i] != _paths[j][i])
                    {
                        overlaps[i] = PathOverlap.Different;
                        break;
                    }
                }

                if (overlaps[i] == PathOverlap.Identical)
                    count++;
            }

            _leading = overlaps;
            _leadingCount = count;
            return overlaps;
        }

        private PathOverlap[] _trailing = null;
        private int _trailingCount = 0;

        private PathOverlap[] TrailingOverlaps(out int count)
        {

            if (_paths.Length == 0)
            {
                count = 0;
                return new PathOverlap[0];
            }
            if (_trailing is object)
            {
                count = _trailingCount;
                return _trailing;
            }

            // Set up array
            count = 0;
            var n = Longest.Length; // <-- This is the index to end on
            var m = Shortest.Length; // <-- This is the index to stop counting at
            var overlaps = ArrayEx.Create(PathOverlap.Unknown, n);

            // Paths are aligned at their ends. Index i in the overlap array maps to i - (n -
            // length) in each path, so only the last m positions of the longest frame are
            // compared.
            for (int i = n - m; i < n; i++)
            {
                overlaps[i] = PathOverlap.Identical;
                for (int j = 1; j < _paths.Length; j++)
                {
                    // Check equality at all branches for a given index.
                    var aIndex = i - (n - _paths[0].Length);
                    var bIndex = i - (n - _paths[j].Length);
                    if (_paths[0][aIndex] != _paths[j][bIndex])
                    {
                        overlaps[i] = PathOverlap.Different;
                        break;
                    }
                }

                if (overlaps[i] == PathOverlap.Identical)
                    count++;
            }

            _trailing = overlaps;
            _trailingCount = count;
            return overlaps;
        }

        // **************** INCREMENTAL ALIGNMENT

        /// <summary>
        /// Replaces non-unique paths with unique numbering. Ordering is preserved.
        /// </summary>
        /// <remarks>
        /// The new number increments will be pushed to the end of the paths.
        /// </remarks>
        /// <returns>New path collection.</returns>
        public Paths MakeIncremental()
        {
            if (Length == 0)
                return this;

            if (Length == 1 && First.OnlyZeroes)
                return this;

            // Renumbering starts from an all-zero path as long as the longest path. A single path
            // that is not all zeroes becomes that zero path.
            var first = Path.CreateFromZeroes(Longest.Length);

            if (Length == 1)
                return new Paths(first);

            var results = new Path[Length];
            results[0] = first;

            var currentPath = first.ToArray();
            for (int i = 1; i < _paths.Length; i++)
            {
                for (int n = 0; n < first.Length; n++)
                {
                    // Positions beyond a shorter path read as -1, so a longer path sorts after its
                    // own prefix.
                    var newNum = At(_paths[i], n);
                    var oldNum = At(_paths[i - 1], n);

                    if (newNum > oldNum)
                    {
                        // At the first position where the path grows, that position increases and
                        // all later positions reset to zero. For example, after {0;1}, a change at
                        // position 0 gives {1;0}.
                        currentPath[n]++;
                        currentPath.SetAll(0, n + 1, currentPath.Length - n - 1);
                        break;
                    }
                    else if (newNum < oldNum)
                        throw new InvalidOperationException(
                            "Invalid line reached in " + nameof(Paths) + "." + nameof(MakeIncremental) + "()");
                }

                // currentPath is reused across iterations, so each result needs its own Path built
                // from it.
                results[i] = new Path(currentPath);
            }

            return new Paths(false, results);
        }

        private static int At(Path path, int index) => index < path.Length ? path[index] : -1;

        // **** UTILITIES ****

        /// <remarks>Paths array is null-checked, culling array is not.</remarks>
        private static Path[] RemoveElementsLeading(Path[] paths, PathOverlap[] overlaps)
        {
            var results = new Path[paths.Length];

            for (int i = 0; i < paths.Length; i++)
            {
                var original = paths[i];
                var newArray = new int[original.Length];
                var index = 0;
                for (int j = 0; j < original.Length; j++)
                {
                    // Positions marked Identical are removed. Unknown positions past the
                    // shortest path are kept along with Different ones.
                    if (overlaps[j] != PathOverlap.Identical)
                        newArray[index++] = original[j];
                }
                // A path losing every element would be empty, which the shared-position adjustment
                // in SimplifyLeading is meant to prevent.
                if (index == 0)
                    throw new ArgumentException("Overlap array contains too many culling flags.");
                Array.Resize(ref newArray, index);

                results[i] = new Path(newArray);
            }

            return results;
        }

        /// <remarks>Paths array is null-checked, culling array is not.</remarks>
        private static Path[] RemoveElementsTrailing(Path[] paths, PathOverlap[] overlaps)
        {
            var results = new Path[paths.Length];

            for (int i = 0; i < paths.Length; i++)
            {
                var original = paths[i];
                var newArray = new int[original.Length];
                // Shorter paths are right-aligned against the overlap array, so their first
                // element maps to offset overlaps.Length - original.Length.
                var indexPass = overlaps.Length - original.Length;
                var index = 0;
                for (int j = 0; j < original.Length; j++)
                {
                    if (overlaps[indexPass + j] == PathOverlap.Different)
                        newArray[index++] = original[j];
                }
                if (index == 0)
                    throw new ArgumentException("Overlap array contains too many culling flags.");
                Array.Resize(ref newArray, index);

                results[i] = new Path(newArray);
            }

            return results;
        }

        IEnumerator<Path> IEnumerable<Path>.GetEnumerator() => (_paths as IEnumerable<Path>).GetEnumerator();
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _paths.GetEnumerator();
    }
}
