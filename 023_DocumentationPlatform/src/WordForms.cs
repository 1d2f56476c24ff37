using System;
using System.Collections.Generic;

namespace DocumentationPlatform
{
    /// <summary>
    /// Spelling and inflectional-form helpers.
    /// </summary>
    internal static class WordForms
    {
        /// <summary>
        /// The British rendering of a word, or the word itself when it has
        /// none. "COLOR" → "COLOUR", "CENTER" → "CENTRE" and so on; "jack" is
        /// already itself. Matching is exact and case-sensitive.
        /// </summary>
        public static string ToBritish(string word)
        {
            // Null and empty words are returned unchanged.
            if (string.IsNullOrEmpty(word)) return word;

            // The table is checked first, so its entries take priority over the -ize rule.
            // "ANALYZE" is listed because it ends in -yze.
            if (BritishSpellings.TryGetValue(word, out string british))
                return british;

            // Any other word taking an -ize ending is renamed by rule, so the
            // table only has to hold the other spellings. A bare ending is not
            // a word and is left alone.
            if (word.Length >= 7)
            {
                foreach (string ending in IzeEndings)
                {
                    if (word.EndsWith(ending, StringComparison.Ordinal))
                    {
                        string stem = word.Substring(0, word.Length - ending.Length);
                        // Substring(2) drops the "IZ", so "REALIZED" has the stem "REAL" and
                        // becomes "REAL" + "IS" + "ED" = "REALISED".
                        if (stem.Length >= 4) return stem + "IS" + ending.Substring(2);
                    }
                }
            }

            return word;
        }

        /// <summary>
        /// The plausible inflections of a normalised word: singular and plural
        /// forms, the -ING and -ED forms, and the stems those endings leave.
        /// </summary>
        public static IEnumerable<string> Inflections(string word)
        {
            // Anything with a non-letter, or shorter than three letters, yields nothing.
            if (string.IsNullOrEmpty(word) || word.Length < 3 || !IsAlphabetic(word))
                yield break;

            int n = word.Length;

            bool y = EndsWith(word, "Y");
            bool isIng = EndsWith(word, "ING");
            bool isEd = EndsWith(word, "ED");

            if (EndsWith(word, "IES") && n > 4)
                yield return word.Substring(0, n - 3) + "Y";
            // Both this and the plain -S rule fire, so "BENCHES" yields "BENCH" and "BENCHE".
            if (EndsWith(word, "ES") && n > 3)
                yield return word.Substring(0, n - 2);             // BENCHES
            if (EndsWith(word, "S") && !EndsWith(word, "SS"))
                yield return word.Substring(0, n - 1);             // DECLINATIONS

            // Words ending in a double S are treated as singular, so "CLASS" yields "CLASSS" and
            // "CLASSES".
            if (!EndsWith(word, "S") || EndsWith(word, "SS"))
            {
                yield return word + "S";
                yield return word + "ES";
            }

            // The Y becomes IES only after a consonant: "CITY" gives "CITIES", but "DAY" gives
            // nothing here.
            if (y && n > 3 && !IsVowel(word[n - 2]))
                yield return word.Substring(0, n - 1) + "IES";

            // Length above five leaves a stem of at least three letters. "RUNNING" yields "RUNN",
            // "RUNNE" and "RUN"; "WRITING" yields "WRIT" and "WRITE".
            if (isIng && n > 5)
            {
                string stem = word.Substring(0, n - 3);            // WRITING
                yield return stem;
                yield return stem + "E";
                if (HasDoubledEnd(stem)) yield return stem.Substring(0, stem.Length - 1);
            }
            if (isEd && n > 4)
            {
                string stem = word.Substring(0, n - 2);            // CHECKED
                yield return stem;
                yield return stem + "E";
                if (HasDoubledEnd(stem)) yield return stem.Substring(0, stem.Length - 1);
            }

            if (!isIng && !isEd)
            {
                // Silent E dropped before the ending, plain otherwise
                if (EndsWith(word, "E")) yield return word.Substring(0, n - 1) + "ING";
                else yield return word + "ING";
                if (EndsWith(word, "E")) yield return word + "D";  // COMPLETED
                else yield return word + "ED";
            }
        }

        private static bool EndsWith(string word, string ending)
            => word.EndsWith(ending, StringComparison.Ordinal);

        private static bool IsVowel(char c)
            => c == 'A' || c == 'E' || c == 'I' || c == 'O' || c == 'U';

        /// <summary>
        /// True for a repeated final consonant, as in "RUNN". Vowel pairs such as "SEE" are
        /// excluded.
        /// </summary>
        private static bool HasDoubledEnd(string stem)
        {
            int n = stem.Length;
            return n >= 3 && stem[n - 1] == stem[n - 2] && !IsVowel(stem[n - 1]);
        }

        private static bool IsAlphabetic(string word)
        {
            foreach (char c in word)
                if (!char.IsLetter(c)) return false;
            return true;
        }

        private static readonly Dictionary<string, string> BritishSpellings
            = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                // -or to -our
                { "COLOR", "COLOUR" }, { "COLORS", "COLOURS" }, { "COLORED", "COLOURED" },
                { "COLORING", "COLOURING" }, { "COLORFUL", "COLOURFUL" }, { "COLORLESS", "COLOURLESS" },
                { "BEHAVIOR", "BEHAVIOUR" }, { "BEHAVIORS", "BEHAVIOURS" },
                { "NEIGHBOR", "NEIGHBOUR" }, { "NEIGHBORS", "NEIGHBOURS" }, { "NEIGHBORING", "NEIGHBOURING" },
                { "NEIGHBORHOOD", "NEIGHBOURHOOD" },
                { "FAVOR", "FAVOUR" }, { "HONOR", "HONOUR" }, { "LABOR", "LABOUR" },
                // -er to -re
                { "CENTER", "CENTRE" }, { "CENTERS", "CENTRES" }, { "CENTERED", "CENTRED" }, { "CENTERING", "CENTRING" },
                { "FIBER", "FIBRE" }, { "FIBERS", "FIBRES" },
                { "LITER", "LITRE" }, { "LITERS", "LITRES" },
                { "GRAY", "GREY" }, { "GRAYS", "GREYS" }, { "GRAYSCALE", "GREYSCALE" },
                // Miscellaneous
                { "ANALYZE", "ANALYSE" }, { "ANALYZES", "ANALYSES" }, { "ANALYZED", "ANALYSED" }, { "ANALYZING", "ANALYSING" },
                { "CATALOG", "CATALOGUE" }, { "CATALOGS", "CATALOGUES" },
                { "MODELING", "MODELLING" }, { "MODELED", "MODELLED" },
                { "LABELING", "LABELLING" }, { "LABELED", "LABELLED" },
                { "CANCELING", "CANCELLING" }, { "CANCELED", "CANCELLED" },
                { "TRAVELING", "TRAVELLING" }, { "TRAVELED", "TRAVELLED" },
                { "SIGNALING", "SIGNALLING" }, { "TUNNELING", "TUNNELLING" },
                { "DEFENSE", "DEFENCE" }, { "LICENSE", "LICENCE" }, { "MANEUVER", "MANOEUVRE" },
                { "ALUMINUM", "ALUMINIUM" },
            };

        // An -ize word: the -ize to -ise shift, applied to whatever the writer
        // has ("ORGANIZATIONS" comes out "ORGANISATIONS", "RECOGNIZES" becomes
        // "RECOGNISES").
        private static readonly string[] IzeEndings = { "IZE", "IZES", "IZED", "IZING", "IZER", "IZERS", "IZATION", "IZATIONS" };
    }
}
