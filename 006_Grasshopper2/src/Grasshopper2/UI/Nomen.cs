using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;

#pragma warning disable CA1815 // Override equals and operator equals on value types

namespace Grasshopper2.UI
{
    /// <summary>
    /// An altered immutable immutable string. Includes an underlying name string, along with hover
    /// info, and other identifiers.
    /// </summary>
    [GrasshopperIO.IoId("00000000-0e65-44e3-a44e-f81c20ec53b1")]
    public sealed class Nomen : GrasshopperIO.IStorable, IEquatable<Nomen>, IComparable<Nomen>
    {
        /// <summary>
        /// Holds chapter, section, name, sort key and rank stamp joined by dots; it feeds equality,
        /// hashing and ToString.
        /// </summary>
        private readonly string _composed;
        /// <summary>
        /// Cached at construction so hashing stays cheap; it mixes the composed text, the info hash
        /// and the slot.
        /// </summary>
        private readonly int _hash;

        /// <summary>
        /// The empty nomen.
        /// </summary>
        public static Nomen Empty => new Nomen(string.Empty, string.Empty);

        #region Properties
        /// <summary>
        /// The name of the object.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The hover info of the object.
        /// </summary>
        public string Info { get; }
        /// <summary>
        /// A key used to order the object in lists.
        /// </summary>
        public string SortKey { get; }
        /// <summary>
        /// The chapter the object resides in.
        /// </summary>
        public string Chapter { get; }
        /// <summary>
        /// The section the object resides in.
        /// </summary>
        public string Section { get; }
        /// <summary>
        /// The preferred order in a list where lower values are sooner.
        /// </summary>
        public int Slot { get; }
        /// <summary>
        /// The rank of the object
        /// </summary>
        public Rank Rank { get; }
        #endregion

        #region Derived Nomens
        /// <summary>
        /// Create a new nomen based on this one but with a new name.
        /// </summary>
        /// <param name="name">The new name.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithName(string name) => new Nomen(name, Info, Chapter, Section, Slot, Rank, string.Equals(Name, SortKey, StringComparison.Ordinal) ? null : SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new sort key.
        /// </summary>
        /// <param name="key">The new key.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithSortKey(string key) => new Nomen(Name, Info, Chapter, Section, Slot, Rank, key ?? Name);

        /// <summary>
        /// Create a new nomen based on this one but with a new infotip.
        /// </summary>
        /// <param name="info">The new infotip.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithInfo(string info) => new Nomen(Name, info, Chapter, Section, Slot, Rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new rank.
        /// </summary>
        /// <param name="rank">The new rank.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithRank(Rank rank) => new Nomen(Name, Info, Chapter, Section, Slot, rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new chapter.
        /// If null, does not alter chapter.
        /// </summary>
        /// <param name="chapter">The new chapter.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithChapter(string chapter) => new Nomen(Name, Info, chapter, Section, Slot, Rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new section.
        /// If null, does not alter section.
        /// </summary>
        /// <param name="section">The new section.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithSection(string section) => new Nomen(Name, Info, Chapter, section, Slot, Rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new slot.
        /// </summary>
        /// <param name="slot">The new slot.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithSlot(int slot) => new Nomen(Name, Info, Chapter, Section, slot, Rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with a new position.
        /// If chapter and/or section are null, does not alter them.
        /// </summary>
        /// <param name="chapter">The new chapter.</param>
        /// <param name="section">The new section.</param>
        /// <param name="slot">The new slot.</param>
        /// <returns>A new nomen.</returns>
        public Nomen WithPosition(string chapter, string section, int slot) => new Nomen(Name, Info, chapter, section, slot, Rank, SortKey);

        /// <summary>
        /// Create a new nomen based on this one but with all formatting removed.
        /// </summary>
        /// <returns>A new nomen.</returns>
        public Nomen MakeSearchable()
        {
            // The name and the info are cleaned with different flags, so the same formatting can
            // survive in one and not in the other.
            string nameClean = Prose.RemoveFormators(Name ?? string.Empty, true, false);
            string infoClean = Prose.RemoveFormators(Info ?? string.Empty, true, true);

            // Returns the same instance when cleaning changed nothing, so no new object is made
            // for plain text.
            if (string.Equals(Name, nameClean) && string.Equals(Info, infoClean))
                return this;

            return new Nomen(nameClean, infoClean, Chapter, Section, Slot, Rank, SortKey);
        }

