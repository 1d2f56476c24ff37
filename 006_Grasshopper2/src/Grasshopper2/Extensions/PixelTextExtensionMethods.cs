/*
 * Measures and draws a small hand-built numeric font stroked from lines, arcs and circles,
 * covering digits, plus and minus signs, the period and a space. Measuring and drawing walk the
 * text the same way. Characters with zero advance are skipped; each kept character adds a
 * one-pixel gap, a pair kerning offset against the previous kept character, and then its own
 * advance. Drawing sends each character to a digit or symbol routine that strokes the glyph upward
 * from a baseline y.
 */
using Grasshopper2.Eto.Drawing;
using Eto.Drawing;

namespace Grasshopper2.Extensions
{
    public static class PixelTextExtensionMethods
    {
        /// <summary>
        /// Returns a pixel offset for the pair (a previous, b current), which is negative to pull b
        /// closer and zero for any other pair; for example "7." gives -2.
        /// </summary>
        private static float PixelKerning(char a, char b)
        {
            if (b == '7')
                switch (a)
                {
                    case '0':
                    case '4':
                    case '6': return -1f;
                }
            if (b == '.' || b == ',')
                switch (a)
                {
                    case '0':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '8': return -1f;
                    case '7':
                    case '9': return -2f;
                }
            // A leading sign sits one pixel closer to the narrow-topped digits 1, 2 and 7.
            if (a == '-' || a == '+')
                if (b == '1' || b == '2' || b == '7')
                    return -1f;

            return 0f;
        }
        /// <summary>
        /// Advance widths in pixels. Any character not listed, including the comma, returns 0,
        /// which both callers treat as a character to skip.
        /// </summary>
        public static float PixelCharWidth(char a)
        {
            switch (a)
            {
                case '-': return 5f;
                case '+': return 6f;
                case '0': return 8f;
                case '1': return 4f;
                case '2': return 8f;
                case '3': return 7f;
                case '4': return 8f;
                case '5': return 7f;
                case '6': return 8f;
                case '7': return 7f;
                case '8': return 7f;
                case '9': return 8f;
                case '.': return 2f;
                case ' ': return 3f;
            };

            return 0f;
        }
        public static float PixelCharHeight(char a) { return 12f; }
        /// <summary>
        /// Example for "-1": -1 + 1 + 0 + 5 = 5 for '-', then 5 + 1 - 1 + 4 = 9 for '1'. An empty
        /// string, or one with only skipped characters, returns -1.
        /// </summary>
        public static float PixelStringWidth(string text)
        {
            // Starting at -1 cancels the one-pixel gap added before the first kept character, so
            // the width has no leading space.
            float result = -1f;
            var prevChar = '\0';
            foreach (var c in text)
            {
                var w = PixelCharWidth(c);
                // A skipped character does not update prevChar, so kerning is applied between kept
                // neighbours only.
                if (w <= 0f)
                    continue;

                result += 1f;
                result += PixelKerning(prevChar, c);
                result += w;
                prevChar = c;
            }
            return result;
        }
        /// <summary>
        /// All characters report a height of 12, so the space only serves as an argument.
        /// </summary>
        public static SizeF MeasurePixelText(this Graphics graphics, string text) => new SizeF(PixelStringWidth(text), PixelCharHeight(' '));
        public static void DrawPixelText(this Graphics graphics, string text, Color colour, PointF anchor)
        {
            // The 2-pixel round-capped pen is what makes the near-zero-radius circle for '.' show
            // up as a dot.
            using var edge = new Pen(colour, 2f);
            edge.LineCap = PenLineCap.Round;
            edge.LineJoin = PenLineJoin.Round;

            // x starts one pixel left of the anchor to match the -1 start in PixelStringWidth, so
            // drawn and measured widths agree. The anchor is the left end of the baseline, and y
            // never changes.
            float x = anchor.X - 1f, y = anchor.Y;
            var prevChar = '\0';
            foreach (var c in text)
            {
                var w = PixelCharWidth(c);
                if (w <= 0f)
                    continue;

                x += 1f;
                x += PixelKerning(prevChar, c);
                // The glyph is drawn after the gap and kerning are added but before its advance,
                // so its coordinates are local offsets from x.
                graphics.DrawPixelChar(c, edge, x, y);
                x += w;
                prevChar = c;
            }
        }

