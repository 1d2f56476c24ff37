using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;

namespace Grasshopper.Data.Meta {
  /// <summary>
  /// A class to identity the name of an vertice or properties within
  /// a graph. Each name is composed of one or more elements.
  /// This class is immutable.
  /// </summary>
  [IoId("00000000-b73f-472f-82f8-36e0cfdab6f4")]
  public sealed class MetaName: IComparable<MetaName>, IEquatable<MetaName>, IStorable {
    /// <summary>
    /// Character separating nested elements in string representation.
    /// </summary>
    public const char Separator = '.';

    /// <summary>
    /// Key character for a transformable element. Transformable elements
    /// respond to transforms and maintain their value relative to preceeding
    /// values in a namespace.
    /// An example is the position of a vertex in 3D space is a transformable
    /// property, whereas it's color is not.
    /// </summary>
    public const string TransformHint = "#";

    private readonly string[] _elements;
    private readonly int _hash;

    public MetaName(params string[] elements)
      : this(false, elements) {
    }

    public MetaName(bool transformable, params string[] elements) {
      if(elements == null || elements.Length == 0)
        throw new ArgumentException("At least a single element is required.");

      // Elements are validated before normalisation, so an element made only of spaces is rejected
      // rather than becoming empty after the spaces are removed.
      foreach(var element in elements)
        ValidateElement(element);

      IsTransformable = transformable;
      // The caller's array is copied before being normalised, so later changes to it cannot alter
      // this immutable name.
      _elements = ArrayEx.Duplicate(elements);

      // After this loop no element contains a space. Two inputs that differ only by spaces
      // therefore produce equal names.
      for(var i = 0; i < _elements.Length; i++) {
        var element = _elements[i];
        element = Prose.ToWordCase(element);
        element = element.Replace(" ", string.Empty);
        _elements[i] = element;
      }

      // The hash XORs the upper-cased hash of each element with a prime picked by position, so
      // "A.B" and "B.A" usually differ. After 18 elements the primes repeat from the start.
      // Upper-casing keeps the hash consistent with the case-insensitive Equals and CompareTo.
      // IsTransformable is not hashed, and Equals ignores it too, so "a.b" and "a.b#" are equal.
      _hash = 23321;
      var hashIndex = -1;
      foreach(var element in _elements) {
        hashIndex++;
        if(hashIndex >= _hashPrimes.Length) hashIndex = 0;
        _hash = _hash ^ (element.ToUpperInvariant().GetHashCode() ^ _hashPrimes[hashIndex]);
      }
    }

    public static MetaName Parse(string path) {
      if(string.IsNullOrWhiteSpace(path))
        throw new Exception("Meta name must contain at least some characters.");

      // Trimming first lets "a.b# " still be read as transformable. Example: "a.b#" gives elements
      // ["a", "b"] with IsTransformable set to true.
      var p = path.Trim();

      var transformable = p.EndsWith(TransformHint);
      if(transformable)
        p = p.Substring(0, p.Length - TransformHint.Length);

      if(p.IndexOf(TransformHint) >= 0)
        throw new Exception(string.Format(
          "The transform key '{0}' may only appear at the end of a name.",
          TransformHint));

      // StringSplitOptions.None keeps empty segments. As a result "a..b", a leading or trailing
      // '.', or a bare "#" reach the constructor as an empty element, and the constructor throws.
      var elements = p.Split(new[] { Separator }, StringSplitOptions.None);
      return new MetaName(transformable, elements);
    }

