using System;
using System.Collections.Generic;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Represents a simple immutable list of objects.
  /// </summary>
  public sealed class SimpleImmutableList<T>
  {
    readonly List<T> _list;

    /// <summary>
    /// Create the default, empty, list object.
    /// </summary>
    public SimpleImmutableList()
    {
      _list = new List<T>();
      Count = 0;
    }

    /// <summary>
    /// Private constructor.
    /// </summary>
    SimpleImmutableList(List<T> list, int count)
    {
      // A view may cover fewer elements than its backing list, never more, because other views can
      // share and extend the same list.
      if (count > list.Count)
        throw new ArgumentException("Count may not exceed the size of the list.");

      _list = list;
      Count = count;
    }

    /// <summary>
    /// The number of items in the list.
    /// This count number is the effective count and measured at the point of list creation.
    /// Others may be using the larger backing list for other things, but they will
    /// only ever have created a larger backing list. The smaller count of items in the list
    /// will never change. Once items are removed, or capacity is added, new backing lists are created.
    /// </summary>
    public int Count
    {
      get;
    }

    /// <summary>
    /// Get the item at index.
    /// </summary>
    public T this[int index]
    {
      get
      {
        if (index < 0 || index >= Count)
          throw new IndexOutOfRangeException();

        return _list[index];
      }
    }

    /// <summary>
    /// Add item to list.
    /// </summary>
    public SimpleImmutableList<T> Add(T item)
    {
      // Locking the shared backing list keeps two views that share it from appending to it at the
      // same time.
      lock (_list)
      {
        // Plain case, add to end.
        if (_list.Count == Count)
        {
          _list.Add(item);
          return new SimpleImmutableList<T>(_list, Count + 1);
        }

        // Backing list is larger than current list.
        List<T> list = _list.GetRange(0, Count);
        list.Add(item);
        return new SimpleImmutableList<T>(list, Count + 1);
      }
    }

    /// <summary>
    /// Add multiple items.
    /// </summary>
    public SimpleImmutableList<T> AddRange(IEnumerable<T> items)
    {
      lock (_list)
      {
        // Plain case, add to end.
        if (_list.Count == Count)
        {
          _list.AddRange(items);
          // The new count is the backing list's full length, which now includes the appended
          // items.
          return new SimpleImmutableList<T>(_list, _list.Count);
        }

        // Backing list is larger than current list.
        List<T> list = _list.GetRange(0, Count);
        list.AddRange(items);
        return new SimpleImmutableList<T>(list, list.Count);
      }
    }

    public SimpleImmutableList<T> RemoveAt(int index)
    {
      // Legacy behaviour:
      if (index < 0 || index >= Count)
        throw new IndexOutOfRangeException();

      // Special, plain case.
      if (Count == 1)
        return new SimpleImmutableList<T>();

      lock (_list)
      {
        // Removal always copies, because shifting elements in a shared list would change what
        // other views see.
        List<T> list = _list.GetRange(0, Count);
        list.RemoveAt(index);
        return new SimpleImmutableList<T>(list, Count - 1);
      }
    }

    public SimpleImmutableList<T> SetItem(int index, T item)
    {
      if (index < 0 || index >= Count)
        throw new IndexOutOfRangeException();

      // Plain case.
      if (Count == 1)
        return new SimpleImmutableList<T>(new List<T>() { item }, 1);

      lock (_list)
      {
        // Replacement copies too, so the old view keeps its original item.
        List<T> list = _list.GetRange(0, Count);
        list[index] = item;
        return new SimpleImmutableList<T>(list, Count);
      }
    }

    /// <summary>
    /// A convenience method for getting the items in a list from front to back.
    /// </summary>
    public IEnumerable<T> Forwards
    {
      get
      {
        // Iteration is bounded by this view's count, not the backing list's length, so items
        // appended by other views stay hidden.
        for (int i = 0; i < Count; i++)
          yield return _list[i];
      }
    }

    /// <summary>
    /// A convenience method for getting the items in a list from back to front.
    /// </summary>
    public IEnumerable<T> Backwards
    {
      get
      {
        for (int i = Count - 1; i >= 0; i--)
          yield return _list[i];
      }
    }
  }
}
