using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using GrasshopperIO;


namespace Grasshopper.Data
{
  /// <summary>
  /// Represents an immutable <see cref="Path"/>  or index of a data tree.
  /// A Path can contain an arbitrary number of values and can never be empty, but will at least contain
  /// zero.
  /// </summary>
  [IoId("00000000-4edf-4b84-8cc9-4112a11949d4")]
  public sealed class Path : IComparable<Path>, IEquatable<Path>, IStorable
  {

    /// <summary>Auxiliary data structure for faster string pattern caching.</summary>
    private struct PatternData
    {
      internal string[] PathElements;
      internal string   ItemElement;
    }

    /// <summary>
    /// Holds the list of indices. This list may never be null or empty.
    /// </summary>
    private readonly int[] _path;

    /// <summary>
    /// Gets the hashcode of /path/.
    /// </summary>
    private readonly int _hash;

    /// <summary>
    /// Provides a constant that can be used as the archive key that
    /// identifies the serialized path.
    /// </summary>
    private const string IoPathKey = "Path";

    /// <summary>
    /// Provides a default 'zero-path'.
    /// </summary>
    public static readonly Path Zero = new Path(new int[] { 0 }, false);

    /// <summary>
    /// Provides a default 'zero-path' containing two zeroes.
    /// </summary>
    public static readonly Path ZeroZero = new Path(new int[] { 0, 0 }, false);

    /// <summary>
    /// Creates a new path containing the specified number of zeroes.
    /// </summary>
    /// <param name="length">Path length</param>
    public static Path CreateFromZeroes(int length) =>
      new Path(ArrayEx.Create(0, length));

    /// <summary>
    /// Shared static caches keyed by text; they only grow, and SortedDictionary is not safe for
    /// concurrent writers, so each is accessed under a lock on itself.
    /// </summary>
    private static readonly SortedDictionary<string, PatternData> _patternCache = new SortedDictionary<string, PatternData>();
    /// <summary>
    /// Maps the untrimmed input text to its parsed Path; sharing instances is possible because Path
    /// is immutable.
    /// </summary>
    private static readonly SortedDictionary<string, Path>        _parserCache  = new SortedDictionary<string, Path>();

    #region [ constructors ]

    /// <summary>
    /// Goes through the public params constructor, so the elements are copied again and validated.
    /// </summary>
    public Path(IEnumerable<int> pathElements) : this(pathElements.ToArrayUnsafe()) { }

    /// <summary>
    /// Copies the caller's array so later changes to it cannot alter this immutable path, then
    /// validates.
    /// </summary>
    public Path(params Int32[] pathElements) : this(pathElements.Duplicate(), true) { }
    
    /// <summary>
    /// Internal entry point that adopts the array without copying; callers passing validate false
    /// must guarantee a non-empty array of non-negative values that nothing else holds.
    /// </summary>
    private Path(int[] path, bool validate)
    {
      _path = path;
      // The hash is computed once here; _path must never change afterwards or equality and hashing
      // break.
      _hash = _path.OrderedHash();

      if (validate)
      {
        ValidatePath(_path);
      }
    }

    /// <summary>
    /// Enforces the type invariant: not null, at least one element, no negatives.
    /// </summary>
    private static void ValidatePath(ICollection<int> path)
    {
      if (path == null)
      {
        throw new ArgumentNullException(nameof(path));
      }

      if (path.Count == 0)
      {
        throw new ArgumentException("A path requires at least a single element.");
      }

      foreach (int i in path)
      {
        if (i < 0)
        {
          throw new NegativePathIndexException();
        }
      }
    }

    #endregion

    #region [ internal parsing ]

    /// <summary>
    /// Validates text representing a path.
    /// Full syntax: {n_0;n_1;...;n_m}[i]
    /// Sub-path syntax: {n_0;n_1;...;n_m}
    /// Item syntax: [i]
    /// "m" is an index into the data structure that holds the solution value for this parameter.
    /// "i" is an index into the current branch of this data.
    /// </summary>
    public static Path TryParse(string text)
    {
      return TryParse(text, out ParseFailure failure);
    }