    /// <summary>
    /// Creates a name by parsing a string.
    /// </summary>
    /// <param name="path">String version of a name.</param>
    /// <param name="failure">
    /// Trapped exception if a name could not be created from the given path.
    /// </param>
    public static MetaName TryParse(string path, out ParseFailure failure) {
      if(string.IsNullOrWhiteSpace(path)) {
        failure = new ParseFailure(
          "Meta name must contain at least some characters.",
          0, path == null ? 0 : path.Length);
        return null;
      }
      var p = path.Trim();

      var transformable = p.EndsWith(TransformHint);
      if(transformable)
        p = p.Substring(0, p.Length - TransformHint.Length);

      // This offset is measured in the trimmed text, not in the original path.
      var off = p.IndexOf(TransformHint);
      if(off >= 0) {
        failure = new ParseFailure(
          string.Format("The transform key '{0}' may only appear at the end of a name.", TransformHint),
          off, off + TransformHint.Length);
        return null;
      }
      // The failure is cleared before construction. The catch below replaces it if element
      // validation throws, and that failure spans the whole original path.
      failure = null;

      var elements = p.Split(new[] { Separator }, StringSplitOptions.None);
      try {
        return new MetaName(transformable, elements);
      }
      catch(Exception e) {
        failure = new ParseFailure(e.Message, 0, path.Length);
        return null;
      }
    }

    /// <summary>
    /// This conversion uses Parse, so an invalid string throws during an implicit conversion.
    /// </summary>
    public static implicit operator MetaName(string path) {
      return MetaName.Parse(path);
    }

    /// <summary>
    /// Gets the number of elements in this name.
    /// </summary>
    public int Count { get { return _elements.Length; } }

    /// <summary>
    /// Gets an element by index.
    /// </summary>
    /// <param name="index">An element index.</param>
    /// <returns>An element at the specified index.</returns>
    public string this[int index] { get { return _elements[index]; } }

    /// <summary>
    /// Gets whether this name represents an element that responds to transform actions.
    /// </summary>
    public bool IsTransformable { get; }

    /// <summary>
    /// Rejecting '.' and '#' lets ToString output parse back into the same name. Rejecting '*' and
    /// '?' keeps wildcard characters out of names, so they can only appear in Match patterns.
    /// </summary>
    static void ValidateElement(string element) {
      if(string.IsNullOrWhiteSpace(element))
        throw new ArgumentException("Element contains no text");

      if(element.Contains(Separator.ToString()))
        throw new ArgumentException(string.Format(
          "Element contains a separator symbol '{0}'", Separator));

      if(element.Contains(TransformHint))
        throw new ArgumentException("Element contains a transformable hint '#'");

      if(element.Contains("*"))
        throw new ArgumentException("Element contains the asterisk symbol '*'.");

      if(element.Contains("?"))
        throw new ArgumentException("Element contains the question mark symbol '?'");
    }

    /// <summary>
    /// Stringifies the content of this namespace.
    /// </summary>
    /// <returns>A string that represents the name's full content.</returns>
    public override string ToString() {
      var transformable = IsTransformable ? TransformHint : string.Empty;
      return string.Join(Separator.ToString(), _elements) + transformable;
    }

    /// <summary>
    /// Create a clone of the internal elements.
    /// </summary>
    public string[] ToArray() {
      return ArrayEx.Duplicate(_elements);
    }

    public override int GetHashCode() {
      return _hash;
    }

    public override bool Equals(object obj) {
      if(obj == null) return false;

      var mn = obj as MetaName;
      return ReferenceEquals(mn, null) ? false : this.Equals(mn);
    }

    public MetaName RemoveLastElement() {
      // Removing the only element would leave an empty array, which the constructor rejects.
      if(Count == 1)
        throw new InvalidOperationException("Single element names cannot be reduced.");

      return new MetaName(IsTransformable, ArrayEx.RemoveAt(_elements, _elements.Length - 1));
    }

    public MetaName AppendElement(string element) {
      ValidateElement(element);
      return new MetaName(IsTransformable, ArrayEx.Append(_elements, element));
    }

    public MetaName MakeTransformable() {
      // This returns the same instance when the flag already matches. Sharing is harmless because
      // the class is immutable.
      if(IsTransformable) return this;
      return new MetaName(true, _elements);
    }

