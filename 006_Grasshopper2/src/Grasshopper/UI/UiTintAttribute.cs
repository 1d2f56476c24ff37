using System;
using Eto.Drawing;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a custom tint for the associated entity.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiTintAttribute : Attribute
  {
    /// <summary>
    /// The text is parsed lazily on first read of Tint and the result is cached in _colour.
    /// </summary>
    readonly string _text;
    bool _parsed;
    Color _colour;

    /// <summary>
    /// Initialises a new instance of the <see cref="UiTintAttribute"/> class.
    /// </summary>
    /// <param name="colourText">The colour as text, for the tint.</param>
    public UiTintAttribute(string colourText)
    {
      _text = colourText;
      _parsed = false;
    }

    /// <summary>
    /// Gets the colour of the tint, for the associated entity.
    /// </summary>
    public Color Tint
    {
      get
      {
        // Parsing happens at most once per attribute instance; a failed parse is cached too, so it
        // is never retried.
        if (!_parsed)
        {
          var result = ColourConversions.TryParseColour(_text, out _colour);
          // Unparseable text falls back to a fixed pink, so Tint always returns a colour and never
          // throws.
          if (result == TypeParseResult.Failure) { _colour = OpenColor.Pink8; }
          _parsed = true;
        }
        return _colour;
      }
    }
  }
}
