using System;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents a <see cref="TeXPenalty"/> instance.
    /// </summary>
    /// <remarks>
    /// <para>Penalties in TeX are the key to breaking paragraphs onto new lines, without breaking words incorrectly.</para>
    /// </remarks>
    public sealed class TeXPenalty : ITeXElement
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="TeXPenalty"/> instance.
        /// </summary>
        /// <param name="demerits">The total demerits associated with this <see cref="TeXPenalty"/>.</param>
        /// <param name="width">The layout width of this penalty.</param>
        /// <param name="hyphenation">Whether or not the penalty represents a hyphenated word (<c>true</c>), or regular word (<c>false</c>).</param>
        public TeXPenalty(Int64 demerits = 0, Double width = 0, Boolean hyphenation = false)
        {
            // Demerits are not clamped. Values past ±1,000,000 behave the same as exactly
            // ±1,000,000 through MustBreak and CantBreak.
            Width = width;
            Demerits = demerits;
            Hyphenation = hyphenation;
        }

        #endregion

        /// <inheritdoc/>
        public TeXType Type => TeXType.Penalty;

        /// <summary>
        /// Gets the layout width of this <see cref="TeXPenalty"/>.
        /// </summary>
        public Double Width { get; }

        /// <summary>
        /// Gets the total demerits associated with this <see cref="TeXPenalty"/>.
        /// </summary>
        /// <remarks>
        /// Adding up all demerits incurred by breaking passages into line arrangements results in the total demerits for a given layout.
        /// </remarks>
        public Int64 Demerits { get; }

        /// <summary>
        /// Gets whether or not the penalty's demerit value is such that it <b>must</b> be broken at.
        /// </summary>
        public Boolean MustBreak => Demerits <= -1000000;

        /// <summary>
        /// Gets whether or not the penalty's demerit value is such that it <b>cannot</b> be broken at.
        /// </summary>
        public Boolean CantBreak => Demerits >= 1000000;

        /// <summary>
        /// Gets whether or not this <see cref="TeXPenalty"/> represents a hyphenated word.
        /// </summary>
        public Boolean Hyphenation { get; }

        #region Methods

        /// <inheritdoc/>
        public override String ToString()
        {
            String d = Demerits.ToString();
            // The thresholds match MustBreak and CantBreak, so any value at or beyond ±1,000,000
            // prints as infinity.
            if (Demerits <= -1000000) { d = "-∞"; }
            else if (Demerits >= +1000000) { d = "+∞"; }

            return $"‼w:{Width:0.#} d:{d}‼";
        }

        #endregion
    }
}
