using System.Linq;

namespace Eto.Typesetting
{
    /// <summary>
    /// Contains Knuth-Plass constants.
    /// </summary>
    public sealed class TeX
    {
        #region Knuth-Plass Constants

        /// <summary>
        /// Constant high penalty.
        /// </summary>
        public const long Aleph0 = 1000000;

        /// <summary>
        /// Subjectively bad break penalty.
        /// </summary>
        public const long Aleph1 = 10000000;

        /// <summary>
        /// Subjectively terrible break penalty.
        /// </summary>
        public const long Aleph2 = 100000000;


        /// <summary>
        /// Scale factor for subscript text.
        /// </summary>
        /// <remarks>
        /// This scale does not inherently correlate to the 
        /// spacing between different types of subscripting.
        /// </remarks>
        public const float SubscriptScale = 0.6666f;

        /// <summary>
        /// The large amount by which a break candidate will ``penalised''
        /// if it would fall across a paragraph or other transition boundary
        /// where breaking is disallowed by normal rules.
        /// </summary>
        public const long RunBreakPenalty = 100000;

        #endregion

        #region Knuth-Plass Algorithm


        /// <summary>
        /// Returns a value indicating whether a penalty value is considered 
        /// to be sufficiently high to forbid any break here.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsInfinite(long value)
        {
            // Negative values count too, so a strongly rewarding penalty of -1000000 or less also
            // reaches infinity.
            return System.Math.Abs(value) >= Aleph0;
        }


        public static bool IsInfinite(double value)
        {
            return System.Math.Abs(value) >= Aleph0;
        }


        /// <summary>
        /// Returns a value indicating the significance of a given infinite 
        /// value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int InfinityClass(long value)
        {
            // Finite values fall in class 0; from Aleph0 upward each tenfold step raises the class
            // by one, so 10000000 is class 2 and -150000000 is class -3.
            if (value > -1 * Aleph0 && value < Aleph0)
            {
                return 0;
            }

            // The negative tests run from largest magnitude down, so each value stops at its
            // highest class.
            if (value <= -1 * Aleph2)
            {
                return -3;
            }

            if (value <= -1 * Aleph1)
            {
                return -2;
            }

            if (value <= -1 * Aleph0)
            {
                return -1;
            }

            if (value >= Aleph2)
            {
                return 3;
            }

            if (value >= Aleph1)
            {
                return 2;
            }

            if (value >= Aleph0)
            {
                return 1;
            }

            return 0;
        }


        /// <summary>
        /// Computes the stretch category of a given line (either previous or current)
        /// from the fit ratio.
        /// </summary>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public static LineStretchClass ComputeStretchCategory(double ratio)
        {
            // The boundaries are inclusive on the upper side: a ratio of exactly 0.5 is Decent and
            // exactly 1 is Loose.
            if (ratio <= -0.5)
                return LineStretchClass.Tight;

            if (ratio <= 0.5)
                return LineStretchClass.Decent;

            if (ratio <= 1)
                return LineStretchClass.Loose;

            return LineStretchClass.VeryLoose;
        }


        /// <summary>
        /// Computes a demerit value caused by the interaction between the stretch
        /// categorisation of two subsequent lines in a paragraph.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static long ComputeStretchDemerits(LineStretchClass a, LineStretchClass b)
        {
            // This depends on the enum order matching Tight, Decent, Loose, VeryLoose; adjacent
            // classes cost nothing, while Tight next to Loose differs by 2 and costs 10000.
            var delta = System.Math.Abs((int)a - (int)b);
            return delta < 2 ? 0 : 10000;
        }


