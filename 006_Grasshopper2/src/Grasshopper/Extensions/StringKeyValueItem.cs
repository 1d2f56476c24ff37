using System.Diagnostics.CodeAnalysis;

namespace Grasshopper.Extensions;

/// <summary>
/// Represents an item in a simple key/value list or dictionary.
/// This class can be useful when inserting items into a grid or list where two columns are required.
/// </summary>
public sealed class StringKeyValueItem
{
  /// <summary>
  /// Creates a new instance of a key/value item, with a given key and value.
  /// </summary>
  /// <param name="key">Key. Null strings will be interpreted as empty.</param>
  /// <param name="value">Value. Null strings will be interpreted as empty.</param>
  public StringKeyValueItem(string key, string value)
  : this(key, value, false)
  { }

  /// <summary>
  /// Creates a new instance of a key/value item, with a given key and value.
  /// </summary>
  /// <param name="key">Key. Null strings will be interpreted as empty.</param>
  /// <param name="value">Value. Null strings will be interpreted as empty.</param>
  /// <param name="underline">Recommendation that both key and value are underlined.</param>
  public StringKeyValueItem(string key, string value, bool underline)
  {
    // Whitespace-only keys are stored as empty too, not just null ones, so a key of "   " reads
    // back as "".
    if (string.IsNullOrWhiteSpace(key))
      this.Key = string.Empty;
    else
      this.Key = key;
    // Same rule for the value: null, empty and whitespace-only all become the empty string, so
    // Value is never null.
    if (string.IsNullOrWhiteSpace(value))
      this.Value = string.Empty;
    else
      this.Value = value;

    // The underline flag is only a recommendation; nothing here enforces it, and it is kept even
    // when both strings are empty.
    this.Underline = underline;
  }

  /// <summary>
  /// Gets the key part of this item.
  /// </summary>
  public string Key { get; }

  /// <summary>
  /// Gets the value part of this item.
  /// </summary>
  public string Value { get; }

  /// <summary>
  /// Gets underline recommendation for this item.
  /// </summary>
  public bool Underline { get; }
}
