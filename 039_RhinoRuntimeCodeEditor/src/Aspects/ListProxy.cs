/*
 * Wraps a typed list behind the non-generic IList and IEnumerable<T>, so one list can be handed to
 * code expecting either interface. Count, indexing, lookup, copying and enumeration all read
 * m_items. The IList write members leave the list unchanged, and Add reports -1.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  using JetBrains.Annotations;
  using Serialization;

  public abstract class ListProxy<TList, T>
    : Aspect, IList, IEnumerable<T>

    where TList : IList<T>
  {
    #region Fields

    protected readonly TList m_items;
    protected readonly object m_sync = new object();

    #endregion

    #region Interface

    object ICollection.SyncRoot => m_sync;
    int ICollection.Count => m_items.Count;
    
    bool IList.IsReadOnly => false;
    bool IList.IsFixedSize => false;
    bool ICollection.IsSynchronized => false;

    object IList.this[int index]
    {
      get => m_items[index];
      set { }
    }
    
    bool IList.Contains(object value)
    {
      // Values of another type are reported as absent instead of being cast.
      if (value is T t)
        return m_items.Contains(t);

      return false;
    }
    int IList.IndexOf(object value)
    {
      if (value is T t)
        return m_items.IndexOf(t);

      return -1;
    }

    void IList.Clear() { }
    void IList.Insert(int index, object value) { }
    void IList.Remove(object value) { }
    void IList.RemoveAt(int index) { }

    void ICollection.CopyTo(System.Array array, int index)
    {
      // Copies only into a T[]; arrays of any other element type are left untouched.
      if (array is T[] list)
        m_items.CopyTo(list, index);
    }
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => m_items.GetEnumerator();

    int IList.Add(object value) => -1;

    #endregion

    #region Constructors

    protected ListProxy(TList list) : base() => m_items = list;

    #endregion
  }
}