        /// <summary>
        /// Computes a demerit value based on the given width ratio (the amount by which 
        /// a given line is too long, shrunk, or stretched).
        /// </summary>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public static long ComputeBadnessDemerits(double ratio)
        {
            // NaN fails every comparison, so without this test it would reach the cube and the
            // cast below.
            if (double.IsNaN(ratio))
                return Aleph0;

            // TEX technically counts any value which is less than -1
            // (that is, says that the minimum shrinkability of the glue
            // values will be insufficient) as a step that should drop
            // the break candidate entirely.
            if (ratio < -1)
                return Aleph0;


            // Capping at 999999 keeps finite badness one below Aleph0, so only the rejection cases
            // above count as infinite.
            const long maxPenalty = 999999;
            // Badness grows with the cube of the ratio: 0.5 gives 12.5, truncated to 12; 2 gives
            // 800; about 21.5 reaches the cap.
            double b = 100 * System.Math.Abs(ratio * ratio * ratio);

            if (b >= maxPenalty)
                return maxPenalty;

            return (long)b;
        }

        /// <summary>
        /// Computes a demerit value to add when two flagged penalties appear contiguously.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static long ComputeFlaggedDemerits(ITeXElement a, ITeXElement b)
        {
            // Only two neighbouring elements that both end in a hyphen or dash character, or are
            // hyphenation penalties, pay the 10000 demerit.
            if (!IsDiscretionary(a))
                return 0;

            if (!IsDiscretionary(b))
                return 0;

            return 10000;
        }


        static bool IsDiscretionary(ITeXElement element)
        {
            var box = element as TeXBox;
            if (box != null)
            {
                if (string.IsNullOrWhiteSpace(box.Text))
                {
                    // whitespace etc isn't hyphenation.
                    return false;
                }

                // Only the last character counts, so a box such as "x-y" is not treated as
                // discretionary.
                if (box.Text[box.Text.Length - 1] == '-')
                {
                    // regular hyphen we typed ourselves
                    return true;
                }

                if (box.Text[box.Text.Length - 1] == '\u2013')
                {
                    // en dash within text
                    return true;
                }

                if (box.Text[box.Text.Length - 1] == '\u2014')
                {
                    // em dash within text
                    return true;
                }

                if (box.Text[box.Text.Length - 1] == '_')
                {
                    // Kinda-hyphenation. But not really.
                    return true;
                }

                if (box.Text[box.Text.Length - 1] == '~')
                {
                    // tilde within text
                    return true;
                }

                // Some other box containing text
                return false;
            }

            // The idea being that somebody's typesetting legit hyphenation
            // would have placed it in-line.
            var penalty = element as TeXPenalty;
            return penalty != null && penalty.Hyphenation;
        }


        /// <summary>
        /// Takes a font and produces a new font for which the x-height of its glyphs 
        /// fit the given value, by scaling the font.
        /// </summary>
        /// <param name="font"></param>
        /// <param name="x">The desired x-height.</param>
        /// <returns></returns>
        public static Eto.Drawing.Font FontMatchXHeight(Eto.Drawing.Font font, float x)
        {
            // With an x-height of zero the factor is infinite or NaN, fails the range test below,
            // and the font comes back unchanged.
            var factor = x / font.XHeight;

            // No sane program would try and scale fonts to a multiple greater than four or less than a quarter.
            // In such a case, we're probably seeing a unit mixup in screen vs document pixels.

            if (factor > 0.25f && factor < 4.0f)
            {
                // Within one percent of the current x-height the same font instance is returned
                // and no new font is built.
                if (System.Math.Abs(factor - 1.0f) < 0.01)
                {
                    // Close enough, no point adjusting
                    return font;
                }

                return new Drawing.Font(font.Typeface, font.Size * factor, font.FontDecoration);
            }

            // No change.
            return font;
        }

        /// <summary>
        /// Returns a new font for which its size has been scaled to be suitable
        /// above or below the baseline.
        /// </summary>
        public static Eto.Drawing.Font FontToSuperScript(Eto.Drawing.Font font)
        {
            return new Drawing.Font(font.Typeface, font.Size * SubscriptScale, font.FontDecoration);
        }

        #endregion
    }
}
