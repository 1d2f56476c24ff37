using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Colour
{
  /// <summary>
  /// Collection of colliding <see cref="NamedColour"/> instances and
  /// the <see cref="NamedPalette"/> instance they came from.
  /// </summary>
  public sealed class NamedColourCollision
  {
    /// <summary>
    /// Index i of _colours pairs with index i of _palettes, so both arrays must always grow
    /// together and stay the same length.
    /// </summary>
    private NamedColour[] _colours;
    private NamedPalette[] _palettes; // One-to-one with _colours.

    /// <summary>
    /// Create a new empty collision.
    /// </summary>
    public NamedColourCollision()
    {
      // Starts with zero-length arrays rather than null so Count, Colours and AddColour work on a
      // fresh instance.
      _colours = new NamedColour[0];
      _palettes = new NamedPalette[0];
    }

    /// <summary>
    /// Add a named colour to the end of this collision list.
    /// </summary>
    /// <param name="colour">Colour to add.</param>
    /// <param name="palette">Source palette of the colour.</param>
    public void AddColour(NamedColour colour, NamedPalette palette)
    {
      if (colour is null)
        throw new ArgumentNullException(nameof(colour));

      // We're not supposed to check for existing instances here.
      // You are allowed to add two copies of a crazy colour.
      _colours = _colours.Insert(_colours.Length, colour);
      // Palette may be null and is stored as given; readers of Palette(index) must allow for that.
      _palettes = _palettes.Insert(_palettes.Length, palette);
    }

    /// <summary>
    /// Number of colour records in this collision.
    /// </summary>
    public int Count => _colours.Length;

    /// <summary>
    /// Retrieve the <see cref="NamedColour"/> at a certain index.
    /// </summary>
    /// <param name="index">Index in collision list.</param>
    /// <returns>Named colour at index.</returns>
    public NamedColour Colour(int index)
    {
      // Throws IndexOutOfRangeException outside 0..Count-1; Palette(index) uses the same range.
      return _colours[index];
    }

    /// <summary>
    /// Retrieve the <see cref="NamedPalette"/> that contained the
    /// colour at a certain index.
    ///</summary>
    /// <param name="index">Index in collision list.</param>
    /// <returns>Palette that contained the colour at index.</returns>
    public NamedPalette Palette(int index)
    {
      return _palettes[index];
    }

    /// <summary>
    /// Returns all named colours in this collision collection.
    /// </summary>
    public System.Collections.Generic.IEnumerable<NamedColour> Colours
    {
      get
      {
        // Deferred: the array read is the one current when enumeration starts, so colours added
        // after that are not seen.
        for (int i = 0; i < _colours.Length; i++)
          yield return _colours[i];
      }
    }
  }
}
