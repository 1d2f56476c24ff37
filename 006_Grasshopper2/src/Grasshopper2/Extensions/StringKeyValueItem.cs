namespace Grasshopper2.Extensions
{
  /// <summary>
  /// A basic tuple that contains a string key / value pair.
  /// If either <see cref="Key"/> or <see cref="Value"/>
  /// is null, empty, or whitespace, it will be set to
  /// <see cref="string.Empty"/>.
  /// </summary>
  public sealed class StringKeyValueItem
  {
    /// <summary>
    /// Creates a new instance of a <see cref="StringKeyValueItem"/>.
    /// </summary>
    /// <param name="key">
    /// Key used to index this item.
    /// </param>
    /// <param name="value">
    /// Value associated with provided key.
    /// </param>
    public StringKeyValueItem(string key, string value)
      : this(key, value, false)
    {
    }

    /// <summary>
    /// Creates a new instance of a <see cref="StringKeyValueItem"/>.
    /// </summary>
    /// <param name="key">
    /// Key used to index this item.
    /// </param>
    /// <param name="value">
    /// Value associated with provided key.
    /// </param>
    /// <param name="underline">
    /// If true, suggests that this string item should be underlined.
    /// Otherwise, the value is irrelevant.
    /// </param>
    public StringKeyValueItem( string key, string value, bool underline )
    {
      // Null, empty and whitespace keys all collapse to string.Empty, so Key is never null and a
      // whitespace-only key cannot be told apart from a missing one.
      if ( string.IsNullOrWhiteSpace( key )) { Key = string.Empty; }
      else { Key = key; }

      // Value follows the same rule as Key: callers can test for string.Empty instead of null, and
      // surrounding whitespace in a non-blank value is kept as given.
      if ( string.IsNullOrWhiteSpace( value )) { Value = string.Empty; }
      else { Value = value; }

      // Underline is stored as passed and is never validated against Key or Value.
      Underline = underline;
    }

    /// <summary>
    /// Gets the key used to index this item.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Gets the string value paired with the <see cref="Key"/>.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// If true, suggests that this instance should be styled
    /// using underline when presented to the user.
    /// Otherwise, the value is irrelevant.
    /// </summary>
    public bool Underline { get; }
  }
}
