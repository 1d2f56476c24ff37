using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;

using Grasshopper2.Extensions;
using Grasshopper2.Parsing;

using GrasshopperIO;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Represents a hierarchical name, usually for use with Documents. MetaNames
  /// are identical if they consist of the same number of elements and all their elements
  /// are equal.
  /// </summary>
  [IoId("00000000-b73f-472f-82f8-36e0cfdab6f4")]
  public sealed class MetaName : IComparable<MetaName>, IEquatable<MetaName>, IStorable
  {

    #region Constants
    /// <summary>
    /// The dot symbol is used as a Name element separator.
    /// </summary>
    public const char Separator = '.';

    /// <summary>
    /// Name element that ends in a hash symbol should be transformed into GUIDs as much as possible.
    /// This applies to the final element only since it always refers to an object. E.g. the name
    /// <c>Test#.Threshold</c> would create a new object every time <i>Test</i> is
    /// instantiated while <c>Test.Threshold#</c> will always point to the same object on
    /// any instantiation.
    /// </summary>
    public const char TransformHint = '#';
    #endregion

    #region Fields and Properties

    private readonly string[] _elements;
    private readonly int _hash;
    #endregion

    #region Hashing and shared storage
    /// <summary>
    /// Elements are normalized and upper-cased before hashing so names differing only in case or
    /// Unicode composition hash alike, matching the case-insensitive Equals. Flags are not part of
    /// the hash.
    /// </summary>
    private static int ComputeNameHash(string[] elements)
    {
      int hash = 23321;
      // The index j cycles through the prime table, so the 19th element reuses the first prime;
      // with 18 primes, element i uses prime i mod 18.
      for (int i = 0, j = -1; i < elements.Length; i++)
      {
        j++;
        if (j >= _hashPrimes.Length) j = 0;

        // XOR mixing is order-insensitive for equal primes, so the position-dependent prime is
        // what keeps "A.B" and "B.A" from hashing the same in most cases.
        hash ^= elements[i].Normalize().ToUpperInvariant().GetHashCode() ^ _hashPrimes[j];
      }

      return hash;
    }
    // Generated, unique nth prime values
    private static readonly int[] _hashPrimes = new int[]
    {
      Maths.NthPrime(137), Maths.NthPrime(343), Maths.NthPrime(899),
      Maths.NthPrime(1346), Maths.NthPrime(1997), Maths.NthPrime(2523),
      Maths.NthPrime(3229), Maths.NthPrime(3702), Maths.NthPrime(4119),
      Maths.NthPrime(4432), Maths.NthPrime(5190), Maths.NthPrime(5951),
      Maths.NthPrime(6249), Maths.NthPrime(7005), Maths.NthPrime(7448),
      Maths.NthPrime(7905), Maths.NthPrime(8996), Maths.NthPrime(9310),
    };


    /// <summary>
    /// Interning pool that hands out one shared instance per structurally identical name. Keys use
    /// SharingComparer, which compares ordinally and includes the flags, unlike the public Equals.
    /// </summary>
    private readonly static ConcurrentDictionary<MetaName, MetaName> _shared = new ConcurrentDictionary<MetaName, MetaName>(SharingComparer.Instance);
    /// <summary>
    /// Once this many entries exist, new names are still created but no longer pooled, which bounds
    /// memory but means later names are not shared.
    /// </summary>
    private const int SharedCapacity = 4096;
    private static int _sharedCount;

    /// <summary>
    /// Equality comparer for structural equality comparison across different transitivity, transiency cases.
    /// Structural equality is needed so that deep clones will not add new types of entries but re-use instead.
    /// </summary>
    private sealed class SharingComparer : IEqualityComparer<MetaName>
    {
      public static SharingComparer Instance { get; } = new SharingComparer();
      public bool Equals(MetaName? a, MetaName? b)
      {
        if (ReferenceEquals(a, b))
          return true;

        if (a is null || b is null)
          return false;

        // The stored hash is computed case-insensitively, so equal hashes do not imply equal text;
        // the ordinal element check below is still required.
        if (a._hash != b._hash)
          return false;

        if (a.IsTransformable != b.IsTransformable)
          return false;

        if (a.IsTransient != b.IsTransient)
          return false;

        if (a._elements.Length != b._elements.Length)
          return false;

        for (int i = a._elements.Length - 1; i >= 0; i--)
        {
          // Ordinal, not case-insensitive: "Foo" and "foo" stay separate pool entries so each
          // keeps its own spelling in ToString.
          if (!string.Equals(a._elements[i], b._elements[i], StringComparison.Ordinal))
            return false;
        }

        return true;
      }

      public int GetHashCode(MetaName name)
      {
        return name._hash;
      }
    }

    /// <summary>
    /// When copy is false the caller's array becomes the name's storage, so it must never be
    /// modified afterwards; internal callers pass arrays of existing names or fresh arrays.
    /// </summary>
    private static MetaName Share(bool transformable, bool transient, int hash,
                                  string[] elements,
                                  bool copy)
    {
      // A probe instance is built over the caller's array just for lookup; it is only kept if
      // nothing equivalent is pooled.
      var needle = new MetaName(transformable, transient, hash, elements);
      if (_shared.TryGetValue(needle, out var existing))
        return existing;

      // Copy only after a miss so pooled hits avoid allocating, and public callers can't later
      // mutate the array a stored name uses.
      if (copy)
        needle = new MetaName(transformable, transient, hash, elements.Duplicate());

      // The count is read without a lock, so a few concurrent adds may push the pool slightly past
      // the capacity.
      if (Volatile.Read(ref _sharedCount) >= SharedCapacity)
        return needle;

      if (_shared.TryAdd(needle, needle))
      {
        Interlocked.Increment(ref _sharedCount);
        return needle;
      }

      // Another thread added an equal name between the lookup and the add; return its instance so
      // every caller shares the same object.
      return _shared.TryGetValue(needle, out var winner) ? winner : needle;
    }

    internal static MetaName Share(MetaName name)
    {
      if (name is null) return null!;

      return Share(name.IsTransformable, name.IsTransient, name._hash, name._elements, false);
    }
    #endregion

    #region Constructors

    private static void ValidateElements(string[] elements)
    {
      // Null or empty arrays are rejected so every name has at least one element, which CompareTo
      // and Equals rely on.
      if (elements is null || elements.Length == 0)
        throw new System.ArgumentException("At least a single element is required.");

      foreach (string element in elements)
      {
        ValidateElement(element);
      }
    }

    /// <summary>
    /// Create a new MetaName out of a collection of elements.
    /// </summary>
    /// <param name="elements">Elements to create name out of.</param>
    /// <returns>New instance of a MetaName.</returns>
    /// <exception cref="System.ArgumentException">Thrown when no valid elements are provided.</exception>
    public static MetaName Create(params string[] elements)
    {
      return Create(false, elements);
    }

    /// <summary>
    /// Create a new transformable MetaName out of a collection of elements.
    /// </summary>
    /// <param name="transformable">Make this name transformable.</param>
    /// <param name="elements">Elements to create name out of.</param>
    /// <returns>New instance of a MetaName.</returns>
    /// <exception cref="System.ArgumentException">Thrown when no valid elements are provided.</exception>
    public static MetaName Create(bool transformable, params string[] elements)
    {
      ValidateElements(elements);

      // The hash is computed over the caller's array before Share copies it, which is fine because
      // the copy holds the same strings.
      return Share(transformable, false, ComputeNameHash(elements), elements, true);
    }

    /// <summary>
    /// Create a new MetaName out of a single element.
    /// </summary>
    /// <param name="element">Element to create name out of.</param>
    /// <returns>New instance of a MetaName.</returns>
    /// <exception cref="System.ArgumentException">Thrown when no valid element is provided.</exception>
    public static MetaName Create(string element)
    {
      return Create(false, new string[] { element });
    }

    /// <summary>
    /// Create a new MetaName out of a single element.
    /// </summary>
    /// <param name="transformable">Make this name transformable.</param>
    /// <param name="element">Element to create name out of.</param>
    /// <returns>New instance of a MetaName.</returns>
    /// <exception cref="System.ArgumentException">Thrown when no valid element is provided.</exception>
    public static MetaName Create(bool transformable, string element)
    {
      return Create(transformable, new string[] { element });
    }

    /// <summary>
    /// Create a new MetaName out of a collection of elements.
    /// </summary>
    /// <param name="elements">Elements to create name out of.</param>
    /// <exception cref="System.ArgumentException">Thrown when no valid elements are provided.</exception>
    [Obsolete("Use MetaName.Create() instead.")]
    public MetaName(params string[] elements) : this(false, elements)
    {
    }

    /// <summary>
    /// Create a new MetaName out of a collection of elements.
    /// </summary>
    /// <param name="transformable">Make this name transformable.</param>
    /// <param name="elements">Elements to create name out of.</param>
    /// <exception cref="System.ArgumentException">Thrown when no valid elements are provided.</exception>
    [Obsolete("Use MetaName.Create() instead.")]
    public MetaName(bool transformable, params string[] elements)
    {
      ValidateElements(elements);

      IsTransient = false;
      IsTransformable = transformable;

      // The obsolete constructors bypass the pool, so instances created this way are never shared,
      // though they still compare equal.
      _elements = elements.Duplicate();
      _hash = ComputeNameHash(_elements);
    }

    /// <summary>
    /// Trusts its inputs: no validation and no copy. Callers must pass an already validated array
    /// and its matching hash.
    /// </summary>
    private MetaName(bool transformable, bool transient,
                     int hash,
                     string[] elements)
    {
      _hash = hash;

      IsTransient = transient;
      IsTransformable = transformable;

      _elements = elements;
    }

    /// <summary>
    /// Creates a new MetaName from a single element.
    /// </summary>
    /// <param name="element">Element to create name out of.</param>
    /// <exception cref="System.ArgumentException">Thrown when no valid element is provided.</exception>
    [Obsolete("Use MetaName.Create() instead.")]
    public MetaName(string element) : this(false, element)
    {
    }

    /// <summary>
    /// Creates a new MetaName from a single element.
    /// </summary>
    /// <param name="transformable">Make this name transformable.</param>
    /// <param name="element">Element to create name out of.</param>
    /// <exception cref="System.ArgumentException">Thrown when no valid element is provided.</exception>
    [Obsolete("Use MetaName.Create() instead.")]
    public MetaName(bool transformable, string element) : this(transformable, new string[] { element })
    {
    }
    #endregion

    #region Parsing
    /// <summary>
    /// Parse a name in string representation into a valid <see cref="MetaName" /> instance. Automatically
    /// trims whitespace around elements. Valid names may not begin with a dot or a transform symbol
    /// (#), and may not contain special elements (*, ?) used for type name patterns, null (\0) or \n or \r.
    /// </summary>
    /// <param name="path">Name to parse.</param>
    /// <returns>A valid MetaName or a parsing failure.</returns>
    public static MetaName Parse(string path)
    {
      var result = TryParse(path);
      if (!result.Success)
        throw new System.Exception(result.Error);

      return result.Value;
    }

    /// <summary>
    /// Parse a name in string representation into a valid <see cref="MetaName" /> instance. Automatically
    /// trims whitespace around elements. Valid names may not begin with a dot or a transform symbol
    /// (#), and may not contain special elements (*, ?) used for type name patterns, null (\0) or \n or \r.
    /// </summary>
    /// <param name="path">Name to parse.</param>
    /// <returns>A parsing result with either a valid MetaName value or a parsing failure.</returns>
    public static Result<MetaName> TryParse(string path)
    {
      char At(int index)
      {
        if (index < 0 || index >= path.Length)
          return '\0';

        return path[index];
      }

      // Null, empty and all-whitespace inputs fail with a span covering the whole text.
      if (string.IsNullOrWhiteSpace(path))
        return Result<MetaName>.Fail("Meta name may not be empty.", path ?? string.Empty, 0, int.MaxValue);

      // Trim whitespace at start and end of path, and skip empty names.
      int index = 0;
      for (; index < path.Length && char.IsWhiteSpace(path[index]); index++) ;

      int end = path.Length;
      // end excludes trailing whitespace so a hash followed only by spaces still counts as the
      // final character.
      for (; end > index && char.IsWhiteSpace(path[end - 1]); end--) ;

      // Validate the opening character.
      bool transformable = false;
      var elements = new List<string>();
      var current = new StringBuilder();

      int start = index;
      int offset = index;
      switch (At(offset))
      {
        case Separator:
          return Result<MetaName>.Fail("Names may not start with a dot.", path, offset, offset + 1);
        case TransformHint:
          return Result<MetaName>.Fail("Names may not start with a hash.", path, offset, offset + 1);
      }

      // Parse notation
      while (offset < path.Length && !transformable)
      {
        switch (path[offset])
        {
          // Check for illegal characters or character combinations.
          case '*':
            return Result<MetaName>.Fail("Asterisks may not occur in meta name notation.", path, offset, offset + 1);
          case '?':
            return Result<MetaName>.Fail("Question marks may not occur in meta name notation.", path, offset, offset + 1);
          case '\0':
            return Result<MetaName>.Fail("The null character may not occur in meta name notation.", path, offset, offset + 1);
          case '\n':
          case '\r':
            return Result<MetaName>.Fail("Line breaks may not occur in meta name notation.", path, offset, offset + 1);

          case Separator:
            // Valid names may not be empty
            if (current.Length == 0)
              return Result<MetaName>.Fail("Meta name fragments may not be empty.", path, start, offset);

            char following = At(offset + 1);
            if (following == Separator)
              return Result<MetaName>.Fail("Dots may not be followed by another dot.", path, offset + 1, offset + 2);

            if (following == TransformHint)
              return Result<MetaName>.Fail("Dots may not be followed by a hash.", path, offset + 1, offset + 2);

            // Trim removes whitespace before the dot; leading whitespace was already skipped while
            // reading.
            elements.Add(current.ToString().Trim());
            current.Clear();

            offset++;
            start = offset;
            continue;

          case TransformHint:
            // Hash signs are only allowed at the end of the name.
            if (current.Length == 0)
              return Result<MetaName>.Fail("The hash symbol may only appear as a suffix to a valid name fragment.", path, offset, offset + 1);

            offset++;
            // Compared against end rather than path.Length so trailing whitespace after the hash
            // is allowed, e.g. "A.B# ".
            if (offset < end)
              return Result<MetaName>.Fail("Nothing may follow a hash symbol in meta name notation.", path, offset, end);

            // Create final element
            elements.Add(current.ToString().Trim());
            current.Clear();
            // The hash is pushed into current only as a marker, so the empty-check after the loop
            // passes and the final element is not added twice.
            current.Append(TransformHint);

            transformable = true;
            continue;
        }

        char next = path[offset];
        offset++;

        // Ignore whitespace at the start of a name.
        if (char.IsWhiteSpace(next) && current.Length == 0)
          continue;

        current.Append(next);
      }

      // Reached for input ending in a dot, e.g. "A.B." where the last fragment is empty.
      if (current.Length == 0)
        return Result<MetaName>.Fail("Dots may only appear in between fragments in meta name notation.", path, start - 1, start + 1);

      // Check for special case where the first character is a transform hint.
      if (current[0] != TransformHint)
        elements.Add(current.ToString().Trim());

      // Done! Create name!
      return Result<MetaName>.Succeed(Create(transformable, elements.ToArray()), path, index, end);
    }

    /// <summary>
    /// Parse a name in string representation into a valid <see cref="MetaName" /> instance. Automatically
    /// trims whitespace around elements. Valid names may not begin with a dot or a transform symbol
    /// (#), and may not contain special elements (*, ?) used for type name patterns, null (\0) or \n or \r.
    /// </summary>
    /// <param name="path">Name to parse.</param>
    public static implicit operator MetaName(string path)
    {
      // Implicit conversion throws on invalid text rather than returning null.
      return Parse(path);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the number of elements this hierarchical name is composed of.
    /// </summary>
    public int Count { get { return _elements.Length; } }

    /// <summary>
    /// Gets the element at the specific index. Hierarchy indices are always
    /// ordered from 0 (root) to n (leaf). Note that the hash marker is not returned as an element.
    /// Check for the <see cref="IsTransformable" /> marker instead.
    /// </summary>
    public string this[int index] { get { return _elements[index]; } }
    #endregion

    #region Flags
    /// <summary>
    /// Gets a value that indicates whether the last element in this name can be transformed into
    /// something else for use at runtime or not.
    /// </summary>
    public bool IsTransformable { get; }

    /// <summary>
    /// Gets a value that indicates whether this name is transient rather than permanent.
    /// </summary>
    public bool IsTransient { get; }
    #endregion

    #region Validation
    /// <summary>
    /// Validates an individual element name and throws if it is not valid nomenclature.
    /// </summary>
    /// <param name="element">Element to test.</param>
    private static void ValidateElement(string element)
    {
      if (string.IsNullOrWhiteSpace(element))
        throw new System.ArgumentException("Element contains no text");
      // These checks mirror the parser's rules so names built from elements can always round-trip
      // through ToString and Parse.
      if (element.Contains(Separator.ToString()))
        throw new System.ArgumentException(string.Format("Element contains a separator symbol '{0}'", Separator));
      if (element.Contains(TransformHint))
        throw new System.ArgumentException(string.Format("Element contains a transformable hint '{0}'", TransformHint));
      if (element.Contains("\0"))
        throw new System.ArgumentException("Element contains the null character '\\0'.");
      if (element.Contains("\n"))
        throw new System.ArgumentException("Element contains the line break character '\\n'.");
      if (element.Contains("\r"))
        throw new System.ArgumentException("Element contains the line break character '\\r'.");
      if (element.Contains("*"))
        throw new System.ArgumentException("Element contains the asterisk symbol '*'.");
      if (element.Contains("?"))
        throw new System.ArgumentException("Element contains the question mark symbol '?'");

    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the string representation of this hierarchical name.
    /// </summary>
    public override string ToString()
    {
      // ToString is the inverse of Parse: elements joined by dots with a trailing hash when
      // transformable, e.g. "Test.Threshold#".
      string text = IsTransformable ? TransformHint.ToString() : string.Empty;
      return string.Join(Separator.ToString(), _elements) + text;
    }

    /// <summary>
    /// Returns all elements that make up this name. Note that modifying this
    /// array will have no effect on the name this called on.
    /// </summary>
    /// <returns>An array of elements that aren't parsed or validated, and may be modified if required.</returns>
    public string[] ToArray()
    {
      // A copy is returned because the internal array may be shared with pooled instances.
      return _elements.Duplicate();
    }

    /// <summary>
    /// Returns the hash code of this name. Hierarchical names with the same number of elements that are
    /// identical compute to the same hash code.
    /// </summary>
    /// <returns>The hash for this name.</returns>
    public override int GetHashCode()
    {
      return _hash;
    }

    /// <summary>
    /// Determines whether two objects are equal. Meta names are considered equal if they have the same number
    /// of elements and all the elements are equal themselves (case insensitive).
    /// </summary>
    /// <param name="obj">Object to compare to.</param>
    public override bool Equals(object obj)
    {
      return obj is MetaName other && Equals(other);
    }

    /// <summary>
    /// Returns a new name with the last element removed. This method does not alter the name this method
    /// is called on.
    /// </summary>
    /// <returns>A copy of this name, with only the last element removed. The <see cref="IsTransformable" /> flag
    /// is carried over from this name.</returns>
    public MetaName RemoveLastElement()
    {
      if (Count == 1)
        throw new InvalidOperationException("Single element names cannot be reduced.");

      // Transient state is not carried over; the result is always permanent.
      return Create(IsTransformable, _elements.RemoveAt(_elements.Length - 1));
    }

    /// <summary>
    /// Returns a new name made up of all the elements in this name plus an extra one. This method
    /// does not alter the name this method is called on. The new element must be a valid meta data name.
    /// </summary>
    /// <param name="element">Element to append, must be a valid name.</param>
    /// <returns>A copy of this name that includes all the elements and an extra one. The <see cref="IsTransformable" /> flag
    /// is carried over from this name.</returns>
    public MetaName AppendElement(string element)
    {
      ValidateElement(element);

      // Transient state is dropped here too; the new name is always permanent.
      return Create(IsTransformable, _elements.Append(element));
    }

    /// <summary>
    /// Create a new transformable name that includes all the elements in the current name.
    /// </summary>
    public MetaName MakeTransformable()
    {
      if (IsTransformable)
        return this;
      // The hash ignores the flags, so the existing hash and element array can be reused without
      // recomputing or copying.
      return Share(true, IsTransient, _hash, _elements, false);
    }

    /// <summary>
    /// Create a new immovable name that includes all the elements in the current name.
    /// </summary>
    public MetaName MakeImmovable()
    {
      if (!IsTransformable)
        return this;
      return Share(false, IsTransient, _hash, _elements, false);
    }

    /// <summary>
    /// Create a new <i>transient</i> name that includes all the elements in the current name.
    /// </summary>
    public MetaName MakeTransient()
    {
      if (IsTransient)
        return this;
      return Share(IsTransformable, true, _hash, _elements, false);
    }

    /// <summary>
    /// Create a new <i>permanent</i> name that includes all the elements in the current name.
    /// </summary>
    public MetaName MakePermanent()
    {
      if (IsTransient)
        return Share(IsTransformable, false, _hash, _elements, false);
      return this;
    }

    /// <summary>
    /// Test whether or not this meta data variable name conforms to a wildcard pattern. Only the
    /// asterisk (*) and question mark (?) are wildcard symbols.
    /// </summary>
    /// <param name="pattern">Pattern to match.</param>
    public bool Match(string pattern)
    {
      return ToString().WildcardMatch(pattern, StringComparison.InvariantCultureIgnoreCase);
    }
    #endregion

    #region IComparable
    /// <summary>
    /// Compares the current object with another object of the same type (or null).
    /// </summary>
    /// <returns>
    /// A value that indicates the relative order of the objects being compared.
    /// </returns>
    /// <param name="other">An object to compare with this object.</param><filterpriority>2</filterpriority>
    public int CompareTo(MetaName? other)
    {
      if (other is null)
        return 1;

      // The same instance is taken as equal here, before any element is compared.
      if (ReferenceEquals(this, other))
        return 0;

      // Count can't be 0 anyway
      int count = _elements.Length;
      int otherCount = other._elements.Length;

      int min = Math.Min(count, otherCount);

      for (int j = 0; j < min; j++)
      {
        string? x = _elements[j];
        string? y = other._elements[j];

        // Ordinal ignore-case ordering can disagree with the culture-based Equals for some
        // characters.
        int order = string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        if (order != 0)
          return order;
      }

      // When one name is a prefix of the other, the shorter one sorts first, e.g. "A.B" before
      // "A.B.C".
      if (count < otherCount) return -1;
      if (count > otherCount) return +1;

      return 0;
    }
    #endregion

    #region IEquatable Members

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    /// <param name="other">An object to compare with this object.</param>
    public bool Equals(MetaName? other)
    {
      if (other is null)
        return false;
      if (ReferenceEquals(this, other))
        return true;

      // If the hash codes don't match, we're done.
      if (_hash != other._hash)
        return false;

      // Count can't be 0 anyway
      int count = _elements.Length;
      int otherCount = other._elements.Length;

      // Less elements means we're done.
      if (count != otherCount)
        return false;

      // Finally the costly case by case test, we'll start at the back though,
      // since you're more likely to have differences towards the leaf end than the root.
      for (int i = count - 1; i >= 0; i--)
      {
        string? x = _elements[i];
        string? y = other._elements[i];

        // We don't need to compare Normalize and ToUpper since this will always be done in our hash...
        if (!x.Equals(y, StringComparison.InvariantCultureIgnoreCase))
          return false;
      }

      // Ok, so there were no differences, this object is identical to "other" so...
      return true;
    }
    #endregion

    #region Operators
    /// <summary>
    /// Compares two object for equality.
    /// </summary>
    public static bool operator ==(MetaName? a, MetaName? b)
    {
      if (ReferenceEquals(a, b))
        return true;
      if (a is null || b is null)
        return false;

      return a.Equals(b);
    }

    /// <summary>
    /// Compares two object for inequality.
    /// </summary>
    public static bool operator !=(MetaName? a, MetaName? b)
    {
      if (ReferenceEquals(a, b))
        return false;

      if (a is null || b is null)
        return true;
 
      return !a.Equals(b);
    }
    #endregion

    #region IO
    private const string IO_Segments = "Segments";
    /// <summary>
    /// Store this object in raw format.
    /// </summary>
    /// <param name="writer">IO writer.</param>
    public void Store(IWriter writer)
    {
      // Writes the transient flag only when set; the reader defaults it to false when absent, so
      // both forms load the same.
      if (IsTransient)
        writer.Boolean("IsTransient", IsTransient);
      writer.Boolean("IsTransformable", IsTransformable);
      writer.StringArray(IO_Segments, _elements);
    }

    /// <summary>
    /// Creates a new instance from an input stream.
    /// </summary>
    /// <param name="reader">IO reader.</param>
    public MetaName(IReader reader)
    {
      // Loaded names are not interned; they compare equal to pooled ones but are separate
      // instances. Share can be used to swap them for the pooled instance.
      _elements = reader.StringArray(IO_Segments);
      // Stored data is validated the same way as created names, so a corrupt element throws while
      // loading.
      ValidateElements(_elements);
      _hash = ComputeNameHash(_elements);

      if (reader.HasItem("IsTransient"))
        IsTransient = reader.Boolean("IsTransient");
      else
        IsTransient = false;
      if (reader.HasItem("IsTransformable"))
        IsTransformable = reader.Boolean("IsTransformable");
      else
        IsTransformable = false;
    }
    #endregion
  }
}
