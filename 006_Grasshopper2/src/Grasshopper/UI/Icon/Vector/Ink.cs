/*
 * Draws a text string into a vector icon, centred on a point, with its height given as a fraction
 * of the icon frame height. Size and point can be variable values that `Update` changes by name,
 * while text and style stay fixed. `Draw` builds a font scaled so the measured text height matches
 * the target pixel height, and keeps it until the required height drifts. `Build` and `Construct`
 * write C# source that recreates the shape, and the constructor and `Store` serialise the same
 * four values under matching keys. The static `TextToShape` family is a separate path: it turns a
 * string into poly-arc outlines on a fixed grid, one character at a time, with each glyph helper
 * returning the pen position for the next character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Display.Vector;
using Grasshopper.Types.Expressions;
using Grasshopper.Types.Numeric;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Draw text into an icon.
  /// Implementation of <see cref="IShape"/>, <see cref="IStateDependent"/>, and <see cref="IStorable"/>.
  /// </summary>
  [IoId("00000000-59bd-4d14-8bd4-7e0c9027e6be")]
  public sealed class Ink : IShape, IStateDependent, IStorable
  {
    private Ink(string text, Dot point, Nem size, FontStyle style)
    {
      // A null text becomes empty, and `Draw` later skips text that is empty or only whitespace.
      Text = text ?? string.Empty;
      // A point is required, so a null point throws here rather than failing later in `Draw` or
      // `Build`.
      Point = point ?? throw new ArgumentNullException("point");
      // A null size falls back to 10, converted to a `Nem`.
      Size = size ?? 10;
      Style = style;
    }

    /// <summary>Deserializing Constructor</summary>
    /// <param name="reader">Deserializing Reader</param>
    public Ink(IReader reader)
    {
      // Keys must match those written by `Store`. Style is read back as the integer value of the
      // enum.
      Size = reader.Storable<Nem>("Size");
      Point = reader.Storable<Dot>("Point");
      Text = reader.String("Text");
      Style = (FontStyle)reader.Integer32("Style");
    }

    /// <inheritdoc />
    public void Store(IWriter writer)
    {
      // Key names and value kinds must stay in step with the deserializing constructor, or stored
      // icons will not read back.
      writer.Storable("Size", Size);
      writer.Storable("Point", Point);
      writer.String("Text", Text);
      writer.Integer32("Style", (Int32)Style);
    }

    /// <summary>
    /// Make a new Ink shape
    /// </summary>
    /// <param name="text">Centered text</param>
    /// <param name="point">Center location</param>
    /// <param name="size">Text size</param>
    /// <param name="style">Text style</param>
    public static Ink Make(string text, Dot point, Nem size, FontStyle style = FontStyle.Bold)
    {
      // The constructor is private, so this factory is the public way to build the shape, and
      // `Construct` writes code that calls it.
      return new Ink(text, point, size, style);
    }

    /// <summary>
    /// For given text of given style what is the width/height
    /// </summary>
    /// <param name="text">Centered text</param>
    /// <param name="style">Text style</param>
    public static SizeF SizeRatio(string text, FontStyle style = FontStyle.Bold)
    {
      // The text is measured with the size-10 generic font for the style. Scaling a font scales
      // width and height together, so callers can take the width-to-height ratio from this result.
      Font font = GenericFont(style);
      return font.MeasureString(text);
    }

    /// <summary>
    /// Size is a fraction of the frame height, not a font size; `SpecificFont` multiplies it by the
    /// frame height to get pixels.
    /// </summary>
    private Nem Size { get; }
    private Dot Point { get; }
    private string Text { get; }
    private FontStyle Style { get; }

    /// <summary>
    /// Holds the last font built by `SpecificFont`. It is reused while its measured text height
    /// still matches the required pixel height, so only changes to frame height or size cause a
    /// rebuild.
    /// </summary>
    private Font _cachedFont = null;


    //inherited docs
    public void Update(string name, double value)
    {
      // Only size and point can hold variables, so text and style are left alone. The cached font
      // is not cleared here, because `SpecificFont`'s height check notices a changed size.
      Size.Update(name, value);
      Point.Update(name, value);
    }

    /// <summary>
    /// All generic fonts are created at size 10, which `SpecificFont` then rescales. Only plain
    /// Bold and Italic are matched, so None and combined flags such as Bold | Italic get the
    /// regular label font.
    /// </summary>
    private static Font GenericFont(FontStyle style)
    {
      switch (style)
      {
        case FontStyle.Bold: return SystemFonts.Bold(10, FontDecoration.None);
        case FontStyle.Italic: return SystemFonts.Label(10, FontDecoration.None).Italicize();
        default: return SystemFonts.Label(10, FontDecoration.None);
      }
    }


    /// <summary>
    /// This method is memoized (cached);
    /// - as long as the cached font still measures to the required pixel height
    ///   the same font object will be returned...
    /// </summary>
    private Font SpecificFont(IconContext context)
    {
      // Target text height in pixels. For example, a frame height of 24 and a size of 0.5 give 12
      // px.
      float px = context.Frame.Height * Size.Value;

      //CACHED
      var sizableFont = _cachedFont;
      // With no cached font yet, the code goes straight to building one.
      if (sizableFont != null)
      {
        // check if cached font at this size has correct height...
        SizeF rh = sizableFont.MeasureString(Text);

        // The cached font is accepted if its measured height is within half a pixel of the target,
        // so tiny rounding changes do not force a new font.
        var delta = Math.Abs(rh.Height - px);
        if (delta < 0.5f) return _cachedFont;
      }

      // else we need new font => obtain specific size
      Font genericFont = GenericFont(Style);
      // The height comes from measuring the actual text, not from the font's nominal size, so the
      // scaling targets what is really drawn, including the font's line metrics.
      SizeF srh = genericFont.MeasureString(Text);
      // For example, if the size-10 font measures 15 px tall and the target is 12 px, the ratio is
      // 0.8 and the new font size is 8.
      float ratio = px / srh.Height;

      sizableFont = genericFont.Resize(genericFont.Size * ratio);
      // The new font replaces the cache unconditionally; only one font is kept per shape.
      _cachedFont = sizableFont;
      return sizableFont;
    }

    /// <inheritdoc/>
    public void Draw(IconContext context, VectorStyle style)
    {
      // A missing fill means there is nothing to paint text with, so nothing is drawn.
      if (style.Fill == null) return;
      // A near-zero size is skipped before any font work, so no font is resized towards zero.
      if (Size.Value < 0.000001f) return;
      // Empty or whitespace text is skipped, so nothing is measured for it and no font is built.
      if (string.IsNullOrWhiteSpace(Text)) return;

      Font font = SpecificFont(context);
      // The shape point is cast to a `PointF` in icon space and then mapped into the pixel space
      // of the current frame.
      PointF location = context.Transform((PointF)Point);
      Brush fill = style.Fill.ToBrush(context);

      // The text is centred on the point, as `Make`'s parameter docs say.
      context.Context.Graphics.DrawCenteredText(location, font, fill, Text);
    }

    /// <inheritdoc/>
    public void Glue(IconContext context, GraphicsPath path)
    {
      // Text adds no geometry to the shared path, so a path built from glued shapes leaves it out.
      return;
    }

    /// <inheritdoc/>
    public void Build(Expressions.CodeBuilder code, string builder)
    {
      // Only when both point and size are constants can their values be written as literals in a
      // shorter builder call. Otherwise the full constructor expression is written.
      if (Point is DotConstant && Size is NemConstant)
      {
        // The text is turned into a C# string literal so quotes and escapes survive in the
        // generated code.
        string text = CodeBuilder.Cs(Text);

        string x = CodeBuilder.Cs(Point.Value.X);
        string y = CodeBuilder.Cs(Point.Value.Y);
        string s = CodeBuilder.Cs(Size.Value);

        // Only None, Bold and Italic have short builder calls. Any other style value, such as
        // combined flags, leaves the switch without returning and reaches the general `Element`
        // line.
        switch (Style)
        {
          case FontStyle.None: code.AddLine($"{builder}.Text({text}, {x}, {y}, {s})"); return;
          case FontStyle.Bold: code.AddLine($"{builder}.TextBold({text}, {x}, {y}, {s})"); return;
          case FontStyle.Italic: code.AddLine($"{builder}.TextItalic({text}, {x}, {y}, {s})"); return;
        }
      }

      code.AddLine($"{builder}.Element({Construct})");
    }

    /// <inheritdoc />
    public string Construct
    {
      get
      {
        string text = CodeBuilder.Cs(Text);

        // These constructor strings keep variable expressions as they are, unlike the literal
        // values used in `Build`.
        string point = Point.Constructor;
        string size = Size.Constructor;

        string style = string.Empty;
        // Combined or unknown flags are written as None, which matches how `GenericFont` draws
        // them with the regular font.
        switch (Style)
        {
          case FontStyle.Bold: style = "FontStyle.Bold"; break;
          case FontStyle.Italic: style = "FontStyle.Italic"; break;
          default: style = "FontStyle.None"; break;
        }

        // The argument order matches the parameters of `Make`.
        return $"Ink.Make({text}, {point}, {size}, {style})";
      }
    }

    /// <inheritdoc/>
    public string SvgPathCode
    {
      get
      {
        // Text has no SVG path form here; callers get an empty string.
        return string.Empty;
      }
    }

    // Poor Mans Font...

    /// <summary>
    /// Convert text into a series of un-closed arcs representing the individual ASCII symbols...
    /// </summary>
    public static IShape[] TextToShape(PointF location, string text)
    {
      // The capacity is only a first guess; glyphs add between zero and three shapes each.
      List<IShape> list = new List<IShape>(text.Length * 2);
      foreach (char c in text)
      {
        // Each helper returns the pen position after its glyph, so the location is passed forward
        // from character to character.
        location = Append(list, location, c);
      }
      return list.ToArray();
    }

    private static PointF Append(List<IShape> list, PointF loc, char character)
    {
      // Digits are tested first, and the backtick is handled as whitespace so it can move the pen
      // backwards.
      if (char.IsDigit(character)) return AppendDigit(list, loc, character);
      if (char.IsWhiteSpace(character) || character == '`') return AppendWhiteSpace(list, loc, character);
      if (char.IsLetter(character))
      {
        // Any letter that is not upper case goes to the lower-case table. Letters outside A–Z or
        // a–z match no case there and only advance the pen.
        if (char.IsUpper(character)) return AppendUpperCase(list, loc, character);
        else return AppendLowerCase(list, loc, character);
      }
      return AppendSymbol(list, loc, character);
    }

    private static PointF Advance(PointF loc, int step)
    {
      // The step moves only x. Glyph grid coordinates are halved in `AppendShape`, so an advance
      // of 5 equals 10 grid units, against a typical glyph width of 1 to 7.
      return loc.Move(step, 0);
    }

    private static PointF AppendWhiteSpace(List<IShape> list, PointF loc, char character)
    {
      // Throws for a null list even though no shape is added here.
      if (list == null) throw new ArgumentNullException(nameof(list));

      switch (character)
      {
        // Space advances 4 and tab advances 12. The backtick moves back 1 to pull the next glyph
        // closer, and other whitespace such as a newline does not move the pen.
        case ' ': return Advance(loc, 4);
        case '\t': return Advance(loc, 12);
        case '`': return Advance(loc, -1);
        default: return Advance(loc, 0);
      }
    }

    private static PointF AppendDigit(List<IShape> list, PointF loc, char character)
    {
      switch (character)
      {
        // Digit glyphs sit on a grid about 0–8 wide and 0–13 high with y pointing up;
        // `AppendShape` flips and halves them. Compass letters between points become angles before
        // the arc is built. The zero gets a diagonal slash as a second stroke.
        case '0':
          AppendShape(list, loc, (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 3), "S", (5, 1), (3, 1));
          AppendShape(list, loc, (1, 4), (7, 10));
          return Advance(loc, 5);
        // The one is narrower than other digits, so it advances only 4.
        case '1':
          AppendShape(list, loc, (0, 1), (6, 1));
          AppendShape(list, loc, (3, 1), (3, 13), (0, 10));
          return Advance(loc, 4);
        case '2':
          AppendShape(list, loc, (1, 10), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 9), (1, 3), (1, 1), (8, 1));
          return Advance(loc, 5);
        case '3':
          AppendShape(list, loc, (1, 10), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (3, 7));
          AppendShape(list, loc, (5, 7), "E", (7, 5), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 4));
          return Advance(loc, 5);
        case '4':
          AppendShape(list, loc, (7, 0), (7, 13), (6, 13), (1, 6), (1, 5), (7, 5));
          return Advance(loc, 5);
        case '5':
          AppendShape(list, loc, (0, 1), (5, 1), "E", (7, 3), (7, 7), "N", (5, 9), (1, 9), (1, 13), (8, 13));
          return Advance(loc, 5);
        case '6':
          AppendShape(list, loc, (6, 13), (5, 13), "W", (1, 9), (1, 3), "S", (3, 1), (5, 1), "E", (7, 3), (7, 5), "N", (5, 7), (1, 7));
          return Advance(loc, 5);
        case '7':
          AppendShape(list, loc, (0, 13), (7, 13), (3, 1), (3, 0));
          return Advance(loc, 5);
        case '8':
          AppendShape(list, loc, (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (3, 7), "W", (1, 9), (1, 11));
          AppendShape(list, loc, (1, 5), "N", (3, 7), (5, 7), "E", (7, 5), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 5));
          return Advance(loc, 5);
        case '9':
          AppendShape(list, loc, (2, 1), (3, 1), "E", (7, 5), (7, 11), "N", (5, 13), (3, 13), "W", (1, 11), (1, 9), "S", (3, 7), (7, 7));
          return Advance(loc, 5);
        // `char.IsDigit` also accepts non-ASCII digits, which come here and advance the pen
        // without drawing anything.
        default:
          return Advance(loc, 5);
      }
    }

    private static PointF AppendUpperCase(List<IShape> list, PointF loc, char character)
    {
      switch (character)
      {
        // Capitals reach up to y 13–14. The wide letters M, V, W and Y advance 6 instead of 5.
        case 'A':
          AppendShape(list, loc, (1, 0), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 0));
          AppendShape(list, loc, (1, 5), (7, 5));
          return Advance(loc, 5);
        case 'B':
          AppendShape(list, loc, (1, 7), (5, 7), "E", (7, 5), (7, 3), "S", (5, 1), (1, 1), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7));
          return Advance(loc, 5);
        case 'C':
          AppendShape(list, loc, (7, 4), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 10));
          return Advance(loc, 5);
        case 'D':
          AppendShape(list, loc, (7, 3), "S", (5, 1), (1, 1), (1, 13), (5, 13), "E", (7, 11), (7, 3));
          return Advance(loc, 5);
        case 'E':
          AppendShape(list, loc, (8, 1), (1, 1), (1, 13), (8, 13));
          AppendShape(list, loc, (1, 7), (6, 7));
          return Advance(loc, 5);
        case 'F':
          AppendShape(list, loc, (1, 0), (1, 13), (8, 13));
          AppendShape(list, loc, (1, 7), (6, 7));
          return Advance(loc, 5);
        case 'G':
          AppendShape(list, loc, (4, 5), (7, 5), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 10));
          return Advance(loc, 5);
        case 'H':
          AppendShape(list, loc, (1, 0), (1, 14));
          AppendShape(list, loc, (7, 0), (7, 14));
          AppendShape(list, loc, (1, 7), (7, 7));
          return Advance(loc, 5);
        case 'I':
          AppendShape(list, loc, (0, 1), (6, 1));
          AppendShape(list, loc, (0, 13), (6, 13));
          AppendShape(list, loc, (3, 1), (3, 13));
          return Advance(loc, 5);
        case 'J':
          AppendShape(list, loc, (1, 4), (1, 3), "S", (3, 1), (5, 1), "E", (7, 3), (7, 14));
          return Advance(loc, 5);
        case 'K':
          AppendShape(list, loc, (1, 0), (1, 14));
          AppendShape(list, loc, (7, 0), (7, 1), (2, 7), (7, 13), (7, 14));
          return Advance(loc, 5);
        case 'L':
          AppendShape(list, loc, (1, 14), (1, 1), (8, 1));
          return Advance(loc, 5);
        case 'M':
          AppendShape(list, loc, (1, 0), (1, 13), (5, 9), (9, 13), (9, 0));
          return Advance(loc, 6);
        case 'N':
          AppendShape(list, loc, (1, 0), (1, 13), (7, 7));
          AppendShape(list, loc, (7, 0), (7, 14));
          return Advance(loc, 5);
        case 'O':
          AppendShape(list, loc, (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 3), "S", (5, 1), (3, 1));
          return Advance(loc, 5);
        case 'P':
          AppendShape(list, loc, (1, 0), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (1, 7));
          return Advance(loc, 5);
        case 'Q':
          AppendShape(list, loc, (4, 1), (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 4));
          AppendShape(list, loc, (4, 4), (7, 1));
          return Advance(loc, 5);
        case 'R':
          AppendShape(list, loc, (1, 0), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (1, 7));
          AppendShape(list, loc, (5, 7), "E", (7, 5), (7, 0));
          return Advance(loc, 5);
        case 'S':
          AppendShape(list, loc, (1, 4), (1, 3), "S", (3, 1), (5, 1), "E", (7, 3), (7, 5), "N", (5, 7), (3, 7), "W", (1, 9), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 10));
          return Advance(loc, 5);
        case 'T':
          AppendShape(list, loc, (0, 13), (10, 13));
          AppendShape(list, loc, (5, 13), (5, 0));
          return Advance(loc, 5);
        case 'U':
          AppendShape(list, loc, (1, 14), (1, 3), "S", (3, 1), (5, 1), "E", (7, 3), (7, 14));
          return Advance(loc, 5);
        case 'V':
          AppendShape(list, loc, (1, 14), (1, 13), (5, 1), (9, 13), (9, 14));
          return Advance(loc, 6);
        case 'W':
          AppendShape(list, loc, (1, 14), (1, 3), "S", (5, 3), (5, 6));
          AppendShape(list, loc, (5, 3), "S", (9, 3), (9, 14));
          return Advance(loc, 6);
        case 'X':
          AppendShape(list, loc, (1, 14), (1, 13), (7, 1), (7, 0));
          AppendShape(list, loc, (1, 0), (1, 1), (7, 13), (7, 14));
          return Advance(loc, 5);
        case 'Y':
          AppendShape(list, loc, (1, 14), (1, 13), (5, 6), (9, 13), (9, 14));
          AppendShape(list, loc, (5, 0), (5, 6));
          return Advance(loc, 6);
        case 'Z':
          AppendShape(list, loc, (0, 13), (7, 13), (1, 1), (8, 1));
          return Advance(loc, 5);
        // Other upper-case letters, such as accented ones, leave only a gap.
        default:
          return Advance(loc, 5);
      }
    }

    private static PointF AppendLowerCase(List<IShape> list, PointF loc, char character)
    {
      switch (character)
      {
        // Lower-case bodies reach about y 9–10. Descenders in g, j, p and q use negative y, which
        // `AppendShape` places below the baseline.
        case 'a':
          AppendShape(list, loc, (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (4, 9), "E", (7, 6), (7, 4), "S", (4, 1), (3, 1));
          AppendShape(list, loc, (7, 0), (7, 10));
          return Advance(loc, 5);
        case 'b':
          AppendShape(list, loc, (1, 14), (1, 1), (5, 1), "E", (7, 3), (7, 7), "N", (5, 9), (1, 9));
          return Advance(loc, 5);
        case 'c':
          AppendShape(list, loc, (7, 6), (7, 7), "N", (5, 9), (3, 9), "W", (1, 7), (1, 3), "S", (3, 1), (5, 1), "E", (7, 3), (7, 4));
          return Advance(loc, 5);
        case 'd':
          AppendShape(list, loc, (7, 14), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (7, 9));
          return Advance(loc, 5);
        case 'e':
          AppendShape(list, loc, (7, 1), (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (5, 9), "E", (7, 7), (7, 5), (1, 5));
          return Advance(loc, 5);
        case 'f':
          AppendShape(list, loc, (1, 0), (1, 11), "N", (3, 13), (6, 13));
          AppendShape(list, loc, (1, 7), (4, 7));
          return Advance(loc, 4);
        case 'g':
          AppendShape(list, loc, (2, -3), (5, -3), "E", (7, -1), (7, 9), (3, 9), "W", (1, 7), (1, 3), "S", (3, 1), (7, 1));
          return Advance(loc, 5);
        case 'h':
          AppendShape(list, loc, (1, 0), (1, 14));
          AppendShape(list, loc, (1, 9), (5, 9), "E", (7, 7), (7, 0));
          return Advance(loc, 5);
        case 'i':
          AppendShape(list, loc, (1, 0), (1, 8));
          AppendShape(list, loc, (1, 10), (1, 12));
          // The i and l are narrow, so they advance 2 and 3.
          return Advance(loc, 2);
        case 'j':
          AppendShape(list, loc, (1, 0), (1, -1), "S", (5, -1), (5, 8));
          AppendShape(list, loc, (5, 10), (5, 12));
          return Advance(loc, 4);
        case 'k':
          AppendShape(list, loc, (1, 0), (1, 14));
          AppendShape(list, loc, (1, 3), (7, 9), (7, 10));
          AppendShape(list, loc, (3, 5), (7, 1), (7, 0));
          return Advance(loc, 5);
        case 'l':
          AppendShape(list, loc, (1, 14), (1, 3), "S", (3, 1), (4, 1));
          return Advance(loc, 3);
        case 'm':
          AppendShape(list, loc, (1, 0), (1, 9), (7, 9), "E", (9, 7), (9, 0));
          AppendShape(list, loc, (5, 9), (5, 0));
          return Advance(loc, 6);
        case 'n':
          AppendShape(list, loc, (1, 0), (1, 9), (5, 9), "E", (7, 7), (7, 0));
          return Advance(loc, 5);
        case 'o':
          AppendShape(list, loc, (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (5, 9), "E", (7, 7), (7, 3), "S", (5, 1), (3, 1));
          return Advance(loc, 5);
        case 'p':
          AppendShape(list, loc, (1, -4), (1, 9), (5, 9), "E", (7, 7), (7, 3), "S", (5, 1), (1, 1));
          return Advance(loc, 5);
        case 'q':
          AppendShape(list, loc, (7, 1), (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (5, 9), "E", (7, 7), (7, -4));
          return Advance(loc, 5);
        case 'r':
          AppendShape(list, loc, (1, 0), (1, 10));
          AppendShape(list, loc, (6, 9), (5, 9), "W", (1, 6));
          return Advance(loc, 4);
        case 's':
          AppendShape(list, loc, (1, 1), (5, 1), "E", (5, 5), (3, 5), "W", (3, 9), (7, 9));
          return Advance(loc, 5);
        case 't':
          AppendShape(list, loc, (3, 14), (3, 3), "S", (5, 1), (6, 1));
          AppendShape(list, loc, (0, 9), (6, 9));
          return Advance(loc, 4);
        case 'u':
          AppendShape(list, loc, (1, 10), (1, 3), "S", (3, 1), (7, 1), (7, 10));
          return Advance(loc, 5);
        case 'v':
          AppendShape(list, loc, (1, 10), (1, 9), (4, 1), (7, 9), (7, 10));
          return Advance(loc, 5);
        case 'w':
          AppendShape(list, loc, (1, 10), (1, 3), "S", (5, 3), (5, 6));
          AppendShape(list, loc, (5, 3), "S", (9, 3), (9, 10));
          return Advance(loc, 6);
        case 'x':
          AppendShape(list, loc, (1, 0), (1, 1), (7, 9), (7, 10));
          AppendShape(list, loc, (1, 10), (1, 9), (7, 1), (7, 0));
          return Advance(loc, 5);
        case 'y':
          // These fractional coordinates are written as double tuples, which `AppendShape` handles
          // in its own branch. Both items must be doubles, which is why -3.0 is written with a
          // decimal point.
          AppendShape(list, loc, (1, -3), (1.5, -3.0), "E", (3.5, -1.5), (7, 9), (7, 10));
          AppendShape(list, loc, (1, 10), (1, 9), (4, 1));
          return Advance(loc, 5);
        case 'z':
          AppendShape(list, loc, (0, 9), (7, 9), (1, 1), (8, 1));
          return Advance(loc, 5);
        // Other lower-case letters leave only a gap.
        default:
          return Advance(loc, 5);
      }
    }

    private static PointF AppendSymbol(List<IShape> list, PointF loc, char character)
    {
      switch (character)
      {
        case '.':
          // Punctuation marks are short strokes that advance 2.
          AppendShape(list, loc, (1, 2), (1, 0));
          return Advance(loc, 2);
        case ',':
          AppendShape(list, loc, (1, 2), (1, 0), "S", (-1, -2));
          return Advance(loc, 2);
        case '+':
          AppendShape(list, loc, (0, 7), (10, 7));
          AppendShape(list, loc, (5, 2), (5, 12));
          return Advance(loc, 6);
        case '-':
          AppendShape(list, loc, (0, 7), (6, 7));
          return Advance(loc, 4);
        case '(':
          // A bare double between two points becomes an angle in degrees. 115.364 here and 64.636
          // for ')' add up to 180, so the two brackets mirror each other.
          AppendShape(list, loc, (3, 16), 115.364, (3, -2));
          return Advance(loc, 3);
        case ')':
          AppendShape(list, loc, (1, 16), 64.636, (1, -2));
          return Advance(loc, 3);
        case '[':
          AppendShape(list, loc, (4, 15), (1, 15), (1, -1), (4, -1));
          return Advance(loc, 3);
        case ']':
          AppendShape(list, loc, (0, 15), (3, 15), (3, -1), (0, -1));
          return Advance(loc, 3);
        // Any other symbol, such as '!' or '/', advances the pen without drawing anything.
        default:
          return Advance(loc, 5);
      }
    }

    /// <summary>
    /// Helper for constructing drawing code... very basic xD
    /// </summary>
    private static void AppendShape(List<IShape> list, PointF location, params object[] que)
    {
      // Items are rewritten in place. Each call passes a new `params` array, so earlier glyphs are
      // not affected.
      for (int i = 0; i < que.Length; i++)
      {
        if (que[i] is string direction)
        {
          // Compass names map to screen angles: north 270, south 90, west 180 and east 0 degrees,
          // which fits the y axis pointing down after the flip. Unknown strings stay strings and
          // are passed on unchanged.
          switch (direction.ToLowerInvariant())
          {
            case "up":
            case "n":
              que[i] = Angle.FromDegrees(270);
              continue;
            case "down":
            case "s":
              que[i] = Angle.FromDegrees(90);
              continue;
            case "left":
            case "w":
              que[i] = Angle.FromDegrees(180);
              continue;
            case "right":
            case "e":
              que[i] = Angle.FromDegrees(0);
              continue;
            default:
              continue;
          }
        }

        // Only boxed doubles are treated as angles. An integer literal such as 115 would be a
        // boxed int and reach the exception below.
        if (que[i] is double deg)
        {
          que[i] = Angle.FromDegrees(deg);
          continue;
        }

        // Grid units are halved and y is negated, so the glyph grid's up becomes screen up. For
        // example, (7, 13) at location (10, 20) becomes (13.5, 13.5).
        if (que[i] is ValueTuple<int, int> vector)
        {
          que[i] = location + new PointF(0.5f * vector.Item1, -0.5f * vector.Item2);
          continue;
        }

        // Both items must be doubles. A mixed tuple such as (1.5, 3) is neither tuple type and
        // throws.
        if (que[i] is ValueTuple<double, double> dvector)
        {
          que[i] = location + new PointF(0.5f * (float)dvector.Item1, -0.5f * (float)dvector.Item2);
          continue;
        }

        // Any other item type stops the whole glyph with an exception.
        throw new ArgumentException("Unhandled que vertex type.");
      }

      // The converted sequence of points and angles becomes a single poly-arc shape, so each call
      // adds exactly one shape to the list.
      var arc = Que.MakePolyArc(que);
      list.Add(arc);
    }
  }
}
