/*
 * Holds the help tray's search settings: a term that may be a regular expression, case
 * sensitivity, whole-word matching and a legacy-libraries flag. Each TryWith method builds a new
 * instance with one setting changed. When regex mode applies it parses the term again and reports
 * failure instead of throwing. ToSearchCriteria and ToEditorLibraryFilter turn the settings into
 * text criteria and a library filter. Both go through GetSearchTerm, which folds whole-word
 * matching into a regex with word boundaries.
 */
using System;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class HelpTrayCriteria : TextSearchCriteria, IEquatable<HelpTrayCriteria>
    {
        const string REGEX_WORD_BOUNDARY = @"\b";

        public bool IsWholeWord { get; }
        public bool HasLegacyLibraries { get; }

        /// <summary>
        /// Any matches every text through the ".*" regex with all flags off. None comes from the
        /// private constructor and keeps the base defaults.
        /// </summary>
        public static HelpTrayCriteria Any { get; } = new HelpTrayCriteria(new Regex(".*"), false, false, false);
        public static HelpTrayCriteria None { get; } = new HelpTrayCriteria();

        private HelpTrayCriteria() { }

        public HelpTrayCriteria(string searchTerm, bool isCaseSensitive = false, bool isWholeWord = false, bool hasLegacyLibs = false)
            : base(searchTerm, isCaseSensitive)
        {
            IsWholeWord = isWholeWord;
            HasLegacyLibraries = hasLegacyLibs;
        }

        public HelpTrayCriteria(Regex regex, bool isCaseSensitive = false, bool isWholeWord = false, bool hasLegacyLibs = false)
            : base(regex, isCaseSensitive)
        {
            IsWholeWord = isWholeWord;
            HasLegacyLibraries = hasLegacyLibs;
        }

        /// <summary>
        /// Shortcut for TryWithSearch with an empty term that keeps every other setting.
        /// </summary>
        public bool TryWithNoSearch(out HelpTrayCriteria criteria)
            => TryWithSearch(string.Empty, out criteria);


        /// <summary>
        /// Keeps the current regex mode. In regex mode a term that doesn't parse gives false and a
        /// null criteria, and any other exception is also caught and reported as false.
        /// </summary>
        public bool TryWithSearch(string searchTerm, out HelpTrayCriteria criteria)
        {
            criteria = null;
            try
            {
                if (IsRegex)
                {
                    if (searchTerm.TryToRegex(out var regex))
                    {
                        criteria = new HelpTrayCriteria(regex, IsCaseSensitive, IsWholeWord, HasLegacyLibraries);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    criteria = new HelpTrayCriteria(searchTerm, IsCaseSensitive, IsWholeWord, HasLegacyLibraries);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Switches regex mode on or off for the existing term. Turning it on fails when that term
        /// doesn't parse as a regex.
        /// </summary>
        public bool TryWithRegex(bool isRegex, out HelpTrayCriteria criteria)
        {
            criteria = null;
            try
            {
                if (isRegex)
                {
                    if (SearchTerm.TryToRegex(out var regex))
                    {
                        criteria = new HelpTrayCriteria(regex, IsCaseSensitive, IsWholeWord, HasLegacyLibraries);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    criteria = new HelpTrayCriteria(SearchTerm, IsCaseSensitive, IsWholeWord, HasLegacyLibraries);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as TryWithSearch but changes only case sensitivity. In regex
        /// mode the stored term is parsed again.
        /// </summary>
        public bool TryWithCaseSensitive(bool isCaseSensitive, out HelpTrayCriteria criteria)
        {
            criteria = null;
            try
            {
                if (IsRegex)
                {
                    if (SearchTerm.TryToRegex(out var regex))
                    {
                        criteria = new HelpTrayCriteria(regex, isCaseSensitive, IsWholeWord, HasLegacyLibraries);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    criteria = new HelpTrayCriteria(SearchTerm, isCaseSensitive, IsWholeWord, HasLegacyLibraries);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Changes only whole-word matching. The flag is applied later, in GetSearchTerm, not to
        /// the stored term.
        /// </summary>
        public bool TryWithWholeWord(bool isWholeWord, out HelpTrayCriteria criteria)
        {
            criteria = null;
            try
            {
                if (IsRegex)
                {
                    if (SearchTerm.TryToRegex(out var regex))
                    {
                        criteria = new HelpTrayCriteria(regex, IsCaseSensitive, isWholeWord, HasLegacyLibraries);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    criteria = new HelpTrayCriteria(SearchTerm, IsCaseSensitive, isWholeWord, HasLegacyLibraries);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Changes only the legacy-libraries flag, with the same regex re-check as the other
        /// TryWith methods.
        /// </summary>
        public bool TryWithLegacyLibraries(bool hasLegacyLibs, out HelpTrayCriteria criteria)
        {
            criteria = null;
            try
            {
                if (IsRegex)
                {
                    if (SearchTerm.TryToRegex(out var regex))
                    {
                        criteria = new HelpTrayCriteria(regex, IsCaseSensitive, IsWholeWord, hasLegacyLibs);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    criteria = new HelpTrayCriteria(SearchTerm, IsCaseSensitive, IsWholeWord, hasLegacyLibs);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A blank or whitespace-only term gives TextSearchCriteria.None. Otherwise the string from
        /// GetSearchTerm is used as a regex when regex mode or whole-word applies and the string
        /// parses. If it doesn't parse, the method falls back to plain-text matching of that same
        /// string.
        /// </summary>
        public TextSearchCriteria ToSearchCriteria()
        {
            if (string.IsNullOrWhiteSpace(SearchTerm))
            {
                return TextSearchCriteria.None;
            }

            string searchTerm = GetSearchTerm(out var isRegex);

            if (isRegex && searchTerm.TryToRegex(out var regex))
            {
                return new TextSearchCriteria(regex, IsCaseSensitive);
            }

            return new TextSearchCriteria(searchTerm, IsCaseSensitive);
        }

        /// <summary>
        /// A blank term gives EditorLibraryFilter.Any, so every library passes. Otherwise the
        /// filter covers the seven library kinds combined below and makes the same regex-or-text
        /// choice as ToSearchCriteria.
        /// </summary>
        public EditorLibraryFilter ToEditorLibraryFilter()
        {
            if (string.IsNullOrWhiteSpace(SearchTerm))
            {
                return EditorLibraryFilter.Any;
            }

            // User-created libraries + system libraries
            EditorLibraryKind kind =
                EditorLibraryKind.User |
                EditorLibraryKind.Mini |
                EditorLibraryKind.Main |
                EditorLibraryKind.Internal |
                EditorLibraryKind.Package |
                EditorLibraryKind.Support |
                EditorLibraryKind.Common;

            string searchTerm = GetSearchTerm(out var isRegex);

            if (isRegex && searchTerm.TryToRegex(out var regex))
            {
                return new EditorLibraryFilter(regex, kind, IsCaseSensitive);
            }

            return new EditorLibraryFilter(searchTerm, kind, IsCaseSensitive);
        }


        /// <summary>
        /// Whole-word matching turns the result into a regex. A plain term "a.b" becomes \ba\.b\b
        /// with isRegex true, the dot escaped so it matches only a literal dot, while a regex term
        /// "a.b" becomes \ba.b\b unescaped. Without whole-word, the term and the regex mode are
        /// returned unchanged.
        /// </summary>
        private string GetSearchTerm(out bool isRegex)
        {

            string searchTerm = SearchTerm;
            isRegex = IsRegex;

            if (IsWholeWord)
            {
                isRegex = true;
                searchTerm = REGEX_WORD_BOUNDARY + (IsRegex ? searchTerm : Regex.Escape(searchTerm)) + REGEX_WORD_BOUNDARY;
            }

            return searchTerm;
        }

        #region IEquatable<HelpTrayCriteria> Members
        /// <summary>
        /// Two criteria are equal when the base criteria match and both extra flags agree. Null is
        /// never equal.
        /// </summary>
        public bool Equals(HelpTrayCriteria other)
        {
            if (other is null) { return false; }
            return
                base.Equals(other) &&
                IsWholeWord == other.IsWholeWord &&
                HasLegacyLibraries == other.HasLegacyLibraries;
        }
        /// <summary>
        /// Against another HelpTrayCriteria the extra flags are compared as well. Against any other
        /// criteria only the base comparison applies.
        /// </summary>
        public override bool Equals(ITextSearchCriteria other)
        {
            if (other is HelpTrayCriteria criteria)
            {
                return Equals(criteria);
            }
            return base.Equals(other);
        }
        #endregion
    }
}