    /// <summary>
    /// Returns null on any failure and describes it in failure; successful results are cached per
    /// exact input string, so " {0}" and "{0}" are cached separately.
    /// </summary>
    public static Path TryParse(string text, out ParseFailure failure)
    {
      failure = null;

      if (text == null)
      {
        // Null has no length, so the error span is open-ended.
        failure = new ParseFailure("Path description is null or empty", 0, int.MaxValue);
        return null;
      }

      if (string.IsNullOrWhiteSpace(text))
      {
        failure = new ParseFailure("Path description is null or empty", 0, Math.Max(0, text.Length - 1));
        return null;
      }

      // Checked only after the null and blank tests, because a null key would make the dictionary
      // throw.
      lock (_parserCache)
        if (_parserCache.TryGetValue(text, out Path p))
        {
          return p;
        }

      try
      {
        // Throws ArgumentException on bad syntax; the catch below turns that into a failure
        // message.
        ParsePattern(text, out string[] pathElements);

        // If we don't have a valid path then we've got parse failure.
        if (pathElements == null || pathElements.Length == 0)
        {
          failure = new ParseFailure("Path description contains no elements", 0, text.Length);
          return null;
        }

        int[] path = new int[pathElements.Length];

        // Process all path elements and collect results.
        for (int i = 0; i < pathElements.Length; ++i)
        {
          // We don't accept empty path elements.
          if (string.IsNullOrWhiteSpace(pathElements[i]))
          {
            // Assigns a string to a ParseFailure; this depends on a conversion from string defined
            // on ParseFailure.
            failure = $"Path element at index {i} does not represent a valid integer";
            return null;
          }

          // All elements need to be valid integers
          if (!Maths.Parse(pathElements[i], out int value))
          {
            failure = "Path element '" + pathElements[i] + "' does not represent a valid integer";
            return null;
          }

          // We only accept non-negative integers
          if (value < 0)
          {
            failure = "Path element '" + pathElements[i] + "' represents a negative integer";
            return null;
          }

          path[i] = value;
        }

        // Create path and return success
        Path unique = new Path(path);
        // Another thread may have cached the same text in the meantime; the indexer overwrites
        // that entry instead of throwing.
        lock (_parserCache)
          _parserCache[text] = unique;

        return unique;
      }
      catch (Exception e)
      {
        failure = e.Message;
        return null;
      }
    }

    /// <summary>
    /// Extracts syntactical terms from pathnotation without validating its content.
    /// </summary>
    /// <param name="text">Full path notation to validate.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="text"/> is null.</exception>
    /// <exception cref="ArgumentException">If path notation contains an error.</exception>
    public static void ParsePattern(string text, out string[] pathElements) =>
      ParsePattern(text, out pathElements, out _);

    /// <summary>
    /// Extracts syntactical terms from pathnotation without validating its content.
    /// </summary>
    /// <param name="text">Full path notation to validate.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="text"/> is null.</exception>
    /// <exception cref="ArgumentException">If path notation contains an error.</exception>
    public static void ParsePattern(string text, out string[] pathElements, out string itemElement)
    {
      // Outputs are cleared first so they are defined even when an exception is thrown.
      pathElements = null;
      itemElement = null;

      if (text == null)
      {
        throw new ArgumentNullException(nameof(text));
      }

      text = text.Trim();
      if (text.Length == 0)
      {
        throw new ArgumentException("Text is empty");
      }

      // The cache key is the trimmed text, unlike the parser cache above.
      lock (_patternCache)
        if (_patternCache.TryGetValue(text, out PatternData data))
        {
          // Clone arrays/strings just in case someone tampers with our cache.
          pathElements = data.PathElements.Duplicate();
          itemElement = data.ItemElement;

          return;
        }

      // First divide text into two parts: the path notation part and the branch notation.
      ParsePathAndItem(text, out string pathPart, out string itemPart);

      // Within path notation validate all elements.
      ParsePathElement(pathPart, out string[] pathElementArray);

      // Update PatternData cache.
      PatternData newData = new PatternData
      {
        PathElements = pathElementArray,
        ItemElement = itemPart
      };

      lock (_patternCache)
        _patternCache[text] = newData;

      // Clone arrays/strings just in case someone tampers with our cache.
      pathElements = pathElementArray.Duplicate();
      itemElement = newData.ItemElement;
    }

