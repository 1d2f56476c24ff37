/*
 * Parses, builds and prints patterns that pick chapters, sections, items, slots and ranks, or a
 * fixed list of Guids. TryParse first tries to read the text as Guid ids through FromIds.
 * Otherwise it removes a trailing rank and slot suffix, then splits the rest on dots into at most
 * three parts. The constructor turns blank parts into "*" and works out the Any and Wild flags
 * once, and later calls read only those flags. ToString writes the pattern back in the same
 * syntax, and Equals compares those strings.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel
{
    /// <summary>
    /// Patterns can be formed of these parts:
    /// Tab, section, name, numerical slot and rank:
    /// {tab}.{section}.{name}[slot](rank)
    /// Patterns containing spaces are wrapped in '{' and '}'.
    /// </summary>
    public sealed class Selector : IEquatable<Selector>
    {
        public const char BeginBlock = '{';
        public const char EndBlock = '}';

        /// <summary>
        /// Selects anything, the chapter, section and item are "*"
        /// </summary>
        public static Selector Any => new Selector(null, null, null, -1, null);
        public static Selector FromChapter(string chapter) => new Selector(chapter, null, null, -1, null);
        public static Selector FromSection(string chapter, string section) => new Selector(chapter, section, null, -1, null);
        public static Selector FromItem(string chapter, string section, string item, int slot = -1, Rank? rank = null) => new Selector(chapter, section, item, slot, rank);

        /// <summary>
        /// Reads Guids written as 32 hex digits, with any braces and hyphens ignored, and separated
        /// by spaces or commas. Any other character, or a run of digits that is not exactly 32
        /// long, returns null. That lets TryParse fall through to name parsing; for example "Sine"
        /// fails on the letter 'S'.
        /// </summary>
        public static Selector FromIds(string list)
        {
            List<Guid> ids = new List<Guid>();
            string r = string.Empty;
            foreach (char c in list)
            {
                // Hex digits are collected into the current Guid text until a separator arrives.
                if (_hex.Contains(c))
                {
                    r += c;
                    continue;
                }

                switch (c)
                {
                    case '{':
                    case '}': continue;
                }

                if (c == '-') continue; // Part of the Guid.

                if (c == ' ' || c == ',')
                {
                    // A separator ends a token only once it holds all 32 digits. Back-to-back
                    // separators leave r empty and are skipped.
                    if (r.Length == 32)
                    {
                        ids.Add(new Guid(r));
                        r = string.Empty;
                    }
                    else if (r.Length != 0)
                        return null;

                    continue;
                }

                return null;
            }

            // The last token has no trailing separator, so it is checked here with the same
            // 32-digit rule.
            if (r.Length == 32)
                ids.Add(new Guid(r));
            else if (r.Length != 0)
                return null;

            return new Selector(ids.ToArray());
        }
        public static Selector TryParse(string pattern)
        {
            // An empty pattern gives null, and so does one that is only spaces.
            pattern = pattern.Trim();
            if (pattern.Length == 0) return null;
            if (pattern[0] == BeginBlock && pattern[pattern.Length - 1] == EndBlock)
                pattern = pattern.Substring(0, pattern.Length - 1, false);

            Selector ids = FromIds(pattern);
            if (ids != null) return ids;


            (Rank rank, string name)[] rank_names = new[]
            {
                (Grasshopper2.UI.Rank.Hidden, $"({Grasshopper2.UI.Rank.Hidden})"),
                (Grasshopper2.UI.Rank.Obscure, $"({Grasshopper2.UI.Rank.Obscure})"),
                (Grasshopper2.UI.Rank.Normal, $"({Grasshopper2.UI.Rank.Normal})"),
                (Grasshopper2.UI.Rank.Important, $"({Grasshopper2.UI.Rank.Important})"),
                (Grasshopper2.UI.Rank.Vital, $"({Grasshopper2.UI.Rank.Vital})")
            };

            Rank? rank = null;
            // Rank suffixes are matched without regard to case. For example
            // "Maths.Trig.Sine(vital)" sets rank to Vital and leaves "Maths.Trig.Sine" for the
            // steps below.
            foreach ((Rank r, string n) in rank_names)
            {
                if (pattern.EndsWith(n, StringComparison.OrdinalIgnoreCase))
                {
                    rank = r;
                    pattern = pattern.Substring(0, pattern.Length - n.Length);
                }
            }

            int slot = -1;
            // A slot suffix comes before the rank in the text, so it is looked for only after the
            // rank is removed. A "]" with no "[" before it, or bracket text that Maths.Parse
            // rejects, makes the whole pattern invalid.
            if (pattern.EndsWith("]"))
            {
                int start = pattern.LastIndexOf('[');
                int end = pattern.Length - 1;
                if (start < 0) return null;

                if (!Maths.Parse(pattern.Substring(start, end, false), out slot))
                    return null;

                pattern = pattern.Substring(0, start - 1, true);
            }

            // One part is a chapter and two parts are chapter.section. Three parts also give the
            // item, and parts that are left out become "*". Text with more than two dots gives
            // null.
            var parts = pattern.Split('.');
            if (parts.Length == 1)
                return new Selector(parts[0], "*", "*", slot, rank);

            if (parts.Length == 2)
                return new Selector(parts[0], parts[1], "*", slot, rank);

            if (parts.Length == 3)
                return new Selector(parts[0], parts[1], parts[2], slot, rank);


            return null;
        }
        public static Selector FromNomen(Nomen nomen) => new Selector(nomen.Chapter, nomen.Section, nomen.Name, nomen.Slot, nomen.Rank);

        /// <summary>
        /// Creates a new tab selector pattern. Any undefined chapter,
        /// section or item is given as * or the empty string ""
        /// </summary>
        public Selector(string chapter, string section, string item, int slot, Rank? rank)
        {
            // A null, empty or whitespace part becomes "*", so the Any flags below only have to
            // test for the exact "*" text.
            if (string.IsNullOrWhiteSpace(chapter)) chapter = "*";
            if (string.IsNullOrWhiteSpace(section)) section = "*";
            if (string.IsNullOrWhiteSpace(item)) item = "*";
            if (slot < 0) slot = -1;

            this.Guids = null;
            this.Chapter = chapter;
            this.Section = section;
            this.Item = item;
            this.Slot = slot;
            this.Rank = rank;

            // Any means the part is exactly "*". Wild means it holds a '*' or '?' anywhere, so "*"
            // is both Any and Wild, while "Mat*" is Wild but not Any.
            this.AnyChapter = this.Chapter.Equals("*", StringComparison.Ordinal);
            this.WildChapters = chapter.Contains("*") || chapter.Contains("?");
            this.AnySection = this.Section.Equals("*", StringComparison.Ordinal);
            this.WildSections = Section.Contains("*") || Section.Contains("?");
            this.AnyItem = this.Item.Equals("*", StringComparison.Ordinal);
            this.WildItems = Item.Contains("*") || Item.Contains("?");
            this.AnySlot = slot < 0;
            this.AnyRank = !rank.HasValue;
        }
        /// <summary>
        /// Matches items only by Guid. Chapter and section are set to "*", and the item text holds
        /// the ids so the selector can still be printed and compared.
        /// </summary>
        public Selector(params Guid[] guids)
        {
            this.Chapter = "*";
            this.Section = "*";
            this.Slot = -1;

            this.AnyChapter = true;
            this.AnySection = true;
            this.AnyItem = false;
            this.AnySlot = true;

            this.WildChapters = true;
            this.WildSections = true;
            this.WildItems = false;

            this.Guids = new HashSet<Guid>(guids);
            // Item becomes the ids in braces, joined by ", ". ToString returns this text, so two
            // Guid selectors are Equal only if they list the same ids in the same order.
            this.Item = BeginBlock + String.Join(", ", guids) + EndBlock;
        }

        public string Chapter { get; }
        public string Section { get; }
        public string Item { get; }
        public int Slot { get; }
        public Rank? Rank { get; }
        public bool AnyChapter { get; }
        public bool AnySection { get; }
        public bool AnyItem { get; }
        public bool AnySlot { get; }
        public bool AnyRank { get; }
        internal HashSet<Guid> Guids { get; }
        public bool WildChapters { get; }
        public bool WildSections { get; }
        public bool WildItems { get; }

        /// <summary>
        /// Empty is true only when no part of the pattern narrows the selection.
        /// </summary>
        public bool Empty => AnyChapter && AnySection && AnyItem && AnySlot && AnyRank;
        public bool OnlyChapters => AnySection && AnyItem && AnySlot && AnyRank && AnyChapter == false;
        public bool OnlySections => !AnyChapter && AnyItem && AnySlot && AnyRank && AnySection == false;


        public override string ToString()
        {
            if (this.Guids != null)
                return this.Item;
            return this.FormatPattern();
        }
        private string FormatPattern()
        {
            string p;
            // The most specific part that is set decides how far the path is written out. For
            // example chapter "Maths" with rank Vital and nothing else prints "Maths(Vital)", and
            // a slot of 2 prints all three parts plus "[2]".
            if (!AnySlot) p = $"{Chapter}.{Section}.{Item}[{Slot}]";
            else if (!AnyItem) p = Chapter + "." + Section + "." + Item;
            else if (!AnySection) p = Chapter + "." + Section;
            else p = Chapter;

            if (!AnyRank) p = $"{p}({this.Rank})";
            // Braces are added around any text that has spaces, and TryParse removes them again
            // when it reads the text back.
            if (p.Contains(" "))
                p = BeginBlock + p + EndBlock;

            return p;
        }
        public bool Equals(Selector other)
        {
            if (other == null) return false;
            // Two selectors are equal when they print the same text, compared ordinally. Patterns
            // that mean the same thing but are written differently count as different.
            return string.Equals(this.ToString(), other.ToString());
        }


        /// <summary>
        /// Replaces components in the source Nomen if they present in the pattern. Any wild
        /// cards or undefined components are skipped.
        /// </summary>
        public static Nomen Replace(Selector pattern, Nomen source)
        {
            // A part is copied into the Nomen only when it holds no wildcard at all. A pattern
            // like "Mat*" therefore leaves the source chapter unchanged.
            if (!pattern.WildChapters) 
                source = source.WithChapter(pattern.Chapter);

            if (!pattern.WildSections)
                source = source.WithSection(pattern.Section);

            if (!pattern.WildItems)
                source = source.WithName(pattern.Item);

            if (!pattern.AnySlot)
                source = source.WithSlot(pattern.Slot);

            if (!pattern.AnyRank)
                source = source.WithRank(pattern.Rank ?? source.Rank);

            return source;
        }

        /// <summary>
        /// Both upper and lower case hex digits are accepted when reading Guid text.
        /// </summary>
        static readonly HashSet<char> _hex = new HashSet<char>("0123456789ABCDEFabcdef");
    }
}
