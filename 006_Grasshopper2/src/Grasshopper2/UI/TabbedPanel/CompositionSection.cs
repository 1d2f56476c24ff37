/*
 * Models one section: a named list of slots kept in ascending Index order. Remove passes down to
 * the slots when the name matches the section wildcard. It drops slots that became empty and
 * returns null when none are left. Insert finds or creates the slot for the item's index. Sort
 * replaces the section's own key or passes down to the slots. Slots are never re-ordered by key,
 * only by index.
 */
using Grasshopper2.Extensions;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TabbedPanel
{
  public sealed class CompositionSection
  {

    //
    // PUBLIC
    //

    public CompositionSection(string name, Prose.Text sortKey, params CompositionSlot[] slots)
    {
      Name = name;
      SortKey = sortKey ?? name;
      // A null slot array becomes the shared empty array.
      Slots = slots ?? _empty;
    }

    public static implicit operator CompositionSection(CompositionItem item)
    {
      // The item is wrapped in a one-item slot at its own slot index. A null key makes the section
      // sort by its name.
      return new CompositionSection(item.Nomen.Section, null, new CompositionSlot[] { item });
    }

    public string Name { get; }

    internal bool AnyVisibleItems
    {
      get
      {
        // True as soon as any slot holds a visible item.
        foreach (CompositionSlot slot in Slots)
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

      // A selector open on item targets the section itself, so the replacement becomes its key.
      // Otherwise the slots re-sort their items, and the slots keep their index order.
      if (selector.AnyItem)
        return new CompositionSection(Name, replacement, Slots);

      CompositionSlot[] slots = new CompositionSlot[Slots.Length];

      for (int c = 0; c < Slots.Length; c++)
        slots[c] = Slots[c].Sort(selector, replacement);

      return new CompositionSection(Name, SortKey, slots);
    }

    public CompositionSlot[] Slots { get; }

    public CompositionSection Remove(Selector selector, List<CompositionItem> list)
    {
      if (Slots.Length == 0)
        return this;

      if (!Name.WildcardMatch(selector.Section, StringComparison.Ordinal))
        return this;

      CompositionSlot[] slots = Slots.Duplicate();
      for (int c = 0; c < slots.Length; c++)
        slots[c] = slots[c].Remove(selector, list);

      // Slots emptied by the removal come back null and are dropped. Null tells the chapter to
      // drop this section.
      slots = slots.RemoveAll(s => s is null);
      if (slots.Length == 0)
        return null;
      return new CompositionSection(Name, SortKey, slots);
    }

    public CompositionSection Insert(CompositionItem item)
    {
      // The section name must match exactly, by ordinal comparison, or the insert throws.
      if (!string.Equals(item.Nomen.Section, Name, StringComparison.Ordinal))
      {
        throw new ArgumentException($"'{item.Nomen}' cannot be inserted into a " +
          $"section with name '{Name}'.");
      }

      for (int c = 0; c < Slots.Length; c++)
      {
        // If a slot with the right index already exists, insert it into that slot.
        if (Slots[c].Index == item.Nomen.Slot)
        {
          CompositionSlot[] slots = Slots.Duplicate();
          slots[c] = slots[c].Insert(item);
          return new CompositionSection(Name, SortKey, slots);
        }
      }

      for (int c = 0; c < Slots.Length; c++)
      {
        // Insert a new slot in the correct position.
        if (Slots[c].Index > item.Nomen.Slot)
        {
          // For example, with slot indices 0, 2 and 5, an item with slot 3 finds no match. It then
          // goes in a new slot at position 2, between index 2 and index 5.
          CompositionSlot[] slots = Slots.Insert<CompositionSlot>(c, item);
          return new CompositionSection(Name, SortKey, slots);
        }
      }

      // Slots are in order, so if we got here, need to append it on.
      return new CompositionSection(Name, SortKey, Slots.Append<CompositionSlot>(item));
    }


    //
    // CONSTANTS
    //

    private static readonly CompositionSlot[] _empty = [];
  }
}
