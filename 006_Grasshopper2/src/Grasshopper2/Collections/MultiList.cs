using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// <para>
  /// Represents a specialized list wherein the main collection consists of a collection of lists.
  /// </para>
  /// </summary>
  /// <typeparam name="T">The type of object items in each list.</typeparam>
  public class MultiList<T>
  {
    private readonly List<List<T>> _lists;
    /// <summary>
    /// _list is the current list that receives Add calls. It is always the last element of _lists,
    /// and _lists is never empty.
    /// </summary>
    private List<T> _list;

    #region construct

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiList{T}"/> with an empty list.
    /// </summary>
    public MultiList()
    {
      _lists = new List<List<T>>();
      _list = new List<T>();
      _lists.Add(_list);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiList{T}"/> with an initial empty list.
    /// </summary>
    /// <param name="initialCapacity">The initial capacity of the first list.</param>
    public MultiList(int initialCapacity)
    {
      _lists = new List<List<T>>();
      _list = new List<T>(initialCapacity);
      _lists.Add(_list);
    }

    #endregion

    /// <summary>
    /// Gets the number of lists in the multi-list.
    /// </summary>
    public int ListCount => _lists.Count;

    /// <summary>
    /// Gets the total number of items in all lists.
    /// </summary>
    public int ItemCount
    {
      get
      {
        var itemCount = 0;
        foreach (var list in _lists)
          itemCount += list.Count;

        return itemCount;
      }
    }

    /// <summary>
    /// Gets the number of items in the current list.
    /// </summary>
    public int CurrentCount => _list.Count;

    /// <summary>
    /// Gets the number of empty lists.
    /// </summary>
    public int EmptyLists
    {
      get
      {
        var emptyCount = 0;
        foreach (var list in _lists)
          if (list.Count == 0)
            emptyCount++;

        return emptyCount;
      }
    }

    /// <summary>
    /// Gets a specific list given its index.
    /// </summary>
    public List<T> this[int index] => _lists[index];

    /// <summary>
    /// Adds an item to the end of the current list.
    /// </summary>
    public void Add(T item)
    {
      _list.Add(item);
    }

    /// <summary>
    /// Adds a collection of items to the end of the current list.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
      _list.AddRange(items);
    }

    /// <summary>
    /// Begins a new list if the current list is occupied. Otherwise, nothing is changed.
    /// </summary>
    public void BeginNewList()
    {
      // An empty current list is reused, so BeginNewList never creates consecutive empty lists.
      if (_list.Count == 0)
        return;

      _list = new List<T>();
      _lists.Add(_list);
    }

    /// <summary>
    /// Splits the lists into sub-lists based on a predicate that accepts each pair of items.
    /// </summary>
    public void SplitBetween(Func<T, T, bool> splittingDelegate)
    {
      if (splittingDelegate == null)
        throw new ArgumentNullException();

      // Lists are walked backwards. After a split, list++ makes the next step revisit the same
      // index, now holding q0, so one list can be split at several points. Within a list, the scan
      // from the end splits at the last matching pair first.
      for (var list = _lists.Count - 1; list >= 0; list--)
      {
        var queue = _lists[list];
        if (queue.Count < 2)
          continue;

        for (var k = queue.Count - 1; k > 0; k--)
        {
          if (!splittingDelegate(queue[k - 1], queue[k]))
            continue;

          queue.Split(k, out var q0, out var q1);
          _lists[list] = q0;
          _lists.Insert(list + 1, q1);

          list++;
          break;
        }
      }

      // Splitting may replace the last list, so the current list is re-pointed at the new tail.
      _list = _lists.Last();
    }

    /// <summary>
    /// Consolidates all lists into a single list.
    /// </summary>
    public void Flatten()
    {
      // Replaces every list with one combined list, which also becomes the current list.
      _list = new List<T>(ItemCount);

      foreach (var list in _lists)
        _list.AddRange(list);

      _lists.Clear();
      _lists.Add(_list);
    }

    /// <summary>
    /// Breaks all current lists into sub-lists with maximum length specified by the size parameter.
    /// </summary>
    public void Posterize(int size)
    {
      var newLists = new List<List<T>>();
      foreach (var data in _lists)
        newLists.AddRange(data.Posterize(size));

      _lists.Clear();
      _lists.AddRange(newLists);

      // Assumes the extension leaves at least one list; otherwise Last() has no element to return.
      _list = _lists.Last();
    }

    /// <summary>
    /// Gets an enumerable list of all items stored in all lists.
    /// </summary>
    public IEnumerable<T> Items
    {
      get
      {
        foreach (var list in _lists)
        foreach (var item in list)
          yield return item;
      }
    }
    /// <summary>
    /// Gets an enumerable list of all lists.
    /// </summary>
    public IEnumerable<List<T>> Lists
    {
      get
      {
        foreach (var list in _lists)
          yield return list;
      }
    }
  }
}