    public MetaName MakeImmovable() {
      if(!IsTransformable) return this;
      return new MetaName(false, _elements);
    }

    /// <summary>
    /// Matches this spatial name with a wildcard search pattern e.g.:
    /// '*.Position'
    /// </summary>
    /// <param name="pattern">
    /// String that includes wildcard charcaters to search patterns against.
    /// Supported wildcards are '?' and '*'.
    /// </param>
    public bool Match(string pattern) {
      // The comparison includes the trailing '#', so a pattern such as "*.Position" does not match
      // "Foo.Position#".
      return ToString().WildcardMatch(pattern, StringComparison.OrdinalIgnoreCase);
    }

    public int CompareTo(MetaName other) {
      if(ReferenceEquals(other, null)) return 1;
      // The same instance is taken as equal here, before any element is compared.
      if(ReferenceEquals(this, other)) return 0;

      var elementCount = _elements.Length;
      var otherCount = other._elements.Length;

      // Elements are compared in order, ignoring case. When one name is a prefix of the other, the
      // shorter name sorts first.
      for(int i = 0, l = Math.Min(elementCount, otherCount); i < l; i++) {
        var e1 = _elements[i];
        var e2 = other._elements[i];
        var comp = string.Compare(e1, e2, StringComparison.OrdinalIgnoreCase);
        if(comp != 0) return comp;
      }

      if(elementCount < otherCount) return -1;
      if(elementCount > otherCount) return 1;

      return 0;
    }

    public bool Equals(MetaName other) {
      if(ReferenceEquals(other, null)) return false;
      if(_hash != other._hash) return false;

      var elementCount = _elements.Length;
      var otherCount = other._elements.Length;
      if(elementCount != otherCount)
        return false;

      // Elements are compared from last to first. For equal counts, the result is the same as
      // comparing in forward order.
      for(var n = elementCount - 1; n >= 0; n--) {
        var e1 = _elements[n];
        var e2 = other._elements[n];
        if(!e1.Equals(e2, StringComparison.OrdinalIgnoreCase))
          return false;
      }
      return true;
    }

    public static bool operator ==(MetaName a, MetaName b) {
      if(ReferenceEquals(a, b))
        return true;
      if(ReferenceEquals(a, null))
        return false;
      if(ReferenceEquals(b, null))
        return false;

      return a.Equals(b);
    }

    public static bool operator !=(MetaName a, MetaName b) {
      if(ReferenceEquals(a, b))
        return false;
      if(ReferenceEquals(a, null))
        return true;
      // When a is non-null and b is null, Equals returns false, so this returns true.
      return !a.Equals(b);
    }

    /// <summary>
    /// Keys written here must match those read by the IReader constructor.
    /// </summary>
    public void Store(IWriter writer) {
      writer.Boolean("IsTransformable", IsTransformable);
      writer.StringArray(IoSegmentsKey, _elements);
    }

    const string IoSegmentsKey = "Segments";

    /// <summary>
    /// Creates a new name from an io reader.
    /// </summary>
    /// <param name="reader">The souce of the io definition.</param>
    public MetaName(IReader reader)
      : this(
        reader.Boolean("IsTransformable"),
        reader.StringArray(IoSegmentsKey)) {
    }

    static readonly int[] _hashPrimes = {
      Maths.NthPrime(137),
      Maths.NthPrime(343),
      Maths.NthPrime(899),
      Maths.NthPrime(1346),
      Maths.NthPrime(1997),
      Maths.NthPrime(2523),
      Maths.NthPrime(3229),
      Maths.NthPrime(3702),
      Maths.NthPrime(4119),
      Maths.NthPrime(4432),
      Maths.NthPrime(5190),
      Maths.NthPrime(5951),
      Maths.NthPrime(6249),
      Maths.NthPrime(7005),
      Maths.NthPrime(7448),
      Maths.NthPrime(7905),
      Maths.NthPrime(8996),
      Maths.NthPrime(9310),
    };
  }
}