    /// <summary>
    /// Splits "{a;b}[i]" into "a;b" and "i". Braces and brackets inside masked C# code are skipped
    /// so a lambda body cannot close the path early.
    /// </summary>
    private static void ParsePathAndItem(string text, out string pathPart, out string itemPart)
    {
      pathPart = null;
      itemPart = null;

      int pathStart = ParsePathStart(text);

      // Skip csharp code for detection of matching braces.
      // If a curvy bracket is within a lambda expression/closure, it shouldn't count towards the match
      Prose.Mask mask = Prose.MaskCsCode(text);

      // Find matching closing brace, but beware c# lambda expressions and closures.
      int pathClose = text.FindNext('}', mask, pathStart + 1);
      if (pathClose < 0)
      {
        throw new ArgumentException("Text does not contain a closing brace '}'");
      }

      // "{}" is rejected here, while "{ }" passes and is rejected later by ParsePathElement.
      if (pathClose == pathStart + 1)
      {
        throw new ArgumentException("Text contains an empty path section '{}'");
      }

      // Example: "{0;1}[2]" gives pathStart 0 and pathClose 4, so the substring starts at 1 with
      // length 3, which is "0;1".
      pathPart = text.Substring(pathStart + 1, (pathClose - pathStart) - 1);

      // No need to search for itemStart at the end of the string.
      if (pathClose == text.Length - 1) return;

      // Find item opening bracket, if any.
      int itemStart = text.FindNext('[', mask, pathClose + 1);
      if (itemStart < 0)
      {
        return;
      }

      // Find item closing bracket.
      int itemClose = text.FindNext(']', mask, itemStart + 1);
      if (itemClose < 0)
      {
        throw new ArgumentException("Text does not contain a closing bracket ']'");
      }

      if (itemClose == itemStart + 1)
      {
        throw new ArgumentException("Text contains an empty item section '[]'");
      }

      itemPart = text.Substring(itemStart + 1, itemClose - itemStart - 1);
    }

    /// <summary>
    /// Returns the index of the first unmasked, non-whitespace character, which must be '{';
    /// anything else throws.
    /// </summary>
    private static int ParsePathStart(string text)
    {
      // We really don't want curly brackets inside cs code
      Prose.Mask mask = Prose.MaskCsCode(text, lambdas: true, csStylePropertyBlocks: true, scriptLiterals: false, verbatimCommentLiterals: false);

      for (int i = 0; i < text.Length; i++)
      {
        if (!mask.IsUnmasked(i))
          continue;

        char c = text[i];

        if (char.IsWhiteSpace(c))
          continue;

        return c == '{' ? i : throw new ArgumentException("Path notation does not start with an opening brace '{'");
      }

      throw new ArgumentException("Path notation does not start with an opening brace '{'");
    }

    /// <summary>
    /// Splits on semicolons outside masked code. A lone blank segment counts as empty and throws,
    /// while blank segments among others are returned and rejected by TryParse.
    /// </summary>
    private static void ParsePathElement(string text, out string[] elements)
    {
      Prose.Mask mask = Prose.MaskCsCode(text);
      int[] semicolons = text.Find(';', mask);
      if (semicolons == null || semicolons.Length == 0)
      {
        elements = new[]
        {
          text
        };
      }
      else
      {
        elements = text.Split((IEnumerable<int>)semicolons, SplitOptions.SegmentsBetweenIndices);
      }

      if (elements.Length == 1 && string.IsNullOrWhiteSpace(elements[0]))
      {
        elements = new string[0];
      }

      if (elements.Length == 0)
      {
        throw new ArgumentException("Path is empty: { }");
      }
    }

    #endregion

    #region [ helper operators ]

    /// <summary>
    /// Null-aware equality: two nulls are equal. The cached hash rejects most mismatches before the
    /// elements are compared.
    /// </summary>
    public static bool operator ==(Path a, Path b)
    {
      bool aNull = a is null;
      bool bNull = b is null;

      if (aNull)
        return bNull;

      if (bNull)
        return false;

      if (a._hash != b._hash)
        return false;

      if (a.Length != b.Length)
        return false;

      // If the hash and path length match, then chances are that the paths are equal.
      for (int i = 0; i < a.Length; i++)
      {
        if (a[i] != b[i])
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Written as the exact negation of == with the same early exits; both operators must be kept
    /// in step.
    /// </summary>
    public static bool operator !=(Path a, Path b)
    {
      bool aNull = a is null;
      bool bNull = b is null;

      if (aNull)
        return !bNull;

      if (bNull)
        return true;

      if (a._hash != b._hash)
        return true;

      if (a.Length != b.Length)
        return true;

      // If the hash and path length match, then chances are that the paths are equal.
      for (int i = 0; i < a.Length; i++)
      {
        if (a[i] != b[i])
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// The ordering operators reject null, unlike CompareTo, which orders null first.
    /// </summary>
    public static bool operator <(Path a, Path b)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));

      return a.CompareTo(b) < 0;
    }

    public static bool operator <=(Path a, Path b)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));

