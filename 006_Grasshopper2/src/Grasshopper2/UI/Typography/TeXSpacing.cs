/*
 * Holds an immutable set of glue and penalty settings for spacing type layout boxes, plus a
 * factory that derives them from how wide a space and a hyphen measure in a given font. Each With
 * method builds a new instance that copies every setting except the one it replaces, so an
 * existing instance is never altered. The constructor rejects null for every setting except the
 * leading line box, which CreateFromFont leaves null.
 */
using System;
using Eto.Drawing;


namespace Grasshopper2.UI.Typography
{
    /// <summary>Controls the visual spacing and formatting of type layout boxes.</summary>
    public sealed class TeXSpacing
    {
        /// <summary>
        /// Every glue is built from three values that scale the measured space width. For example,
        /// if a space measures 4 units, the word glue becomes (4, 1.6, 3) and the tab glue becomes
        /// (8, 8, 8).
        /// </summary>
        public static TeXSpacing CreateFromFont(Font font)
        {
            float spaceWid = font.MeasureString(" ").Width;
            // The hyphen width goes only to the hyphenation penalty, which is the last constructor
            // argument.
            float hyphenWid = font.MeasureString("-").Width;
            // The arguments follow the constructor order: leading box, tab, math, word, clause,
            // last line, paragraph, hyphenation. The last-line glue has zero for its first two
            // values and double.MaxValue for its third.
            TeXSpacing spacing = new
            (
                null,
                new TeXGlue(spaceWid * 2.0, spaceWid * 2.0, spaceWid * 2.0),
                new TeXGlue(spaceWid * 0.5, spaceWid * 0.2, spaceWid * 0.25),
                new TeXGlue(spaceWid * 1.0, spaceWid * 0.4, spaceWid * 0.75),
                new TeXGlue(spaceWid * 1.35, spaceWid * 0.5, spaceWid * 0.75),
                new TeXGlue(0, 0, double.MaxValue),
                new TeXPenalty(-1000000, 0, false),
                new TeXPenalty(5000, hyphenWid, true)
            );
            return spacing;
        }

        /// <summary>
        /// Private, so instances come only from CreateFromFont or the With methods. A null leading
        /// box is allowed here, while every other null throws ArgumentNullException.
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

        /// <summary>Box to insert at the beginning of a line.</summary>
        public TeXBox LeadingLineBox { get; }

        /// <summary>Glue to insert between a math region and any other subsequent text.</summary>
        public TeXGlue MathGlue { get; }

        /// <summary>Glue to insert between two words.</summary>
        public TeXGlue WordGlue { get; }

        /// <summary>Glue to insert before a new clause.</summary>
        public TeXGlue ClauseGlue { get; }

        /// <summary>Glue to insert at the end of the last line.</summary>
        public TeXGlue LastLineGlue { get; }

        /// <summary>Glue settings for a &lt;tab&gt; command.</summary>
        public TeXGlue TabGlue { get; }

        /// <summary>Penalty to insert at the end of a paragraph.</summary>
        public TeXPenalty ParagraphPenalty { get; }

        /// <summary>Penalty to use for hyphenation.</summary>
        public TeXPenalty HyphenationPenalty { get; }

        /// <summary>
        /// Passing null is accepted, because the leading box is the one setting the constructor
        /// does not null-check.
        /// </summary>
        public TeXSpacing WithLeadingBox(TeXBox box) => new(box, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);

        /// <summary>
        /// A null glue or penalty passed to this or any of the following With methods throws
        /// ArgumentNullException from the constructor.
        /// </summary>
        public TeXSpacing WithMathGlue(TeXGlue glue) => new(LeadingLineBox, TabGlue, glue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);

        public TeXSpacing WithWordGlue(TeXGlue glue) => new(LeadingLineBox, TabGlue, MathGlue, glue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);

        public TeXSpacing WithClauseGlue(TeXGlue glue) => new(LeadingLineBox, TabGlue, MathGlue, WordGlue, glue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);

        public TeXSpacing WithLastLineGlue(TeXGlue glue) => new(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, glue, ParagraphPenalty, HyphenationPenalty);

        public TeXSpacing WithTabGlue(TeXGlue glue) => new(LeadingLineBox, glue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, HyphenationPenalty);

        public TeXSpacing WithParagraphPenalty(TeXPenalty penalty) => new(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, penalty, HyphenationPenalty);

        public TeXSpacing WithHyphenationPenalty(TeXPenalty penalty) => new(LeadingLineBox, TabGlue, MathGlue, WordGlue, ClauseGlue, LastLineGlue, ParagraphPenalty, penalty);
    }
}
