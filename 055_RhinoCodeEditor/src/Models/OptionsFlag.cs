/*
 * Pairs a non-empty flag name with a non-empty value, serialized under "flag" and "value".
 * Equality compares a hash combined from both strings, and any flag not starting with "editor."
 * counts as a context option.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

public class OptionsFlag : IEquatable<OptionsFlag>, ISerializable
{
  public static OptionsFlag Empty { get; } = new OptionsFlag();

  public bool IsContextOption => !Flag.StartsWith("editor.");

  public string Flag { get; private set; } = string.Empty;

  public string Value { get; private set; } = string.Empty;


  /// <summary>
  /// Used by the serializer and by Empty; it leaves both strings empty until Read fills them.
  /// </summary>
  [DataConstructor]
  private OptionsFlag() { }

  public OptionsFlag(string flag, string value)
  {
    // Empty strings are rejected with ArgumentNullException, the same as null ones.
    if (string.IsNullOrEmpty(flag))
      throw new ArgumentNullException(nameof(flag));
    if (string.IsNullOrEmpty(value))
      throw new ArgumentNullException(nameof(value));
    Flag = flag;
    Value = value;
  }

  // comparisons
  public static bool operator !=(OptionsFlag left, OptionsFlag right)
  {
    return !(left == right);
  }

  public static bool operator ==(OptionsFlag left, OptionsFlag right)
  {
    // Handles a null left operand, which would otherwise throw on the Equals call; two nulls
    // compare equal.
    if (left is null)
      return right is null;
    return left.Equals(right);
  }

  public bool Equals(OptionsFlag other)
  {
    if (other is null)
      return false;
    return GetHashCode() == other.GetHashCode();
  }

  public override bool Equals(object obj)
  {
    return Equals(obj as OptionsFlag);
  }

  public override int GetHashCode()
  {
    return unchecked((17 * 23) + Flag.GetHashCode()) * 23 + Value.GetHashCode();
  }

  public void Read(IReader reader)
  {
    Flag = reader.ReadString("flag");
    Value = reader.ReadString("value");
  }

  public void Write(IWriter writer)
  {
    writer.WriteString("flag", Flag);
    writer.WriteString("value", Value);
  }
}
