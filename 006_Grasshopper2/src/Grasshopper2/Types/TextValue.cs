using System;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace Grasshopper2.Types
{
  /// <summary>Represents an structured text value.</summary>
  public sealed class TextValue
  {
    /// <summary>
    /// Only the value is escaped on output; keys are kept free of this character instead.
    /// </summary>
    public const char Separator = ':';
    /// <summary>
    /// The backslash and colon pair written in place of every separator found in a value.
    /// </summary>
    public const string EscapedSeparator = "\\:";

    /// <summary>Initializes a new instance of the <see cref="TextValue"/> class.</summary>
    /// <param name="key">Must not contain whitespace or separator characters.</param>
    /// <param name="value">Must not contain separator characters, but can contain whitespace.</param>
    /// <exception cref="ArgumentException"/>
    public TextValue(string key, string value)
    {
      // Null and empty keys are both rejected, unlike a null value, which becomes an empty string.
      if (String.IsNullOrEmpty(key)) throw new ArgumentException("Key may not be an empty string.");

      foreach (var ch in key)
      {
        // Keys must be a single whitespace-free token; any space, tab or newline fails.
        if (Char.IsWhiteSpace(ch)) throw new ArgumentException("Key may not contain whitespace characters.");
        // The first separator in ToString output must mark the end of the key.
        if (ch == Separator) throw new ArgumentException($"Key may not contain the separator character '{Separator}'.");
        // The backslash is the escape character in EscapedSeparator, so allowing it in a key would
        // make the key part of ToString ambiguous.
        if (ch == '\\') throw new ArgumentException("Key may not contain the escaping character '\\'.");
      }

      // The key is stored exactly as given, with no trimming or case change.
      this.Key = key;
      // Value is never null, so EscapedValue and ToString can call Replace on it without a check.
      this.Value = value ?? String.Empty;
    }

    /// <inheritdoc cref="TextValue(string, string)"/>
    public TextValue(string key, int value) : this(key, value.ToString()) { }

    /// <inheritdoc cref="TextValue(string, string)"/>
    public TextValue(string key, double value) : this(key, value, NumberFormat.Honest) { }

    /// <inheritdoc cref="TextValue(string, double)"/>
    /// <param name="format">Describes how the double value will be formatted.</param>
    public TextValue(string key, double value, NumberFormat format) : this(key, format.Format(value)) { }
    /// <inheritdoc cref="TextValue(string, double)"/>
    public TextValue(string key, Point2d value) : this(key, value, NumberFormat.Honest) { }
    /// <inheritdoc cref="TextValue(string, Point2d)"/>
    public TextValue(string key, Point2d value, NumberFormat format) : this(key, $"({format.Format(value.X)},{format.Format(value.Y)})") { }
    /// <inheritdoc cref="TextValue(string, double)"/>
    public TextValue(string key, Point3d value) : this(key, value, NumberFormat.Honest) { }
    /// <inheritdoc cref="TextValue(string, Point3d)"/>
    public TextValue(string key, Point3d value, NumberFormat format) : this(key, $"({format.Format(value.X)},{format.Format(value.Y)},{format.Format(value.Z)})") { }
    /// <inheritdoc cref="TextValue(string, double)"/>
    public TextValue(string key, Vector2d value) : this(key, value, NumberFormat.Honest) { }
    /// <inheritdoc cref="TextValue(string, Vector2d)"/>
    public TextValue(string key, Vector2d value, NumberFormat format) : this(key, $"({format.Format(value.X)},{format.Format(value.Y)})") { }
    /// <inheritdoc cref="TextValue(string, double)"/>
    public TextValue(string key, Vector3d value) : this(key, value, NumberFormat.Honest) { }
    /// <inheritdoc cref="TextValue(string, Vector3d)"/>
    public TextValue(string key, Vector3d value, NumberFormat format) : this(key, $"({format.Format(value.X)},{format.Format(value.Y)},{format.Format(value.Z)})") { }
    /// <inheritdoc cref="TextValue(string, double)"/>
    public TextValue(string key, Interval value) : this(key, value, NumberFormat.Honest) { }
    /// <inheritdoc cref="TextValue(string, Interval)"/>
    public TextValue(string key, Interval value, NumberFormat format) : this(key, $"[{format.Format(value.T0)},{format.Format(value.T1)}]") { }

    /// <summary>Gets the unescaped, whitespace free key.</summary>
    /// <returns>Returns the key.</returns>
    public string Key { get; }
    /// <summary>Gets the unescaped, value string.</summary>
    /// <returns>Returns the value.</returns>
    public string Value { get; }
    /// <summary>Gets the escaped, value string.</summary>
    /// <returns>Returns the escaped, value string.</returns>
    public string EscapedValue { get => Value.Replace(Separator.ToString(), EscapedSeparator); }

    /// <summary>Returns a string representation of this TextValue.</summary>
    /// <returns>Returns a string representation of this TextValue.</returns>
    public override string ToString() => Key + Separator + EscapedValue;
  }

}