        #endregion

        #region Conversions
        /// <summary>
        /// Create a new nomen from a string. If the string contains a double comma
        /// the rest of the string will be the info tip. If the name contains a period,
        /// it is interpreted as [Chapter, dot, Section, dot, Name]. This means texts like
        /// A.B.C, Infotip would be parsed as a chapter A, section B, Name C.
        /// </summary>
        /// <param name="text">The data.</param>
        public static implicit operator Nomen(string text)
        {
            // Blank or whitespace text gives a nomen with empty name, info, chapter and section.
            if (string.IsNullOrWhiteSpace(text))
                return new Nomen(null, null, null, null, 0, Rank.Normal);

            string name = text;
            string info = null;

            // The separator is a double slash even though the summary says double comma; anything
            // after the second double slash is dropped.
            if (name.Contains("//"))
            {
                // RemoveEmptyEntries means text starting with the separator puts the info text
                // into the name.
                string[] split = name.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                name = split[0].Trim();
                if (split.Length > 1)
                    info = split[1].Trim();
            }

            string chapter = null;
            string section = null;
            // Only two or three dot-separated parts are read as a position; four or more keep the
            // whole dotted text as the name, and the constructor then turns its dots into middle
            // dots.
            if (name.Contains("."))
            {
                string[] split = name.Split('.');

                if (split.Length == 2)
                {
                    chapter = split[0];
                    name = split[1];
                }
                else if (split.Length == 3)
                {
                    chapter = split[0];
                    section = split[1];
                    name = split[2];
                }
            }

            return new Nomen(name, info, chapter, section, 0, Rank.Normal);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a nomen.
        /// </summary>
        /// <param name="name">The text block.</param>
        /// <param name="info">A infotip to describe the object.</param>
        /// <param name="chapter">The chapter the source belongs to.</param>
        /// <param name="section">The section the source belongs to.</param>
        /// <param name="slot">The slot used to order the object.</param>
        /// <param name="rank">The rank of the object.</param>
        /// <param name="sortKey">A key used to order the object in lists.</param>
        public Nomen(string name, string info, string chapter = null, string section = null, int slot = 0, Rank rank = Rank.Normal, string sortKey = null)
        {
            // Cleaning removes dots from name, chapter and section, so the dots in the composed
            // string never clash with a part's own text.
            name = Clean(name);
            chapter = Clean(chapter);
            section = Clean(section);

            // Whitespace-only info becomes empty, and the pilcrow sign in info stands for a line
            // break.
            if (string.IsNullOrWhiteSpace(info))
                info = string.Empty;

            Name = name;
            Info = info ?? string.Empty;
            Info = Info.Replace("¶", Environment.NewLine);
            Chapter = chapter;
            Section = section;
            // Negative slots are clipped to zero, so slot is never below zero.
            Slot = slot.Clip(0, int.MaxValue);
            Rank = rank;

            // An empty or null sort key falls back to the cleaned name; with an empty key, Compose
            // adds no marker.
            if (string.IsNullOrEmpty(sortKey))
                SortKey = name;
            else
                SortKey = sortKey;

            _composed = Compose(Name, SortKey, Chapter, Section, Rank);
            _hash = _composed.GetHashCode() ^ Info.GetHashCode() ^ Slot;
        }

        private static string Clean(string text)
        {
            // Null and whitespace-only text both become empty, so the properties never hold null
            // after this constructor.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // The char array is only allocated once a character needs replacing; text that needs
            // no change is returned as it came.
            char[] chs = null;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\"')
                {
                    chs ??= text.ToCharArray();
                    chs[i] = '\'';
                }
                else if (text[i] == '.')
                {
                    chs ??= text.ToCharArray();
                    chs[i] = '·'; // Middle dot.
                }
            }

            if (chs != null)
                text = new string(chs);

            return text;
        }

