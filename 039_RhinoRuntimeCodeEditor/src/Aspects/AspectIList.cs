/*
 * Lets code that only knows the non-generic IList read a typed list by answering each read from
 * the wrapped TList. Object arguments are type-tested against T before any lookup.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that wraps a list.
/// </summary>
public abstract class AspectIList<TList, T>
  : Aspect, IList
  where TList : IList<T>
{
  /// <summary>
  /// Set once by the constructor; every count, index, lookup and enumeration goes to it.
  /// </summary>
  protected readonly TList m_items;
  /// <summary>
  /// Created for each instance and returned as SyncRoot; nothing here locks on it.
  /// </summary>
  protected readonly object m_sync = new();

  object ICollection.SyncRoot => m_sync;
  int ICollection.Count => m_items.Count;

  bool IList.IsReadOnly => false;
  bool IList.IsFixedSize => false;
  bool ICollection.IsSynchronized => false;

  object? IList.this[int index]
  {
    get => m_items[index];
    set { }
  }

  protected AspectIList(TList list)
  {
    m_items = list;
  }

  bool IList.Contains(object? value)
  {
    // A null or non-T value can't be in the list, so false is returned without asking it.
    if (value is T item)
      return m_items.Contains(item);
    return false;
  }

  int IList.IndexOf(object? value)
  {
    // Uses the same type test as Contains, so null or a non-T value gives -1.
    if (value is T item)
      return m_items.IndexOf(item);
    return -1;
  }

  void IList.Clear()
  { }

  void IList.Insert(int index, object? value)
  { }

  void IList.Remove(object? value)
  { }

  void IList.RemoveAt(int index)
  { }

  void ICollection.CopyTo(Array array, int index)
  {
    if (array is T[] typedArray)
    {
      m_items.CopyTo(typedArray, index);
      return;
    }
  }

  int IList.Add(object? value)
  {
    return -1;
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return m_items.GetEnumerator();
  }
}
