using System;
using Eto.Drawing;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents a TeX box element. A box is defined as some sequence
    /// of typeset content with a known fixed width, height and depth.
    /// Boxes can represent anything from single characters, to complex
    /// nested structures of typeset material. In Eto.Typesetting, all 
    /// boxes are rectangular.
    /// 
    /// It is a container for a <see cref="Font"/> and some <see cref="Text"/>.
    /// </summary>
    public sealed class TeXBox : ITeXElement
    {
        /// <summary>
        /// Cached once per process on first use; zero means not yet measured.
        /// </summary>
        private static float _pixelsPerPoint;

        /// <summary>
        /// Creates an empty <see cref="TeXBox"/> element with zero width and height.
        /// </summary>
        public TeXBox()
            : this(null, null, Drawing.Colors.DeepPink, 0, 0, default, default)
        {
        }


        /// <summary>
        /// Creates a <see cref="TeXBox"/> element with no measured text, but with a width and height.
        /// </summary>
        /// <param name="width">The width, in device pixels.</param>
        /// <param name="height">The height, in device pixels.</param>
        /// <param name="id">Optional text stored with the box.</param>
        public TeXBox(double width, double height, string id = null)
            : this(id, null, Drawing.Colors.DeepPink, width, height, default, default)
        {
        }


        /// <summary>
        /// Creates a new <see cref="TeXBox"/> element that measures the width
        /// and height implied by the given font and text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="colour"></param>
        public TeXBox(string text, Drawing.Font font, Drawing.Color colour = default)
            : this(text, font, colour, double.NaN, double.NaN, default, default)
        {
            // These assignments repeat the chained constructor; Text becomes empty rather than
            // null here, but the measurement below uses the original argument.
            Text = text ?? string.Empty;
            Font = font ?? throw new System.ArgumentNullException(nameof(font));

            // The text is measured a second time after the chained constructor has already
            // measured it.
            var size = font.MeasureString(text);
            Width = size.Width;
            Height = size.Height;

            // A default colour becomes black, so callers pass default to mean plain text.
            if (colour == default)
            {
                Colour = Drawing.Colors.Black;
            }
            else
            {
                Colour = colour;
            }
        }

        /// <summary>
        /// Used internally for traits propogation.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="colour"></param>
        /// <param name="traits"></param>
        internal TeXBox(string text, Drawing.Font font, Drawing.Color colour, TeXBoxTraits traits)
            : this(text, font, colour, double.NaN, double.NaN, default, traits)
        {
            Text = text ?? string.Empty;
            Font = font ?? throw new System.ArgumentNullException(nameof(font));
        }


        /// <summary>
        /// Creates a new <see cref="TeXBox"/> element with a specific width and height, and with text from a font.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="colour"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="traits"></param>
        private TeXBox(string text, Drawing.Font font, Drawing.Color colour, double width, double height, float offset, TeXBoxTraits traits)
        {
            Text = text;
            Font = font;
            Colour = colour;
            Width = width;
            Height = height;
            VerticalOffset = offset;
            Traits = traits;

            if (colour == default)
            {
                Colour = Drawing.Colors.Black;
            }
            else
            {
                Colour = colour;
            }

            // NaN is the signal to measure the text; the width and height constructor passes no
            // font, so its numbers must never be NaN.
            if (double.IsNaN(width) || double.IsNaN(height))
            {
                var size = font.MeasureString(text);
                Width = size.Width;
                Height = size.Height;
            }
        }

        /// <summary>
        /// Gets the TeXElement type.
        /// </summary>
        public TeXType Type => TeXType.Box;


        /// <summary>
        /// Gets the font that applied to the box. If this was initialized
        /// with a text value, then the font would have been used to 
        /// compute the width and height. If not, the font can be used when
        /// drawing the box. If the font is null, the font will assumed 
        /// when later drawing.
        /// </summary>
        public Drawing.Font Font { get; }


        /// <summary>
        /// Gets the text (if any) that was used to initialize this box.
        /// This will be null for empty boxes.
        /// </summary>
        public string Text { get; }


        /// <summary>
        /// Gets the colour of the box.
        /// </summary>
        public Drawing.Color Colour { get; }


        /// <summary>
        /// The additional miscellaenous traits of the box.
        /// </summary>
        internal TeXBoxTraits Traits { get; }


        /// <summary>
        /// Gets the width of the box in device pixels.
        /// </summary>
        public double Width { get; }


        /// <summary>
        /// Gets the height of the box in device pixels.
        /// </summary>
        public double Height { get; }


        /// <summary>
        /// Gets the vertical offset of the baseline from the top of the
        /// content, in device pixels.
        /// </summary>
        public float VerticalOffset { get; }

        public TeXBox WithLogicalOffset(float offset)
        {
            // Returning the same instance when the offset is unchanged avoids making an identical
            // copy.
            if (offset.Equals(VerticalOffset))
                return this;

            return new TeXBox(Text, Font, Colour, Width, Height, offset, Traits);
        }

        public TeXBox WithTypographicOffset(float offset)
        {
            // For typographic offsets, we require the local monitors pixels/point,
            // and we should technically also recache this if the window appears on 
            // multiple displays of differing densities.

            if (_pixelsPerPoint.Equals(0.0f))
            {
                // A throwaway 2×2 bitmap supplies a Graphics object whose PixelsPerPoint can be
                // read.
                using (var bm = new Bitmap(2, 2, PixelFormat.Format24bppRgb))
                    using (var gfx = new Graphics(bm))
                        _pixelsPerPoint = gfx.PixelsPerPoint;
            }

            return WithLogicalOffset(offset * _pixelsPerPoint);
        }


        public override string ToString()
        {
            if (string.IsNullOrEmpty(Text))
            {
                return $"[w:{Width:0.#}]";
            }

            string t;
            if (Text.Length <= 6)
            {
                t = Text;
            }
            else
            {
                // Text longer than six characters is cut to five characters plus an ellipsis, so
                // previews stay six characters long.
                t = Text.Substring(0, Math.Min(Text.Length, 5)) + "…";
            }
            return $"['{t}' w:{Width:0.#}]";
        }


        /// <summary>
        /// Returns a new <see cref="TeXBox"/> that has the given new text
        /// appended to it with the same font as the existing box.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public TeXBox Append(string text)
        {
            // Goes through the traits constructor, which keeps Traits and remeasures the longer
            // text, while VerticalOffset goes back to zero.
            return new TeXBox(Text + text, Font, Colour, Traits);
        }
    }
}
