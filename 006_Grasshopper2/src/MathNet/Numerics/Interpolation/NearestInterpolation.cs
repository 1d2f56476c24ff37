using System;

namespace MathNet.Numerics.Interpolation
{
  /// <summary>
  /// Nearest value interpolation.
  /// </summary>
  public static class NearestInterpolation
  {
    #region methods
    /// <summary>
    /// Interpolates sample points using nearest value interpolation.
    /// </summary>
    public static IInterpolation Interpolate
    (double[] x, double[] y)
    {
      // Sorts the caller's arrays in place and keeps each y paired with its x.
      Array.Sort(x, y);
      return InterpolateSorted(x, y);
    }

    /// <summary>
    /// Interpolates sample points using nearest value interpolation.
    /// </summary>   
    public static IInterpolation InterpolateSorted
    (double[] x, double[] y)
    {
      // Precondition: x is ascending.
      if (x.Length != y.Length)
      {
        throw new ArgumentException("Equal number of x and y values is required.");
      }
      if (x.Length == 0)
      {
        throw new ArgumentException("At least a single sample is required.");
      }

      var intervals = new double[x.Length];
      // Any t before the first midpoint belongs to the first sample.
      intervals[0] = double.MinValue;
      for (int i = 1; i < x.Length; i++)
      {
        // Midpoint between neighbours. Halving each term first avoids overflow for very large
        // values. Example: x = 0, 2, 6 gives boundaries MinValue, 1, 4.
        intervals[i] = 0.5 * x[i - 1] + 0.5 * x[i];
      }

      return new StepInterpolation(intervals, y);
    }
    #endregion
  }
}
