using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
#if EMBEDDING_CODE_I
#else
using GH_IO.Serialization;
#endif

namespace Grasshopper.UI.TabbedPanel
{
    using Extensions;

    public sealed class CompositionChapter
    {
        public CompositionChapter(string name, Prose.Text sortKey, Color? colour, params CompositionSection[] sections)
        {
            Name = name;
            SortKey = sortKey ?? name;
            Colour = colour;
            Sections = sections;
        }

        public static implicit operator CompositionChapter(CompositionItem item)
        {
            return new CompositionChapter(item.Nomen.Chapter, null, null, new CompositionSection[] { item });
        }

        public string Name { get; }
        public Color? Colour { get; }
        public CompositionChapter WithColour(Color? colour)
        {
            if (Colour.Equals(colour))
                return this;

            return new CompositionChapter(Name, SortKey, colour, Sections);
        }

        internal bool AnyVisibleItems
        {
            get
            {
                foreach (var section in Sections)
                {
                    if (section.AnyVisibleItems)
                        return true;
                }

                return false;
            }
        }

        public Prose.Text SortKey { get; }
        internal CompositionChapter Sort(Selector selector, string replacement)
        {
            if (!Name.WildcardMatch(selector.Chapter))
                return this;

            if (selector.AnySection && selector.AnyItem)
                return new CompositionChapter(Name, replacement, Colour, Sections);

            CompositionSection[] sections = new CompositionSection[Sections.Length];
            for (var i = 0; i < Sections.Length; i++)
                sections[i] = Sections[i].Sort(selector, replacement);

            Array.Sort(sections, (x, y) => x.SortKey.CompareTo(y.SortKey));

            return new CompositionChapter(Name, SortKey, Colour, sections);
        }

        public CompositionSection[] Sections { get; }

        public CompositionChapter Remove(Selector selector, List<CompositionItem> list)
        {
            if (Sections.Length == 0)
                return this;

            if (!Name.WildcardMatch(selector.Chapter, StringComparison.Ordinal))
                return this;

            var duplicate = Sections.Duplicate();
            for (var i = 0; i < duplicate.Length; i++)
                duplicate[i] = duplicate[i].Remove(selector, list);

            duplicate = duplicate.RemoveAll(a => a == null);
            if (duplicate.Length == 0)
                return null;

            return new CompositionChapter(Name, SortKey, Colour, duplicate);
        }

        public CompositionChapter Insert(CompositionItem item)
        {
            if (!string.Equals(item.Nomen.Chapter, Name, StringComparison.Ordinal))
                throw new ArgumentException($"'{item.Nomen}' cannot be inserted into a chapter with name '{Name}'.");

            for (var i = 0; i < Sections.Length; i++)
            {
                if (string.Equals(Sections[i].Name, item.Nomen.Section, StringComparison.Ordinal))
                {
                    var duplicate = Sections.Duplicate();
                    duplicate[i] = duplicate[i].Insert(item);
                    return new CompositionChapter(Name, SortKey, Colour, duplicate);
                }
            }

            // we need to insert a section
            var section = (CompositionSection)item;
            for (int i = 0; i < Sections.Length; i++)
            {
                if (Sections[i].SortKey.CompareTo(section.SortKey) >= 0)
                {
                    var chapters = Sections.Insert(i, section);
                    return new CompositionChapter(Name, SortKey, Colour, chapters);
                }
            }

            return new CompositionChapter(Name, SortKey, Colour, Sections.Append(section));
        }
    }
}
