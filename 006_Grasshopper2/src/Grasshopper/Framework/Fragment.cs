using Eto.Drawing;
using Eto.Forms;
using System;

using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.Framework
{
    /// <summary>
    /// This class represents predicate blocks to match or exclude during a catalog search.
    /// </summary>
    public sealed class Query
    {
        /// <summary>
        /// Converts a string into a valid <see cref="Query"/> object. If invalid, null is returned.
        /// </summary>
        public static Query Create(string fragment)
        {
            // Null, empty or whitespace-only input gives no query at all, so callers must handle
            // null.
            if (string.IsNullOrWhiteSpace(fragment)) return null;
            fragment = fragment.Trim();

            // If the query begins with either "-" or "!" then it is considered negative

            if (fragment.StartsWith("-") || fragment.StartsWith("!"))
                return new Query(fragment.Substring(1), QueryType.Negative);

            // This command specifies a plugin name to strictly filter results

            foreach (var cmd in new string[] { "from:", "in:", "tab:", "panel:", "category:", "group:" })
                if (fragment.StartsWith(cmd))
                    return new Query(fragment.Substring(cmd.Length), QueryType.Include);

            // Same as above but for negative filters
            foreach (var cmd in new string[] { "not:", "ex:" })
                if (fragment.StartsWith(cmd))
                    return new Query(fragment.Substring(cmd.Length), QueryType.Exclude);


            // The rest depicts normal queries

            return new Query(fragment, QueryType.Positive);
        }

        public Query(string text, QueryType type)
        {
            // Text keeps the prefix-stripped remainder, which may be empty, as with "from:".
            Text = text;
            Type = type;
            Guid = Guid.Empty;

            // The plugin lookup is exact and case-sensitive on the name; the first match wins and
            // Guid stays empty when none matches.
            if (type == QueryType.Include || type == QueryType.Exclude)
                foreach (Plugin plugin in PluginServer.State.LoadedPlugins)
                {
                    if (string.Equals(plugin.Nomen.Name, text))
                    {
                        Guid = plugin.Id;
                        break;
                    }
                }
        }
        /// <summary>
        /// Converting a blank string yields null rather than a query.
        /// </summary>
        public static implicit operator Query(string fragment) => Create(fragment);

        public string Text { get; }
        /// <summary>
        /// If the <see cref="Query"/> was created with an include or exclude filter (like "from:") naming a loaded
        /// <see cref="Plugin"/>, then this field will store its <see cref="Guid"/>. In all other cases, this value will be <see cref="Guid.Empty"/>
        /// </summary>
        public Guid Guid { get; }
        public QueryType Type { get; }
    }

    /// <summary>
    /// Represents the result of a previous search of an enquiry against the catalog
    /// </summary>
    public sealed class SearchResult<T>
    {
        public static SearchResult<T> Compute(string[] query, T content, string name, string info = null, Rank rank = Rank.Normal)
        {
            // Requires a non-empty query array and a non-null name, since both are indexed or used
            // directly.
            var initials = InitialsPenalty(query, name);
            var namePenalty = Prose.MatchPenalty(query, name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
            var infoPenalty = Prose.MatchPenalty(query, info, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);


            // A name that starts with the first query word earns one extra point on top of its
            // fuzzy score.
            if (name.StartsWith(query[0], StringComparison.OrdinalIgnoreCase))
                namePenalty += 1;

            // Normal rank and any unlisted value add nothing.
            int rankValence = 0;
            switch (rank)
            {
                case Rank.Obscure: rankValence = -1; break;
                case Rank.Important: rankValence = 1; break;
                case Rank.Vital: rankValence = 2; break;
            }

            return new SearchResult<T>(content, initials, namePenalty, infoPenalty, rankValence);
        }

        /// <summary>
        /// int.MinValue means "no initials match", so it never wins the Max in Valence. Example:
        /// query "ab" against "Area Bounds" gives 2 words, so 10.
        /// </summary>
        private static int InitialsPenalty(string[] query, string name)
        {
            // Only a single-word query can be treated as initials.
            if (query.Length != 1) return int.MinValue;

            name = name.Trim();
            var count = name.Count(' ') + 1;

            var q = query[0].Trim();

            // The query must have exactly one letter per space-separated part; double spaces count
            // as extra parts.
            if (q.Length != count) return int.MinValue;

            int index = 0;
            bool first = true;
            for (int i = 0; i < name.Length; i++)
            {
                if (first)
                {
                    if (char.ToUpperInvariant(q[index]) != char.ToUpperInvariant(name[i])) return int.MinValue;

                    index++;
                    first = false;
                    continue;
                }

                // The next character is treated as a word start only straight after a space.
                first = name[i] == ' ';
            }

            return 5 * count;
        }

        public SearchResult(T content, int initials, int name, int info, int rank)
        {
            Contents = content;
            InitialsValence = initials;
            NameValence = name;
            InfoValence = info;

            RankValence = rank;
        }

        /// <summary>
        /// Valence is defined by taking how many 'changes' are needed to turn the search query into
        /// what was found in the matching content
        /// </summary>
        public T Contents { get; }
        public int InitialsValence { get; }
        public int NameValence { get; }
        public int InfoValence { get; }
        public int RankValence { get; }

        /// <summary>
        /// Info matches are handicapped by 5, so a name match of equal strength ranks higher; rank
        /// then shifts the best score.
        /// </summary>
        public int Valence => Maths.Max(NameValence, InfoValence - 5, InitialsValence) + RankValence;
    }
}
