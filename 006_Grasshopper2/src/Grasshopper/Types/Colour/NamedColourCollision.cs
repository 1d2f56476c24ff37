/*
 * Gathers entries that clash during a palette merge, each paired with the palette it came from.
 * The two arrays grow in step, so index i of Colour and of Palette always refers to the same pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino;

namespace Grasshopper.Types.Colour
{
  public sealed class NamedColourCollision
  {
    private NamedColour[] _colours;
    private NamedPalette[] _palettes;

    public NamedColourCollision()
    {
      _colours = new NamedColour[0];
      _palettes = new NamedPalette[0];
    }
    /// <summary>
    /// Only the colour must be non-null, and the palette may be null. Each call appends by copying
    /// into new arrays.
    /// </summary>
    public void AddColour(NamedColour colour, NamedPalette palette)
    {
      if (colour == null)
        throw new ArgumentNullException(nameof(colour));

      _colours = _colours.Insert(_colours.Length, colour);
      _palettes = _palettes.Insert(_palettes.Length, palette);
    }
    public int Count
    {
      get { return _colours.Length; }
    }
    public NamedColour Colour(int index)
    {
      return _colours[index];
    }
    public NamedPalette Palette(int index)
    {
      return _palettes[index];
    }

    public IEnumerable<NamedColour> Colours
    {
      get
      {
        for (int i = 0; i < _colours.Length; i++)
          yield return _colours[i];
      }
    }
  }
}
