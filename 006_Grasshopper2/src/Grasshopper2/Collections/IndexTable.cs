using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Collections
{
  // ReSharper disable InconsistentNaming

  /// <summary>
  /// Represents an expanding array.
  /// </summary>
  /// <remarks>
  /// <para>
  /// A conventional array in .NET does not allow for negative indexing. In, for example, geometry, an array index is
  /// often related to a unique object identifier. In some cases, we formerly constructed a custom class wherein we
  /// numbered data from 0 to positive infinity, and then from -1 to negative infinity, usually by mapping one to
  /// positive integers and another to negative integers. In other cases we used dictionaries with integer keys, but
  /// these are ill-suited for data with relatively continuous indexing and no value over existing array.
  /// </para>
  /// <para>
  /// This class encapsulates that operation as an alternative to the conventional array, with probably less overhead
  /// than a dictionary.
  /// </para>
  /// </remarks>
  /// <typeparam name="T">
  /// The type of data stored within the table.
  /// </typeparam>
  public sealed class IndexTable<T>
  {
    /// <summary>
    /// Index i &gt;= 0 lives at _posT[i]; index i &lt; 0 lives at _negT[-i], so slot 0 of the
    /// negative arrays never maps to any index.
    /// </summary>
    private T[] _posT;
    private T[] _negT;

    /// <summary>
    /// Occupancy flags run parallel to the value arrays and always have the same length; a stored
    /// default value still counts as present.
    /// </summary>
    private bool[] _posN;
    private bool[] _negN;

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexTable{T}"/>.
    /// </summary>
    public IndexTable()
    {
      WipeAll();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexTable{T}"/> with an initial size range.
    /// </summary>
    public IndexTable(int initialLowest, int initialHighest)
    {
      // The bounds may be passed in either order. A range of (-3, 5) gives a negative array of
      // length 3, which covers -1 and -2 only, and a positive array of length 5, which covers
      // 0..4.
      Maths.Sort(ref initialLowest, ref initialHighest);

      if (initialLowest < 0)
      {
        _negT = new T[-initialLowest];
        _negN = new bool[-initialLowest];
      }
      else
      {
        _negT = new T[0];
        _negN = new bool[0];
      }

      if (initialHighest > 0)
      {
        _posT = new T[initialHighest];
        _posN = new bool[initialHighest];
      }
      else
      {
        _posT = new T[0];
        _posN = new bool[0];
      }
    }

    /// <summary>
    /// Replaces both halves wholesale, then rebuilds Count from the occupancy flags, because Count
    /// is not part of the stored data.
    /// </summary>
    public void Restore(IReader reader, Func<IReader, T> restoreT)
    {
      Restore(reader, restoreT, out _posT, out _posN, '+');
      Restore(reader, restoreT, out _negT, out _negN, '-');

      Count = 0;
      for (int i = 0; i < _posN.Length; i++)
        if (_posN[i])
          Count++;

      for (int i = 0; i < _negN.Length; i++)
        if (_negN[i])
          Count++;
    }
    /// <summary>
    /// A missing or non-positive "n+"/"n-" length gives empty arrays. Item nodes that are absent
    /// are read back as empty slots, which mirrors Store writing occupied slots only.
    /// </summary>
    private static void Restore(IReader reader, Func<IReader, T> restoreT, out T[] t, out bool[] n, char id)
    {
      var nLength = reader.TryRead($"n{id}", -1);
      if (nLength <= 0)
      {
        t = new T[0];
        n = new bool[0];
        return;
      }

      // On the array path the lengths come from the stored arrays themselves, not from nLength.
      if (reader.SupportsArray<T>())
      {
        n = reader.BooleanArray($"Nulls{id}");
        t = reader.GenericArray<T>($"Items{id}");
      }
      else
      {
        t = new T[nLength];
        n = new bool[nLength];

        // IStorable items go through the reader's own storable support, and restoreT is not called
        // for them.
        if (typeof(T).IsKindOf(typeof(IStorable)))
        {
          for (int i = 0; i < nLength; i++)
          {
            if (reader.HasNode(new Name($"i{id}", i)))
            {
              n[i] = true;
              t[i] = (T) reader.Storable(new Name($"i{id}", i));
            }
            else
            {
              n[i] = false;
              t[i] = default;
            }
          }
        }
        else
        {
          for (int i = 0; i < nLength; i++)
          {
            if (reader.HasNode(new Name($"i{id}", i)))
            {
              n[i] = true;
              t[i] = restoreT(reader.FindReader(new Name($"i{id}", i)));
            }
            else
            {
              n[i] = false;
              t[i] = default;
            }
          }
        }
      }
    }

    public void Store(IWriter writer, Action<IWriter, T> storeT)
    {
      Store(writer, storeT, _posT, _posN, '+');
      Store(writer, storeT, _negT, _negN, '-');
    }
    /// <summary>
    /// An empty half writes nothing at all, not even its length, and Restore treats the missing
    /// length as empty.
    /// </summary>
    private static void Store(IWriter writer, Action<IWriter, T> storeT, T[] t, bool[] n, char id)
    {
      if (t.IsNullOrEmpty())
        return;

      writer.Integer32($"n{id}", t.Length);

      if (writer.SupportsArray<T>())
      {
        writer.BooleanArray($"Nulls{id}", n);
        writer.GenericArray($"Items{id}", t);
      }
      else if (typeof(T).IsKindOf(typeof(IStorable)))
      {
        for (int i = 0; i < t.Length; i++)
        {
          if (n[i])
            writer.Storable(new Name($"i{id}", i), (IStorable) t[i]);
        }
      }
      else
      {
        for (int i = 0; i < t.Length; i++)
        {
          if (n[i])
            storeT(writer.CreateWriter(new Name($"i{id}", i)), t[i]);
        }
      }
    }

    /// <summary>
    /// Gets the total number of non-null elements in the table.
    /// </summary>
    public int Count { get; private set; }

    /// <summary>
    /// Determines whether the current table contains a specific index.
    /// </summary>
    public bool Contains(int index)
    {
      // IsValidIndex returns -1 for a negative slot, 1 for a positive slot and 0 when out of
      // range, so an index beyond the arrays reports false instead of throwing.
      if (IsValidIndex(index) == -1) return _negN[-index];
      if (IsValidIndex(index) == 1) return _posN[index];
      return false;
    }

    public T this[int index]
    {
      get
      {
        switch (IsValidIndex(index))
        {
          // Reading an index that is unset or out of range yields default(T); it never throws.
          case 0: return default;
          case -1: return _negT[-index];
          case 1: return _posT[index];
          default: return default;
        }
      }
    }

    private int IsValidIndex(int index)
    {
      // Indices within 10 of either int limit count as out of range. Among other things this keeps
      // -index from overflowing at int.MinValue.
      if (index < int.MinValue + 10)
        return 0;

      if (index > int.MaxValue - 10)
        return 0;

      if (index < 0)
      {
        if (-index >= _negT.Length)
          return 0;

        return -1;
      }

      if (index >= _posT.Length)
        return 0;

      return 1;
    }

    /// <summary>
    /// Gets an enumerable lists of all non-null elements in table. This begins at Infinity and ends at -Infinity (or at
    /// their respective limits).
    /// </summary>
    public IEnumerable<T> All
    {
      get
      {
        // Walks from the most negative index up towards -1, then from 0 upwards, so values come
        // out in ascending index order. The loop stops before i = 0 because slot 0 of the negative
        // half is unused.
        for (var i = _negT.Length - 1; i > 0; i--)
          if (_negN[i])
            yield return _negT[i];

        for (var i = 0; i < _posT.Length; i++)
          if (_posN[i])
            yield return _posT[i];
      }
    }

    /// <summary>
    /// Gets an enumerable list of index/value pairs. Index is the key and is not guaranteed to be consecutive for each
    /// pair.
    /// </summary>
    public IEnumerable<KeyValuePair<int, T>> AllPairs
    {
      get
      {
        for (var i = _negT.Length - 1; i > 0; i--)
          if (_negN[i])
            yield return new KeyValuePair<int, T>(-i, _negT[i]);

        for (var i = 0; i < _posT.Length; i++)
          if (_posN[i])
            yield return new KeyValuePair<int, T>(i, _posT[i]);
      }
    }

    /// <summary>
    /// Gets the lowest unused index greater than or equal to zero.
    /// </summary>
    public int LowestPositiveUnusedIndex
    {
      get
      {
        for (var i = 0; i < _posT.Length; i++)
          if (!_posN[i])
            return i;

        // When every positive slot is in use, the next index is one past the end: length 4, all
        // full, gives 4.
        return _posT.Length;
      }
    }

    /// <summary>
    /// Gets the highest unused index less than or equal to zero.
    /// </summary>
    public int HighestNegativeUnusedIndex
    {
      get
      {
        // Starts at 1 because index 0 belongs to the positive half. If nothing is free, returns
        // -length, which is at most -1, so the result is always negative.
        for (var i = 1; i < _negT.Length; i++)
          if (!_negN[i])
            return -i;

        return Math.Min(-_negT.Length, -1);
      }
    }

    /// <summary>
    /// Assigns a specific value at a given index. Throws an exception if there is already an object at the given index.
    /// </summary>
    public void Set(int index, T value)
    {
      // Capacity is grown before the check, so a failed Set still leaves the arrays enlarged.
      EnsureCapacity(index);
      if (Contains(index))
        throw new Exception($"Index '{index}' is already taken.");

      SetOrOverwrite(index, value);
    }

    /// <summary>
    /// Assigns a specific value at a given index if the index is empty.
    /// </summary>
    public void SetIfBlank(int index, T value)
    {
      if (Contains(index))
        return;

      SetOrOverwrite(index, value);
    }

    /// <summary>
    /// Assigns a specific value at a given index. Overwrites the existing object at that index if there is one.
    /// </summary>
    public void SetOrOverwrite(int index, T value)
    {
      // Growth is exact, to index+1, with no doubling. Writing far-off indices one at a time costs
      // a full copy on each write.
      EnsureCapacity(index);
      if (index < 0)
      {
        // Count only rises when a slot goes from empty to occupied; overwriting a value leaves
        // Count unchanged.
        if (!_negN[-index])
          Count++;
        _negT[-index] = value;
        _negN[-index] = true;
      }
      else
      {
        if (!_posN[index])
          Count++;

        _posT[index] = value;
        _posN[index] = true;
      }
    }

    private void EnsureCapacity(int index)
    {
      if (index < 0)
      {
        if (-index >= _negT.Length)
        {
          Array.Resize(ref _negT, (-index) + 1);
          Array.Resize(ref _negN, (-index) + 1);
        }
      }
      else
      {
        if (index >= _posT.Length)
        {
          Array.Resize(ref _posT, index + 1);
          Array.Resize(ref _posN, index + 1);
        }
      }
    }

    /// <summary>
    /// Removes all data from the table.
    /// </summary>
    public void WipeAll()
    {
      // Starts with four positive slots and no negative slots.
      _posT = new T[4];
      _posN = new bool[4];
      _negT = new T[0];
      _negN = new bool[0];

      Count = 0;
    }

    /// <summary>
    /// Removes the data at a specified index.
    /// </summary>
    public void Wipe(int index)
    {
      // Out-of-range indices fall through the switch and are ignored.
      switch (IsValidIndex(index))
      {
        case -1:
        {
          if (_negN[-index])
          {
            _negT[-index] = default;
            _negN[-index] = false;
            Count--;
          }

          break;
        }
        case 1:
        {
          if (_posN[index])
          {
            _posT[index] = default;
            _posN[index] = false;
            Count--;
          }

          break;
        }
      }
    }

    /// <summary>
    /// Resizes all arrays to the lowest possible (where most extreme items are non-null). Run this to save in memory
    /// usage after writing or reading by index.
    /// </summary>
    public void TrimExcess()
    {
      TrimArray(ref _posT, ref _posN);
      TrimArray(ref _negT, ref _negN);
    }
    /// <summary>
    /// Cuts each array back to its last occupied slot, or to zero length if none is occupied. The
    /// flag and value arrays are resized together so their lengths stay equal.
    /// </summary>
    private static void TrimArray(ref T[] array, ref bool[] nulls)
    {
      if (array.Length == 0)
        return;

      if (nulls.Last())
        return;

      for (var i = array.Length - 2; i >= 0; i--)
      {
        if (nulls[i])
        {
          Array.Resize(ref array, i + 1);
          Array.Resize(ref nulls, i + 1);
          return;
        }
      }

      Array.Resize(ref array, 0);
      Array.Resize(ref nulls, 0);
    }
  }

  // ReSharper restore InconsistentNaming
}
