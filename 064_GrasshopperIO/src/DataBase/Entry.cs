using System;
using System.IO;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Represents an entry value in the database, together with it's location,
  /// which serves as it's "index" within the parent-child database structure.
  /// </summary>
  public sealed class Entry : IEquatable<Entry>
  {
    #region constructors
    /// <summary>
    /// Constructs a new entry.
    /// </summary>
    /// <param name="location">Location lookup information for this value.</param>
    /// <param name="value">Value to add.</param>
    public Entry(Location location, Value value)
    {
      // Location and value are never null once constructed, which Equals, GetHashCode and ToString
      // rely on.
      Location = location ?? throw new ArgumentNullException(nameof(location));
      Value = value ?? throw new ArgumentNullException(nameof(value));
    }
    /// <summary>
    /// Writes name, index, then value; Read consumes the same fields in the same order, so both
    /// must change together.
    /// </summary>
    public static void Write(BinaryWriter writer, Entry entry)
    {
      writer.Write(entry.Location.Name);
      writer.Write(entry.Location.Index);
      Value.Write(writer, entry.Value);
    }
    public static void Read(BinaryReader reader, out Entry entry)
    {
      string name = reader.ReadString();
      int index = reader.ReadInt32();
      Location location = new Location(name, index);
      Value.Read(reader, out Value value);
      entry = new Entry(location, value);
    }
    #endregion
    #region properties
    /// <summary>
    /// Location information for this value.
    /// </summary>
    public Location Location { get; }
    /// <summary>
    /// Stored value.
    /// </summary>
    public Value Value { get; }
    /// <summary>
    /// Value storage type.
    /// </summary>
    public StorageType Type => Value.Type;
    /// <summary>
    /// True if this value is a constant length data array.
    /// </summary>
    public bool IsArray => Value.IsArray;
    #endregion
    #region interface
    /// <summary>
    /// Returns a string representation of this entry.
    /// </summary>
    public override string ToString()
    {
      return $"{Location} {Value}";
    }
    public override int GetHashCode()
    {
      // Combines both parts that Equals compares.
      return Location.GetHashCode() ^ Value.GetHashCode();
    }
    public override bool Equals(object obj)
    {
      return (obj is Entry item) && Equals(item);
    }
    public bool Equals(Entry other)
    {
      return AreIndentical(this, other);
    }
    public static bool AreIndentical(Entry a, Entry b)
    {
      // The same reference, including two nulls, counts as identical; a single null never does.
      if (ReferenceEquals(a, b)) return true;
      if (a is null || b is null) return false;
      // Entries at different locations differ regardless of value.
      if (a.Location != b.Location) return false;
      return Value.AreIndentical(a.Value, b.Value);
    }
    #endregion
  }
}
