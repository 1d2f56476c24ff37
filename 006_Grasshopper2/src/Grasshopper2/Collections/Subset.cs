/*
 * Presents a read-only selection of an array's elements through a list of positions, which the
 * constructor checks to be in range, sorted and distinct. The indexer and the nested enumerator
 * turn a subset position into an array position and then read the element. SubsetIndex maps the
 * other way with a linear scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper2.Collections
{
  public sealed class Subset<T> : IEnumerable<T>
  {
    class Enumerator : IEnumerator<T>
    {
      private readonly Subset<T> _subset;
      private int _index;

      public Enumerator(Subset<T> subset)
      {
        _subset = subset;
        _index = -1;
      }

      public void Reset()
      {
        _index = -1;
      }

      public void Dispose()
      {
        // Disposing only rewinds the position; there is nothing else to release.
        _index = -1;
      }

      public bool MoveNext()
      {
        _index++;
        return _index < _subset.Length;
      }

      public T Current => _subset[_index];
      object IEnumerator.Current => Current;
    }

    public Subset(T[] array, int[] indices)
    {
      if (array is null)
        throw new ArgumentNullException(nameof(array));
      if (indices is null)
        throw new ArgumentNullException(nameof(indices));

      for (int i = 0; i < indices.Length; i++)
      {
        if (indices[i] < 0 || indices[i] >= array.Length)
          throw new ArgumentException("Subset index may not exceed array dimensions.");
      }

      for (int i = 0; i < indices.Length - 1; i++)
      {
        if (indices[i] > indices[i + 1])
        {
          // Sorting happens in place on the caller's array, which is then kept as Indices, so the
          // caller sees the reordering.
          System.Array.Sort(indices);
          break;
        }
      }

      // After sorting, equal indices sit next to each other, so one neighbour pass finds them: {3,
      // 1, 3} becomes {1, 3, 3} and throws.
      for (int i = 0; i < indices.Length - 1; i++)
      {
        if (indices[i] == indices[i + 1])
          throw new ArgumentException("A subset may not contain the same value more than once.");
      }

      Array = array;
      Indices = indices;
    }

    public T this[int index]
    {
      get
      {
        return Array[Indices[index]];
      }
    }

    public T[] Array { get; }

    public IReadOnlyList<int> Indices { get; }

    public int Length => Indices.Count;

    public int ArrayIndex(int subsetIndex)
    {
      return Indices[subsetIndex];
    }

    public int SubsetIndex(int arrayIndex)
    {
      // Returns -1 both for positions outside the array and for positions that are not selected.
      if (arrayIndex < 0 || arrayIndex >= Array.Length)
        return -1;

      for (int i = 0; i < Indices.Count; i++)
      {
        if (Indices[i] == arrayIndex)
          return i;
      }

      return -1;
    }

    public bool IsPartOfSubset(int arrayIndex)
    {
      return SubsetIndex(arrayIndex) >= 0;
    }

    public IEnumerable<T> SubsetItems
    {
      get
      {
        for (int i = 0; i < Indices.Count; i++)
          yield return Array[Indices[i]];
      }
    }

    public IEnumerator<T> GetEnumerator()
    {
      return new Enumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
