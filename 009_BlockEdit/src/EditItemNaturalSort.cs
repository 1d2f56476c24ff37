/*
 * Sorts a list in place by a string key so that digit runs compare by numeric value. Each run of
 * digits is zero-padded to the length of the longest run in any key, and the padded keys are
 * compared with the given comparer, or ordinally by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BlockEdit
{
    /// <summary>
    /// Equivelant solution to OrderByNatural with improved performance. <see href="https://stackoverflow.com/questions/13457761/linq-orderby-alphanumeric-sorting-with-devexpress-and-x0000-issue-solved/60949400#60949400"/>
    /// </summary>
    internal static class EditItemNaturalSort
    {
        public static IEnumerable<T> NaturalSortOrder<T>(this List<T> items, Func<T, string> selector, StringComparer stringComparer = null)
        {
            var naturalRegex = new Regex(@"\d+", RegexOptions.Compiled);
            // Max over nullable ints gives null when no key has digits, so the padding width falls
            // back to 0.
            var maxDigits = items
                .SelectMany(i => naturalRegex.Matches(selector(i)).Cast<Match>().Select(digitChunk => (int?)digitChunk.Value.Length))
                .Max() ?? 0;
            
            // For example, with a width of 2, "a9" and "a10" become "a09" and "a10", so "a9" sorts
            // first.
            var sortedCollection = items.OrderBy(i => naturalRegex.Replace(selector(i), match => match.Value.PadLeft(maxDigits, '0')), stringComparer ?? StringComparer.Ordinal).ToArray();
            
            // The sorted copy has to exist before Clear, because the OrderBy query reads the list
            // lazily.
            items.Clear();
            items.AddRange(sortedCollection);
            return items;
        }
    }
}
