using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using GrasshopperIO;

namespace Grasshopper2.Data
{
    [IoId("00000000-4edf-4b84-8cc9-4112a11949d4")]
    public sealed class Path : IComparable<Path>, IEquatable<Path>, IStorable
    {
        /// <summary>
        /// The element array is never exposed directly; every member that hands out or changes
        /// elements works on a copy, which keeps instances immutable and the cached hash valid.
        /// </summary>
        private readonly int[] _path;
        /// <summary>
        /// Cached once at construction because the elements never change; equality checks it first
        /// as a fast rejection before comparing element by element.
        /// </summary>
        private readonly int _hash;
        private const string IoPathKey = "Path";

        /// <summary>
        /// Gets a path consisting of a single item, 0.
        /// </summary>
        public static readonly Path Zero = new Path(new[] { 0 }, false);

        /// <summary>
        /// Gets a path consisting of two items, both 0.
        /// </summary>
        public static readonly Path ZeroZero = new Path(new[] { 0, 0 }, false);

        /// <summary>
        /// Create a path filled with zeroes.
        /// </summary>
        public static Path CreateFromZeroes(int length)
        {
            // A length of zero or less cannot produce a valid path and is rejected by validation
            // in the public constructor.
            return new Path(ArrayEx.Create(0, length));
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="Path"/> class.
        /// </summary>
        /// <param name="pathElements">Collection of path elements on which to base new path.</param>
        public Path(IEnumerable<int> pathElements)
            : this(pathElements.ToArrayUnsafe())
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="Path"/> class.
        /// </summary>
        /// <param name="pathElements">Collection of path elements on which to base new path.</param>
        public Path(params int[] pathElements)
            : this(pathElements.Duplicate(), true)
        {
        }

        /// <summary>
        /// Internal constructor that takes ownership of the given array without copying it. Callers
        /// passing validate=false must guarantee the array is non-empty and free of negative
        /// values, and must not keep or modify the array afterwards.
        /// </summary>
        private Path(int[] path, bool validate)
        {
            _path = path;
            // The hash is computed before validation runs, so an invalid array still throws from
            // the constructor rather than producing an instance.
            _hash = _path.OrderedHash();

            if (validate)
                ValidatePath(_path);
        }

        /// <summary>
        /// A path must contain at least one element and every element must be zero or greater;
        /// anything else throws.
        /// </summary>
        private static void ValidatePath(ICollection<int> path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (path.Count == 0)
                throw new ArgumentException("A path requires at least a single element.");

            foreach (var element in path)
            {
                if (element < 0)
                    throw new NegativePathIndexException();
            }
        }

        /// <summary>
        /// Attempts to parse a string into a new instance of a <see cref="Path"/> class.
        /// </summary>
        /// <param name="text">Text to interpret into a new instance.</param>
        /// <returns>Parsing result upon completion.</returns>
        public static Result<Path> TryParse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // Null text is reported as an empty string so the failure result always carries a
                // non-null source.
                return Result<Path>.Fail("Path description may not be empty.",
                    text ?? string.Empty, 0, int.MaxValue);
            }

            // Successful parses are cached by their exact text, so repeated parsing of the same
            // string returns the same instance. Failed parses are never cached and are
            // re-interpreted every time.
            Path path;
            lock (_parserCache)
            {
                if (_parserCache.TryGetValue(text, out path))
                    return Result<Path>.Succeed(path, text, 0, int.MaxValue);
            }

            try
            {
                var fragments = Fragments.Create(text, Fragmentation.Default);
                var result = Interpret.Path(fragments);
                if (!result.Success)
                    return result;

                path = result.Value!;
                // Another thread may have cached the same text in the meantime; the indexer
                // overwrites that entry instead of throwing.
                lock (_parserCache)
                    _parserCache[text] = path;
                return result;
            }
            catch (Exception e)
            {
                // Any exception thrown while fragmenting or interpreting becomes a failed result,
                // so TryParse itself never throws for non-empty input.
                return Result<Path>.Fail(e.Message, text, 0, int.MaxValue);
            }
        }

        /// <summary>
        /// Shared static state guarded by locking on itself, and it is never cleared, so it grows with every
        /// distinct successfully parsed string.
        /// </summary>
        private static readonly SortedDictionary<string, Path> _parserCache = new SortedDictionary<string, Path>();

