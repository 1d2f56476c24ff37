using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// A StackedArray is a linear collection of data which explicitly denotes how many times
  /// each element appears in a collection. Consider the sequence {0, 0, 1, 2, 2, 3}.
  /// As a stacked array, that sequence is stored as {0, 1, 2, 3}, {2, 1, 2, 1}
  /// </summary>
  public sealed class StackedArray<T> : IEnumerable<T>
  {
    private readonly T[] _values;
    private readonly int[] _valence;

    /// <summary>
    /// The empty array gets an implied count of zero, which passes straight through without a
    /// recount.
    /// </summary>
    public StackedArray()
      : this(new T[0], new int[0], 0)
    {
    }

    public StackedArray(IEnumerable<T> values)
      : this(values, Comparer<T>.Default)
    {
    }

    public StackedArray(IEnumerable<T> values, IComparer<T> comparer)
      : this(values, (arg1, arg2) => comparer.Compare(arg1, arg2) == 0)
    {
    }

    /// <summary>
    /// Only neighbouring items are compared, so {1, 1, 2, 1} becomes {1, 2, 1} with valences {2, 1,
    /// 1}. Equal values that are not adjacent are never merged.
    /// </summary>
    public StackedArray(IEnumerable<T> values, Func<T, T, bool> comparer)
    {
      if (values is null)
        throw new ArgumentNullException(nameof(values));
      if (comparer is null)
        throw new ArgumentNullException(nameof(comparer));

      List<T> newValues = new List<T>();
      List<int> newValence = new List<int>();
      // The first item has nothing before it to compare with, so it only starts the first run.
      bool first = true;
      T lastValue = default;
      int valence = 0;

      foreach (var item in values)
      {
        if (first)
        {
          first = false;
          lastValue = item;
          valence = 1;
        }
        else if (comparer(lastValue, item))
          valence++;
        else
        {
          newValues.Add(lastValue);
          newValence.Add(valence);

          lastValue = item;
          valence = 1;
        }
      }

      // The last run is still open when the loop ends. It is zero only when the input was empty,
      // and in that case no run is written.
      if (valence > 0)
      {
        newValues.Add(lastValue);
        newValence.Add(valence);
      }

      _values = newValues.ToArray();
      _valence = newValence.ToArray();
      ImpliedCount = ComputeImpliedCount();
    }

    public StackedArray(IEnumerable<T> values, IEnumerable<int> valence)
    {
      if (values is null)
        throw new ArgumentNullException(nameof(values));
      if (valence is null)
        throw new ArgumentNullException(nameof(valence));

      var newValues = values.ToArray();
      var newValence = valence.ToArray();
      if (newValues.Length != newValence.Length)
        throw new ArgumentException("Value and Valence collections must have the same size.");
      // A zero valence would add an entry that takes up no implied index, so zero and negative
      // valences are both refused.
      if (newValence.Any(i => i <= 0))
        throw new ArgumentException("Valences must be strictly positive integers.");

      _values = newValues;
      _valence = newValence;
      ImpliedCount = ComputeImpliedCount();
    }

    /// <summary>
    /// Pass a negative impliedCount to have it recomputed from the valences. The arrays are stored
    /// as given, without copying.
    /// </summary>
    private StackedArray(T[] values, int[] valence, long impliedCount)
    {
      _values = values;
      _valence = valence;
      if (impliedCount < 0)
        ImpliedCount = ComputeImpliedCount();
      else
        ImpliedCount = impliedCount;
    }

    private long ComputeImpliedCount()
    {
      long impliedCount = 0;
      foreach (int val in _valence)
        impliedCount += val;

      return impliedCount;
    }

    /// <summary>
    /// Gets the number of actual values in this collection.
    /// </summary>
    public int Count => _values.Length;

    /// <summary>
    /// Gets the number of virtual values in this collection.
    /// This count takes the valence of each item into account.
    /// </summary>
    public long ImpliedCount { get; }

    public T Value(int index)
    {
      return _values[index];
    }

    public int Valence(int index)
    {
      return _valence[index];
    }

    /// <summary>
    /// This is a linear scan over the runs. With valences {2, 1, 2}, implied index 3 skips 2 and
    /// then 1, ending at actual index 2.
    /// </summary>
    private int ImpliedIndexToActualIndex(long index)
    {
      if (index < 0 || index >= ImpliedCount)
        throw new IndexOutOfRangeException("Index must be equal to or larger than zero and strictly less than the implied count of this stacked array.");

      int actualIndex = 0;
      for (int i = 0; i < _valence.Length; i++)
      {
        if (index < _valence[i]) break;
        else index -= _valence[i];

        actualIndex++;
      }

      return actualIndex;
    }

    /// <summary>
    /// Gets the value at an implied index.
    /// </summary>
    /// <param name="index">An implied index.</param>
    /// <returns>The value at the implied index.</returns>
    public T ImpliedValue(long index) => this[index];

    /// <summary>
    /// Gets the value at an implied index.
    /// </summary>
    /// <param name="index">An implied index.</param>
    /// <returns>The value at the implied index.</returns>
    public T this[long index]
    {
      get
      {
        var actual = ImpliedIndexToActualIndex(index);
        return _values[actual];
      }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Each value is yielded once for every unit of its valence, so the enumeration has
    /// ImpliedCount items.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
      for (int i = 0; i < _values.Length; i++)
      {
        for (int j = 0; j < _valence[i]; j++)
          yield return _values[i];
      }
    }
  }
}
