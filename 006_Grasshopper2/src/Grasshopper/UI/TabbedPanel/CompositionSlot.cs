using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Analytics;
using Grasshopper.Extensions;

// ReSharper disable once CheckNamespace
namespace Grasshopper.UI.TabbedPanel
{
  /// <summary>
  /// A composition slot is an index and a list of items. If the list of items is empty, the slot is empty and unused.
  /// </summary>
  public sealed class CompositionSlot
  {
    /// <summary>
    /// Creates a new composition slot with the specified index and items.
    /// </summary>
    /// <param name="index">The index of this <see cref="CompositionSlot"/></param>
    /// <param name="items">One or more composition items to place into the <see cref="CompositionSlot"/></param>
    public CompositionSlot(int index, params CompositionItem[] items)
    {
      Index = index;
      Items = items ?? new CompositionItem[0];
    }

    /// <summary>
    /// Any <see cref="CompositionItem"/>s found in <see cref="Items"/> where <see cref="CompositionItem.Visible"/> is <c>true</c>.
    /// </summary>
    internal bool AnyVisibleItems
    {
      get
      {
        foreach (CompositionItem item in Items)
        {
          if (item.Visible)
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Creates a new <see cref="CompositionSlot"/> from a single item.
    /// </summary>
    /// <param name="item">An item that will define the slot's index.</param>
    public static implicit operator CompositionSlot(CompositionItem item)
    {
      return new CompositionSlot(item.Nomen.Slot, new[] { item });
    }

    /// <summary>
    /// Removes any <see cref="CompositionItem"/>s from this slot that match the specified <see cref="Selector"/>,
    /// adds them to a list and returns a new <see cref="CompositionSlot"/> with updated items.
    /// </summary>
    /// <param name="selector">A <see cref="Selector"/> describing what items to remove.</param>
    /// <param name="list">A list to store any removed items.</param>
    /// <returns>A new <see cref="CompositionSlot"/> with specified items removed, or <c>null</c> if no items remain.</returns>
    public CompositionSlot Remove(Selector selector, List<CompositionItem> list)
    {
      // An empty slot is returned unchanged rather than as null, so callers still see it as
      // present.
      if (Items.Length == 0)
        return this;
      // A selector bound to another slot leaves this one untouched; only AnySlot or a matching
      // Slot goes on.
      if (!selector.AnySlot && selector.Slot != Index)
        return this;

      // Matching every item and every rank empties the slot: all items move to the list and null
      // signals that nothing remains.
      if (selector.AnyItem && selector.AnyRank)
      {
        list.AddRange(Items);
        return null;
      }

      // Items is copied first, because RemoveAt returns a new array while this slot keeps its own
      // items.
      CompositionItem[] array = Items.Duplicate();
      // Guids, when given, take precedence over the name and rank filters.
      if (selector.Guids is null)
      {
        for (int i = 0; i < array.Length; i++)
        {
          if (array[i].Nomen.Name.WildcardMatch(selector.Item)
            && (selector.AnyRank || selector.Rank == array[i].Nomen.Rank))
          {
            list.Add(array[i]);
            array = array.RemoveAt(i);
            // After a removal the next item has shifted into position i, so the index steps back
            // to check it.
            i--;
          }
        }
      }
      else
      {
        for (int i = 0; i < array.Length; i++)
        {
          if (selector.Guids.Contains(array[i].Id))
          {
            list.Add(array[i]);
            array = array.RemoveAt(i);
            i--;
          }
        }
      }

      // A slot left with no items is reported as null, matching the AnySlot-and-AnyItem case
      // above.
      if (array.Length == 0)
        return null;

      return new CompositionSlot(Index, array);
    }

    /// <summary>
    /// Inserts a single item into this slot if it has its <see cref="Nomenclature.Slot"/> index equal to <see cref="Index"/>.
    /// </summary>
    /// <param name="item">The item to insert.</param>
    /// <returns>A new slot instance with added item.</returns>
    /// <exception cref="ArgumentException">If the <paramref name="item"/> has its slot index different from this instance.</exception>
    public CompositionSlot Insert(CompositionItem item)
    {
      if (item.Nomen.Slot != Index)
      {
        throw new ArgumentException(
          $"'{item.Nomen}' cannot be inserted into a slot with index '{Index}'.");
      }

      if (Items.Length == 0)
        return new CompositionSlot(Index, item);

      // BinarySearch only works because Items is kept sorted by _comparer; Insert and Sort both
      // preserve that order.
      var index = Array.BinarySearch(Items, item, _comparer);
      // A non-negative result means an item comparing equal already exists, and the comparer
      // breaks ties by Id, so this is the same item.
      if (index >= 0)
      {
        throw new ArgumentException(
          $"Slot at index '{Index}' already has an item called '{item.Nomen}'."
        );
      }

      // The complement of a negative search result is the insertion point, for example -3 becomes
      // 2.
      return new CompositionSlot(Index, Items.Insert(~index, item));
    }

    /// <summary>
    /// Returns a new <see cref="CompositionSlot"/> where all the <see cref="CompositionItem"/>s with matching
    /// <see cref="Nomenclature.Rank"/> and <see cref="Nomenclature.Index"/> are sorted based on the <paramref name="selector"/>.
    /// </summary>
    /// <param name="selector">The items to sort.</param>
    /// <param name="replacement">A replacement name.</param>
    /// <returns>A new <see cref="CompositionSlot"/> where items are sorted based on input arguments.</returns>
    internal CompositionSlot Sort(Selector selector, string replacement)
    {
      // Sorting needs a named item; an any-item selector leaves the slot as it is.
      if (selector.AnyItem)
        return this;
      if (!selector.AnySlot && selector.Slot != Index)
        return this;

      CompositionItem[] array = new CompositionItem[Items.Length];
      for (int i = 0; i < Items.Length; i++)
        array[i] = Items[i].Sort(selector, replacement);

      // Each item may change its sort key in Sort, so the array is resorted to restore the order
      // Insert relies on.
      Array.Sort(array, _comparer);
      return new CompositionSlot(Index, array);
    }


    static readonly ItemComparer _comparer = new ItemComparer();
    sealed class ItemComparer : IComparer<CompositionItem>
    {
      int IComparer<CompositionItem>.Compare(CompositionItem x, CompositionItem y)
      {
        // Descending sort by rank.
        int rx = (int)x.Nomen.Rank;
        int ry = (int)y.Nomen.Rank;
        // Comparing ry to rx reverses the order, so higher ranks come first.
        int rs = ry.CompareTo(rx);
        if (rs != 0)
          return rs;

        // Normal, ordinal sort by sort key.
        string sx = x.Nomen.SortKey;
        string sy = y.Nomen.SortKey;
        // Ordinal comparison keeps the order independent of the current culture.
        int ss = string.CompareOrdinal(sx, sy);
        if (ss != 0)
          return ss;

        // Compare by item Guid to introduce stability in sorting.
        return x.Id.CompareTo(y.Id);
      }
    }

    /// <summary>
    /// Index of the composition section.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Composition items for this section. The list can be empty, but it cannot be <c>null</c>.
    /// </summary>
    public CompositionItem[] Items { get; }
  }
}