        /// <summary>
        /// Digits are tested first. Symbols and punctuation go to DrawPixelSymbol, and anything
        /// else, such as a space, draws nothing while the caller still advances past it.
        /// </summary>
        public static void DrawPixelChar(this Graphics graphics, char c, Pen edge, float x, float y)
        {
            if (char.IsDigit(c))
            {
                graphics.DrawPixelDigit(c, edge, x, y);
                return;
            }

            if (char.IsSymbol(c) || char.IsPunctuation(c))
            {
                graphics.DrawPixelSymbol(c, edge, x, y);
                return;
            }
        }
        public static void DrawPixelSymbol(this Graphics graphics, char c, Pen edge, float x, float y)
        {
            switch (c)
            {
                case '-':
                    // y - 6 is the vertical middle of the 11-pixel glyph box.
                    graphics.DrawLine(edge, x + 1f, y - 6f, x + 4f, y - 6f);
                    return;

                case '+':
                    graphics.DrawLine(edge, x + 1f, y - 6f, x + 5f, y - 6f);
                    graphics.DrawLine(edge, x + 3f, y - 4f, x + 3f, y - 8f);
                    return;

                case '.':
                    // The radius is tiny, so the round pen alone renders the dot.
                    graphics.DrawCircle(edge, new CircleF(x + 1f, y - 1f, 0.01f));
                    return;

                case ',':
                    return;
            }
        }
        /// <summary>
        /// Glyphs are drawn inside x+1..x+7 horizontally and y-11..y-1 vertically. A character not
        /// in the switch draws nothing.
        /// </summary>
        public static void DrawPixelDigit(this Graphics graphics, char c, Pen edge, float x, float y)
        {
            switch (c)
            {
                case '0':
                    using (var gp0 = new GraphicsPath())
                    {
                        // '0' is a lower and an upper half-circle of the same 6-pixel box, joined
                        // by the two vertical sides.
                        gp0.AddArc(new RectangleF(x + 1f, y - 7f, 6f, 6f), 0f, 180f);
                        gp0.AddLine(x + 1f, y - 4f, x + 1f, y - 8f);
                        gp0.AddArc(new RectangleF(x + 1f, y - 11f, 6f, 6f), 180f, 180f);
                        gp0.AddLine(x + 7f, y - 8f, x + 7f, y - 4f);
                        graphics.DrawPath(edge, gp0);
                        return;
                    }
                case '1':
                    graphics.DrawLines(edge, new PointF(x + 1f, y - 9f), new PointF(x + 3f, y - 11f), new PointF(x + 3f, y - 1f));
                    return;

                case '2':
                    using (var gp2 = new GraphicsPath())
                    {
                        gp2.AddArc(new RectangleF(x + 1f, y - 11f, 6f, 6f), 180f, 226.397f);
                        // CurrentPoint continues the stroke from wherever the arc ended, down to
                        // the bottom-left corner and then along the baseline.
                        gp2.AddLine(gp2.CurrentPoint, new PointF(x + 1f, y - 1f));
                        gp2.AddLine(gp2.CurrentPoint, new PointF(x + 7f, y - 1f));
                        graphics.DrawPath(edge, gp2);
                    }
                    return;

                case '3':
                    using (var gp3 = new GraphicsPath())
                    {
                        // '3' is two stacked 5-pixel arcs of 270 degrees each, meeting at the
                        // middle.
                        gp3.AddArc(new RectangleF(x + 1f, y - 11f, 5f, 5f), 180f, 270f);
                        gp3.AddArc(new RectangleF(x + 1f, y - 6f, 5f, 5f), 270f, 270f);
                        graphics.DrawPath(edge, gp3);
                    }
                    return;

                case '4':
                    graphics.DrawLines(edge, new PointF(x + 6f, y - 1f), new PointF(x + 6f, y - 11f), new PointF(x + 1f, y - 4f), new PointF(x + 7f, y - 4f));
                    return;

                case '5':
                    using (var gp5 = new GraphicsPath())
                    {
                        gp5.AddLine(x + 5.5f, y - 11f, x + 1f, y - 11f);
                        gp5.AddLine(x + 1f, y - 11f, x + 1f, y - 7f);
                        gp5.AddLine(x + 1f, y - 7f, x + 3f, y - 7f);
                        gp5.AddArc(new RectangleF(x + 1f, y - 7f, 6f, 6f), 270f, 225f);
                        graphics.DrawPath(edge, gp5);
                    }
                    return;

                case '6':
                    // '6' is a closed bottom loop with a diagonal stroke rising from its left
                    // side; '9' below mirrors it with the loop on top.
                    graphics.DrawEllipse(edge, new RectangleF(x + 1f, y - 7f, 6f, 6f));
                    graphics.DrawLine(edge, x + 5f, y - 11f, x + 1.5f, y - 5.65f);
                    return;

                case '7':
                    graphics.DrawLines(edge, new PointF(x + 1f, y - 11f), new PointF(x + 6f, y - 11f), new PointF(x + 2f, y - 1f));
                    return;

                case '8':
                    // The lower circle of '8' is slightly larger than the upper one.
                    graphics.DrawCircle(edge, new CircleF(x + 3.5f, y - 8.5f, 2.25f));
                    graphics.DrawCircle(edge, new CircleF(x + 3.5f, y - 3.75f, 2.75f));
                    return;

                case '9':
                    graphics.DrawEllipse(edge, new RectangleF(x + 1f, y - 11f, 6f, 6f));
                    graphics.DrawLine(edge, x + 3f, y - 1f, x + 6.51f, y - 6.36f);
                    return;
            }
        }
    }
}
