/*
 * Draws one line of text inside a frame and shortens it with a trailing ellipsis when it is too
 * wide. The shortened form is cached until the frame width or the font instance changes. The
 * constructor scans the text once for a leading index prefix that ends in IndexSeparator, and Draw
 * paints that prefix with a half-transparent copy of a solid brush. Draw is the entry point: it
 * resets the caches, measures the full text through EnsureOriginalMetrics, then trims through
 * CacheTrimmedMetrics, so those private steps rely on CachedFont and CachedWidth being set first.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
    public class CachedTrimmedText
    {
        /// <summary>
        /// Position of the IndexSeparator that ends the index prefix, or -1 when there is none; it
        /// is fixed at construction from the untrimmed text.
        /// </summary>
        private readonly int _index;

        public CachedTrimmedText(string original)
        {
            OriginalText = original ?? string.Empty;
            // NaN marks sizes and width as not yet measured; because NaN never compares equal, the
            // first Draw always takes the re-cache branch.
            OriginalSize = new SizeF(float.NaN, float.NaN);
            TrimmedText = string.Empty;
            TrimmedSize = new SizeF(float.NaN, float.NaN);
            CachedWidth = float.NaN;
            CachedFont = null;
            _index = FindIndex(OriginalText);
        }

        /// <summary>
        /// Walks the text with a small state machine: 0 start, 1 after whitespace, 2 after digits,
        /// 3 after IndexSkipSymbol, 4 at the separator. Whitespace and the skip symbol are accepted
        /// only before any digit, digits cannot follow the skip symbol, and the separator must
        /// follow digits or the skip symbol and be last or followed by a space. Other characters
        /// leave the state unchanged. Example: two spaces, "12", IndexSeparator, then a space gives
        /// 4; "12", the separator, then a letter gives -1.
        /// </summary>
        private static int FindIndex(string text)
        {
            var state = 0;
            for(var index = 0; index < text.Length; ++index)
            {
                var letter = text[index];
                if(char.IsWhiteSpace(letter))
                {
                    if(state <= 1)
                        state = 1;
                    else return -1;
                }
                else if(char.IsDigit(letter))
                {
                    if(state <= 2)
                        state = 2;
                    else return -1;
                }
                else if(letter == Parameters.AbstractParameter.IndexSkipSymbol)
                {
                    if(state <= 1)
                        state = 3;
                    else return -1;
                }
                else if(letter == Parameters.AbstractParameter.IndexSeparator)
                {
                    if(state is 2 or 3)
                    {
                        state = 4;
                        if(index < text.Length - 1 && text[index + 1] != ' ')
                            return -1;
                        else return index;
                    }
                    else return -1;
                }
            }
            // Reached when no separator qualifies, including for empty text.
            return -1;
        }

        public string OriginalText { get; }
        
        public SizeF OriginalSize { get; private set; }
        
        private string TrimmedText { get; set; }
        
        private SizeF TrimmedSize { get; set; }
        
        private float CachedWidth { get; set; }
        private Font CachedFont { get; set; }

        /// <summary>
        /// Measures with the font alone rather than a Graphics, overwriting any earlier size.
        /// </summary>
        public void CreateOriginalMetrics(Font font)
        {
            OriginalSize = font.MeasureString(OriginalText);
        }

        /// <summary>
        /// Uses CachedFont, so Draw must assign the new font before calling this.
        /// </summary>
        private void EnsureOriginalMetrics()
        {
            if (float.IsNaN(OriginalSize.Width))
                CreateOriginalMetrics(CachedFont);
        }
        
        /// <summary>
        /// Assumes OriginalSize was measured with CachedFont. It sums per-character widths and
        /// stops at the first character whose addition plus the ellipsis width reaches the frame
        /// width, keeping only the characters before it. Example: width 50, ellipsis 6, every
        /// character 10: sums 10, 20, 30 and 40 stay below, the fifth gives 50 + 6 ≥ 50, so four
        /// characters plus the ellipsis remain. If the loop ends first, the full text is kept.
        /// </summary>
        private void CacheTrimmedMetrics(Graphics graphics)
        {
            TrimmedText = OriginalText;
            TrimmedSize = OriginalSize;
            if (OriginalSize.Width > CachedWidth)
            {
                var length = 0f;
                var dotWidth = graphics.MeasureString(CachedFont, "…").Width;
                for(var i = 0; i < OriginalText.Length; ++i)
                {
                    length += graphics.MeasureString(CachedFont, OriginalText[i].ToString()).Width;
                    if(length + dotWidth >= CachedWidth)
                    {
                        TrimmedText = OriginalText.Substring(0, i) + '…';
                        TrimmedSize = graphics.MeasureString(CachedFont, TrimmedText);
                        return;
                    }
                }
            }
        }
        
        public void Draw(Graphics graphics, Brush fill, Font font, RectangleF frame, int horizontal, int vertical)
        {
            // Fonts are compared by reference, so an equal but distinct Font instance still forces
            // remeasuring.
            if (frame.Width != CachedWidth || !ReferenceEquals(font, CachedFont))
            {
                TrimmedText = OriginalText;
                TrimmedSize = OriginalSize;
                if (!ReferenceEquals(font, CachedFont))
                    OriginalSize = new SizeF(float.NaN, float.NaN);
                CachedFont = font;
                CachedWidth = frame.Width;
                EnsureOriginalMetrics();
                CacheTrimmedMetrics(graphics);
            }
            var x = 0f;
            var y = 0f;
            // A negative alignment value means left or top; zero centers, and a positive value
            // means right. For vertical, a positive value aligns to the bottom.
            if (horizontal == 0)
                x = 0.5f * (frame.Width - TrimmedSize.Width);
            else if (horizontal > 0)
                x = 1f * (frame.Width - TrimmedSize.Width);
            if (vertical == 0)
                y = 0.5f * (frame.Height - TrimmedSize.Height);
            else if (vertical > 0)
                y = 1f * (frame.Height - TrimmedSize.Height);

            if (_index < 0 || _index >= TrimmedText.Length)
                graphics.DrawText(font, fill, new PointF(frame.X + x, frame.Y + y), TrimmedText);
            else
            {
                // _index refers to the untrimmed text; when trimming cuts into the prefix the text
                // is drawn plainly above instead.
                var prefix = TrimmedText.Substring(0, _index + 1);
                // The prefix runs through the separator character itself, so the suffix begins
                // with the space after it.
                var suffix = TrimmedText.Substring(_index + 1);

                var pt = new PointF(frame.X + x, frame.Y + y);
                
                // Only a solid brush is dimmed, to a copy of its colour at half the alpha; any
                // other brush draws the prefix unchanged.
                if (fill is SolidBrush s)
                {
                    using (var bkg = new SolidBrush(s.Color.WithA(s.Color.A * 0.5f)))
                        graphics.DrawText(font, bkg, pt, prefix);
                }
                else
                    graphics.DrawText(font, fill, pt, prefix);
                // The suffix starts where the prefix ends, measured with the font rather than the
                // Graphics.
                pt.X += font.MeasureString(prefix).Width;
                graphics.DrawText(font, fill, pt, suffix);
            }
        }
    }
}
