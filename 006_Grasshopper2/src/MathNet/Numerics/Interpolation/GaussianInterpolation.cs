using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Math = System.Math;

namespace MathNet.Numerics.Interpolation
{
  /// <summary>
  /// GaussianInterpolation interpolates points using a weighted sum of gaussian
  /// functions.
  /// </summary>
  public sealed class GaussianInterpolation : IInterpolation
  {
    /// <summary>
    /// Abscissae, sorted or not, are copied so later changes to the caller's arrays have no effect.
    /// </summary>
    readonly double[] _x;
    readonly double[] _yl;
    readonly double[] _yr;

    readonly double _min;
    readonly double _max;

    readonly GaussianFunction _gauss;

    /// <summary>
    /// Initializes an instance of a gaussian interpolation class with the 
    /// given arrays.
    /// </summary>
    public GaussianInterpolation(double[] x, double[] y)
    : this(x, y, y)
    {
    }

    /// <summary>
    /// Initializes an instance of a gaussian interpolation class with the 
    /// given arrays.
    /// </summary>
    public GaussianInterpolation(double[] x, double[] yLeft, double[] yRight)
    {
      if (x.Length != yLeft.Length)
      {
        throw new ArgumentException("X and Y arrays must be the same size.");
      }
      if (x.Length != yRight.Length)
      {
        throw new ArgumentException("X and Y arrays must be the same size.");
      }
      _x = x.Duplicate();
      _yl = yLeft.Duplicate();
      _yr = yRight.Duplicate();

      // Seeds for the range scan. With empty input they stay as they are, and Interpolate returns
      // 0 before reading them.
      _min = double.MaxValue;
      _max = double.MinValue;
      for (int i = 0; i < _x.Length; i++)
      {
        _min = Math.Min(_min, _x[i]);
        _max = Math.Max(_max, _x[i]);
      }

      // Kernel size derived from the average point spacing.
      double k = 0.6 * (_max - _min) / _x.Length;
      // If every x is equal, the range is 0 and so is the width; this floor keeps the kernel width
      // positive. Example: x spanning 0..10 with 5 samples gives 0.6 * 10 / 5 = 1.2.
      k = Math.Max(k, 1e-32);
      _gauss = new GaussianFunction(0, k, 1);
    }

    public double Interpolate(double t)
    {
      int n = _x.Length;
      if (n == 0) return 0.0;
      if (n == 1)
      {
        // With one sample, t below it gets the left value, and t at or above it gets the right
        // value.
        if (t < _x[0])
          return _yl[0];
        return _yr[0];
      }

      // Queries past either end are evaluated at that end, so the result stays within what the
      // samples describe.
      t = t.Clip(_min, _max);

      var value = 0.0;
      var total = 0.0;
      for (int i = 0; i < _x.Length; i++)
      {
        double d = _x[i] - t;
        double w = _gauss.Y(d);
        total += w;
        // Samples at or to the right of t contribute their left value; samples left of t
        // contribute their right value.
        if (d >= 0)
          value += _yl[i] * w;
        else
          value += _yr[i] * w;
      }
      // This is a weighted average, so the result stays within the range of the contributing y
      // values.
      return value / total;
    }

    double IInterpolation.Differentiate(double t)
    {
      // There is no meaningful way to give the differentiated interpolant
      // for this method of interpolation.
      return 0.0;
    }

    double IInterpolation.Differentiate2(double t)
    {
      // There is no meaningful way to give the twice differentiated 
      // interpolant for this method of interpolation.
      return 0.0;
    }

    double IInterpolation.Integrate(double t)
    {
      // There is no meaningful way to give the integrated interpolant
      // for this method of interpolation.
      return 0.0;
    }

    double IInterpolation.Integrate(double a, double b)
    {
      // There is no meaningful way to give the integrated interpolant
      // between two points for this method of interpolation.
      return 0.0;
    }

    public bool SupportsDifferentiation => false;

    public bool SupportsIntegration => false;
  }
}
