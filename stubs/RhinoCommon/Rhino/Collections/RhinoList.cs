// Stand-in for the host SDK: Rhino.Collections.RhinoList<T> (a growable list with First/Last accessors).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Collections
{
  [Serializable]
  public class RhinoList<T> : IList<T>, IReadOnlyList<T>, IList
  {
    readonly List<T> m_items;

    public RhinoList() { m_items = new List<T>(); }
    public RhinoList(int initialCapacity) { m_items = new List<T>(Math.Max(0, initialCapacity)); }
    public RhinoList(IEnumerable<T> collection) { m_items = collection == null ? new List<T>() : new List<T>(collection); }

    public int Count => m_items.Count;
    public int Capacity { get => m_items.Capacity; set => m_items.Capacity = value; }

    public T this[int index] { get => m_items[index]; set => m_items[index] = value; }

    public T First
    {
      get => m_items.Count == 0 ? default : m_items[0];
      set { if (m_items.Count == 0) m_items.Add(value); else m_items[0] = value; }
    }

    public T Last
    {
      get => m_items.Count == 0 ? default : m_items[m_items.Count - 1];
      set { if (m_items.Count == 0) m_items.Add(value); else m_items[m_items.Count - 1] = value; }
    }

    public void Add(T item) => m_items.Add(item);
    public void AddRange(IEnumerable<T> collection) => m_items.AddRange(collection);
    public void Insert(int index, T item) => m_items.Insert(index, item);
    public void InsertRange(int index, IEnumerable<T> collection) => m_items.InsertRange(index, collection);
    public bool Remove(T item) => m_items.Remove(item);
    public void RemoveAt(int index) => m_items.RemoveAt(index);
    public void RemoveRange(int index, int count) => m_items.RemoveRange(index, count);
    public int RemoveAll(Predicate<T> match) => m_items.RemoveAll(match);
    public void Clear() => m_items.Clear();
    public bool Contains(T item) => m_items.Contains(item);
    public int IndexOf(T item) => m_items.IndexOf(item);
    public void Reverse() => m_items.Reverse();
    public void Sort() => m_items.Sort();
    public void Sort(Comparison<T> comparison) => m_items.Sort(comparison);
    public T[] ToArray() => m_items.ToArray();
    public void CopyTo(T[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();

    bool ICollection<T>.IsReadOnly => false;
    bool IList.IsReadOnly => false;
    bool IList.IsFixedSize => false;
    bool ICollection.IsSynchronized => false;
    object ICollection.SyncRoot => ((ICollection)m_items).SyncRoot;
    object IList.this[int index] { get => m_items[index]; set => m_items[index] = (T)value; }
    int IList.Add(object value) { m_items.Add((T)value); return m_items.Count - 1; }
    bool IList.Contains(object value) => value is T t && m_items.Contains(t);
    int IList.IndexOf(object value) => value is T t ? m_items.IndexOf(t) : -1;
    void IList.Insert(int index, object value) => m_items.Insert(index, (T)value);
    void IList.Remove(object value) { if (value is T t) m_items.Remove(t); }
    void ICollection.CopyTo(Array array, int index) => ((ICollection)m_items).CopyTo(array, index);
  }
}