      return a.CompareTo(b) <= 0;
    }

    public static bool operator >(Path a, Path b)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));

      return a.CompareTo(b) > 0;
    }

    public static bool operator >=(Path a, Path b)
    {
      if (a is null) throw new ArgumentNullException(nameof(a));
      if (b is null) throw new ArgumentNullException(nameof(b));

      return a.CompareTo(b) >= 0;
    }

    /// <summary>
    /// A null path plus an item yields a single-element path; new Path(item) validates, so a
    /// negative item throws either way.
    /// </summary>
    public static Path operator +(Path path, int item)
    {
      return path is null
        ? new Path(item)
        : path.AppendElement(item);
    }

    public static Path operator +(int item, Path path)
    {
      return path is null
        ? new Path(item)
        : path.PrependElement(item);
    }

    /// <summary>
    /// Joins the two paths in order, for example {0;1} + {2} gives {0;1;2}. Both inputs already
    /// hold the invariant, so the result skips validation.
    /// </summary>
    public static Path operator +(Path a, Path b)
    {
      if (a is null && b is null)
        throw new ArgumentException("Path addition only works if both paths are not null.");

      if (a is null) return b;
      if (b is null) return a;

      int[] c = new int[a.Length + b.Length];

      Array.Copy(a._path, 0, c, 0, a.Length);
      Array.Copy(b._path, 0, c, a.Length, b.Length);

      return new Path(c, false);
    }

    /// <summary>
    /// Multiplies every element, for example {1;2} * 3 gives {3;6}. A zero factor gives all zeroes.
    /// Overflow is not checked, and a null path throws NullReferenceException.
    /// </summary>
    public static Path operator *(Path path, int factor)
    {
      if (factor < 0)
      {
        throw new ArgumentException("Only non-negative factors are allowed.");
      }

      int[] q = path._path.Duplicate();
      for (int i = 0; i < q.Length; ++i)
      {
        q[i] *= factor;
      }

      return new Path(q, false);
    }

    /// <summary>
    /// Convert a valid path object into an integer sequence.
    /// </summary>
    public static implicit operator int[] (Path value)
    {
      // A null path converts to a null array; otherwise a copy is returned so the path stays
      // immutable.
      return value?.ToArray();
    }

    /// <summary>
    /// Convert an integer into a valid path containing a sigle element.
    /// </summary>
    public static implicit operator Path(int a)
    {
      if (a < 0) throw new ArgumentOutOfRangeException(nameof(a));
      return new Path(a);
    }

    /// <summary>
    /// Convert a two integer tuple into a valid path containing two elements.
    /// </summary>
    public static implicit operator Path((int, int) tuple)
    {
      // Tuple conversions go through the validating constructor, so negative components throw
      // NegativePathIndexException.
      return new Path(tuple.Item1, tuple.Item2);
    }

    public static implicit operator Path((int, int, int) tuple)
    {
      return new Path(tuple.Item1, tuple.Item2, tuple.Item3);
    }

    public static implicit operator Path((int, int, int, int) tuple)
    {
      return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
    }

    public static implicit operator Path((int, int, int, int, int) tuple)
    {
      return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
    }

    public static implicit operator Path((int, int, int, int, int, int) tuple)
    {
      return new Path(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, tuple.Item6);
    }

    #endregion

    #region [ IComparable<Path> ]

    /// <summary>
    /// Compares /this/ <see cref="Data.Path"/> to another path and returns
    /// a value indicating whether this path is smaller than the other
    /// path.
    /// </summary>
    public int CompareTo(Path other)
    {
      if (other is null) return 1;

      int aLength = this.Length;
      int bLength = other.Length;

      // Determine the length of the larger path
      int max = Math.Max(aLength, bLength);
      for (int i = 0; i < max; ++i)
      {
        // This is the correct sorting algorithm:
        //
        // {1}    v.   {0}
        // {0;0}  v.   {0}
        // {0}    v.   {1}
        // {0}    v.   {0;0}
        //
        // This is most noticable when sorting
        // {0},{0;0},{1},{2},{1;0},{2;0};{0;1};{0;2}
        // which would become (wrongly) sorted as {0},{0;0},{1;0},{2;0};{0;1};{0;2},{1},{2}
        // on the (incorrect) assumption that {1;0} is smaller than {1}
        //
        if (i == aLength)
        {
          // A is a subset of B, we can stop our search now.
          return -1;
        }

        if (i == bLength)
        {
          // B is a subset of A, we can stop our search now.
          return 1;
        }

        int dif = _path[i].CompareTo(other._path[i]);
        if (dif != 0)
          return dif;
      }

      // The two paths are the same.
      return 0;
    }

    #endregion

    #region [ comparisons ]

    /// <summary>
    /// Delegates to ==, so Equals and the operators always agree.
    /// </summary>
    public bool Equals(Path other)
    {
      return this == other;
    }

    /// <summary>
    /// Determines whether the specified <see cref="Path"/>  is equal to this
    /// <see cref="Path"/> .
    /// </summary>
    /// <param name="obj">The <see cref="Path"/>  to compare with this Path. </param>
    /// <returns>
    /// true if the specified <see cref="Path"/>  is equal to this
    /// <see cref="Path"/> ; otherwise, false.
    /// </returns>
    /// <remarks>
    /// Two <see cref="Path"/> s are considered equally if they contain
    /// the same number of elements, and that each element is equal to the
    /// corresponding element in the other path.
    /// </remarks>
    public override bool Equals(object obj)
    {
      return obj is Path && Equals((Path)obj);
    }

    #endregion

    #region [ IHashable<Path> ]

    /// <summary>
    /// Serves as a hash function for <see cref="Path"/>  types.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="Path"/> .
    /// </returns>
    public override int GetHashCode()
    {
      // Precomputed in every constructor, which keeps hashing cheap in HashSet and dictionary
      // lookups.
      return _hash;
    }

    #endregion

    #region [ properties ]

    /// <summary>
    /// Gets the number of elements (ie. the length) of this <see cref="Path" />.
    /// </summary>
    public int Length
    {
      get => _path.Length;
    }

    /// <summary>
    /// Provides access to elements in this path on a per-index
    /// basis.
    /// </summary>
    public int this[int index]
    {
      // No bounds handling beyond the array's own; an index outside 0..Length-1 throws
      // IndexOutOfRangeException.
      get => _path[index];
    }

    /// <summary>
    /// Determines whether this path only contains zeroes.
    /// </summary>
    public bool OnlyZeroes
    {
      get
      {
        for (int i = 0; i < _path.Length; ++i)
        {
          if (_path[i] != 0)
          {
            return false;
          }
        }

        return true;
      }
    }

    #endregion

    #region [ to various ]

    /// <summary>
    /// Converts this path to a new array.
    /// </summary>
    public int[] ToArray() => _path.Duplicate();

    /// <summary>
    /// Converts this path to a formatted type-name.
    /// </summary>
    /// <returns>A string of form {0;0;0}.</returns>
    public override string ToString()
    {
      return ToString("{", "}", ";");
    }

    /// <summary>
    /// Converts this path to a formatted string using provided
    /// path element separators.
    /// </summary>
    /// <param name="pathOpenSymbol">Symbol indicating path open token.</param>
    /// <param name="pathCloseSymbol">Symbol indicating path close token.</param>
    /// <param name="pathSeparatorSymbol">Symbol indicating path separator token.</param>
    /// <returns>The path elements joined by the separator and wrapped in the open and close symbols.</returns>
    public string ToString(string pathOpenSymbol, string pathCloseSymbol, string pathSeparatorSymbol)
    {
      if (pathOpenSymbol is null)
      {
        pathOpenSymbol = string.Empty;
      }

      if (pathCloseSymbol is null)
      {
        pathCloseSymbol = string.Empty;
      }

      if (pathSeparatorSymbol is null)
      {
        pathSeparatorSymbol = string.Empty;
      }
      
      string joined_path_elements = string.Join(pathSeparatorSymbol, _path);
      return pathOpenSymbol + joined_path_elements + pathCloseSymbol;
    }

    public static string FormatPathLikeString(IEnumerable<string> elements) => FormatPathLikeString(elements, "{", "}", ";");

    /// <summary>
    /// Formats arbitrary string terms the same way as ToString. A null sequence gives just the open
    /// and close symbols, and null terms become empty strings.
    /// </summary>
    public static string FormatPathLikeString(IEnumerable<string> elements, string pathOpenSymbol, string pathCloseSymbol, string pathSeparatorSymbol)
    {
      if (pathOpenSymbol is null)
      {
        pathOpenSymbol = string.Empty;
      }

      if (pathCloseSymbol is null)
      {
        pathCloseSymbol = string.Empty;
      }

      if (pathSeparatorSymbol is null)
      {
        pathSeparatorSymbol = string.Empty;
      }

      string[] e;

      if (elements is null)
      {
        e = new[] { string.Empty };
      }
      else
      {
        e = elements.ToArray();

        for (int i = 0; i < e.Length; ++i)
        {
          if (e[i] is null)
            e[i] = string.Empty;
        }
      }

      string joined_elements = string.Join(pathSeparatorSymbol, e);
      return pathOpenSymbol + joined_elements + pathCloseSymbol;
    }

    #endregion

    #region [ query interface ]

    /// <summary>
    /// An empty argument always matches, since every path starts with an empty sequence.
    /// </summary>
    public bool StartsWith(params int[] elements)
    {
      if (elements is null)
      {
        throw new ArgumentNullException(nameof(elements));
      }

      if (elements.Length > Length)
      {
        return false;
      }

      for (int i = 0; i < elements.Length; ++i)
      {
        if (elements[i] != _path[i])
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Compares from the end, for example {0;3;2} ends with (3,2). An empty argument always
    /// matches.
    /// </summary>
    public bool EndsWith(params int[] elements)
    {
      if (elements is null)
      {
        throw new ArgumentNullException(nameof(elements));
      }

      if (elements.Length > Length)
      {
        return false;
      }

      for (int i = 1; i <= elements.Length; ++i)
      {
        int e = elements.Length - i;
        int n = _path.Length - i;

        if (elements[e] != _path[n])
        {
          return false;
        }
      }

      return true;
    }

    public bool Contains(params int[] elements)
    {
      return IndexOf(elements) >= 0;
    }

  /// <summary>
  /// Searches for the first index of a sub-sequence of elements.
  /// </summary>
  /// <returns>
  ///   Index at which the subsequence starts, or -1 if sequence was not found.
  /// </returns>
  /// <exception cref="ArgumentNullException">elements is null.</exception>
  /// <example>
  ///   Find the index of a subsequence:
  ///   <code><![CDATA[
  ///Path path = "{0;3;2;0}";
  ///int index = path.IndexOf(3, 2); // Yields 1
  ///   ]]></code>
  /// </example>
    public int IndexOf(params int[] elements)
    {
    return IndexOf(0, elements);
  }

  /// <summary>
  /// Searches for the first index of a sub-sequence of elements
  /// starting at a given startIndex.
  /// </summary>
  /// <exception cref="ArgumentNullException">elements is null.</exception>
    public int IndexOf(int startIndex, params int[] elements)
    {
    if (elements is null)
    {
      throw new ArgumentNullException(nameof(elements));
    }

    if (elements.Length > Length)
    {
      return -1;
    }

    if (startIndex < 0)
    {
      startIndex = 0;
    }

    if (startIndex >= Length)
    {
      return -1;
    }

    // The last possible offset is Length - elements.Length, so the inner loop never reads past the
    // end.
    for (int offset = startIndex; offset <= Length - elements.Length; offset++)
    {
      bool mismatch = false;

      for (int i = 0; i < elements.Length; ++i)
      {
        if (_path[offset + i] != elements[i])
        {
          mismatch = true;
          break;
        }
      }

      if (!mismatch)
      {
        return offset; // Found at offset!
      }
    }

    return -1;
  }
  #endregion

    #region [ protected data updates ]

    /// <summary>
    /// Appends an additional path element to an existing path.
    /// </summary>
    public Path AppendElement(int element)
    {
      if (element < 0) throw new NegativePathIndexException();

      int[] q = new int[_path.Length + 1];

      Array.Copy(_path, q, _path.Length);
      q[q.Length - 1] = element;

      return new Path(q, false);
    }

    /// <summary>
    /// Adds an additional path element to the front of a path.
    /// </summary>
    public Path PrependElement(int element)
    {
      if (element < 0) throw new NegativePathIndexException();

      int[] q = new int[_path.Length + 1];

      Array.Copy(_path, 0, q, 1, _path.Length);
      q[0] = element;

      return new Path(q, false);
    }

    /// <summary>
    /// Removes the last element of this <see cref="Path"/>.
    /// </summary>
    public Path RemoveLastElement()
    {
      if (Length == 1)
      {
        return null;
      }

      int[] q = new int[_path.Length - 1];

      Array.Copy(_path, q, (_path.Length - 1));

      return new Path(q, false);
    }

    /// <summary>
    /// Removes the first element of this <see cref="Path"/>.
    /// </summary>
    public Path RemoveFirstElement()
    {
      if (Length == 1)
      {
        return null;
      }

      int[] q = new int[_path.Length - 1];

      Array.Copy(_path, 1, q, 0, _path.Length - 1);

      return new Path(q, false);
    }

    /// <summary>
    /// Replaces the last element of this <see cref="Path"/> with the
    /// value specified by /newValue/. If the value is identical to the
    /// last element in this path, then no path-clone is created.
    /// </summary>
    public Path ReplaceLastElement(int newValue)
    {
      if (newValue < 0) throw new NegativePathIndexException();

      if (_path[Length - 1] == newValue)
      {
        return this;
      }

      int[] q = ToArray();
      q[Length - 1] = newValue;

      return new Path(q, false);
    }

    /// <summary>
    /// Ensures that this <see cref="Path"/> has a minimum number of path elements
    /// by inserting the specified <paramref name="element"/> at the left.
    /// </summary>
    /// <param name="length">Minimum path length</param>
    /// <param name="element">Element to insert at the left</param>
    public Path PadLeft(int length, int element = 0)
    {
      if (Length >= length)
        return this;

      int[] q = ArrayEx.Create(element, length);

      // Copy old path into the new path at the end of the array
      Array.Copy(_path, 0, q, length - Length, _path.Length);

      return new Path(q);
    }

    /// <summary>
    /// Ensures that this <see cref="Path"/> has a minimum number of path elements
    /// by inserting the specified <paramref name="element"/> at the right.
    /// </summary>
    /// <param name="length">Minimum path length</param>
    /// <param name="element">Element to insert at the right</param>
    public Path PadRight(int length, int element = 0)
    {
      if (Length >= length)
        return this;

      int[] q = ArrayEx.Create(element, length);

      // Copy old path into the new path at the start of the array
      Array.Copy(_path, q, _path.Length);

      return new Path(q);
    }

    /// <summary>
    /// Increments the last index of this path.
    /// </summary>
    public Path Increment()
    {
      return Increment(1);
    }

    /// <summary>
    /// Increments the last index of this path by a given amount.
    /// </summary>
    public Path Increment(int amount)
    {
      if (amount < 0)
      {
        throw new ArgumentException("Amount may not be negative");
      }

      if (amount == 0)
      {
        return this;
      }

      // Duplicate path
      int[] path = _path.Duplicate();

      // Increment the last index only; a zero last index falls through to the assignment below.
      for (int i = path.Length - 1; i >= 0; --i)
      {
        if (path[i] == 0)
          break;

        path[i] += amount;
        return new Path(path);
      }

      path[path.Length - 1] = amount;
      return new Path(path);
    }

    public Path FindReplace(int oldValue, int newValue)
    {
      return FindReplace(oldValue, newValue, out _);
    }

    /// <summary>
    /// A negative oldValue can never occur in a path, so the path is returned unchanged; a negative
    /// newValue throws.
    /// </summary>
    public Path FindReplace(int oldValue, int newValue, out int occurences)
    {
      occurences = 0;

      if (oldValue < 0)
      {
        return this;
      }

      if (newValue < 0)
      {
        throw new NegativePathIndexException();
      }

      int[] q = ToArray();
      for (int i = 0; i < q.Length; ++i)
      {
        if (q[i] == oldValue)
        {
          q[i] = newValue;
          occurences++;
        }
      }

      return occurences == 0
        ? this
        : new Path(q, false);
    }

    /// <summary>
    /// Swaps the elements at /first/ and /second/ indices.
    /// </summary>
    public Path SwapElements(int first, int second)
    {
      if ((first < 0) || (second < 0))
      {
        throw new IndexOutOfRangeException("Swapping indices need to be bigger than or equal to zero");
      }

      if ((first >= Length) || (second >= Length))
      {
        throw new IndexOutOfRangeException("Swapping indices need to be smaller than the length of the path");
      }

      int a = _path[first];
      int b = _path[second];

      if (a == b) return this;

      int[] q = ToArray();

      q[first] = b;
      q[second] = a;

      return new Path(q, false);
    }

    /// <summary>
    /// Removes all elements inside this path that are equal to the
    /// given /value/.
    /// </summary>
    public Path RemoveElements(int value)
    {
      return RemoveElements(value, value);
    }

    /// <summary>
    /// Removes any path element with a value larger than /minimumValue/
    /// and smaller than /maximumValue/.
    /// </summary>
    public Path RemoveElements(int minimumValue, int maximumValue)
    {
      Maths.Sort(ref minimumValue, ref maximumValue);

      int count = 0;
      for (int i = 0; i < _path.Length; ++i)
      {
        if ((_path[i] < minimumValue) || (_path[i] > maximumValue))
          count++;
      }

      if (count == 0) return Zero;

      int[] q = new int[count];
      int j = -1;
      for (int i = 0; i < _path.Length; ++i)
      {
        if ((_path[i] < minimumValue) || (_path[i] > maximumValue))
        {
          j++;
          q[j] = _path[i];
        }
      }

      return new Path(q, false);
    }

    /// <summary>
    /// Walks this <see cref="Path"/> and counts the number of times /value/
    /// occurs inside the different path elements.
    /// </summary>
    public int CountElements(int value)
    {
      return CountElements(value, value);
    }

    /// <summary>
    /// Walks this <see cref="Path"/> and counts the number of times a
    /// value with path element between /minimumValue/ and /maximumValue/
    /// occurs (inclusive).
    /// </summary>
    public int CountElements(int minimumValue, int maximumValue)
    {
      Maths.Sort(ref minimumValue, ref maximumValue);

      int r = 0;
      for (int i = 0; i < _path.Length; ++i)
      {
        if ((_path[i] < minimumValue) || (_path[i] > maximumValue))
          continue;

        r++;
      }

      return r;
    }

    /// <summary>
    /// Takes a subset of this complete <see cref="Path"/>.
    /// The first path element of this new path will be located
    /// at /start/ index of this path.
    /// </summary>
    public Path SubPath(int start, int length)
    {
      if (start < 0)
      {
        throw new IndexOutOfRangeException("Start index must be equal to or larger than zero");
      }

      if (length < 1)
      {
        throw new PathException("Paths must contain at least a single element");
      }

      if (start >= _path.Length)
      {
        throw new IndexOutOfRangeException("Start index must be smaller than the length of the path");
      }

      if ((start + length) > _path.Length)
      {
        throw new IndexOutOfRangeException("Path subset length exceeds the path length");
      }

      int[] q = new int[length];

      Array.Copy(
        _path, start, // Copy from this position
        q, 0, // To here.
        length
      );

      return new Path(q, false);
    }

    /// <summary>
    /// Creates a new instance of a path with an offset at a 
    /// given index position.
    /// </summary>
    public Path Offset(int index, int offset)
    {
      if (index < 0) throw new IndexOutOfRangeException("index must be larget than or equal to zero");
      if (index >= Length) throw new IndexOutOfRangeException("index must be less then the length of the path");

      var q = ToArray();
      // A negative offset is allowed as long as the resulting element stays non-negative. Overflow
      // is not checked.
      q[index] += offset;

      if (q[index] < 0)
        throw new NegativePathIndexException();

      return new Path(q, false);
    }

    /// <summary>
    /// Replaces the item at a given index position with a new element.
    /// </summary>
    public Path Replace(int index, int element)
    {
      if (index < 0)
      {
        index = Length + index;
      }

      if (_path[index] == element)
      {
        return this;
      }

      int[] q = _path.Duplicate();
      q[index] = element;
      return new Path(q);
    }

    /// <summary>
    /// Makes this <see cref="Path"/> unique by repeatedly incrementing the last
    /// element of this path until a unique path is formed.
    /// </summary>
    public Path MakeUnique(IEnumerable<Path> paths)
    {
      Path unique = this;

      var hash = new HashSet<Path>(paths);
      while (hash.Contains(unique))
      {
        unique = unique.Increment();
      }

      return unique;
    }
    
    /// <summary>
    /// Check whether the provided collection of paths are all unique i.e. there exists
    /// no path in the collection that has another representation in the collection.
    /// </summary>
    public static bool AllUnique(IEnumerable<Path> paths)
    {
      var set = new HashSet<Path>();
      foreach (var path in paths)
      {
        if (!set.Add(path))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Estimates the next path in a collection of paths.
    /// </summary>
    public static Path EstimateNextPath(IEnumerable<Path> paths)
    {
      if (paths is null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      return EstimateNextPath(paths.ToArray());
    }
    /// <summary>
    /// Builds each column across all paths, treating missing positions as 0, and extends that
    /// column's sequence independently. The estimate is then bumped until it differs from every
    /// input path.
    /// </summary>
    public static Path EstimateNextPath(params Path[] paths)
    {
      if (paths is null)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      if (paths.Length == 0)
      {
        throw new ArgumentException("paths collection needs to contain at least a single path");
      }

      // Determine maximum path length
      int max = 0;
      for (int i = 0; i < paths.Length; ++i)
      {
        max = Math.Max(max, paths[i].Length);
      }

      // Allocate path of that length
      int[] path = new int[max];

      for (int i = 0; i < path.Length; ++i)
      {
        int[] list = new int[paths.Length];

        // Fill column with all path elements
        for (int p = 0; p < paths.Length; ++p)
        {
          if (i >= paths[p].Length)
          {
            list[p] = 0;
          }
          else
          {
            list[p] = paths[p][i];
          }
        }

        // Figure out the next value in the series of that column
        path[i] = list.ExtendSequence();
      }

      var estimate = new Path(path);
      return estimate.MakeUnique(paths);
    }

    #endregion

    #region [ IStorable ]

    /// <inheritdoc />
    public void Store(IWriter writer)
    {
      writer.Integer32Array(IoPathKey, _path);
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="reader">Reader from which to deserialize.</param>
    /// <exception cref="PathException">
    ///   If the archive contained an invalid or undefined path.
    /// </exception>
    public Path(IReader reader)
    {
      _path = reader.Integer32Array(IoPathKey);

      if (_path is null)
      {
        throw new PathException("Null path encountered in archive.");
      }

      if (_path.Length == 0)
      {
        throw new PathException("None path encountered in archive.");
      }

      foreach (int i in _path)
      {
        if (i < 0)
        {
          throw new NegativePathIndexException();
        }
      }

      _hash = _path.OrderedHash();
    }

    #endregion
  }
}
