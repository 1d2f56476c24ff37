using System;
using System.Collections.Generic;
using System.Diagnostics;

using Grasshopper.Extensions;

namespace Grasshopper.Data.Mapping
{
  /// <summary>
  /// Represents an array of integers that sum to a specific target.
  /// </summary>
  [DebuggerDisplay("{Description} = {Sum}")]
  public class Sequence
  {
    #region [fields     ]
    private readonly int[] _elements;
    #endregion
    #region [constructor]
    /// <summary>
    /// The array is kept without copying, so callers must pass a buffer they no longer modify;
    /// Cascade and GenerateAllSequences always pass fresh arrays.
    /// </summary>
    private Sequence(int[] elements)
    {
      if (elements == null) { throw new ArgumentNullException(nameof(elements)); }
      if (elements.Length == 0) { throw new ArgumentException($"{nameof(elements)} must contain at least one value."); }

      _elements = elements;
    }
    #endregion
    #region [interface  ]
    /// <summary>
    /// Generates all sequences that sum to <paramref name="target"/>.
    /// </summary>
    /// <param name="count">The number of integers allowed in the sequence.</param>
    /// <param name="target">The integer to reach using a sum inside of said sequence.</param>
    /// <returns>A collection of <see cref="Sequence"/> objects that refresent all possible ways to generate the 
    /// <paramref name="target"/> number using only exactly <paramref name="count"/> integers. </returns>
    /// <exception cref="ArgumentException">
    /// Thrown whenever <paramref name="count"/> is a non-positive integer i.e. <paramref name="count"/> is smaller
    /// than 1 where <paramref name="target"/> is the intended argument; or if <paramref name="target"/> is less
    /// than <paramref name="count"/>.
    /// </exception>
    public static Sequence[] GenerateAllSequences(int count, int target)
    {
      if (count <= 0) { throw new ArgumentException($"{nameof(count)} must be a positive integer"); }
      // Every part is at least 1, so a target below count has no valid split; count 3, target 2 is
      // rejected.
      if (target < count) { throw new ArgumentException($"{nameof(target)} must be bigger than or equal to the count"); }

      var buffer = new int[count];
      for (int i = 0; i < count; i++) { buffer[i] = 1; }
      // The start puts all surplus in the first slot: count 3, target 6 gives 4+1+1.
      buffer[0] = target - (count - 1);

      // Create our first Sequence to use.
      var sequence = new Sequence(buffer);

      // Run over the full list and generate all sequences.
      var result = new List<Sequence>();
      // Cascade returns null once no move remains, which ends the enumeration; every step
      // preserves the sum.
      while (sequence != null)
      {
        result.Add(sequence);
        // Each step moves a unit rightward, so 4+1+1 is followed by 3+2+1, then 2+2+2.
        sequence = sequence.Cascade();
      }

      // Return the list.
      return result.ToArray();
    }
    /// <summary>
    /// Gets the current sum of all values in this Sequence.
    /// </summary>
    public int Sum
    {
      get
      {
        int result = 0;
        for (int i = 0; i < _elements.Length; i++) { result += _elements[i]; }
        return result;
      }
    }
    /// <summary>
    /// Gets a human-readable description of the current Sequence.
    /// </summary>
    public string Description
    {
      get
      {
        string result = _elements[0].ToString();
        for (int i = 1; i < _elements.Length; i++) { result += "+" + _elements[i].ToString(); }

        return result;
      }
    }
    /// <summary>
    /// Returns a copy of the internal array as a raw buffer.
    /// </summary>
    /// <returns>An array of integers.</returns>
    public int[] ToArray() => _elements.Duplicate();
    /// <summary>
    /// Prepares a new sequence, one step along the linear vector from the vertex defined by the sequence.
    /// </summary>
    /// <returns>A new <see cref="Sequence"/> whose elements are one integer step along the line of its 
    /// target value that is defined as the sum of the sequence.
    /// Returns null whenever no sequences exist that sum to the target.</returns>
    public Sequence Cascade()
    {
      // Take a copy of the current values.
      var buffer = ToArray();

      // Run over the list. If we find two integers that differ by more than 1, we can safely
      // pull one down and push one up. For 5:1 this works. For 6:1 this fails.
      for (int i = 0; i < buffer.Length - 1; i++)
      {
        int current = buffer[i];
        int next = buffer[i + 1];

        // Increment / decrement in any place where the value is one bigger than the successor.
        if (current > next + 1)
        {
          // The gap exceeds 1, so the pair stays non-increasing after moving one unit: 4,1 becomes
          // 3,2.
          buffer[i]--;
          buffer[i + 1]++;

          return new Sequence(buffer);
        }
        // If we find a value that is exactly one bigger than its successor, look for the next index we're allowed to increase.
        else if (current == next + 1)
        {
          // A gap of exactly 1 would invert the pair if moved directly, so the unit is instead
          // sent to the first later slot that still lies below its predecessor.
          for (int j = (i + 1); j < buffer.Length - 1; j++)
          {
            int curJ = buffer[j];
            int nexJ = buffer[j + 1];

            // Once we find such a pair, shift the decrement to the current i (shifting it from one we're incrementing towards the end of the list
            // without skipping indices) and increasing the j-th value of the sequence by one.
            if (curJ > nexJ)
            {
              buffer[i]--;
              // For 3,2,1 with i 0 and j 1, this gives 2,2,2; the skipped middle slot keeps its
              // value.
              buffer[j + 1]++;

              return new Sequence(buffer);
            }
          }
        }
      }

      // We've run out of allowable values. Return null.
      return null;
    }
    #endregion
  }
}