        /// <summary>
        /// Attempt to parse a path pattern.
        /// </summary>
        public static Result<(Fragments[] mask, Fragments axis)> ParsePattern(string text)
        {
            var fragments = Fragments.Create(text, Fragmentation.Default);
            return Interpret.PathPattern(fragments);
        }

        #region operators

        /// <summary>
        /// Verifies if two paths are structurally equivalent.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>True if both paths are structurally equivalent, and False otherwise.</returns>
        public static bool operator ==(Path a, Path b)
        {
            var argNull = (object)a == null;
            var bNull = (object)b == null;

            if (argNull)
                return bNull;
            if (bNull)
                return false;
            // Equal paths always have equal hashes, so a mismatch proves inequality without
            // walking the elements. Equal hashes still need the full comparison below.
            if (a._hash != b._hash)
                return false;
            if (a.Length != b.Length)
                return false;

            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Verifies if two paths are not structurally equivalent.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>
        /// True if both paths are not structurally equivalent, and False otherwise.
        /// </returns>
        public static bool operator !=(Path a, Path b)
        {
            var argNull = (object)a == null;
            var bNull = (object)b == null;

            // Two null references are equal, so != is false only when both are null.
            if (argNull)
                return !bNull;
            if (bNull)
                return true;
            if (a._hash != b._hash)
                return true;
            if (a.Length != b.Length)
                return true;

            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares if the first path is smaller than the second path.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>True if the first path is smaller than the second path, and false otherwise.</returns>
        public static bool operator <(Path a, Path b)
        {
            if ((object)a == null)
                throw new ArgumentNullException(nameof(a));
            if ((object)b == null)
                throw new ArgumentNullException(nameof(b));

            return a.CompareTo(b) < 0;
        }

        /// <summary>
        /// Compares if the first path is smaller than or equal to the second path.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>
        /// True if the first path is smaller than or equal to the second path, and false otherwise.
        /// </returns>
        public static bool operator <=(Path a, Path b)
        {
            if ((object)a == null)
                throw new ArgumentNullException(nameof(a));
            if ((object)b == null)
                throw new ArgumentNullException(nameof(b));

            return a.CompareTo(b) <= 0;
        }

        /// <summary>
        /// Compares if the first path is greater than to the second path.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>
        /// True if the first path is greater than to the second path, and false otherwise.
        /// </returns>
        public static bool operator >(Path a, Path b)
        {
            if ((object)a == null)
                throw new ArgumentNullException(nameof(a));
            if ((object)b == null)
                throw new ArgumentNullException(nameof(b));

            return a.CompareTo(b) > 0;
        }

        /// <summary>
        /// Compares if the first path is greater than to or equal to the second path.
        /// </summary>
        /// <param name="a">First path to compare.</param>
        /// <param name="b">Second path to compare.</param>
        /// <returns>
        /// True if the first path is greater than to or equal to the second path, and false otherwise.
        /// </returns>
        public static bool operator >=(Path a, Path b)
        {
            if ((object)a == null)
                throw new ArgumentNullException(nameof(a));
            if ((object)b == null)
                throw new ArgumentNullException(nameof(b));

            return a.CompareTo(b) >= 0;
        }

        /// <summary>
        /// Appends an item at the end of the path.
        /// </summary>
        /// <param name="path">Path to append to.</param>
        /// <param name="item">Item to append.</param>
        /// <returns>A path that has been appended.</returns>
        public static Path operator +(Path path, int item)
        {
            // A null path plus an item builds a single-element path through the validating
            // constructor, so a negative item still throws.
            return path is null
                ? new Path(new[] { item })
                : path.AppendElement(item);
        }

        /// <summary>
        /// Prepends an item at the start of the path.
        /// </summary>
        /// <param name="item">Item to prepend.</param>
        /// <param name="path">Path to prepend to.</param>
        /// <returns>A path that has been prepended.</returns>
        public static Path operator +(int item, Path path)
        {
            return path is null
                ? new Path(new[] { item })
                : path.PrependElement(item);
        }

        /// <summary>
        /// Concatenates two paths, with a null operand treated as absent. Both operands are already
        /// valid paths, so the joined array needs no revalidation. Example: {1;2} + {3} gives
        /// {1;2;3}.
        /// </summary>
        public static Path operator +(Path a, Path b)
        {
            if (a is null && b is null)
                throw new ArgumentException("Path addition only works if both paths are not null.");
            if (a is null)
                return b;
            if (b is null)
                return a;

            var path = new int[a.Length + b.Length];
            Array.Copy(a._path, 0, path, 0, a.Length);
            Array.Copy(b._path, 0, path, a.Length, b.Length);

            return new Path(path, false);
        }

        /// <summary>
        /// Multiply path coefficients by an integer factor.
        /// </summary>
        /// <param name="path">Path on which to operator.</param>
        /// <param name="factor">Factor to multiply by.</param>
        /// <returns>A new path with factored path indexes.</returns>
        public static Path operator *(Path path, int factor)
        {
            // A factor of zero is allowed and yields a path of all zeroes, which is still valid.
            // Large factors can overflow an element into a negative value, and that result is not
            // revalidated.
            if (factor < 0)
                throw new ArgumentException("Only non-negative factors are allowed.");

            var result = path._path.Duplicate();
            for (var i = 0; i < result.Length; i++)
                result[i] *= factor;

            return new Path(result, false);
        }

        /// <summary>
        /// Implicit conversion to an integer array.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>An integer array.</returns>
        public static implicit operator int[](Path value)
        {
            // Hands out a copy, so callers cannot mutate the path through the returned array. A
            // null path converts to a null array.
            return value?.ToArray();
        }

        /// <summary>
        /// Implicit conversion from an integer to a path.
        /// </summary>
        /// <param name="a">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path(int a)
        {
            if (a < 0)
                throw new ArgumentOutOfRangeException(nameof(a));
            return new Path(a);
        }

        /// <summary>
        /// Implicit conversion from a <see cref="ValueTuple{T1,T2}"/> to path.
        /// </summary>
        /// <param name="tuple">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path((int, int) tuple)
        {
            return new Path(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Implicit conversion from a <see cref="ValueTuple{T1,T2,T3}"/> to path.
        /// </summary>
        /// <param name="tuple">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path((int, int, int) tuple)
        {
            return new Path(tuple.Item1, tuple.Item2, tuple.Item3);
        }

        /// <summary>
        /// Implicit conversion from a <see cref="ValueTuple{T1,T2,T3,T4}"/> to path.
        /// </summary>
        /// <param name="tuple">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path((int, int, int, int) tuple)
        {
            return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
        }

        /// <summary>
        /// Implicit conversion from a <see cref="ValueTuple{T1,T2,T3,T4,T5}"/> to path.
        /// </summary>
        /// <param name="tuple">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path((int, int, int, int, int) tuple)
        {
            return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        /// <summary>
        /// Implicit conversion from a <see cref="ValueTuple{T1,T2,T3,T4,T5,T6}"/> to path.
        /// </summary>
        /// <param name="tuple">Value to convert.</param>
        /// <returns>A new path.</returns>
        public static implicit operator Path((int, int, int, int, int, int) tuple)
        {
            return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, tuple.Item6);
        }

        #endregion

        #region IComparable<Path>

        /// <inheritdoc />
        public int CompareTo(Path other)
        {
            // Any path sorts after null.
            if ((object)other == null)
                return 1;

            var thisLength = Length;
            var otherLength = other.Length;

            // Ordering is element by element; when one path is a prefix of the other, the shorter
            // path sorts first. Example: {1;2} is less than {1;2;0}, and {1;3} is greater than
            // {1;2;5}.
            var maxLength = Math.Max(thisLength, otherLength);
            for (var i = 0; i < maxLength; i++)
            {
                if (i == thisLength)
                    return -1;
                if (i == otherLength)
                    return 1;

                var comparison = _path[i].CompareTo(other._path[i]);

                if (comparison != 0)
                    return comparison;
            }

            return 0;
        }

        #endregion

        #region IEquatable<Path>

        /// <inheritdoc />
        public bool Equals(Path other)
        {
            return this == other;
        }

        #endregion

        #region object

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Only another Path can be equal; every other object type, and null, gives false.
            return obj is Path x
                   && Equals(x);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return _hash;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return ToString("{", "}", ";");
        }

        /// <summary>
        /// Formats the path for display purposes.
        /// </summary>
        /// <param name="pathOpenSymbol">Symbol to prepend before elements.</param>
        /// <param name="pathCloseSymbol">Symbol to append after elements.</param>
        /// <param name="pathSeparatorSymbol">Separator symbol between elements.</param>
        /// <returns>A decorated string representation of the path.</returns>
        public string ToString(string pathOpenSymbol, string pathCloseSymbol, string pathSeparatorSymbol)
        {
            if (pathOpenSymbol == null)
                pathOpenSymbol = string.Empty;
            if (pathCloseSymbol == null)
                pathCloseSymbol = string.Empty;
            if (pathSeparatorSymbol == null)
                pathSeparatorSymbol = string.Empty;

            var inner = string.Join(pathSeparatorSymbol, _path);
            return pathOpenSymbol + inner + pathCloseSymbol;
        }

        /// <summary>
        /// Formats arbitrary strings as if they were path elements, using the same default symbols
        /// as ToString. Example: "a" and "b" give {a;b}.
        /// </summary>
        public static string FormatPathLikeString(IEnumerable<string> elements)
        {
            return FormatPathLikeString(elements, "{", "}", ";");
        }

        public static string FormatPathLikeString(IEnumerable<string> elements, string pathOpenSymbol,
            string pathCloseSymbol, string pathSeparatorSymbol)
        {
            if (pathOpenSymbol == null)
                pathOpenSymbol = string.Empty;
            if (pathCloseSymbol == null)
                pathCloseSymbol = string.Empty;
            if (pathSeparatorSymbol == null)
                pathSeparatorSymbol = string.Empty;

            string[] x;

            // A null collection is formatted as one empty element, which with the defaults gives
            // {}.
            if (elements is null)
                x = new[] { string.Empty };
            else
            {
                x = elements.ToArray();

                for (var i = 0; i < x.Length; i++)
                    if (x[i] == null)
                        x[i] = string.Empty;
            }

            var inner = string.Join(pathSeparatorSymbol, x);

            return pathOpenSymbol + inner + pathCloseSymbol;
        }

        #endregion

        #region PATH MEMBERS

        /// <summary>
        /// Number of items in this path.
        /// </summary>
        public int Length => _path.Length;

        /// <summary>
        /// Gets an item in this path.
        /// </summary>
        /// <param name="index">Index of the item to fetch.</param>
        public int this[int index] => _path[index];

        /// <summary>
        /// Gets the last item in the path.
        /// </summary>
        public int LastElement => _path[_path.Length - 1];

        /// <summary>
        /// If this path uses only zeroes as elements, then this function returns True.
        /// </summary>
        public bool OnlyZeroes
        {
            get
            {
                for (var i = 0; i < _path.Length; i++)
                {
                    if (_path[i] != 0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Convert to an integer array.
        /// </summary>
        public int[] ToArray()
        {
            return _path.Duplicate();
        }
        
        /// <summary>
        /// Verify if this path starts with the same elements as another path.
        /// </summary>
        /// <param name="elements">Path elements to verify.</param>
        /// <returns>True if both paths have the same opening elements, False otherwise.</returns>
        public bool StartsWith(params int[] elements)
        {
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));
            // An empty element list is a prefix of every path, so it returns true.
            if (elements.Length > Length)
                return false;

            for (var i = 0; i < elements.Length; i++)
            {
                if (elements[i] != _path[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Verify if this path ends with the same elements as another path.
        /// </summary>
        /// <param name="elements">Path elements to verify.</param>
        /// <returns>True if both paths have the same closing elements, False otherwise.</returns>
        public bool EndsWith(params int[] elements)
        {
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));
            if (elements.Length > Length)
                return false;
            // Walks backwards from the end of both arrays, so the two compare aligned at their
            // last element. Example: {4;5;6} ends with 5,6 because 6 is matched to 6 and then 5 to
            // 5.
            for (var i = 1; i <= elements.Length; i++)
            {
                var x = elements.Length - i;
                var y = _path.Length - i;
                if (elements[x] != _path[y])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the elements specified are found within this path or not.
        /// </summary>
        /// <param name="elements">Elements to be searched for.</param>
        /// <returns>Returns whether the elements specified are found within this path or not.</returns>
        public bool Contains(params int[] elements)
        {
            return IndexOf(elements) >= 0;
        }

        /// <summary>
        /// Returns the index where the sequence can be found within this path.
        /// </summary>
        /// <param name="elements">Elements to find in order.</param>
        /// <returns>
        /// Index where the path can be matched with the given sequence. If no such sequence
        /// can be found, a negative number is returned.
        /// </returns>
        public int IndexOf(params int[] elements)
        {
            return IndexOf(0, elements);
        }

        /// <summary>
        /// Returns the index where the sequence can be found within this path, or from
        /// the given start index.
        /// </summary>
        /// <param name="startIndex">Starting position for search.</param>
        /// <param name="elements">Elements to find in order.</param>
        /// <returns>
        /// Index where the path can be matched with the given sequence. If no such sequence
        /// can be found, a negative number is returned.
        /// </returns>
        public int IndexOf(int startIndex, params int[] elements)
        {
            // Finds the first position at or after startIndex where the elements occur
            // contiguously. A negative start is clamped to zero.
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));
            if (elements.Length > Length)
                return -1;
            if (startIndex < 0)
                startIndex = 0;
            // With an empty element list this returns startIndex whenever startIndex is inside the
            // path.
            if (startIndex >= Length)
                return -1;

            for (var i = startIndex; i <= Length - elements.Length; i++)
            {
                var found = true;

                for (var j = 0; j < elements.Length; j++)
                {
                    if (_path[i + j] != elements[j])
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                    return i;
            }

            return -1;
        }

        #endregion

        #region Common path operations

        /// <summary>
        /// Append an element to this path.
        /// </summary>
        /// <param name="element">Element to append.</param>
        /// <returns>A new path.</returns>
        public Path AppendElement(int element)
        {
            if (element < 0)
                throw new NegativePathIndexException();

            var res = new int[_path.Length + 1];
            Array.Copy(_path, res, _path.Length);
            res[res.Length - 1] = element;

            return new Path(res, false);
        }

        /// <summary>
        /// Prepend an element to this path.
        /// </summary>
        /// <param name="element">Element to prepend.</param>
        /// <returns>A new path.</returns>
        public Path PrependElement(int element)
        {
            if (element < 0)
                throw new NegativePathIndexException();

            var res = new int[_path.Length + 1];
            Array.Copy(_path, 0, res, 1, _path.Length);
            res[0] = element;

            return new Path(res, false);
        }

        /// <summary>
        /// Removes the last element from this path.
        /// </summary>
        /// <returns>A new path or null if a single element path was passed in.</returns>
        public Path RemoveLastElement()
        {
            // A path can never be empty, so removing the only element gives null instead of a
            // path.
            if (Length == 1)
                return null;

            var res = new int[_path.Length - 1];

            Array.Copy(_path, res, _path.Length - 1);

            return new Path(res, false);
        }

        /// <summary>
        /// Removes the first N elements from this path.
        /// </summary>
        /// <param name="count">Number of elements to remove. Default is 1.</param>
        /// <returns>A new path or null if all elements would be removed.</returns>
        public Path RemoveFirstElement(int count = 1)
        {
            // A zero or negative count removes nothing and returns this same instance.
            if (count <= 0)
                return this;
            if (count >= Length)
                return null;

            var res = new int[_path.Length - count];

            Array.Copy(_path, count, res, 0, _path.Length - count);

            return new Path(res, false);
        }

        /// <summary>
        /// Replaces the last element.
        /// </summary>
        /// <param name="newValue">New value to use.</param>
        /// <returns>A new path.</returns>
        public Path ReplaceLastElement(int newValue)
        {
            if (newValue < 0)
                throw new NegativePathIndexException();
            // Returns this same instance when nothing changes, which avoids an allocation; callers
            // must not rely on getting a new reference.
            if (_path[Length - 1] == newValue)
                return this;

            var res = ToArray();
            res[Length - 1] = newValue;
            return new Path(res, false);
        }

        /// <summary>
        /// Pads the left side of a given path up to the given length.
        /// </summary>
        /// <param name="length">Length to final length to reach.</param>
        /// <param name="element">Element to use to pad, default is 0.</param>
        /// <returns>Path with the desired length.</returns>
        public Path PadLeft(int length, int element = 0)
        {
            // Never truncates: a path already at or above the target length is returned unchanged.
            // The validating constructor runs because the pad element may be negative.
            if (Length >= length)
                return this;

            var res = ArrayEx.Create(element, length);
            Array.Copy(_path, 0, res, length - Length, _path.Length);

            return new Path(res);
        }

        /// <summary>
        /// Pads the right side of a given path up to the given length.
        /// </summary>
        /// <param name="length">Length to final length to reach.</param>
        /// <param name="element">Element to use to pad, default is 0.</param>
        /// <returns>Path with the desired length.</returns>
        public Path PadRight(int length, int element = 0)
        {
            // Never truncates, as with PadLeft; the validating constructor rejects a negative pad
            // element.
            if (Length >= length)
                return this;

            var res = ArrayEx.Create(element, length);
            Array.Copy(_path, res, _path.Length);

            return new Path(res);
        }

        /// <summary>
        /// Increments the path with a single integer.
        /// </summary>
        /// <returns>A new path.</returns>
        public Path Increment()
        {
            return Increment(1);
        }

        /// <summary>
        /// Increments the path with a single integer.
        /// </summary>
        /// <param name="amount">Increment amount.</param>
        /// <returns>A new path.</returns>
        public Path Increment(int amount)
        {
            // Increments the last non-zero element. If every element is zero, the last element is
            // set to the amount instead. Example: {0;3;0} plus 1 gives {0;4;0}, and {0;0} plus 2
            // gives {0;2}.
            if (amount < 0)
                throw new ArgumentException("Amount may not be negative");
            if (amount == 0)
                return this;

            var copy = _path.Duplicate();
            for (var i = copy.Length - 1; i >= 0; i--)
            {
                if (copy[i] == 0)
                    continue;

                copy[i] += amount;
                return new Path(copy);
            }

            copy[copy.Length - 1] = amount;
            return new Path(copy);
        }

        /// <summary>
        /// Find and replace occurences of a single integer within this path.
        /// </summary>
        /// <param name="oldValue">Old value to find.</param>
        /// <param name="newValue">New value to replace.</param>
        /// <returns>A new path or this instance if there were no occurences of <paramref name="oldValue"/>.</returns>
        public Path FindReplace(int oldValue, int newValue)
        {
            return FindReplace(oldValue, newValue, out _);
        }

        /// <summary>
        /// Find and replace occurences of a single integer within this path.
        /// </summary>
        /// <param name="oldValue">Old value to find.</param>
        /// <param name="newValue">New value to replace.</param>
        /// <param name="occurences">Total number of occurences replaced.</param>
        /// <returns>A new path or this instance if there were no occurences of <paramref name="oldValue"/>.</returns>
        public Path FindReplace(int oldValue, int newValue, out int occurences)
        {
            occurences = 0;

            // No element can ever be negative, so a negative old value cannot match anything and
            // the path is returned unchanged.
            if (oldValue < 0)
                return this;
            if (newValue < 0)
                throw new NegativePathIndexException();

            var res = ToArray();
            for (var i = 0; i < res.Length; i++)
            {
                if (res[i] == oldValue)
                {
                    res[i] = newValue;
                    occurences++;
                }
            }

            if (occurences == 0)
                return this;
            return new Path(res, false);
        }

        /// <summary>
        /// Swaps path elements with path indices first and second.
        /// </summary>
        /// <param name="first">Index of first element to swap.</param>
        /// <param name="second">Index of second element to swap.</param>
        /// <returns>A new path, where indices are swapped.</returns>
        public Path SwapElements(int first, int second)
        {
            if (first < 0 || second < 0)
            {
                throw new IndexOutOfRangeException("Swapping indices need to be bigger than or " +
                                                   "equal to zero");
            }

            if (first >= Length || second >= Length)
            {
                throw new IndexOutOfRangeException("Swapping indices need to be smaller than the " +
                                                   "length of the path");
            }

            var firstPath = _path[first];
            var secondPath = _path[second];

            // Swapping two equal values, or an index with itself, changes nothing, so this same
            // instance is returned.
            if (firstPath == secondPath)
                return this;

            var res = ToArray();
            res[first] = secondPath;
            res[second] = firstPath;

            return new Path(res, false);
        }

        /// <summary>
        /// Removes all elements from this path that have the given value.
        /// If all elements are removed, <see cref="Zero"/> is returned.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        /// <returns>A new path.</returns>
        public Path RemoveElements(int value)
        {
            return RemoveElements(value, value);
        }

        /// <summary>
        /// Removes all elements from this path that fall between given minimum and maximum parameter values.
        /// If all elements are removed, <see cref="Zero"/> is returned.
        /// </summary>
        /// <param name="minimumValue">Minimum element value to be removed.</param>
        /// <param name="maximumValue">Maximum element value to be removed.</param>
        /// <returns>A new path or <see cref="Zero"/> if all elements were removed by this process.</returns>
        public Path RemoveElements(int minimumValue, int maximumValue)
        {
            // The bounds may be given in either order; after sorting they form an inclusive range.
            Maths.Sort(ref minimumValue, ref maximumValue);

            var count = 0;
            for (var i = 0; i < _path.Length; i++)
            {
                if (_path[i] >= minimumValue && _path[i] <= maximumValue)
                    continue;

                count++;
            }

            // Removing every element would leave an empty path, which is not allowed, so the
            // shared Zero instance is returned instead.
            if (count == 0)
                return Zero;

            var res = new int[count];

            // The counter starts at -1 and is incremented before each write, so the first kept
            // element lands at index 0.
            var resCounter = -1;
            for (var i = 0; i < _path.Length; i++)
            {
                if (_path[i] >= minimumValue && _path[i] <= maximumValue)
                    continue;

                resCounter++;
                res[resCounter] = _path[i];
            }

            return new Path(res, false);
        }

        /// <summary>
        /// Counts the total number of times an element with the given value can be found in thi path.
        /// </summary>
        /// <param name="value">Value to search for.</param>
        /// <returns>The total number of elements with the given value.</returns>
        public int CountElements(int value)
        {
            return CountElements(value, value);
        }

        /// <summary>
        /// Counts the total number of times an element which falls within the given minimum and maximum
        /// values can be found in this path.
        /// </summary>
        /// <param name="minimumValue">Minimum element value to search for.</param>
        /// <param name="maximumValue">Maximum element value to search for.</param>
        /// <returns>The total number of elements that fall within the given range.</returns>
        public int CountElements(int minimumValue, int maximumValue)
        {
            Maths.Sort(ref minimumValue, ref maximumValue);

            var count = 0;
            for (var i = 0; i < _path.Length; i++)
            {
                if (_path[i] < minimumValue || _path[i] > maximumValue)
                    continue;

                count++;
            }

            return count;
        }

        /// <summary>
        /// Get a subset of a given path.
        /// </summary>
        /// <param name="start">Starting index.</param>
        /// <param name="length">Desired item length.</param>
        /// <returns>A sub path.</returns>
        public Path SubPath(int start, int length)
        {
            if (start < 0)
                throw new IndexOutOfRangeException("Start index must be equal to or larger than zero");
            // The length is checked before the start index, so a zero length reports a
            // PathException even when the start is also out of range.
            if (length < 1)
                throw new PathException("Paths must contain at least a single element");
            if (start >= _path.Length)
                throw new IndexOutOfRangeException("Start index must be smaller than the length of the path");
            if (start + length > _path.Length)
                throw new IndexOutOfRangeException("Path subset length exceeds the path length");

            var result = new int[length];
            Array.Copy(_path, start, result, 0, length);
            return new Path(result, false);
        }

        /// <summary>
        /// Offsets a path element by a specified amount.
        /// </summary>
        /// <param name="index">Index of the element to offset.</param>
        /// <param name="offset">Amount by which to offset.</param>
        /// <returns>New path, offset as required.</returns>
        public Path Offset(int index, int offset)
        {
            if (index < 0)
                throw new IndexOutOfRangeException("index must be larget than or equal to zero");
            if (index >= Length)
                throw new IndexOutOfRangeException("index must be less then the length of the path");

            var result = ToArray();
            result[index] += offset;

            // Offsets may be negative, but the resulting element must stay zero or greater.
            if (result[index] < 0)
                throw new NegativePathIndexException();

            return new Path(result, false);
        }

        /// <summary>
        /// Replaces a single element with a different one.
        /// </summary>
        /// <param name="index">Element index to replace.</param>
        /// <param name="element">New element.</param>
        /// <returns>A new path.</returns>
        public Path Replace(int index, int element)
        {
            // A negative index counts from the end, so -1 means the last element. Out-of-range
            // indices are not checked here and fail on array access.
            if (index < 0)
                index = Length + index;
            if (_path[index] == element)
                return this;

            var res = _path.Duplicate();
            res[index] = element;

            // Goes through the validating constructor, so a negative element throws.
            return new Path(res);
        }

        /// <summary>
        /// Given a collection of known paths, make this <see cref="Path"/> instance unique.
        /// </summary>
        /// <param name="paths">Collection of known paths.</param>
        /// <returns>A new path instance that is unique.</returns>
        public Path MakeUnique(IEnumerable<Path> paths)
        {
            // Repeatedly increments until the path is absent from the known set. Because each step
            // raises the last non-zero element, this terminates once it passes every known path of
            // the same length.
            var unique = this;
            var set = new HashSet<Path>(paths);

            while (set.Contains(unique))
                unique = unique.Increment();

            return unique;
        }

        /// <summary>
        /// Verifies if all input paths are unique or not.
        /// </summary>
        /// <returns>True if all paths are unique, false otherwise.</returns>
        public static bool AllUnique(IEnumerable<Path> paths)
        {
            var set = new HashSet<Path>();

            foreach (var path in paths)
            {
                // HashSet.Add returns false on the first duplicate, which stops the scan early.
                if (!set.Add(path))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Estimate the next path in a collection of input paths.
        /// </summary>
        /// <returns>The next path in order.</returns>
        public static Path EstimateNextPath(IEnumerable<Path> paths)
        {
            if (paths == null)
                throw new ArgumentNullException(nameof(paths));

            return EstimateNextPath(paths.ToArray());
        }

        /// <summary>
        /// Estimate the next path in a collection of input paths.
        /// </summary>
        /// <returns>The next path in order.</returns>
        public static Path EstimateNextPath(params Path[] paths)
        {
            if (paths == null)
                throw new ArgumentNullException(nameof(paths));
            if (paths.Length == 0)
                throw new ArgumentException("paths collection needs to contain at least a single path");

            // The estimate has the length of the longest input path. Shorter paths count as 0 at
            // positions they do not reach.
            var maxPathLength = 0;
            for (var i = 0; i < paths.Length; i++)
                maxPathLength = Math.Max(maxPathLength, paths[i].Length);

            var newPathElements = new int[maxPathLength];

            for (var i = 0; i < newPathElements.Length; i++)
            {
                var pathIndexing = new int[paths.Length];

                for (var j = 0; j < paths.Length; j++)
                {
                    if (i >= paths[j].Length)
                        pathIndexing[j] = 0;
                    else
                        pathIndexing[j] = paths[j][i];
                }

                // Each position is extrapolated independently from the values all the paths hold
                // at that position.
                newPathElements[i] = pathIndexing.ExtendSequence();
            }

            var newPath = new Path(newPathElements);
            // The estimate may collide with an existing path, so it is made unique against the
            // inputs before it is returned.
            return newPath.MakeUnique(paths);
        }

        #endregion

        #region GrasshopperIO.IStorable

        public void Store(IWriter writer)
        {
            // The key written here must match the key read in the archive constructor, otherwise
            // stored paths cannot be loaded back.
            writer.Integer32Array(IoPathKey, _path);
        }

        /// <summary>
        /// Rebuilds a path from an archive and applies the same rules as the validating
        /// constructor: not null, at least one element, no negative elements. The hash is computed
        /// only after validation, because a rejected archive never yields an instance.
        /// </summary>
        public Path(IReader reader)
        {
            _path = reader.Integer32Array(IoPathKey);

            if (_path == null)
                throw new PathException("Null path encountered in archive.");

            if (_path.Length == 0)
                throw new PathException("None path encountered in archive.");

            foreach (var element in _path)
            {
                if (element < 0)
                    throw new NegativePathIndexException();
            }

            // The hash must be derived from the loaded elements so that a loaded path compares
            // equal to, and hashes the same as, the path that was stored.
            _hash = _path.OrderedHash();
        }

        #endregion
    }
}
