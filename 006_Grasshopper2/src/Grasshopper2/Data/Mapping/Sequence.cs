using System;
using System.Diagnostics;
using System.Collections.Generic;

using Grasshopper2.Extensions;

namespace Grasshopper2.Data.Mapping
{
  /// <summary>
  /// This class may generate Sequences.
  /// </summary>
  [DebuggerDisplay("{Description} = {Sum}")]
  public class Sequence
  {
    private readonly int[] _elements;
    /// <summary>
    /// Takes ownership of the array without copying; callers pass fresh arrays.
    /// </summary>
    private Sequence(int[] elements)
    {
      if (elements == null)
        throw new ArgumentNullException(nameof(elements));

      if (elements.Length == 0)
        throw new ArgumentException("elements must contain at least one value.");
      _elements = elements;
    }

    /// <summary>
    /// Create all possible sequences of a certain number of ones and a certain target.
    /// For example, 5 elements to the target 11 starts with:
    /// 7+1+1+1+1, 6+2+1+1+1, 5+3+1+1+1, etc.
    /// </summary>
    public static Sequence[] GenerateAllSequences(int count, int target)
    {
      if (count <= 0)
        throw new ArgumentException("count must be a positive integer");
      if (target < count)
        throw new ArgumentException("target must be bigger than or equal to the count");

      int[] initial = new int[count];

      for (int i = 0; i < count; i++)
        initial[i] = 1;

      // The first element takes the rest so the sum equals target, e.g. count 5, target 11 gives
      // 7+1+1+1+1.
      initial[0] = target - (count - 1);

      // Each following sequence comes from Cascade of the previous one until it returns null.
      Sequence? current = new Sequence(initial);

      var output = new List<Sequence>();

      while (current != null)
      {
        output.Add(current);
        current = current.Cascade();
      }

      return output.ToArray();
    }

    public int Sum
    {
      get
      {
        int sum = 0;
        for (int i = 0; i < _elements.Length; i++)
          sum += _elements[i];
        return sum;
      }
    }

    public string Description
    {
      get
      {
        // The constructor guarantees at least one element, so index 0 always exists.
        string output = _elements[0].ToString();
        for (int i = 1; i < _elements.Length; i++)
          output += "+" + _elements[i].ToString();
        return output;
      }
    }

    public int[] ToArray()
    {
      return _elements.Duplicate();
    }

    public Sequence? Cascade()
    {
      // Works on a copy so this sequence stays unchanged.
      int[] elements = ToArray();

      //As long as any of the elements is at least two bigger than its
      //successor, then we can cascade that.
      for (int i = 0; i < elements.Length - 1; i++)
      {
        int a = elements[i];
        int b = elements[i + 1];

        //Move one unit from this element to its successor.
        if (a > b + 1)
        {
          elements[i]--;
          elements[i + 1]++;
          return new Sequence(elements);
        }

        //We only need this special case. The latter chunk of the sequence is all packed, in
        //that case there probably is a valid sequence in the latter part of the sequence.
        if (a == b + 1)
        {
          for (int j = i + 1; j < elements.Length - 1; j++)
          {
            int c = elements[j];
            int d = elements[j + 1];

            if (c > d)
            {
              elements[i]--;
              elements[j + 1]++;
              return new Sequence(elements);
            }
          }
        }
      }

      // Null marks the end of the enumeration in GenerateAllSequences.
      return null;
    }
  }
}
