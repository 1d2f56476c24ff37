using System;
using System.IO.Hashing;
using System.Text;

namespace GrasshopperIO
{
  /// <summary>
  /// Immutable name of an item or node: a label plus an optional index, -1 meaning not indexed.
  /// Equality and ordering compare the label ordinally, then the index.
  /// </summary>
  public sealed class Name : IEquatable<Name>, IComparable<Name>
  {
    /// <summary>
    /// The unnamed name of roots and of storables written without a name of their own.
    /// </summary>
    public static readonly Name Empty = new Name(string.Empty);

    private readonly int _hash;

    public Name(string label)
      : this(label, -1)
    {
    }

    public Name(string label, int index)
    {
      Label = label ?? throw new ArgumentNullException(nameof(label));
      Index = Math.Max(-1, index);

      // xxHash32 with seed 13 over the UTF-8 label, followed by the index bytes only when indexed.
      var hasher = new XxHash32(13);
      hasher.Append(Encoding.UTF8.GetBytes(label));
      if (IsIndexed)
        hasher.Append(BitConverter.GetBytes(Index));
      _hash = (int)hasher.GetCurrentHashAsUInt32();
    }

    public string Label { get; }
    public int Index { get; }
    public bool IsIndexed => Index >= 0;

    public int CompareTo(Name other)
    {
      if (other is null) return 1;
      var order = string.CompareOrdinal(Label, other.Label);
      if (order != 0) return order;
      return Index.CompareTo(other.Index);
    }

    public bool Equals(Name other)
    {
      if (other is null) return false;
      return _hash == other._hash && Index == other.Index && string.Equals(Label, other.Label, StringComparison.Ordinal);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Name);
    }

    public override int GetHashCode()
    {
      return _hash;
    }

    public override string ToString()
    {
      // Same form as the markup writer uses for element and attribute names.
      return IsIndexed ? Label + "[" + Index + "]" : Label;
    }

    public static bool operator ==(Name a, Name b)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a is null) return false;
      return a.Equals(b);
    }

    public static bool operator !=(Name a, Name b)
    {
      return !(a == b);
    }

    /// <summary>
    /// A plain string is an unindexed name; a null string gives a null name.
    /// </summary>
    public static implicit operator Name(string label)
    {
      return label is null ? null : new Name(label);
    }
  }
}
