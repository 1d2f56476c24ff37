using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.Distributions;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region descriptive statistics
    /// <summary>
    /// The quantile q (0 to 1) of sorted values, interpolating linearly between neighbours.
    /// </summary>
    private static double QuantileOfSorted(double[] sorted, double q)
    {
      if (sorted.Length == 0) return double.NaN;
      double position = q * (sorted.Length - 1);
      int i = (int)Math.Floor(position);
      if (i >= sorted.Length - 1) return sorted[sorted.Length - 1];
      double f = position - i;
      return sorted[i] + f * (sorted[i + 1] - sorted[i]);
    }

    /// <summary>
    /// The median of the values (the extension method's: zero when there are none).
    /// </summary>
    public static double Median(IEnumerable<double> values) => Extensions.FloatingPointExtensionMethods.Median(values);

    /// <summary>
    /// The sample standard deviation (n − 1 in the denominator); zero for a single value.
    /// </summary>
    private static double SampleDeviation(double[] values, double mean)
    {
      if (values.Length < 2) return values.Length == 1 ? 0.0 : double.NaN;
      double sum = 0.0;
      foreach (double v in values)
        sum += (v - mean) * (v - mean);
      return Math.Sqrt(sum / (values.Length - 1));
    }

    /// <summary>
    /// The mode of continuous values as the half-sample mode: the densest half of the sorted
    /// values is kept until two or three values are left.
    /// </summary>
    private static double HalfSampleMode(double[] sorted)
    {
      int start = 0, count = sorted.Length;
      while (count > 3)
      {
        int half = (count + 1) / 2;
        int best = start;
        double width = double.PositiveInfinity;
        for (int i = start; i + half - 1 < start + count; i++)
        {
          double w = sorted[i + half - 1] - sorted[i];
          if (w < width)
          {
            width = w;
            best = i;
          }
        }
        start = best;
        count = half;
      }
      if (count == 3)
      {
        // Of three values the mode lies in the closer pair.
        double low = sorted[start + 1] - sorted[start];
        double high = sorted[start + 2] - sorted[start + 1];
        if (low < high) return 0.5 * (sorted[start] + sorted[start + 1]);
        if (high < low) return 0.5 * (sorted[start + 1] + sorted[start + 2]);
        return sorted[start + 1];
      }
      return count == 2 ? 0.5 * (sorted[start] + sorted[start + 1]) : sorted[start];
    }

    /// <summary>
    /// Mean, mode (half-sample mode), median and sample standard deviation of the values. All are
    /// NaN for no values.
    /// </summary>
    public static void Statistics(double[] values, out double mean, out double mode, out double median, out double deviation)
    {
      if (values == null || values.Length == 0)
      {
        mean = mode = median = deviation = double.NaN;
        return;
      }
      var sorted = values.OrderBy(v => v).ToArray();
      mean = values.Average();
      mode = HalfSampleMode(sorted);
      median = QuantileOfSorted(sorted, 0.5);
      deviation = SampleDeviation(values, mean);
    }

    /// <summary>
    /// The five-number summary of the values; quartiles interpolate linearly between ranks. All
    /// are NaN for no values.
    /// </summary>
    public static void Quartiles(IEnumerable<double> values, out double min, out double q1, out double q2, out double q3, out double max)
    {
      var sorted = values.OrderBy(v => v).ToArray();
      if (sorted.Length == 0)
      {
        min = q1 = q2 = q3 = max = double.NaN;
        return;
      }
      min = sorted[0];
      q1 = QuantileOfSorted(sorted, 0.25);
      q2 = QuantileOfSorted(sorted, 0.50);
      q3 = QuantileOfSorted(sorted, 0.75);
      max = sorted[sorted.Length - 1];
    }

    /// <summary>
    /// The sample excess kurtosis (bias corrected; needs four values).
    /// </summary>
    public static double Kurtosis(IEnumerable<double> values) => global::MathNet.Numerics.Statistics.Statistics.Kurtosis(values);

    /// <summary>
    /// The sample skewness (bias corrected; needs three values).
    /// </summary>
    public static double Skewness(IEnumerable<double> values) => global::MathNet.Numerics.Statistics.Statistics.Skewness(values);

    /// <summary>
    /// Ways of measuring the correlation of two paired sets.
    /// </summary>
    public enum CorrelationMethod
    {
      /// <summary>Linear (Pearson product-moment) correlation.</summary>
      Pearson,
      /// <summary>Rank (Spearman) correlation.</summary>
      Spearman
    }

    public static double Correlation(CorrelationMethod method, IEnumerable<double> a, IEnumerable<double> b)
    {
      switch (method)
      {
        case CorrelationMethod.Spearman: return global::MathNet.Numerics.Statistics.Correlation.Spearman(a, b);
        default: return global::MathNet.Numerics.Statistics.Correlation.Pearson(a, b);
      }
    }
    #endregion

    #region outliers
    /// <summary>
    /// An outlier measure per value: the mean distance to its k nearest other values.
    /// </summary>
    public static double[] ComputeOutlierMetrics(double[] values, int k)
    {
      var result = new double[values.Length];
      if (values.Length < 2) return result;
      k = Math.Max(1, Math.Min(k, values.Length - 1));
      for (int i = 0; i < values.Length; i++)
      {
        double v = values[i];
        var distances = values.Where((_, j) => j != i).Select(w => Math.Abs(w - v)).OrderBy(d => d);
        result[i] = distances.Take(k).Average();
      }
      return result;
    }

    /// <summary>
    /// Indices of the values below the quantile p or above the quantile 1 − p.
    /// </summary>
    public static int[] DetectOutliersPercentile(double[] values, double p)
    {
      if (values.Length == 0) return null;
      var sorted = values.OrderBy(v => v).ToArray();
      double lower = QuantileOfSorted(sorted, Clip(p, 0.0, 0.5));
      double upper = QuantileOfSorted(sorted, 1.0 - Clip(p, 0.0, 0.5));
      return Enumerable.Range(0, values.Length).Where(i => values[i] < lower || values[i] > upper).ToArray();
    }

    /// <summary>
    /// Indices of the values outside Tukey's fences [Q1 − k·IQR, Q3 + k·IQR].
    /// </summary>
    public static int[] DetectOutliersTukey(double[] values, double k)
    {
      if (values.Length == 0) return null;
      var sorted = values.OrderBy(v => v).ToArray();
      double q1 = QuantileOfSorted(sorted, 0.25);
      double q3 = QuantileOfSorted(sorted, 0.75);
      double iqr = q3 - q1;
      return Enumerable.Range(0, values.Length).Where(i => values[i] < q1 - k * iqr || values[i] > q3 + k * iqr).ToArray();
    }

    /// <summary>
    /// Indices of the values more than z sample standard deviations away from the mean.
    /// </summary>
    public static int[] DetectOutliersZScore(double[] values, double z)
    {
      if (values.Length < 2) return null;
      double mean = values.Average();
      double deviation = SampleDeviation(values, mean);
      if (deviation == 0.0) return Array.Empty<int>();
      return Enumerable.Range(0, values.Length).Where(i => Math.Abs(values[i] - mean) / deviation > z).ToArray();
    }

    /// <summary>
    /// Indices of the values whose modified z-score 0.6745·(x − median)/MAD exceeds z.
    /// </summary>
    public static int[] DetectOutliersModifiedZScore(double[] values, double z)
    {
      if (values.Length == 0) return null;
      double median = Median(values);
      double mad = Median(values.Select(v => Math.Abs(v - median)));
      if (mad == 0.0) return Array.Empty<int>();
      return Enumerable.Range(0, values.Length).Where(i => Math.Abs(0.6745 * (values[i] - median) / mad) > z).ToArray();
    }

    /// <summary>
    /// Indices removed by Grubbs' two-sided test at significance alpha, removing the most extreme
    /// value one pass at a time while the test rejects it.
    /// </summary>
    public static int[] DetectOutliersGrubbs(double[] values, double alpha)
    {
      if (values.Length < 3) return null;
      var remaining = Enumerable.Range(0, values.Length).ToList();
      var removed = new List<int>();
      while (remaining.Count > 2)
      {
        int n = remaining.Count;
        var current = remaining.Select(i => values[i]).ToArray();
        double mean = current.Average();
        double deviation = SampleDeviation(current, mean);
        if (deviation == 0.0) break;

        int worst = 0;
        for (int j = 1; j < n; j++)
          if (Math.Abs(current[j] - mean) > Math.Abs(current[worst] - mean))
            worst = j;
        double g = Math.Abs(current[worst] - mean) / deviation;

        double t = StudentT.InvCDF(0.0, 1.0, n - 2, 1.0 - alpha / (2.0 * n));
        double critical = (n - 1) / Math.Sqrt(n) * Math.Sqrt(t * t / (n - 2 + t * t));
        if (g <= critical) break;

        removed.Add(remaining[worst]);
        remaining.RemoveAt(worst);
      }
      removed.Sort();
      return removed.ToArray();
    }

    /// <summary>
    /// Indices of the ⌊fraction·n⌋ smallest and the ⌊fraction·n⌋ largest values.
    /// </summary>
    public static int[] DetectOutliersTrim(double[] values, double fraction)
    {
      if (values.Length == 0) return null;
      int count = (int)Math.Floor(Clip(fraction, 0.0, 0.5) * values.Length);
      var order = Enumerable.Range(0, values.Length).OrderBy(i => values[i]).ToArray();
      return order.Take(count).Concat(order.Skip(values.Length - count)).Distinct().OrderBy(i => i).ToArray();
    }
    #endregion

    #region means of other types
    public static double Mean(MeanKind kind, int[] values) => Mean(kind, values.Select(v => (double)v).ToArray());
    public static double Mean(MeanKind kind, BigInteger[] values) => Mean(kind, values.Select(v => (double)v).ToArray());

    public static Complex Mean(MeanKind kind, Complex[] values)
    {
      if (values == null || values.Length == 0) return new Complex(double.NaN, double.NaN);
      Complex sum = Complex.Zero;
      switch (kind)
      {
        case MeanKind.Harmonic:
          foreach (var v in values) sum += Complex.One / v;
          return values.Length / sum;
        case MeanKind.Entropy:
          foreach (var p in values)
            if (p != Complex.Zero) sum -= p * Complex.Log(p);
          return sum;
        default:
          foreach (var v in values) sum += v;
          return sum / values.Length;
      }
    }

    /// <summary>
    /// Points are averaged coordinate by coordinate.
    /// </summary>
    public static Point3d Mean(MeanKind kind, Point3d[] values) => new Point3d(
      Mean(kind, values.Select(p => p.X).ToArray()),
      Mean(kind, values.Select(p => p.Y).ToArray()),
      Mean(kind, values.Select(p => p.Z).ToArray()));

    /// <summary>
    /// Vectors are averaged coordinate by coordinate.
    /// </summary>
    public static Vector3d Mean(MeanKind kind, Vector3d[] values) => new Vector3d(
      Mean(kind, values.Select(p => p.X).ToArray()),
      Mean(kind, values.Select(p => p.Y).ToArray()),
      Mean(kind, values.Select(p => p.Z).ToArray()));
    #endregion

    #region smoothing
    /// <summary>
    /// Ways of blurring a sequence of numbers.
    /// </summary>
    public enum SmoothKind
    {
      /// <summary>The sequence is left as it is.</summary>
      None,
      /// <summary>Each number becomes the mean of its neighbourhood.</summary>
      Mean
    }

    /// <summary>
    /// What a blur sees beyond the ends of a sequence.
    /// </summary>
    public enum SmoothEdge
    {
      /// <summary>Values beyond the ends count as zero.</summary>
      Pad,
      /// <summary>Values beyond the ends repeat the first and last value.</summary>
      Clamp
    }

    /// <summary>
    /// Blurs the values with a window of the given radius on either side. NaN values (nulls) are
    /// skipped as neighbours and stay NaN.
    /// </summary>
    public static double[] Smooth(SmoothKind kind, int radius, bool inclusive, SmoothEdge edge, double[] values)
    {
      if (kind == SmoothKind.None || radius <= 0 || values.Length == 0)
        return values.ToArray();

      var result = new double[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        if (double.IsNaN(values[i]))
        {
          result[i] = double.NaN;
          continue;
        }
        double sum = 0.0;
        int count = 0;
        for (int j = i - radius; j <= i + radius; j++)
        {
          if (j == i && !inclusive) continue;
          double v;
          if (j < 0 || j >= values.Length)
            v = edge == SmoothEdge.Clamp ? values[j < 0 ? 0 : values.Length - 1] : 0.0;
          else
            v = values[j];
          if (double.IsNaN(v)) continue;
          sum += v;
          count++;
        }
        result[i] = count == 0 ? values[i] : sum / count;
      }
      return result;
    }
    #endregion

    #region sampling
    /// <summary>
    /// Confidence regions of sample statistics.
    /// </summary>
    public static class Sampling
    {
      /// <summary>
      /// The two-sided Student-t confidence interval of the true mean at the confidence level.
      /// Harmonic means use the interval of the mean reciprocal, inverted. Entropy has none.
      /// </summary>
      public static Interval MeanInterval(MeanKind kind, IEnumerable<double> values, double confidence)
      {
        var data = values.ToArray();
        if (data.Length < 2)
          throw new ArgumentException("At least two values are required for a confidence region.");
        switch (kind)
        {
          case MeanKind.Arithmetic:
            return TInterval(data, confidence);
          case MeanKind.Harmonic:
            if (data.Any(v => v == 0.0))
              throw new ArgumentException("Harmonic means of collections holding zero have no confidence region.");
            var reciprocal = TInterval(data.Select(v => 1.0 / v).ToArray(), confidence);
            return new Interval(1.0 / reciprocal.T1, 1.0 / reciprocal.T0);
          default:
            throw new ArgumentException($"{kind} means have no confidence region.");
        }
      }

      private static Interval TInterval(double[] data, double confidence)
      {
        double mean = data.Average();
        double error = SampleDeviation(data, mean) / Math.Sqrt(data.Length);
        double t = StudentT.InvCDF(0.0, 1.0, data.Length - 1, 0.5 + 0.5 * confidence);
        return new Interval(mean - t * error, mean + t * error);
      }

      /// <summary>
      /// The Clopper-Pearson (exact binomial) interval of the success probability after k
      /// successes in n trials.
      /// </summary>
      public static Interval SuccessFractionInterval(int k, int n, double confidence)
      {
        double alpha = 1.0 - confidence;
        double lower = k == 0 ? 0.0 : global::MathNet.Numerics.Distributions.Beta.InvCDF(k, n - k + 1, 0.5 * alpha);
        double upper = k == n ? 1.0 : global::MathNet.Numerics.Distributions.Beta.InvCDF(k + 1, n - k, 1.0 - 0.5 * alpha);
        return new Interval(lower, upper);
      }

      /// <summary>
      /// One-sample t-test against a true mean of zero: the sample mean, its confidence interval
      /// at the level, and the two-sided p-value.
      /// </summary>
      public static (double mean, Interval interval, double p) Ttest(double[] values, double level)
      {
        double mean = values.Average();
        double error = SampleDeviation(values, mean) / Math.Sqrt(values.Length);
        double t = mean / error;
        double p = 2.0 * (1.0 - StudentT.CDF(0.0, 1.0, values.Length - 1, Math.Abs(t)));
        return (mean, TInterval(values, level), p);
      }
    }
    #endregion
  }
}
