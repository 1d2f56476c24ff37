/*
 * Builds a piecewise curve through sample points. Each segment between neighbouring x values
 * blends y0 to y1 with one of three step shapes, chosen by type. The constructor clips type into
 * 0..2, passes both arrays through Duplicate, and sorts them together by x. SegmentIndex finds the
 * bracketing pair, and Interpolate and Differentiate use it together with the matching Maths step
 * function or its derivative. Outside the sampled range, values clamp to the end samples and the
 * slope is zero.
 */
using System;
using Grasshopper2;
using Grasshopper2.Extensions;

namespace MathNet.Numerics.Interpolation
{
  /// <summary>
  /// The smooth-step interpolation algorithm interpolates between N
  /// data points, by applying a smooth-step interpolation scheme
  /// between consecutive points.
  /// This interpolation works best with evenly spaced datasets, but is
  /// possible to use for unevenly spaced data.
  /// </summary>
  public sealed class SmoothStepInterpolation : IInterpolation
  {
    readonly double[] _x;
    readonly double[] _y;
    readonly int _count;

    /// <summary>
    /// Selects the step shape: 0 uses SmoothStep, 1 uses SmootherStep and 2 uses SmoothestStep, in
    /// both Interpolate and Differentiate.
    /// </summary>
    readonly int _type;

    /// <summary>
    /// Initializes an instance of a smooth-step interpolation class with the 
    /// given arrays.
    /// </summary>
    public SmoothStepInterpolation(double[] x, double[] y, int type)
    {
      if (x.Length != y.Length)
      {
        throw new ArgumentException("X and Y arrays must be the same size.");
      }
      _type = type.Clip(0, 2);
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
    /// Returns the indices of the samples bracketing t. They are equal at or beyond an end or on an
    /// exact sample hit. Otherwise BinarySearch gives the complement of the first larger index; for
    /// _x = {0, 1, 3} and t = 2, that yields i0 = 1 and i1 = 2.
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
      if (I0 == I1) return _y[I0];
      double x0 = _x[I0], x1 = _x[I1];
      double y0 = _y[I0], y1 = _y[I1];
      double w = x1 - x0;
      // Equal x values would give a zero-width segment, so return the left y.
      if (w.Equals(0.0)) return y0;
      double v = y1 - y0;
      // On a flat segment every blend gives y0, so the step function is skipped.
      if (v.Equals(0.0)) return y0;

      switch (_type)
      {
        case 0:
          // The Maths helper receives t and the segment ends, and its result is used as the blend
          // fraction from y0 toward y1.
          t = Maths.SmoothStep(t, x0, x1);
          break;
        case 1:
          t = Maths.SmootherStep(t, x0, x1);
          break;
        case 2:
          t = Maths.SmoothestStep(t, x0, x1);
          break;
        default:
          throw new ArgumentException("Unrecognised step type: " + _type);
      }

      return y0 + t * v;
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
      double d;

      switch (_type)
      {
        case 0:
          // The derivative helpers take the position normalised to the segment, (t - x0)/w, rather
          // than raw t.
          d = Maths.SmoothStepDerivative((t - x0) / w);
          break;
        case 1:
          d = Maths.SmootherStepDerivative((t - x0) / w);
          break;
        case 2:
          d = Maths.SmoothestStepDerivative((t - x0) / w);
          break;
        default:
          throw new ArgumentException("Unrecognised step type: " + _type);
      }
      // Chain rule: the derivative of the normalised position is 1/w, and the blend is scaled by
      // v. With w = 2 and v = 4, the helper's value is doubled.
      return d * (v / w);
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
