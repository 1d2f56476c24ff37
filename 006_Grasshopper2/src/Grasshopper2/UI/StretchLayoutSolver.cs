/*
 * Distributes a target length among items, each with a minimum, maximum and ideal size. Solve
 * repeatedly spreads the remaining difference evenly over items that can still grow or shrink and
 * reports how far it missed. Round then makes each size whole while keeping the rounded running
 * total.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI;

public sealed class StretchLayoutSolver
{
    /// <summary>
    /// Parallel lists indexed by item; _siz starts at the ideal size and is overwritten by Solve
    /// and Round.
    /// </summary>
    private readonly List<float> _min = [];
    private readonly List<float> _max = [];
    private readonly List<float> _siz = [];

    public int Count => _siz.Count;

    public void Add(float min, float max, float ideal)
    {
        // Only negatives are clamped to zero; min, max and ideal are not checked against each
        // other.
        _min.Add(Math.Max(0, min));
        _max.Add(Math.Max(0, max));
        _siz.Add(Math.Max(0, ideal));
    }

    public float this[int index] => _siz[index];

    public float Solve(float target)
    {
        if (target < 0)
            throw new ArgumentException("Target size must be a positive number.");

        // With no items the result is -target, meaning the layout falls short by the whole target.
        if (_siz.Count == 0)
            return -target;

        // A zero target sets every item to its minimum and returns their sum as the overshoot.
        if (target.Equals(0))
        {
            for (int i = 0; i < _siz.Count; i++)
                _siz[i] = _min[i];

            return Sum(_siz);
        }

        // Each pass gives every item with slack an equal share of the difference and clips it. The
        // loop stops on an exact match, when no item can move, or when the share drops below
        // 0.001.
        while (true)
        {
            float total = Sum(_siz);
            if (total.Equals(target))
                return 0;

            int count = 0;
            bool[] slack = new bool[_siz.Count];
            if (total < target)
            {
                for (int i = 0; i < _siz.Count; i++)
                {
                    if (_siz[i] < _max[i])
                    {
                        slack[i] = true;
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
                        slack[i] = true;
                        count++;
                    }
                }
            }

            if (count == 0)
                break;

            // Example: three items with ideal 20 and range 0..50 and target 180 get +40 each, clip
            // to 50, total 150, and then have no slack left, so Solve returns -30.
            float delta = (target - total) / count;
            if (Math.Abs(delta) < 0.001)
                break;

            for (int i = 0; i < _siz.Count; i++)
                if (slack[i])
                    _siz[i] = (_siz[i] + delta).Clip(_min[i], _max[i]);
        }

        // Positive means the items overflow the target and negative means they fall short.
        return Sum(_siz) - target;
    }

    public void Round()
    {
        if (_siz.Count == 0)
            return;

        // Running totals are rounded rather than the sizes themselves. Sizes 10.4, 10.4 and 10.4
        // give totals 10.4, 20.8 and 31.2, which round to 10, 21 and 31, so the sizes become 10,
        // 11 and 10.
        float[] aggr = new float[_siz.Count];
        aggr[0] = _siz[0];
        for (int i = 1; i < _siz.Count; i++)
            aggr[i] = aggr[i - 1] + _siz[i];

        for (int i = 0; i < aggr.Length; i++)
            aggr[i] = (float)Math.Round(aggr[i]);

        _siz[0] = aggr[0];
        for (int i = 1; i < _siz.Count; i++)
            _siz[i] = aggr[i] - aggr[i - 1];
    }

    private static float Sum(IReadOnlyList<float> widths)
    {
        float result = 0;
        for (int i = 0; i < widths.Count; i++)
            result += widths[i];

        return result;
    }
}
