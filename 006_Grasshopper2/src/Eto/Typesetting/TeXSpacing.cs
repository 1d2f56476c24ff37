using System;
using Eto.Drawing;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents a group of values that regularise the arrangement of glue and penalties in a TeX layout.
    /// </summary>
    public sealed class TeXSpacing
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="TeXSpacing"/> instance.
        /// </summary>
        /// <param name="font">An example font to use to generate default spacing values.</param>
        public static TeXSpacing CreateFromFont(Font font)
        {
            // All default glue is scaled from the width of one space. With a space 4 units wide,
            // word glue is 4, shrinks to 2.4 (4 - 1.6) and stretches to 7 (4 + 3).
            Single spaceWidth = font.MeasureString(" ").Width;
            Single hyphWidth = font.MeasureString("-").Width;

            // The paragraph penalty of -1,000,000 always forces a break. The last-line glue
            // stretches to Double.MaxValue, which is the Aleph0 class, so the final line can be
            // left ragged.
            return new TeXSpacing(
                        null,
                        new TeXGlue(spaceWidth * 2.0, spaceWidth * 2.0, spaceWidth * 2.0),
                        new TeXGlue(spaceWidth * 0.5, spaceWidth * 0.2, spaceWidth * 0.25),
                        new TeXGlue(spaceWidth * 1.0, spaceWidth * 0.4, spaceWidth * 0.75),
                        new TeXGlue(spaceWidth * 1.35, spaceWidth * 0.5, spaceWidth * 0.75),
                        new TeXGlue(0.0, 0, Double.MaxValue),
                        new TeXPenalty(demerits: -1000000, width: 0.0, hyphenation: false),
                        new TeXPenalty(demerits: 5000, width: hyphWidth, hyphenation: true)
                    );
        }

        /// <summary>
        /// The leading box is the only optional part; every glue and penalty must be non-null. The
        /// With* methods pass their argument through here, so a null glue or penalty throws.
        /// </summary>
        private TeXSpacing(TeXBox leading, TeXGlue tab, TeXGlue math, TeXGlue word, TeXGlue clause, TeXGlue lastline, TeXPenalty paragraph, TeXPenalty hyphenation)
        {
            LeadingLineBox = leading;
            TabGlue = tab ?? throw new ArgumentNullException(nameof(tab));
            MathGlue = math ?? throw new ArgumentNullException(nameof(math));
            WordGlue = word ?? throw new ArgumentNullException(nameof(word));
            ClauseGlue = clause ?? throw new ArgumentNullException(nameof(clause));
            LastLineGlue = lastline ?? throw new ArgumentNullException(nameof(lastline));
            ParagraphPenalty = paragraph ?? throw new ArgumentNullException(nameof(paragraph));
            HyphenationPenalty = hyphenation ?? throw new ArgumentNullException(nameof(hyphenation));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the leading line box of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXBox LeadingLineBox { get; }

        /// <summary>
        /// Gets the math spacing glue of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXGlue MathGlue { get; }

        /// <summary>
        /// Gets the word spacing glue of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXGlue WordGlue { get; }

        /// <summary>
        /// Gets the clause spacing glue of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXGlue ClauseGlue { get; }

        /// <summary>
        /// Gets the last line spacing glue of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXGlue LastLineGlue { get; }

        /// <summary>
        /// Gets the tab spacing glue of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXGlue TabGlue { get; }

        /// <summary>
        /// Gets the paragraph penalty of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXPenalty ParagraphPenalty { get; }

        /// <summary>
        /// Gets the hyphenation penalty of this <see cref="TeXSpacing"/> instance.
        /// </summary>
        public TeXPenalty HyphenationPenalty { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new leading line box.
        /// </summary>
        public TeXSpacing WithLeadingBox(TeXBox box)
        {
            return new TeXSpacing(box, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new math glue.
        /// </summary>
        public TeXSpacing WithMathGlue(TeXGlue glue)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, glue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new word glue.
        /// </summary>
        public TeXSpacing WithWordGlue(TeXGlue glue)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, MathGlue, glue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new clause glue.
        /// </summary>
        public TeXSpacing WithClauseGlue(TeXGlue glue)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, MathGlue, WordGlue, glue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new last line glue.
        /// </summary>
        public TeXSpacing WithLastLineGlue(TeXGlue glue)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, glue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new tab glue.
        /// </summary>
        public TeXSpacing WithTabGlue(TeXGlue glue)
        {
            return new TeXSpacing(LeadingLineBox, glue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new paragraph penalty.
        /// </summary>
        public TeXSpacing WithParagraphPenalty(TeXPenalty penalty)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, penalty, HyphenationPenalty);
        }

        /// <summary>
        /// Returns a modified <see cref="TeXSpacing"/> instance with a new hyphenation penalty.
        /// </summary>
        public TeXSpacing WithHyphenationPenalty(TeXPenalty penalty)
        {
            return new TeXSpacing(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, penalty);
        }

        #endregion
    }
}
