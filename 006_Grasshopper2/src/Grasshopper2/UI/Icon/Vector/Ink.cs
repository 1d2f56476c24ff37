/*
 * Represents a piece of text as an icon shape that can be stored, updated by named parameters and
 * drawn, and separately builds stroke-drawn glyph shapes from a string. Instances come from Make
 * or from an IReader, and Store writes the same four keys that the reader constructor reads. Draw
 * gets its font from SpecificFont, which scales a style-based generic font so that the measured
 * height of the text equals the frame height times Size, and it keeps the result in _cachedFont.
 * TextToShape walks a string one character at a time and sends each character to a glyph table for
 * its category. Each table calls AppendShape with grid points and compass letters, which become
 * one poly-arc shape per stroke, and returns the pen position advanced for the next character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Geometry;
using Rhino.Geometry;
using Eto.Forms;

namespace Grasshopper2.UI.Icon.Vector
{
    [IoId("00000000-59bd-4d14-8bd4-7e0c9027e6be")]
    public sealed class Ink : IShape
    {
        /// <summary>
        /// Holds the last font built by SpecificFont, kept for reuse while it still measures the
        /// current Text at the target height within half a unit.
        /// </summary>
        private Font _cachedFont;

        #region constructors

        /// <summary>
        /// Null text becomes empty and a null size falls back to DotPriceDefaultSize cast to Nem. A
        /// null point throws, so every constructed Ink has a Point for Draw and Update to use.
        /// </summary>
        private Ink(string text, Dot point, Nem size, FontStyle style)
        {
            Text = text ?? string.Empty;
            Point = point ?? throw new ArgumentNullException(nameof(point));
            Size = size ?? (Nem)DotPriceDefaultSize;
            Style = style;
        }

        /// <summary>
        /// Reads the same four keys that Store writes. Style comes back as a 32-bit integer cast to
        /// FontStyle, which mirrors the int cast in Store.
        /// </summary>
        public Ink(IReader reader)
        {
            Size = reader.Storable<Nem>(SizeName);
            Point = reader.Storable<Dot>(PointName);
            Text = reader.String(TextName);
            Style = (FontStyle)reader.Integer32(StyleName);
        }
        #endregion

        #region serialization

        /// <summary>
        /// Style is written as its integer value, so any FontStyle value, including a combination
        /// of flags, round-trips as its number.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.Storable(SizeName, Size);
            writer.Storable(PointName, Point);
            writer.String(TextName, Text);
            writer.Integer32(StyleName, (int)Style);
        }
        #endregion

        #region constructors

        /// <summary>
        /// Public way to build an Ink. The style defaults to Bold, and null text or size are
        /// handled by the private constructor.
        /// </summary>
        public static Ink Make(string text, Dot point, Nem size, FontStyle style = FontStyle.Bold)
        {
             return new Ink(text, point, size, style);

        }

        /// <summary>
        /// Measures text in the generic font for the style at point size DotPriceDefaultSize, not
        /// at this Ink's Size, so the result depends only on the text and the style.
        /// </summary>
        public static SizeF SizeRatio(string text, FontStyle style = FontStyle.Bold)
        {
           return GenericFont(style).MeasureString(text);
        }

        #endregion

        #region properties

        /// <summary>
        /// Fraction of the icon frame height that the measured text height is scaled to in
        /// SpecificFont.
        /// </summary>
        private Nem Size { get; }

        /// <summary>
        /// Anchor of the text in icon coordinates, mapped through context.Transform at draw time.
        /// </summary>
        private Dot Point { get; }

        private string Text { get; }

        private FontStyle Style { get; }

        #endregion

        #region geometric parameters

        /// <summary>
        /// Passes the same name/value pair to both Size and Point. The cached font is not cleared
        /// here; SpecificFont detects a changed Size because it re-measures against the new target
        /// height.
        /// </summary>
        public void Update(string name, double value)
        {
            Size.Update(name, value);
            Point.Update(name, value);
        }
        #endregion

        #region drawing

        /// <summary>
        /// Point size of every generic font, and also the fallback Size value in the private
        /// constructor.
        /// </summary>
        const int DotPriceDefaultSize = 10;
        /// <summary>
        /// Only an exact Bold or Italic selects a special font. Any other value, including Bold and
        /// Italic combined, falls through to the plain label font.
        /// </summary>
        private static Font GenericFont(FontStyle style)
        {
           switch (style)
           {
              case FontStyle.Bold:
                 return OsFonts.Bold(DotPriceDefaultSize);
              case FontStyle.Italic:
                return OsFonts.Label(DotPriceDefaultSize).Italicize();
              default:
                 return OsFonts.Label(DotPriceDefaultSize);
           }
        }
        /// <summary>
        /// Derives the target height h as frame height × Size.Value, then scales the generic font
        /// by h / measured height. For example, a frame 24 high with Size 0.5 gives h = 12; if the
        /// generic font measures the text 15 high, the ratio is 0.8 and the font is resized to 0.8
        /// × its size.
        /// </summary>
        private Font SpecificFont(IconContext context) 
        {
            var h = context.Frame.Height * Size.Value;
            var f = _cachedFont;
            if (f != null)
            {
                // The cached font is reused only if it still measures the current Text within 0.5
                // of h. This re-check covers a changed frame height as well as a changed Size.
                if (Math.Abs(f.MeasureString(Text).Height - h) < 0.5f)
                {
                    return _cachedFont;
                }
            }
            var label = GenericFont(Style);
            var b = label.MeasureString(Text);
            var ratio = h / b.Height;
            // The scaling treats measured text height as proportional to font size, so one resize
            // is taken as enough to reach h.
            f = label.Resize(label.Size * ratio);
            // Only one font is cached, so alternating between two frame heights rebuilds the font
            // on each switch.
            _cachedFont = f;
            return f;
        }

        public void Draw(IconContext context, VectorStyle style)
        {
            // if there's no fill, no point in going any further
            if (style.Fill is null)
            {
                return;
            }
            // Zero, tiny and negative sizes are rejected here, before they would give a zero or
            // negative target height in SpecificFont.
            if (Size.Value < 1e-6f)
            {
                return;
            }
            // Blank text draws nothing, and it is skipped before SpecificFont measures it.
            if(string.IsNullOrWhiteSpace(Text))
            {
                return;
            }

            var font = SpecificFont(context);
            // The anchor is transformed with the context, while the font size follows the frame
            // height independently through SpecificFont.
            var loc = context.Transform((PointF) Point);
            var brush = style.Fill.ToBrush(context);
            context.Context.Graphics.DrawCenteredText(loc, font, brush, Text);
        }

        /// <summary>
        /// Ink adds nothing to a shared GraphicsPath, and SvgPathCode is empty, so the text appears
        /// only through Draw.
        /// </summary>
        public void Glue(IconContext context, GraphicsPath path)
        {
        }

        public string SvgPathCode => string.Empty;
        #endregion

        #region

        /// <summary>
        /// Returns one shape per stroke, not per character; an "H" contributes three shapes. Each
        /// glyph grid unit is half a unit of location space, with grid y flipped. The list capacity
        /// allows about two strokes per character. Text must not be null, since its Length is read
        /// first.
        /// </summary>
        public static IShape[] TextToShape(PointF location, string text)
        {
          var shapeSegments = new List<IShape>(text.Length * 2);

          foreach (var character in text) //'foreach' works per character of 'UTF-16'-standard
          {
              location = Append(shapeSegments, location, character); // loop 'text' to append
          }

          return shapeSegments.ToArray();
        }

        /// <summary>
        /// The order of the tests matters: digits are checked before letters, and the backtick is
        /// routed with whitespace before the symbol table. Non-ASCII digits and letters pass these
        /// tests but reach the default branches, which advance 5 and draw nothing. Letters that are
        /// neither upper nor lower case go to the lower-case table.
        /// </summary>
        private static PointF Append(List<IShape> list, PointF loc, char character)
        {
            if (char.IsDigit(character))
            {
                return AppendDigit(list, loc, character);
            }
            if (char.IsWhiteSpace(character)|| character == '`')
            {
                return AppendWhiteSpace(list, loc, character);
            }
            if (char.IsLetter(character))
            {
                if(char.IsUpper(character))
                {
                    return AppendUpperCase(list, loc, character);
                }
                return AppendLowerCase(list, loc, character);
            }
            return AppendSymbol(list, loc, character);
        }
        /// <summary>
        /// Moves the pen along x only, so no character ever starts a new line.
        /// </summary>
        private static PointF Advance(PointF loc, int step)
        {
            return loc.Move(step, 0);

        }
        /// <summary>
        /// The list is checked but never written, because whitespace only moves the pen. A newline
        /// and any other whitespace advance 0. For example, in "A`B" the A advances 5 and the
        /// backtick −1, so B starts 4 units after A instead of 5.
        /// </summary>
        private static PointF AppendWhiteSpace(List<IShape> list, PointF loc, char character)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            switch (character)
            {
                case ' ':
                    return Advance(loc, 4);
                case '\t':
                    return Advance(loc, 12);
                case '`':
                    return Advance(loc, -1);  // create a negative ""kern""-value
                default:
                    return Advance(loc,  0);
            }
        }
         /// <summary>
         /// Digit glyphs use grid x from 0 to 8 and y from 0 to 13, with y = 0 as the baseline. A
         /// compass letter placed between two points is turned into an Angle by AppendShape.
         /// </summary>
         private static PointF AppendDigit(List<IShape> list, PointF loc, char character)
        {
            switch (character)
            {
                case '0':
                   AppendShape
                   (
                     list,
                     loc,
                     (3,  1), "W", // move to bottom left
                     (1,  3), //straight up
                     (1, 11), "N", // whilst turning
                     (3, 13), //couple-of-dots
                     (5, 13) ,"E",
                     (7, 11), //straight down
                     (7,  3), "S",
                     (5,  1), //couple-of-dots
                     (3,  1) //link up
                   );
                    AppendShape(list, loc, (1, 4), (7, 10));  // the "over-/backslash.
                    return Advance(loc, 5);
                case '1':
                    // Narrower than the other digits: the '1' spans grid x 0 to 6 and advances
                    // only 4.
                    AppendShape(list, loc, (0, 1), (6, 1));  //the hat.
                    AppendShape(list, loc, (3, 1), (3, 13), (0, 10));  //the thunderbolt.
                    return Advance(loc, 4);
                case '2':
                   AppendShape
                   (
                     list,
                     loc,
                     (1, 10), // move to bottom left
                     (1, 11), "N", // whilst turning
                     (3, 13), //couple-of-dots
                     (5, 13) ,"E",
                     (7, 11), //straight down
                     (7,  9),
                     (1,  3),
                     (1,  1), //couple-of-dots
                     (8,  1) //link up
                   );
                    return Advance(loc, 5);
                case '3':
                    AppendShape(list, loc, (1, 10), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7,  9), "S", (5,  7), (3,  7));
                    AppendShape(list, loc, (5,  7), "E",(7,  5), (7,  3),"S",(5,  1), (3,  1),"W",(1,  3),(1,  4));
                    return Advance(loc, 5);
                case '4':
                    // The whole '4' is a single stroke, from the bottom of the stem up and back
                    // along the crossbar.
                    AppendShape(list, loc,(7, 0),(7,13),(6,13),(1, 6), (1, 5), (7,5));
                    return Advance(loc, 5);
                case '5':
                    AppendShape(list, loc, (0, 1), (5, 1), "E",(7,  3),
                        (7,  7), "N", (5,  9), (1,  9), (1, 13), (8, 13));
                    return Advance(loc, 5);
                case '6':
                    AppendShape(list, loc, (6, 13), (5, 13), "W",
                        (1,  9), (1,  3), "S", (3,  1), (5,  1), "E",
                        (7,  3), (7, 5), "N", (5,  7), (1,  7));
                    return Advance(loc, 5);
                case '7':
                    AppendShape(list, loc, (0, 13), (7, 13), (3, 1), (3, 0)); // 'underline' and diagonal down, respectively
                    return Advance(loc, 5);
                case '8':
                    AppendShape(list, loc, (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 9),
                        "S", (5,  7), (3,  7), "W", (1, 9), (1, 11));
                    AppendShape(list, loc, (1,  5), "N", (3,  7), (5,  7), "E",(7,  5), (7,  3), "S", (5,  1), (3,  1), "W",(1,  3),(1,  5));
                    return Advance(loc, 5);
                case '9':
                    AppendShape(list, loc,
                        (2, 1), (3, 1), "E", (7, 5),
                        (7, 11), "N", (5, 13), (3, 13), "W", (1, 11), (1, 9), "S", (3,  7), (7, 7));
                    return Advance(loc, 5);

                // Other Unicode decimal digits land here and leave a blank gap 5 wide.
                default:
                    return Advance(loc, 5);
            }
        }
        /// <summary>
        /// Capitals reach grid y 13 or 14. M, V, W and Y advance 6 because their strokes reach grid
        /// x 9, which is 4.5 units. The bar of T reaches grid x 10, which is 5 units, exactly where
        /// the next pen position starts.
        /// </summary>
        private static PointF AppendUpperCase(List<IShape> list, PointF loc, char character)
        {
            switch (character)
            {
                case 'A':
                    //central 'straight'
                    AppendShape(list, loc, (1, 0), (1, 11), "N",(3, 13), (5, 13), "E", (7, 11), (7, 0));
                    AppendShape(list, loc, (1, 5), (7, 5));
                    return Advance(loc, 5);
                case 'B':
                    AppendShape(list, loc, (1, 7), (5,  7), "E", (7, 5), (7, 3), "S", (5, 1), (1, 1), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7));
                    return Advance(loc, 5);
                case 'C':
                    AppendShape(list, loc, (7,  4), (7,  3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 10));
                    return Advance(loc, 5);
                case 'D':
                    AppendShape(list, loc, (7,  3), "S",(5,  1),(1,  1), (1, 13), (5, 13), "E",(7, 11),(7, 3));
                    return Advance(loc, 5);
                case 'E':
                    //'boxtop/-bottom'
                    AppendShape(list, loc, (8, 1), (1, 1), (1, 13),(8, 13));
                    //midway 'strike'
                    AppendShape(list, loc, (1, 7), (6,7));
                    return Advance(loc, 5);
                case 'F':
                    //left 'straight'
                    AppendShape(list, loc, (1, 0), (1, 13), (8, 13));
                    // midpoint 'horizontal
                    AppendShape(list, loc, (1, 7), (6, 7));
                    return Advance(loc, 5);
                case 'G':
                    AppendShape(list, loc, (4,  5), (7,  5), (7, 3), "S", (5, 1), (3, 1), "W", (1, 3), (1, 11), "N", (3, 13), (5, 13), "E", (7, 11), (7, 10));
                    return Advance(loc, 5);
                case 'H':
                    AppendShape(list, loc, (1, 0), (1, 14));
                    AppendShape(list, loc, (7, 0), (7, 14));
                    AppendShape(list, loc, (1, 7), (7, 7));
                    return Advance(loc, 5);
                case 'I':
                    AppendShape(list, loc, (0,  1), (6,  1));
                    AppendShape(list, loc, (0, 13), (6, 13));
                    AppendShape(list, loc,(3,  1), (3, 13));
                    return Advance(loc, 5);
                case 'J':
                    AppendShape(list, loc, (1, 4), (1, 3), "S", (3,  1), (5,  1), "E", (7,  3), (7, 14));
                    return Advance(loc, 5);
                case 'K':
                    AppendShape(list, loc, (1,  0), (1, 14));
                    AppendShape(list, loc, (7,  0), (7,  1), (2,  7), (7, 13), (7, 14));
                    return Advance(loc, 5);
                case 'L':
                    AppendShape(list, loc, (1,14),(1,  1), (8, 1));
                    return Advance(loc, 5);
                case 'M':
                    // The 'M' is one stroke: up the left side, into the middle point and down the
                    // right side.
                    AppendShape(list, loc, (1, 0), (1, 13),(5,  9), (9, 13), (9, 0));
                    return Advance(loc, 6);
                case 'N':
                    AppendShape(list, loc, (1, 0), (1, 13), (7, 7));
                    AppendShape(list, loc, (7, 0), (7, 14));
                    return Advance(loc, 5);
                case 'O':
                    AppendShape(list, loc, (3,  1), "W", (1,  3), (1, 11), "N", (3,  13), (5, 13), "E", (7, 11), (7, 3), "S", (5,  1), (3,  1));
                    return Advance(loc, 5);
                case 'P':
                    AppendShape(list, loc, (1, 0), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (1, 7));
                    return Advance(loc, 5);
                case 'Q':
                    AppendShape(list, loc, (4,  1), (3, 1), "W", (1, 3), (1, 11), "N", (3,  13), (5, 13), "E", (7, 11), (7, 4));
                    AppendShape(list, loc, (4,  4), (7,  1));
                    return Advance(loc, 5);
                case 'R':
                    AppendShape(list, loc, (1, 0), (1, 13), (5, 13), "E", (7, 11), (7, 9), "S", (5, 7), (1, 7));
                    AppendShape(list, loc, (5, 7), "E", (7, 5), (7, 0));
                    return Advance(loc, 5);
                case 'S':
                    AppendShape
                    (
                      list,
                      loc,
                      (1,  4),  // move to half-way top left
                      (1,  3), "S", // whilst turning
                      (3,  1), //couple-of-dots
                      (5,  1) ,"E",
                      (7,  3),  //straight down
                      (7,  5), "N",
                      (5,   7),  //couple-of-dots
                      (3,  7), "W", //link up/left
                      (1,  9),  //straight up
                      (1, 11), "N",  //whilst turning
                      (3, 13),  //couple-of-dots
                      (5, 13) ,"E",
                      (7, 11), //straight down/right
                      (7, 10)   //link to 'top'
                    );
                    return Advance(loc, 5);
                case 'T':
                    AppendShape(list, loc, (0,13),(10,13));
                    AppendShape(list, loc, (5,13),(5,0));
                    return Advance(loc, 5);
                case 'U':
                     AppendShape
                     (
                       list,
                       loc,
                       (1,  14), // move to bottom left
                       (1,  3), "S", // whilst turning
                       (3, 1), //couple-of-dots
                       (5,  1) ,"E",
                       (7,  3), (7, 14) //straight down & link up.
                    );
                    return Advance(loc, 5);
                case 'V':
                    AppendShape(list, loc, (1, 14), (1, 13),(5,  1), (9,  13), (9, 14));
                    return Advance(loc, 6);
                case 'W':
                    // The 'W' is two strokes that share the point (5, 3).
                    AppendShape(list, loc, (1,14),(1,  3), "S", (5,  3),(5,  6));
                    AppendShape(list, loc, (5,  3), "S", (9,  3),(9,14));
                    return Advance(loc, 6);
                case 'X':
                    //top left -> bottom right
                    AppendShape(list, loc, (1,14), (1,  13), (7,  1),(7,0));
                    //top right -> bottom left
                    AppendShape(list, loc, (1,0), (1,  1), (7, 13), (7,14));
                    return Advance(loc, 5);
                case 'Y':
                    //left diagonal
                    AppendShape(list, loc, (1,14), (1, 13), (5,  6), (9, 13), (9, 14));
                    //central straight
                    AppendShape(list, loc, (5,  0), (5,  6));
                    return Advance(loc, 6);
                case 'Z':
                    //top horizontal, angle & bottom horizontal
                    AppendShape(list, loc,(0, 13), (7, 13), (1, 1), (8, 1));
                    return Advance(loc, 5);
                // Non-ASCII capitals land here and leave a blank gap 5 wide.
                default:
                    return Advance(loc, 5);
            }
        }
        /// <summary>
        /// Lower-case glyphs have an x-height of grid y 9 to 10 and ascenders up to 14. Descenders
        /// in g, j, p, q and y use negative y, down to −4 for p and q.
        /// </summary>
        private static PointF AppendLowerCase(List<IShape> list, PointF loc, char character)
        {
            switch (character)
            {
                case 'a':
                    // main 'loop'
                    AppendShape(list, loc, (3, 1), "W", (1, 3), (1, 7), "N", (3, 9), (4, 9), "E", (7, 6), (7, 4), "S", (4, 1), (3, 1));
                    //link-up
                    AppendShape(list, loc, (7, 0), (7,10));
                    return Advance(loc, 5);
                case 'b':
                    AppendShape(list, loc, (1, 14), (1, 1), (5, 1), "E", (7, 3), (7, 7), "N", (5, 9), (1, 9));
                    return Advance(loc, 5);
                case 'c':
                    AppendShape(list, loc, (7, 6), (7, 7), "N", (5, 9), (3, 9), "W", (1, 7), (1, 3), "S", (3, 1), (5, 1), "E", (7,3), (7, 4));
                    return Advance(loc, 5);
                case 'd':
                    //elongate right-hand side
                    AppendShape(list, loc, (7, 14), (7, 3),"S",(5,  1),(3,1), "W", (1,  3), (1,  7),"N",(3,  9),(7,  9));
                    return Advance(loc, 5);
                case 'e':
                    AppendShape(list, loc, (7, 1), (3, 1), "W", (1,  3), (1,  7), "N",(3,  9), (5,  9), "E", (7,  7), (7,  5), (1,  5));
                    return Advance(loc, 5);
                case 'f':
                    //long left drop & hair
                    AppendShape(list, loc, (1, 0), (1, 11), "N", (3, 13), (6, 13));
                    //cross-bar
                    AppendShape(list, loc, (1, 7), (4, 7));
                    return Advance(loc, 4);
                case 'g':
                    AppendShape(list, loc, (2, -3), (5, -3), "E", (7, -1),
                        (7, 9), (3, 9), "W", (1,  7), (1, 3), "S", (3, 1), (7, 1));
                    return Advance(loc, 5);
                case 'h':
                    AppendShape(list, loc, (1, 0), (1, 14));
                    AppendShape(list, loc, (1, 9), (5, 9), "E", (7, 7), (7, 0));
                    return Advance(loc, 5);
                case 'i':
                    // The 'i' is a stem plus a separate short stroke for the dot, and it advances
                    // only 2.
                    AppendShape(list, loc, (1, 0), (1, 8));
                    AppendShape(list, loc, (1, 10), (1, 12));
                    return Advance(loc, 2);
                case 'j':
                    // The 'j' draws its hook below the baseline at y = −1, with its dot as a
                    // separate stroke like the 'i'.
                    AppendShape(list, loc, (1, 0), (1, -1), 
                        "S",
                        (5, -1), (5, 8));
                    AppendShape(list, loc, (5, 10), (5, 12));

                    return Advance(loc, 4);
                case 'k':
                    // hump right
                    // hump left
                    // long left drop
                    AppendShape(list, loc, (1, 0), (1, 14));
                    // The two diagonals of 'k' are separate strokes, and the lower one starts
                    // partway up the upper diagonal at (3, 5).
                    AppendShape(list, loc, (1, 3), (7, 9), (7, 10));
                    AppendShape(list, loc, (3, 5), (7, 1), (7, 0));
                    return Advance(loc, 5);
                case 'l':
                    AppendShape(list, loc, (1,14), (1,3), "S",(3,1),(4,1));
                    return Advance(loc, 3);
                case 'm':
                    AppendShape(list, loc, (1, 0), (1, 9), (7,9), "E", (9,7), (9,0));
                    AppendShape(list, loc, (5, 9), (5, 0));
                    return Advance(loc, 6);
                case 'n':
                    AppendShape(list, loc, (1, 0), (1, 9), (5, 9), "E", (7,7), (7, 0));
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
                    //'straight' & hump
                    AppendShape(list, loc, (1, 0), (1, 10));
                    AppendShape(list, loc, (6, 9), (5, 9), "W", (1, 6));
                    return Advance(loc, 4);
                case 's':
                    AppendShape(list, loc, (1, 1), (5, 1), "E",
                        (5, 5), (3, 5), "W",
                        (3, 9), (7, 9));
                    return Advance(loc, 5);
                case 't':
                    // hook, cross-bar, descending/loop
                    AppendShape(list, loc, (3, 14), (3, 3), "S", (5, 1), (6, 1));
                    AppendShape(list, loc, (0, 9), (6, 9));
                    return Advance(loc, 4);
                case 'u':
                     AppendShape
                     (
                       list,
                       loc,
                       (1, 10), // move to bottom left
                       (1, 3), "S", // whilst turning
                       (3, 1), //couple-of-dots
                       (7,  1), //straight down/right
                       (7, 10)   //link to 'top'
                    );
                    return Advance(loc, 5);
                case 'v':
                    AppendShape(list, loc, (1, 10), (1, 9), (4, 1), (7, 9), (7, 10));
                    return Advance(loc, 5);
                case 'w':
                    AppendShape(list, loc, (1,10),(1,3), "S", (5,3),(5,6));
                    AppendShape(list, loc, (5,3), "S", (9,3),(9,10));
                    return Advance(loc, 6);
                case 'x':
                    //top left -> bottom right
                    AppendShape(list, loc, (1, 0), (1, 1), (7, 9), (7, 10));
                    //top right -> bottom left
                    AppendShape(list, loc, (1, 10), (1, 9), (7, 1), (7, 0));
                    return Advance(loc, 5);
                case 'y':
                // The 'y' uses fractional grid coordinates, so these tuples go through the
                // (double, double) branch of AppendShape. A tuple that mixes int and double would
                // match neither branch and throw.
                AppendShape(list, loc, (1, -3), (1.5, -3.0), "E", (3.5, -1.5), (7, 9), (7, 10));
                AppendShape(list, loc, (1,10), (1,9), (4,1));
                    return Advance(loc, 5);
                case 'z':
                    //top left -> bottom right
                    AppendShape(list, loc, (0, 9), (7, 9), (1, 1), (8,1));
                    return Advance(loc, 5);
                default:
                    return Advance(loc, 5);
            }
        }
        /// <summary>
        /// Unlisted symbols, and letters from other categories that end up here, leave a blank gap
        /// 5 wide.
        /// </summary>
        private static PointF AppendSymbol(List<IShape> list, PointF loc, char character)
        {
            switch (character)
            {
               case '.':
                  AppendShape(list, loc, (1, 2), (1, 0));
                  return Advance(loc, 2); /*dot*/
               case ',':
                  AppendShape(list, loc,  (1, 2), (1, 0), "S", (-1, -2));
                  return Advance(loc, 2); /*dot*/
                case '+':
                    AppendShape(list, loc,  (0, 7), (10, 7));
                    AppendShape(list, loc, (5, 2), (5, 12));
                    return Advance(loc, 6);  /*plus*/
                case '-':
                    AppendShape(list, loc,  (0, 7), (6, 7));
                    return Advance(loc,4); /*dash*/
                case '(':
                    // The bare double between the two points becomes an Angle in AppendShape. The
                    // opening and closing parentheses mirror each other around the same vertical
                    // span, from y 16 down to −2.
                    AppendShape(list, loc, (3, 16), 115.364, (3, -2));
                    return Advance(loc, 3);  /*half-aye*/
                case ')':
                    AppendShape(list, loc,  (1, 16), 64.636, (1, -2));
                    return Advance(loc, 3);  /*half-eye*/
                case '[':
                    // The brackets use the same span as the parentheses, from y 15 down to −1, and
                    // advance 3.
                    AppendShape(list, loc,  (4, 15), (1, 15), (1, -1), (4, -1));
                    return Advance(loc, 3); /*half-square*/
                case ']':
                    AppendShape(list, loc,  (0, 15), (3, 15), (3, -1), (0, -1));
                    return Advance(loc, 3); /*half-square*/
                default:
                    return Advance(loc, 5);
            }
        }

        /// <summary>
        /// These keys come from nameof, so renaming a property changes its key, and data stored
        /// under the old name would no longer be found by the reader constructor.
        /// </summary>
        private static readonly string TextName = nameof(Text);
        private static readonly string SizeName = nameof(Size);
        private static readonly string PointName = nameof(Point);
        private static readonly string StyleName = nameof(Style);


        /// <summary>
        /// Rewrites que in place before handing it to Que.MakePolyArc. Compass strings and doubles
        /// become Angles, and grid pairs become absolute points at location + (0.5·x, −0.5·y). For
        /// example, location (10, 20) with grid (7, 13) gives (13.5, 13.5). Each call adds exactly
        /// one shape to list.
        /// </summary>
        private static void AppendShape(List<IShape> list, PointF location, params object[] que)
        {
            for (var i = 0; i < que.Length; i++)
            {
                if (que[i] is string symbol)
                {
                    switch (symbol.ToLowerInvariant())
                    {
                        // Matching is case-insensitive. North maps to 270 and south to 90, which
                        // is consistent with grid y being negated, so up in the grid is negative y
                        // in location space.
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
                    }

                    // A string that matches none of the cases stays in que as a string and is
                    // passed on unchanged.
                    continue;
                }

                if (que[i] is double degrees)
                {
                    que[i] = Angle.FromDegrees(degrees);
                }
                else
                {
                    // Only (int, int) and (double, double) tuples match here. A mixed tuple, a
                    // float, or a value that is already an Angle reaches the throw below.
                    if (que[i] is ValueTuple<int, int> grid)
                    {
                        que[i] = location + new PointF(0.5f * grid.Item1, -0.5f * grid.Item2);
                    }
                    else
                    {
                        if (que[i] is ValueTuple<double, double> gridDouble)
                        { 
                            que[i] = location + new PointF(0.5f * (float)gridDouble.Item1, -0.5f * (float)gridDouble.Item2);
                        }
                        else
                        {
                            throw new ArgumentException("Unhandled que vertex type.");
                        }
                    }
                }
            }

            // MakePolyArc receives the converted sequence of PointF vertices, with Angle entries
            // wherever compass letters or degrees appeared between them.
            list.Add(Que.MakePolyArc(que));
        }
        #endregion
    }
}
