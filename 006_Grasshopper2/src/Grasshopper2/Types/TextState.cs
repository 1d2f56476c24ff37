namespace Grasshopper2.Types
{
  /// <summary>Encapsulates and persists a set of text values.</summary>
  public sealed class TextState
  {
    /// <summary>Represents the key-value pairs of this state.</summary>
    private readonly TextValue[] _items;
    /// <summary>
    /// One shared zero-length array, so every state without items avoids its own allocation.
    /// </summary>
    private static readonly TextValue[] _empty = new TextValue[0];

    /// <summary>Initializes a new instance of the <see cref="TextState"/> class.</summary>
    /// <param name="original">Not null.</param>
    public TextState(string original)
    {
      // The input text is kept exactly as given and is not parsed here.
      this.Original = original;

      // Every state built by this constructor is empty: Count is 0 and any index throws
      // IndexOutOfRangeException.
      this._items = _empty;
    }
    /// <summary>Gets the full, unparsed input string.</summary>
    /// <returns>Returns the full, unparsed input string.</returns>
    public string Original { get; }

    /// <summary>Gets the number of keys and values in this state.</summary>
    /// <returns>Returns the number of keys and values in this state.</returns>
    public int Count => this._items.Length;

    /// <summary>Gets a key-value pairs given its index.</summary>
    /// <param name="index">The index of the pair in the state.</param>
    /// <returns>Returns the key-value pair.</returns>
    public TextValue this[int index] => this._items[index];
  }
}
