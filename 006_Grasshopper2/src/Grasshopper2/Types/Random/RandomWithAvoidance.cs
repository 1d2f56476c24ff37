using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Random
{
  /// <summary>
  /// Pseudo random numbers in a range that keep a distance from the numbers drawn before them:
  /// the k-th radius is the least distance to the k-th previous number.
  /// </summary>
  public sealed class RandomWithAvoidance
  {
    private readonly System.Random _random;
    private readonly double _min;
    private readonly double _max;
    private readonly double[] _radii;
    private readonly List<double> _history = new List<double>();

    public RandomWithAvoidance(System.Random random, double min, double max, double[] radii)
    {
      _random = random ?? throw new ArgumentNullException(nameof(random));
      _min = Math.Min(min, max);
      _max = Math.Max(min, max);
      _radii = radii ?? Array.Empty<double>();
    }

    /// <summary>
    /// The next number, uniformly distributed over the part of the range that lies outside every
    /// avoidance radius. NaN when no part of the range is left; a NaN keeps its place in the
    /// history but avoids nothing.
    /// </summary>
    public double Next()
    {
      // The allowed set starts as the whole range and loses one open interval per radius.
      var allowed = new List<(double a, double b)> { (_min, _max) };
      for (int k = 0; k < _radii.Length && k < _history.Count; k++)
      {
        double previous = _history[_history.Count - 1 - k];
        double radius = _radii[k];
        if (double.IsNaN(previous) || !(radius > 0.0)) continue;

        double lo = previous - radius, hi = previous + radius;
        var next = new List<(double a, double b)>(allowed.Count + 1);
        foreach (var (a, b) in allowed)
        {
          if (hi <= a || lo >= b) { next.Add((a, b)); continue; }
          if (lo > a) next.Add((a, lo));
          if (hi < b) next.Add((hi, b));
        }
        allowed = next;
      }

      double total = 0.0;
      foreach (var (a, b) in allowed)
        total += b - a;

      double value = double.NaN;
      if (allowed.Count > 0 && (total > 0.0 || _max == _min))
      {
        double t = _random.NextDouble() * total;
        foreach (var (a, b) in allowed)
        {
          value = a + t;
          if (t <= b - a) break;
          t -= b - a;
        }
      }
      _history.Add(value);
      return value;
    }
  }
}
