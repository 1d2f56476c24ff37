/*
 * Holds a library search term with regex and case-sensitivity flags, and derives changed copies
 * through the TryWith methods rather than changing itself. Each TryWith method builds a new
 * criteria with one setting replaced and the others carried over. It returns false with a null
 * criteria when regex conversion fails or construction throws.
 */
using System.Text.RegularExpressions;

using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class LibraryAspectSearchCriteria : TextSearchCriteria
    {
        /// <summary>
        /// Any wraps a regex with an empty pattern and is case-insensitive; None comes from the
        /// data constructor and keeps whatever that leaves.
        /// </summary>
        public static LibraryAspectSearchCriteria Any { get; } = new LibraryAspectSearchCriteria(new Regex(string.Empty), isCaseSensitive: false);
        public static LibraryAspectSearchCriteria None { get; } = new LibraryAspectSearchCriteria();

        [DataConstructor]
        protected LibraryAspectSearchCriteria() { }

        public LibraryAspectSearchCriteria(string searchTerm, bool isCaseSensitive = false)
            : base(searchTerm, isCaseSensitive) { }

        public LibraryAspectSearchCriteria(Regex regex, bool isCaseSensitive = false)
            : base(regex, isCaseSensitive) { }

        public bool TryWithNoSearchTerm(out LibraryAspectSearchCriteria criteria)
        {
            // Delegates with an empty term, so the current regex flag still decides whether that
            // term goes through TryToRegex.
            return TryWithSearchTerm(string.Empty, out criteria);
        }

        public bool TryWithSearchTerm(string searchTerm, out LibraryAspectSearchCriteria criteria)
        {
            criteria = null;

            try
            {
                // The current IsRegex flag decides how the new term is parsed; a regex-mode
                // criteria given a term TryToRegex rejects yields false and does not fall back to
                // plain text.
                if (IsRegex)
                {
                    if (searchTerm.TryToRegex(out Regex regex))
                    {
                        criteria = new LibraryAspectSearchCriteria(regex, IsCaseSensitive);
                    }
                    else return false;
                }
                else
                {
                    criteria = new LibraryAspectSearchCriteria(searchTerm, IsCaseSensitive);
                }

                return true;
            }
            catch { }

            // Any exception during conversion or construction ends up here and is reported as
            // false with criteria left null.
            return false;
        }

        public bool TryWithRegex(bool isRegex, out LibraryAspectSearchCriteria criteria)
        {
            criteria = null;

            try
            {
                // Turning regex mode on reparses the existing SearchTerm, so it fails when the
                // current text is not a valid pattern; turning it off keeps the text as a plain
                // term.
                if (isRegex)
                {
                    if (SearchTerm.TryToRegex(out Regex regex))
                    {
                        criteria = new LibraryAspectSearchCriteria(regex, IsCaseSensitive);
                    }
                    else return false;
                }
                else
                {
                    criteria = new LibraryAspectSearchCriteria(SearchTerm, IsCaseSensitive);
                }

                return true;
            }
            catch { }

            return false;
        }

        public bool TryWithCaseSensitive(bool isCaseSensitive, out LibraryAspectSearchCriteria criteria)
        {
            criteria = null;

            try
            {
                // Only the case flag changes; in regex mode the term is reparsed into a fresh
                // Regex built with the new flag.
                if (IsRegex)
                {
                    if (SearchTerm.TryToRegex(out Regex regex))
                    {
                        criteria = new LibraryAspectSearchCriteria(regex, isCaseSensitive);
                    }
                    else return false;
                }
                else
                {
                    criteria = new LibraryAspectSearchCriteria(SearchTerm, isCaseSensitive);
                }

                return true;
            }
            catch { }

            return false;
        }
    }
}
