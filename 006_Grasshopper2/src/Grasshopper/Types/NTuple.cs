/*
 * An immutable, ordered collection of named values (pears), where each operation that adds or
 * removes an element returns a new tuple instead of changing this one. Names are checked by
 * IsValidName when elements come in through the public constructor or Grow, while the private
 * constructor and the reader adopt their data without that check. Tuples are stored through
 * IWriter as a count followed by indexed Name and optional Item entries, and the reader expects
 * that same layout. ToString writes a braced name:value form like the one TryParse accepts.
 * Equality and ordering compare names by position first, then the pears through Garden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Colour;
using Rhino.Geometry;

namespace Grasshopper.Types
{
  [IoId("00000000-383b-45f5-af4a-69f0c397db09")]
  public sealed class NTuple : IStorable, IEquatable<NTuple>, IComparable<NTuple>
  {
    /// <summary>
    /// Parallel arrays: _names[i] labels _pears[i], so both must always have the same length; Count
    /// reads _names.Length.
    /// </summary>
    private readonly string[] _names;
    private readonly IPear[] _pears;

    // Static properties, fields, and constructors
    private static readonly string DisallowedCharacters = "*?#";
    static NTuple()
    {
      // Shared zero-element instance; Pare, the minus operator and TryParse return it instead of
      // allocating another empty tuple.
      Empty = new NTuple(new string[0], new IPear[0]);
    }

    /// <summary>
    /// Validates each name in order and throws ArgumentException with all reasons joined at the
    /// first invalid one. A null pear is stored as Pear&lt;object&gt;.Null so no slot is null.
    /// Duplicate names are not checked here, unlike Grow.
    /// </summary>
    public NTuple(params (string name, IPear pear)[] elements)
    {
      _names = new string[elements.Length];
      _pears = new IPear[elements.Length];

      for (int i = 0; i < elements.Length; i++)
      {
        string validName;
        string[] reasons;
        if (!IsValidName(elements[i].name, out validName, out reasons))
          throw new ArgumentException(string.Join(" ", reasons));

        // When IsValidName returns true every character was kept, so the original name equals
        // validName and can be stored directly.
        _names[i] = elements[i].name;
        _pears[i] = elements[i].pear ?? Pear<object>.Null;
      }
    }

    /// <summary>
    /// Adopts the given arrays as they are, with no validation, so callers must pass arrays of
    /// equal length.
    /// </summary>
    private NTuple(string[] names, IPear[] pears)
    {
      _names = names;
      _pears = pears;
    }

    /// <summary>
    /// Reads Count first to size both arrays, then each indexed Name and optional Item entry,
    /// matching the layout Store writes.
    /// </summary>
    public NTuple(IReader reader)
    {
      int count = reader.Integer32("Count");
      _names = new string[count];
      _pears = new IPear[count];
      for (int i = 0; i < _names.Length; i++)
      {
        _names[i] = reader.String(new Name("Name", i));
        var itemReader = reader.FindReader(new Name("Item", i));
        // A missing Item entry means Store skipped an empty pear, so it becomes an empty pear
        // again; a pear that cannot be read is replaced by a pear built from an error message,
        // keeping every slot non-null.
        _pears[i] = itemReader == null ? Garden.IPearEmpty() : Garden.ReadPear(itemReader);
        if (_pears[i] == null)
          _pears[i] = Garden.Pear("Tuple element could not be read.");
      }
    }

    // Storage

    public void Store(IWriter writer)
    {
      writer.Integer32("Count", Count);
      for (int i = 0; i < Count; i++)
      {
        writer.String(new Name("Name", i), _names[i]);
        // Empty pears get no Item entry; the reader restores them when the entry is absent.
        if (!_pears[i].IsEmpty)
          Garden.WritePear(writer.CreateWriter(new Name("Item", i)), _pears[i]);
      }
    }

    /// <summary>
    /// Builds validName by keeping regular spaces, letters, digits and other non-control characters
    /// except those in DisallowedCharacters, collecting one message per kind of problem in a set so
    /// repeats collapse. Returns true only when nothing was dropped and the name is non-empty.
    /// Example: "a\tb*" yields validName "ab" and two reasons; "" yields "X" and returns false.
    /// </summary>
    public static bool IsValidName(string proposedName, out string validName, out string[] reasons)
    {
      var comments = new HashSet<string>();
      var name = new StringBuilder(proposedName.Length);

      for (int i = 0; i < proposedName.Length; i++)
      {
        char c = proposedName[i];

        // Whitespace check
        if (char.IsWhiteSpace(c))
        {
          if (c == ' ')
            name.Append(c);
          else
            comments.Add("Whitespace characters (other than the regular space) are not allowed in aggregate names.");
        }
        // Letter_digit check
        else if (char.IsLetter(c) || char.IsDigit(c))
        {
          name.Append(c);
        }
        // Control character check
        else if (char.IsControl(c))
        {
          comments.Add("Control characters are not allowed in aggregate names.");
        }
        else
        {
          // Disallowed characters check
          bool disallowed = false;
          foreach (char d in DisallowedCharacters)
          {
            if (c == d)
            {
              disallowed = true;
              comments.Add($"The '{d}' character is not allowed in aggregate names.");
              break;
            }
          }

          // Keep character, if it hasn't been disallowed
          if (!disallowed)
            name.Append(c);
        }
      }

      validName = name.ToString();
      // An empty result, from empty input or from every character being rejected, is replaced by
      // "X", and the added reason makes the call return false.
      if (validName.Length == 0)
      {
        comments.Add("Aggregate names must contain at least a single character, 'X' has been substituted in this case.");
        validName = "X";
      }

      reasons = comments.ToArrayUnsafe();
      return comments.Count == 0;
    }

    /// <summary>
    /// Accepts text such as "{name: value, other: (x, y)}": outer braces are stripped, commas
    /// inside parentheses, braces, brackets or string literals are masked so only top-level commas
    /// split elements, and each element is split at its first colon into a trimmed key and a value
    /// interpreted by ValueObject. Returns false without outer braces or when an element has no
    /// colon or starts with one; an invalid key makes the NTuple constructor throw instead.
    /// </summary>
    public static bool TryParse(string text, Parser parsers, out NTuple tuple)
    {
      // Nested tuple, curve and number parsers are removed from the flags before values are
      // interpreted.
      parsers = parsers & ~Parser.NTuples;
      parsers = parsers & ~Parser.Curves;
      parsers = parsers & ~Parser.Numbers;

      tuple = null;

      text = text.Trim();
      if (!text.StartsWith("{") || !text.EndsWith("}"))
        return false;

      text = text.Substring(1, text.Length - 2);

      var masks = Prose.MaskString(text,
        Prose.MaskPattern.Parentheses,
        Prose.MaskPattern.CurlyBraces,
        Prose.MaskPattern.SquareBrackets,
        Prose.MaskPattern.CsStringLiteral
      );

      var indices = text.FindAll(masks, ',');
      var elements = text.Split(indices, SplitOptions.SegmentsBetweenIndices);

      var names = new List<(string name, IPear pear)>();
      foreach (var element in elements)
      {
        var index = element.IndexOf(':');
        if (index <= 0) return false;

        string key = element.Substring(0, index).Trim();
        ValueObject.Interpret(element.Substring(index + 1), parsers, out object val);
        names.Add((key, Garden.IPear(val)));
      }

      if (names.Count == 0)
        tuple = Empty;
      else
        tuple = new NTuple(names.ToArray());
      return true;
    }

    // Constructive operators

    public static NTuple operator +(NTuple tuple, (string, IPear) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    /// <summary>
    /// Like the IPear overload, each typed overload treats a null tuple as Empty and delegates to
    /// the matching Grow, so invalid or duplicate names throw.
    /// </summary>
    public static NTuple operator +(NTuple tuple, (string, bool) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, int) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, double) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, string) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, Colour.Colour) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, Point3d) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, Vector3d) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    public static NTuple operator +(NTuple tuple, (string, Plane) element)
    => (tuple ?? Empty).Grow(element.Item1, element.Item2);

    // Destructive operators

    public static NTuple operator -(NTuple tuple, string name)
    {
      // Null or empty input yields Empty; otherwise the first element whose name matches ignoring
      // case is removed, so subtracting "width" drops an element named Width.
      if (tuple == null || tuple.Count == 0)
        return Empty;

      return tuple.Pare(name, StringComparison.OrdinalIgnoreCase);
    }

    // Public properties and methods

    public static NTuple Empty { get; }

    public int Count => _names.Length;

    /// <summary>
    /// Linear search returning the first matching index, or -1 when the name is absent; the default
    /// comparison is case-sensitive.
    /// </summary>
    public int IndexOf(string name, StringComparison comparison = StringComparison.Ordinal)
    {
      for (int i = 0; i < _names.Length; i++)
      {
        if (string.Equals(name, _names[i], comparison))
          return i;
      }
      return -1;
    }

    public string Name(int index) => _names[index];

    public IPear Pear(int index) => _pears[index];

    public IEnumerable<(string, IPear)> Elements
    {
      get
      {
        for (int i = 0; i < _names.Length; i++)
          yield return (_names[i], _pears[i]);
      }
    }

    // Common object members

    public override string ToString()
    {
      var inner = new string[Count];
      for (int i = 0; i < Count; i++)
        inner[i] = _names[i] + ":" + _pears[i].FormatItem();
      return "{" + string.Join(", ", inner) + "}";
    }

    public override bool Equals(object obj) => obj is NTuple a && Equals(a);
    /// <summary>
    /// Tuples are equal only when names match ordinally at each position and then each pear matches
    /// via Garden.PearEquality, so the same elements in a different order are unequal.
    /// </summary>
    public bool Equals(NTuple other)
    {
      if (other == null) return false;
      if (Count != other.Count) return false;
      for (int i = 0; i < Count; i++)
      {
        if (!string.Equals(_names[i], other._names[i], StringComparison.Ordinal))
          return false;
      }
      for (int i = 0; i < Count; i++)
      {
        if (!Garden.PearEquality(_pears[i], other._pears[i], true))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Orders by names position by position over the shared prefix, then by element count, then by
    /// pears: {a, b} sorts after {a} because the prefix agrees and it is longer, while {a, c} sorts
    /// after {a, b} whatever the values. A null other sorts first.
    /// </summary>
    public int CompareTo(NTuple other)
    {
      if (other == null) return 1;
      for (int i = 0; i < Math.Min(Count, other.Count); i++)
      {
        int comparison = string.CompareOrdinal(_names[i], other._names[i]);
        if (comparison != 0) return comparison;
      }
      if (Count < other.Count) return -1;
      if (Count > other.Count) return 1;
      for (int i = 0; i < Count; i++)
      {
        int comparison = Garden.PearComparison(_pears[i], other._pears[i], true);
        if (comparison != 0) return comparison;
      }
      return 0;
    }

    /// <summary>
    /// XOR of name and item hash codes, so element order does not change the result; a null item
    /// contributes 0.
    /// </summary>
    public override int GetHashCode()
    {
      int result = 0;
      for (int i = 0; i < Count; i++)
      {
        result = result ^ _names[i].GetHashCode();
        result = result ^ (_pears[i].Item?.GetHashCode() ?? 0);
      }
      return result;
    }

    // Specialized constructors

    public NTuple Grow(string name, IPear pear)
    {
      // Rejects invalid names, and names already present under ordinal comparison, with
      // ArgumentException; a null pear becomes an empty pear before the arrays are extended.
      string[] reasons;
      string validName;
      if (!IsValidName(name, out validName, out reasons))
        throw new ArgumentException(string.Join(" ", reasons));
      if (pear == null)
        pear = Garden.IPearEmpty();

      foreach (var candidate in _names)
      {
        if (string.Equals(candidate, name, StringComparison.Ordinal))
          throw new ArgumentException($"The name '{name}' is already defined in this aggregate.");
      }

      var names = _names.Append(name);
      var pears = _pears.Append(pear);
      return new NTuple(names, pears);
    }

    public NTuple Grow(string name, bool value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, int value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, double value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, string value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, Colour.Colour value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, Point3d value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, Vector3d value) => Grow(name, Garden.Pear(value));
    public NTuple Grow(string name, Plane value) => Grow(name, Garden.Pear(value));

    // Specialized destructors

    public NTuple Pare(string name, StringComparison comparison)
    {
      // Removes only the first matching element; an absent name returns this same instance, and
      // removing the last element returns the shared Empty.
      int index = IndexOf(name, comparison);
      if (index < 0)
        return this;

      if (Count == 1)
        return Empty;

      var names = _names.RemoveAt(index);
      var pears = _pears.RemoveAt(index);
      return new NTuple(names, pears);
    }

    public NTuple PareWildcard(string name)
    {
      // Survivors, the elements whose names fail WildcardMatch against the pattern, are compacted
      // into the front of these scratch arrays, which are then trimmed to count. Returns this when
      // nothing matched.
      var names = new string[_names.Length];
      var pears = new IPear[_pears.Length];
      int count = 0;
      for (int i = 0; i < _names.Length; i++)
      {
        if (!_names[i].WildcardMatch(name, StringComparison.Ordinal))
        {
          names[count] = _names[i];
          pears[count] = _pears[i];
          count++;
        }
      }
      if (count == _names.Length)
        return this;

      Array.Resize(ref names, count);
      Array.Resize(ref pears, count);
      return new NTuple(names, pears);
    }

    // Value retrieval

    public bool TryGet<T>(string name, StringComparison comparison, ref T value)
    {
      // Unlike Get, leaves the caller's value untouched when the lookup or conversion fails.
      if (Get(name, comparison, out T tmp))
      {
        value = tmp;
        return true;
      }
      return false;
    }

    public bool Get<T>(string name, StringComparison comparison, out T value)
    {
      // Resolves the element by name, then tries in order: empty pear (succeeds with default only
      // for non-value T), direct assignment, int to double, double to int when the number is a
      // whole 32-bit value (3.0 gives 3, 3.5 fails), Point3d and Vector3d swapped component-wise,
      // and finally any item as its ToString text.
      value = default;
      int index = IndexOf(name, comparison);
      if (index < 0)
        return false;

      var pear = _pears[index];
      if (pear.IsEmpty)
      {
        if (typeof(T).IsValueType)
          return false;
        value = default;
        return true;
      }

      if (typeof(T).IsAssignableFrom(pear.Type))
      {
        value = (T)pear.Item;
        return true;
      }

      if (typeof(T) == typeof(double) && pear.Item is int)
      {
        int num = (int)pear.Item;
        value = (T)(object)(double)num;
        return true;
      }
      if (typeof(T) == typeof(int) && pear.Item is double)
      {
        double num = (double)pear.Item;
        if (num.IsInteger32())
        {
          value = (T)(object)(int)num;
          return true;
        }
        return false;
      }
      if (typeof(T) == typeof(Point3d) && pear.Item is Vector3d)
      {
        var vector = (Vector3d)pear.Item;
        value = (T)(object)new Point3d(vector.X, vector.Y, vector.Z);
        return true;
      }
      if (typeof(T) == typeof(Vector3d) && pear.Item is Point3d)
      {
        var point = (Point3d)pear.Item;
        value = (T)(object)new Vector3d(point.X, point.Y, point.Z);
        return true;
      }
      // Reached only when the item's type is not assignable to string, so any remaining item is
      // returned as its text.
      if (typeof(T) == typeof(string))
      {
        value = (T)(object)pear.Item.ToString();
        return true;
      }

      return false;
    }
  }
}
