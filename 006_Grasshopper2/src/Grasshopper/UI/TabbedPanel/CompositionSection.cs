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

    public sealed class CompositionSection
    {
        public CompositionSection(string name, Prose.Text sortKey, params CompositionSlot[] slots)
        {
            Name = name;
            SortKey = sortKey ?? name;
            Slots = slots ?? new CompositionSlot[0];
        }

        public static implicit operator CompositionSection(CompositionItem item)
        {
            return new CompositionSection(item.Nomen.Section, null, (CompositionSlot)item);
        }

        public string Name { get; }

        internal bool AnyVisibleItems
        {
            get
            {
                foreach (var slot in Slots)
                {
                    if (slot.AnyVisibleItems)
                        return true;
                }

                return false;
            }
        }

        public Prose.Text SortKey { get; }

        internal CompositionSection Sort(Selector selector, string replacement)
        {
            if (!Name.WildcardMatch(selector.Section))
                return this;

            if (selector.AnyItem)
                return new CompositionSection(Name, replacement, Slots);

            var slots = new CompositionSlot[Slots.Length];
            for (int i = 0; i < Slots.Length; i++)
                slots[i] = Slots[i].Sort(selector, replacement);

            return new CompositionSection(Name, SortKey, slots);
        }

        public CompositionSlot[] Slots { get; }

        public CompositionSection Remove(Selector selector, List<CompositionItem> list)
        {
            if (Slots.Length == 0)
                return this;

            if (!Name.WildcardMatch(selector.Section, StringComparison.Ordinal))
                return this;

            var duplicate = Slots.Duplicate();
            for (int i = 0; i < duplicate.Length; i++)
                duplicate[i] = duplicate[i].Remove(selector, list);

            duplicate = duplicate.RemoveAll(s => s == null);
            if (duplicate.Length == 0)
                return null;

            return new CompositionSection(Name, SortKey, duplicate);
        }

        public CompositionSection Insert(CompositionItem item)
        {
            if (!string.Equals(item.Nomen.Section, Name, StringComparison.Ordinal))
                throw new ArgumentException($"'{item.Nomen}' cannot be inserted into a section with name '{Name}'.");

            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i].Index == item.Nomen.Slot)
                {
                    var slots = Slots.Duplicate();
                    slots[i] = slots[i].Insert(item);
                    return new CompositionSection(Name, SortKey, slots);
                }
            }

            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i].Index > item.Nomen.Slot)
                {
                    var slots = Slots.Insert(i, (CompositionSlot)item);
                    return new CompositionSection(Name, SortKey, slots);
                }
            }

            return new CompositionSection(Name, SortKey, Slots.Append((CompositionSlot)item));
        }
    }
}
