/*
 * Splits a target length among items that each have a minimum, a maximum and an ideal size. Solve
 * spreads the remaining difference evenly over the items that can still grow (or shrink), clamping
 * each one. It repeats until the sum hits the target, nothing can move, or the step falls under
 * 0.001. Round then snaps the running totals to whole numbers, so the rounded sizes still add up
 * to the rounded total.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Extensions;
using static System.Math;

namespace Grasshopper.UI
{
  public sealed class StretchLayoutSolver
  {
    /// <summary>
    /// Three parallel lists that share the same index. _siz starts at the ideal sizes and is
    /// overwritten by Solve and Round.
    /// </summary>
    private readonly List<float> _min = new List<float>();
    private readonly List<float> _max = new List<float>();
    private readonly List<float> _siz = new List<float>();

    public int Count => _siz.Count;

    /// <summary>
    /// Negative inputs are raised to zero. min is not forced below max.
    /// </summary>
    public void Add(float min, float max, float ideal)
    {
      _min.Add(Max(0.0f, min));
      _max.Add(Max(0.0f, max));
      _siz.Add(Max(0.0f, ideal));
    }

    public float this[int index] => _siz[index];
    public float Solve(float target)
    {
      if (target < 0.0f)
      {
        throw new ArgumentException(
          "Target size must be a positive number.");
      }

      if (_siz.Count == 0)
      {
        // With no items, the whole target is reported as unfilled.
        return -target;
      }

      if (target.Equals(0.0f))
      {
        for (int i = 0; i < _siz.Count; i++)
        {
          _siz[i] = _min[i];
        }
        return Sum(_siz);
      }

      // Example with (min 0, max 50, ideal 10), (0, 100, 10) and target 140: delta 60 gives 50
      // (clamped) and 70; then only the second item moves, by 20, to 90; the sum is 140, so 0 is
      // returned.
      while (true)
      {
        var ss = Sum(_siz);

        if (ss.Equals(target))
        {
          return 0.0f;
        }

        var count = 0;
        var flags = new bool[_siz.Count];

        float delta;

          if (ss < target)
        {
          for (int i = 0; i < _siz.Count; i++)
          {
            if (_siz[i] < _max[i])
            {
              flags[i] = true;
              count++;
            }
          }
        }
        else
        {
          for (int i = 0; i < _siz.Count; i++)
          {
            if (_siz[i] > _min[i])
            {
              flags[i] = true;
              count++;
            }
          }
        }

        if (count == 0)
        {
          break;
        }

        delta = (target - ss) / count;

        if (Abs(delta) < 0.001)
        {
          break;
        }

        for (int i = 0; i < _siz.Count; i++)
        {
          if (flags[i])
          {
            _siz[i] = (_siz[i] + delta).Clip(_min[i], _max[i]);
          }
        }
      }

      // A positive result means the minimums overflow the target. A negative one means the
      // maximums fall short.
      return Sum(_siz) - target;
    }
    public void Round()
    {
      if (_siz.Count == 0)
      {
        return;
      }

      // Rounding the running edges, not each size, keeps the total. For example, 1.4, 1.4, 1.2
      // give running totals 1.4, 2.8, 4.0, which round to 1, 3, 4, so the sizes become 1, 2, 1.
      var trans = new float[_siz.Count];
      trans[0] = _siz[0];

      for (int i = 1; i < _siz.Count; i++)
      {
        trans[i] = trans[i - 1] + _siz[i];
      }

      for (int i = 0; i < trans.Length; i++)
      {
        trans[i] = (float)Math.Round(trans[i]);
      }

      _siz[0] = trans[0];

      for (int i = 1; i < _siz.Count; i++)
      {
        _siz[i] = trans[i] - trans[i - 1];
      }
    }

    private static float Sum(IReadOnlyList<float> widths)
    {
      var sum = 0.0f;

      for (int i = 0; i < widths.Count; i++)
      {
        sum += widths[i];
      }

      return sum;
    }
  }
}
