/*
 * Models one slot: the items that share a slot index, kept in ItemComparer order. Higher rank
 * comes first, then ordinal sort key, then Guid. Insert relies on that order to binary search for
 * the position. Remove takes out the items a selector matches and returns null when the slot is
 * left empty, so the section drops it.
 */
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TabbedPanel
{
  public sealed class CompositionSlot
  {

    //
    // PUBLIC
    //

    public CompositionSlot(int index, params CompositionItem[] items)
    {
      Index = index;
      // A null item array becomes the shared empty array.
      Items = items ?? _empty;
    }

    public static implicit operator CompositionSlot(CompositionItem item)
    {
      return new CompositionSlot(item.Nomen.Slot, item);
    }
    
    public int Index { get; }

    public CompositionItem[] Items { get; }

    internal bool AnyVisibleItems
    {
      get
      {
        // True as soon as one item is Visible, and false for an empty slot.
        foreach (CompositionItem item in Items)
        {
          if (item.Visible)
            return true;
        }
        return false;
      }
    }

    public CompositionSlot Remove(Selector selector, List<CompositionItem> list)
    {
      if (Items.Length == 0)
        return this;

      // A selector that names a slot index leaves every other slot unchanged.
      if (!selector.AnySlot && selector.Slot != Index)
        return this;

      // A selector open on both item and rank takes every item at once, and the slot disappears.
      if (selector.AnyItem && selector.AnyRank)
      {
        list.AddRange(Items);
        return null;
      }

      CompositionItem[] items = Items.Duplicate();

      // When a Guid list is given, only Ids are checked, and the name and rank tests are ignored.
      if (selector.Guids is null)
      {
        for (int i = 0; i < items.Length; i++)
        {
          if
          (
            items[i].Nomen.Name.WildcardMatch(selector.Item) &&
            (selector.AnyRank || selector.Rank == items[i].Nomen.Rank)
          )
          {
            list.Add(items[i]);
            items = items.RemoveAt(i);
            // After RemoveAt, the next item has shifted into position i, so i steps back to check
            // it too.
            i--;
          }
        }
      }
      else
      {
        for (int i = 0; i < items.Length; i++)
        {
          if (selector.Guids.Contains(items[i].Id))
          {
            list.Add(items[i]);
            items = items.RemoveAt(i);
            i--;
          }
        }
      }

      if (items.Length == 0)
        return null;
      return new CompositionSlot(Index, items);
    }

    public CompositionSlot Insert(CompositionItem item)
    {
      // The index must match exactly, or the insert throws.
      if (item.Nomen.Slot != Index)
      {
        throw new ArgumentException
        (
          $"'{item.Nomen}' cannot be inserted into a slot with index " +
          $"'{Index}'."
        );
      }

      if (Items.Length == 0)
        return new CompositionSlot(Index, item);

      // This needs Items already in comparer order. A miss returns the complement of the insertion
      // point. For example, found = -3 gives ~found = 2, so the item goes at index 2.
      int found = Array.BinarySearch(Items, item, _comparer);
      // An equal comparison means the same rank, sort key and Id, which counts as a duplicate.
      if (found >= 0)
      {
        throw new ArgumentException
        (
          $"Slot at index '{Index}' already has an item called '{item.Nomen}'."
        );
      }

      return new CompositionSlot(Index, Items.Insert(~found, item));
    }

    internal CompositionSlot Sort(Selector selector, string replacement)
    {
      // A selector open on item was handled by the section, which set its own key, so items are
      // re-sorted only for a specific item pattern or Guid list.
      if (selector.AnyItem)
        return this;

      if (!selector.AnySlot && selector.Slot != Index)
        return this;

      CompositionItem[] items = new CompositionItem[Items.Length];
      for (int c = 0; c < Items.Length; c++)
        items[c] = Items[c].Sort(selector, replacement);

      // Re-sorting puts items whose keys were replaced back into comparer order, so later binary
      // searches stay correct.
      Array.Sort(items, _comparer);
      return new CompositionSlot(Index, items);
    }


    //
    // INTERNAL
    //

    private static readonly CompositionItem[] _empty = [];

    /// <summary>
    /// One shared instance, which holds no state.
    /// </summary>
    private static readonly ItemComparer _comparer = new ItemComparer();

    private sealed class ItemComparer : IComparer<CompositionItem>
    {
      int IComparer<CompositionItem>.Compare(CompositionItem x, CompositionItem y)
      {
        // Bigger ranks first, then string-based sorting.
        int i = (int)x.Nomen.Rank;
        int j = (int)y.Nomen.Rank;

        // The arguments are swapped to get descending order. For example, x of rank 3 and y of
        // rank 1 gives 1.CompareTo(3) = -1, so x comes first.
        int c = j.CompareTo(i);
        if (c != 0)
          return c;

        string s = x.Nomen.SortKey;
        string t = y.Nomen.SortKey;

        // Ordinal comparison keeps the order the same under every culture.
        c = string.CompareOrdinal(s, t);
        if (c != 0)
          return c;

        // Use GUIDs to disambiguate entries at least.
        return x.Id.CompareTo(y.Id);
      }
    }
  }
}
