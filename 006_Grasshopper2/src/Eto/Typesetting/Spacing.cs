using System;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents a glue element in a <see cref="TeXLayout"/>.
    /// </summary>
    /// <remarks>
    /// <para><see cref="TeXGlue"/> elements are inspired by TeX: in TeX, the line height and inter-word spacing is all controlled by glue.
    ///       This means that text can be stretched to fit lines, which allows us to produce well-formatted paragraphs.</para>
    /// </remarks>
    public sealed class TeXGlue : ITeXElement
    {
        /// <summary>
        /// Denominates the smallest transfinite cardinal number (&aleph;<sub>0</sub>).
        /// </summary>
        /// <seealso href="https://en.wikipedia.org/wiki/Aleph_number#Aleph-nought"/>
        public const Double Aleph0 = Double.MaxValue;

        /// <summary>
        /// Denominates the first transfinite cardinal number (&aleph;<sub>1</sub>).
        /// </summary>
        /// <seealso href="https://en.wikipedia.org/wiki/Aleph_number#Aleph-one"/>
        public const Double Aleph1 = Double.PositiveInfinity;

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="TeXGlue"/> instance.
        /// </summary>
        /// <param name="width">The ideal width (in layout units) of the glue.</param>
        /// <param name="shrink">The glue can be shrunk by up to this amount (in layout units).</param>
        /// <param name="stretch">The glue can be stretched by up to this amount (in layout units).</param>
        public TeXGlue(Double width = 0, Double shrink = 0, Double stretch = 0)
        {
            // NaN is rejected because every comparison with it is false, so MinimumWidth,
            // MaximumWidth and the stretch class would quietly give meaningless results.
            // Infinities are still allowed, since Aleph1 is positive infinity.
            if (Double.IsNaN(width)) { throw new ArgumentException("Ideal width may not be a NaN value."); }
            if (Double.IsNaN(shrink)) { throw new ArgumentException("Shrinkability may not be a NaN value."); }
            if (Double.IsNaN(stretch)) { throw new ArgumentException("Stretchability may not be a NaN value."); }
            
            // No sign check is made. A negative shrink or stretch is accepted, and the Min/Max
            // properties below clamp it back to Width.
            Width = width;
            Shrink = shrink;
            Stretch = stretch;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The ideal width (in layout units) of the glue.
        /// </summary>
        public Double Width { get; }

        /// <summary>
        /// By how much the glue's <see cref="Width"/> can be shrunk (in layout units).
        /// </summary>
        public Double Shrink { get; }

        /// <summary>
        /// By how much the glue's <see cref="Width"/> can be stretched (in layout units).
        /// </summary>
        public Double Stretch { get; }
        
        /// <summary>
        /// The smallest possible result of this <see cref="TeXGlue"/> instance being stretched out.
        /// </summary>
        public Double MinimumWidth => Math.Min(Width, Width - Shrink);

        /// <summary>
        /// The largest possible result of this <see cref="TeXGlue"/> instance being stretched out.
        /// </summary>
        public Double MaximumWidth => Math.Max(Width, Width + Stretch);

        /// <summary>
        /// Determines whether or not this <see cref="TeXGlue"/> instance can shrink at all.
        /// </summary>
        public Boolean CanShrink => !Shrink.Equals(0.0);

        /// <summary>
        /// Determines whether or not this <see cref="TeXGlue"/> instance can stretch at all.
        /// </summary>
        public Boolean CanStretch => !Stretch.Equals(0.0);

        /// <summary>
        /// Denominates the number to sort this instance by, in terms of infinite stretchability.
        /// </summary>
        /// <value>
        /// <para><c>-1</c> if not infinitely stretchable.</para>
        /// <para><c>0</c> if stretchable to <see cref="Aleph0"/> (<c>Double.MaxValue</c>).</para>
        /// <para><c>1</c> if stretchable to <see cref="Aleph1"/> (<c>Double.PositiveInfinity</c>).</para>
        /// </value>
        /// <remarks>
        /// This is used to sort lists of glue by greatest stretchability, by a method akin to bucket sort.
        /// </remarks>
        public Int32 InfiniteStretchClass
        {
            // A stretch of exactly Double.MaxValue counts as Aleph0 and positive infinity counts
            // as Aleph1; every finite value, even a very large one, falls into the -1 class.
            get
            {
                if (Double.IsPositiveInfinity(Stretch))
                {
                    return 1;
                }
                // Exact equality is needed here. Any value below Double.MaxValue, even by one ulp,
                // drops into the finite class.
                if (Aleph0.Equals(Stretch))
                {
                    return 0;
                }

                return -1;
            }
        }

        /// <inheritdoc/>
        public TeXType Type => TeXType.Glue;

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override String ToString()
        {
            // InfiniteStretchClass only ever returns -1, 0 or 1, so the Aleph₂ branch is never
            // reached; class -1 goes to the default branch.
            switch (InfiniteStretchClass)
            {
                case 0: return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₀)";
                case 1: return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₁)";
                case 2: return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₂)";

                // With an infinite stretch this would print "∞". That is why the two infinite
                // classes are printed with symbol names instead.
                default: return $"({Width - Shrink:0.#} < {Width:0.#} < {Width + Stretch:0.#})";
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents the spacing parameters of a <see cref="TeXLayout"/> instance.
    /// </summary>
    public sealed class TeXLayout
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="TeXLayout"/> instance with custom spacing.
        /// </summary>
        /// <param name="lineWidth">The line width of the <see cref="TeXLayout"/>.</param>
        /// <param name="lineSpace">The spacing between each line of a paragraph.</param>
        /// <param name="paragraphSpace">The inter-paragraph spacing additive.</param>
        /// <returns>A new <see cref="TeXLayout"/> instance with custom spacing.</returns>
        public static TeXLayout Create(Double lineWidth, Double lineSpace = 0.0, Double paragraphSpace = 0.0)
        {
            // The factory fixes the stretch limit at 2.0 and turns punctuation stretching on; the
            // With* methods are the only way to change either.
            return new TeXLayout(lineWidth, lineSpace, paragraphSpace, 2.0, true);
        }

        private TeXLayout(Double lineWidth, Double lineSpace, Double paragraphSpace, Double stretchLimit, Boolean stretchPunctuation)
        {
            // Line width must be at least one unit.
            if (Double.IsNaN(lineWidth) || (lineWidth < 1.0)) { lineWidth = 1.0;  }

            LineWidth = lineWidth;
            LineSpace = lineSpace;
            ParagraphSpace = paragraphSpace;
            StretchLimit = stretchLimit;
            StretchPunctuation = stretchPunctuation;
        }

        #endregion

        /// <summary>
        /// Gets the line width of this <see cref="TeXLayout"/> instance.
        /// </summary>
        /// <remarks>
        /// The value of this property will determine at which point the TeX layout machine will break a paragraph onto a new line.
        /// </remarks>
        public Double LineWidth { get; }

        /// <summary>
        /// Gets the spacing between lines in a paragraph.
        /// </summary>
        public Double LineSpace { get; }

        /// <summary>
        /// Gets the spacing between paragraphs.
        /// </summary>
        public Double ParagraphSpace { get; }

        /// <summary>
        /// Gets the stretch limit of this <see cref="TeXLayout"/> instance.
        /// </summary>
        public Double StretchLimit { get; }

        /// <summary>
        /// Gets whether or not punctuation stretching is enabled.
        /// </summary>
        public Boolean StretchPunctuation { get; }

        /// <summary>
        /// Returns a modified <see cref="TeXLayout"/> with a new line width.
        /// </summary>
        /// <param name="newWidth">The new line width.</param>
        public TeXLayout WithLineWidth(Double newWidth)
        {
            // Every With* method goes back through the private constructor, so the line-width
            // clamp also applies to copies.
            return new TeXLayout(newWidth, LineSpace, ParagraphSpace, StretchLimit, StretchPunctuation);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXLayout"/> with new vertical spacing values.
        /// </summary>
        /// <param name="newLineSpace">The new line spacing value.</param>
        /// <param name="newParagraphSpace">The new paragraph spacing value.</param>
        public TeXLayout WithVerticalSpacing(Double newLineSpace, Double newParagraphSpace)
        {
            return new TeXLayout(LineWidth, newLineSpace, newParagraphSpace, StretchLimit, StretchPunctuation);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXLayout"/> with a new stretch limit.
        /// </summary>
        /// <param name="newLimit">The new stretch limit.</param>
        public TeXLayout WithStretchLimit(Double newLimit)
        {
            return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, newLimit, StretchPunctuation);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXLayout"/> with <see cref="StretchPunctuation"/> enabled.
        /// </summary>
        public TeXLayout WithPunctuationStretching()
        {
            return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, StretchLimit, true);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXLayout"/> with <see cref="StretchPunctuation"/> disabled.
        /// </summary>
        public TeXLayout WithoutPunctuationStretching()
        {
            return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, StretchLimit, false);
        }
    }
}