        /// <summary>
        /// The chapter, section, name, sort key and rank all show up in one string. For example
        /// chapter "A", section "B", name "C" with sort key "Z" and rank Normal give "A.B.C«Z»₃".
        /// </summary>
        public static string Compose(string name, string sortName, string chapter, string section, Rank rank)
        {
            // An undefined Rank value throws here, so every constructor path fails on a bad rank.
            string stamp = rank switch
            {
                Rank.Hidden => "ₓ",
                Rank.Obscure => "₄",
                Rank.Important => "₂",
                Rank.Normal => "₃",
                Rank.Vital => "₁",
                _ => throw new ArgumentOutOfRangeException(nameof(rank))
            };

            string keyMarker = string.Empty;
            // The sort key only appears, between guillemets, when it differs from the name.
            if (!string.Equals(name, sortName, StringComparison.Ordinal))
                keyMarker = "«" + sortName + "»";

            return chapter + "." + section + "." + name + keyMarker + stamp;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Get a textual representation of this nomen. This includes all identifiers
        /// and is not suited to showing on users.
        /// </summary>
        /// <returns>A string representation, containing all data.</returns>
        public override string ToString() => _composed;

        /// <summary>
        /// Get the hash code for this nomen.
        /// </summary>
        /// <returns>The cached hash code.</returns>
        public override int GetHashCode() => _hash;

        /// <summary>
        /// Test for equality according to all data. Non-nomen objects
        /// are never equal.
        /// </summary>
        /// <param name="obj">The other nomen.</param>
        /// <returns>True if obj is equal to this nomen.</returns>
        public override bool Equals(object obj) => Equals(obj as Nomen);

        /// <summary>
        /// Test for equality according to all data. Null does not equal this nomen.
        /// </summary>
        /// <param name="other">The other nomen.</param>
        /// <returns>True if other is equal to this nomen.</returns>
        public bool Equals(Nomen other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Comparing the cached hashes first rejects most unequal pairs cheaply before any
            // string comparison.
            if (_hash != other._hash)
                return false;

            if (Slot != other.Slot)
                return false;

            if (!string.Equals(Info, other.Info, StringComparison.Ordinal))
                return false;

            // Do last because this is the most expensive test.
            return _composed.Equals(other._composed, StringComparison.Ordinal);
        }

        /// <summary>
        /// Sort nomens according to chapter, section, tier, sort key, name, then info.
        /// </summary>
        /// <param name="other">The other nomen.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and value.
        ///
        /// Less than zero: This instance precedes value.
        /// Zero: This instance has the same position in the sort order as value.
        /// Greater than zero: This instance follows value.
        /// </returns>
        public int CompareTo(Nomen other)
        {
            // Null sorts after every nomen.
            if (other is null)
                return -1;

            int compareChapter = string.Compare(Chapter, other.Chapter, StringComparison.Ordinal);
            if (compareChapter != 0)
                return compareChapter;

            int compareSection = string.Compare(Section, other.Section, StringComparison.Ordinal);
            if (compareSection != 0)
                return compareSection;

            // Slot and rank come before sort key, so a lower slot wins over alphabetical order
            // inside a section.
            int compareSlot = Slot.CompareTo(other.Slot);
            if (compareSlot != 0)
                return compareSlot;

            int compareRank = Rank.CompareTo(other.Rank);
            if (compareRank != 0)
                return compareRank;

            int compareSort = string.Compare(SortKey, other.SortKey, StringComparison.Ordinal);
            if (compareSort != 0)
                return compareSort;

            int compareName = string.Compare(Name, other.Name, StringComparison.Ordinal);
            if (compareName != 0)
                return compareName;

            int compareInfo = string.Compare(Info, other.Info, StringComparison.Ordinal);
            if (compareInfo != 0)
                return compareInfo;

            return 0;
        }
        #endregion

        #region Search Index

        /// <summary>
        /// Scores the nomen against search words. Name and Info must not be null here, and query
        /// must hold at least one entry or query[0] throws.
        /// </summary>
        public SearchValence Valence(string[] query)
        {
            int initials = InitialsPenalty(query, Name);
            int title = Prose.MatchPenalty(query, Name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
            int body = Prose.MatchPenalty(query, Info, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);

            // Promote first-instance of matches
            if (Name.StartsWith(query[0], StringComparison.OrdinalIgnoreCase))
            {
                // The bonus grows with how much of the name the first word covers. For example
                // query "Cir" on "Circle" gives (int)(10 × 3/6) = 5.
                int bonus = (int)(10d * (query[0].Length / (double)Name.Length));
                title += bonus;
            }

            // A full case-insensitive match of the joined query with the name outweighs every
            // other title score.
            if (string.Equals(Name, string.Join(" ", query), StringComparison.InvariantCultureIgnoreCase))
                title += 100;

            const int obscure = -1;
            const int vital = 2;
            const int important = 1;
            int rank = 0;
            // Hidden and Normal both leave the rank term at 0.
            switch (Rank)
            {
                case Rank.Obscure: rank = obscure; break;
                case Rank.Important: rank = important; break;
                case Rank.Vital: rank = vital; break;
            }

            return new SearchValence(initials, title, body, rank);
        }

        /// <summary>
        /// Gives a single query word read as the initials of the name's words 5 points per word, or
        /// int.MinValue when it does not match. For example "ab" on "Add Box" gives 10.
        /// </summary>
        private static int InitialsPenalty(string[] query, string name)
        {
            // Multi-word queries are never treated as initials.
            if (query.Length != 1)
                return int.MinValue;

            name = name.Trim();
            // The count assumes single spaces; double spaces count an extra word and make a match
            // impossible.
            int wordCount = name.Count(' ') + 1;

            string initials = query[0].Trim();
            if (initials.Length != wordCount)
                return int.MinValue;

            int index = 0;
            bool first = true;

            // The last character is never checked as a word start, so a one-letter final word is
            // taken as matching without a check.
            for (int i = 0; i < name.Length - 1; i++)
            {
                if (first)
                {
                    if (char.ToUpperInvariant(initials[index]) != char.ToUpperInvariant(name[i]))
                        return int.MinValue;

                    index++;
                    first = false;
                    continue;
                }

                if (name[i] == ' ')
                {
                    first = true;
                    continue;
                }
            }

            return 5 * wordCount;
        }

        #endregion

        #region Storable I/O
        public void Store(GrasshopperIO.IWriter writer)
        {
            writer.String("Name", Name);
            writer.String("Info", Info);
            writer.String("Section", Section);
            writer.String("Chapter", Chapter);
            writer.Integer32("Slot", Slot);
            writer.Integer32("Rank", (int)Rank);
            // The sort key is only written when it differs from the name; the reader falls back to
            // Name when the item is missing.
            if (!string.Equals(Name, SortKey, StringComparison.Ordinal))
                writer.String("SortKey", SortKey);
        }

        /// <summary>
        /// Fields are read as stored, without Clean, without the rank check and without clipping.
        /// _composed and _hash are built from them as in the main constructor.
        /// </summary>
        public Nomen(GrasshopperIO.IReader reader)
        {
            Name = reader.String("Name");
            Info = reader.String("Info");
            Section = reader.String("Section");
            Chapter = reader.String("Chapter");
            Slot = reader.Integer32("Slot");
            Rank = (Rank)reader.Integer32("Rank");
            if (reader.HasItem("SortKey"))
                SortKey = reader.String("SortKey");
            else
                SortKey = Name;

            _composed = Compose(Name, SortKey, Chapter, Section, Rank);
            _hash = _composed.GetHashCode() ^ Info.GetHashCode() ^ Slot;
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Sort a list of object into a heirarchy according to their nomen.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="items">The items to sort.</param>
        /// <param name="extractNomen">Delegate to extract the nomen from an item.</param>
        /// <returns>A collection of chapters.</returns>
        public static NomenChapter<T>[] Categorise<T>(IEnumerable<T> items, Func<T, Nomen> extractNomen, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // Chapters keep the order in which they are first met; items are neither sorted nor
            // regrouped by slot.
            var chapters = new List<NomenChapter<T>>();

            foreach (var item in items)
            {
                var nomen = extractNomen(item);

                // The search runs from the newest chapter down, so runs of items in the same
                // chapter match on the first try.
                for (int c = chapters.Count - 1; c >= 0; c--)
                {
                    if (chapters[c].Name.Equals(nomen.Chapter, comparison))
                    {
                        chapters[c].Insert(item, nomen, comparison);
                        // Clearing the local marks the item as placed, so the code below does not
                        // add a new chapter.
                        nomen = null;
                        break;
                    }
                }

                if (nomen != null)
                {
                    chapters.Add(new NomenChapter<T>(nomen.Chapter));
                    chapters.Last().Insert(item, nomen, comparison);
                }
            }

            return chapters.ToArray();
        }
        #endregion
    }
}
