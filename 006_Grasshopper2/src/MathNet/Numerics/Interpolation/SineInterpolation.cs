/*
 * Builds a piecewise curve through sample points where each segment between neighbouring x values
 * rises from y0 to y1 along half a cosine wave, so the curve is flat at every sample. The
 * constructor passes both arrays through Duplicate and sorts them together by x. SegmentIndex
 * finds the bracketing pair, which Interpolate and Differentiate then use. Outside the sampled
 * range, values clamp to the end samples and the slope is zero.
 */
using System;
using Grasshopper2.Extensions;
using Math = System.Math;

namespace MathNet.Numerics.Interpolation
{
  /// <summary>
  /// The sine-step interpolation algorithm interpolates between N
  /// data points, by applying a sine curve between consecutive points.
  /// This interpolation works best with evenly spaced datasets, but is
  /// possible to use for unevenly spaced data.
  /// </summary>
  public sealed class SineInterpolation : IInterpolation
  {
    readonly double[] _x;
    readonly double[] _y;
    readonly int _count;

    /// <summary>
    /// Initializes an instance of a sine interpolation class with the 
    /// given arrays.
    /// </summary>
    public SineInterpolation(double[] x, double[] y)
    {
      if (x.Length != y.Length)
      {
        throw new ArgumentException("X and Y arrays must be the same size.");
      }
      _count = x.Length;
      if (_count == 0)
      {
        throw new ArgumentException("At least one point is required.");
      }
      
      _x = x.Duplicate();
      _y = y.Duplicate();
      Array.Sort(_x, _y);
    }

    /// <summary>
    /// Returns the indices of the samples bracketing t. They are equal when t lies at or beyond an
    /// end or matches a sample exactly. Example: _x = {0, 1, 3} and t = 2 gives a BinarySearch
    /// result of ~2, so i0 = 1 and i1 = 2.
    /// </summary>
    private void SegmentIndex(double t, out int i0, out int i1)
    {
      i0 = i1 = 0;
      if (_count == 0) return;
      if (t <= _x[0])
      {
        i1 = i0 = 0;
        return;
      }
      if (t >= _x.Last())
      {
        i1 = i0 = _x.Length - 1;
        return;
      }

      int bs = Array.BinarySearch(_x, t);
      if (bs >= 0)
      {
        i0 = i1 = bs;
        return;
      }
      bs = ~bs;
      i0 = bs - 1;
      i1 = i0 + 1;
    }

    /// <summary>
    /// Interpolates the given value.
    /// </summary>
    public double Interpolate(double t)
    {
      if (_count == 0) return 0.0;
      else if (_count == 1) return _y[0];

      int last = _count - 1;
      if (t <= _x[0]) return _y[0];
      if (t >= _x[last]) return _y[last];

      SegmentIndex(t, out int I0, out int I1);
      // t hit a sample exactly, so return that sample's own y.
      if (I0 == I1) return _y[I0];
      double x0 = _x[I0], x1 = _x[I1];
      double y0 = _y[I0], y1 = _y[I1];
      double w = x1 - x0;
      // Two equal x values would make the division below divide by zero, so return the left y.
      if (w.Equals(0.0)) return y0;

      // Maps t to an angle from 0 at x0 to π at x1. The weight 0.5 - 0.5cos then runs from 0 to 1;
      // at the midpoint the angle is π/2 and the weight is 0.5.
      t = Math.PI * (t - x0) / w;
      t = -0.5 * Math.Cos(t) + 0.5;

      return y0 + t * (y1 - y0);
    }

    public double Differentiate(double t)
    {
      if (_count <= 1) return 0.0;

      int last = _count - 1;
      if (t <= _x[0]) return 0.0;
      if (t >= _x[last]) return 0.0;

      SegmentIndex(t, out int I0, out int I1);
      if (I0 == I1) return 0.0;
      double x0 = _x[I0], x1 = _x[I1];
      double y0 = _y[I0], y1 = _y[I1];
      double w = x1 - x0;
      if (w.Equals(0.0)) return 0.0;
      double v = y1 - y0;
      if (v.Equals(0.0)) return 0.0;

      // Derivative of the weight by the chain rule: 0.5·sin(angle)·π/w, scaled by the rise v.
      t = Math.PI * (t - x0) / w;
      double d = 0.5 * Math.Sin(t);

      return Math.PI * d * (v / w);
    }

    public double Differentiate2(double t)
    {
      return 0.0;
    }

    public double Integrate(double t)
    {
      return Integrate(0.0, t);
    }

    public double Integrate(double a, double b)
    {
      a.Equals(b);
      return 0.0;
    }

    public bool SupportsDifferentiation => true;

    public bool SupportsIntegration => false;
  }
}
