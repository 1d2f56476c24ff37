// Stand-in for the host SDK: Rhino.Collections.RhinoList<T> (a growable list with First/Last accessors).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Collections
{
  [Serializable]
  public class RhinoList<T> : IList<T>, IReadOnlyList<T>
  {
    readonly List<T> m_items;

    public RhinoList() { m_items = new List<T>(); }
    /// <summary>
    /// A negative capacity is clamped to 0 in this stub, where RhinoCommon's RhinoList throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public RhinoList(int initialCapacity) { m_items = new List<T>(Math.Max(0, initialCapacity)); }
    /// <summary>
    /// A null collection gives an empty list in this stub, where RhinoCommon's RhinoList throws
    /// ArgumentNullException.
    /// </summary>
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
    public bool Remove(T item) => m_items.Remove(item);
    public void RemoveAt(int index) => m_items.RemoveAt(index);
    public void Clear() => m_items.Clear();
    public bool Contains(T item) => m_items.Contains(item);
    public int IndexOf(T item) => m_items.IndexOf(item);
    public void Reverse() => m_items.Reverse();
    public T[] ToArray() => m_items.ToArray();
    public void CopyTo(T[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();

    bool ICollection<T>.IsReadOnly => false;
  }
}
