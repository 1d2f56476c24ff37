using System;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// Ways to measure the distance between two coordinate lists.
    /// </summary>
    public enum DistanceMetric
    {
      /// <summary>Square root of the summed squared differences.</summary>
      Euclidean,
      /// <summary>Summed absolute differences.</summary>
      Manhattan,
      /// <summary>Largest absolute difference.</summary>
      Chebyshev
    }

    /// <summary>
    /// The distance between two coordinate lists; missing coordinates of the shorter list count as 0.
    /// </summary>
    public static double Distance(this DistanceMetric metric, double[] a, double[] b)
    {
      double result = 0.0;
      for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
      {
        double d = Math.Abs((i < a.Length ? a[i] : 0.0) - (i < b.Length ? b[i] : 0.0));
        switch (metric)
        {
          case DistanceMetric.Manhattan: result += d; break;
          case DistanceMetric.Chebyshev: result = Math.Max(result, d); break;
          default: result += d * d; break;
        }
      }
      return metric == DistanceMetric.Euclidean ? Math.Sqrt(result) : result;
    }
  }
}
