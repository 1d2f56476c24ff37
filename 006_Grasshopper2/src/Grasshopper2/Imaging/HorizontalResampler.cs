using System;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using MathNet.Numerics.Interpolation;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a horizontal resampling parallel process.
  /// </summary>
  internal class HorizontalResampler : ParallelProcess<int>
  {
    private readonly NumberMap _original;
    private readonly double[][] _matrix;
    private readonly ResizingInterpolation _scheme;

    /// <summary>
    /// Construct a new horizontal resampler.
    /// </summary>
    public HorizontalResampler(NumberMap original, int width, ResizingInterpolation scheme)
    {
      if (width <= 0) throw new ArgumentException("Width must be strictly positive.");
      _original = original ?? throw new ArgumentNullException(nameof(original));
      // The output keeps the source height; only the number of columns changes.
      _matrix = ArrayEx.Create(0.0, width, original.Height);
      _scheme = scheme;
    }

    public NumberMap Perform(CancellationToken token = default)
    {
      Perform(0.ArrayTo(_original.Height), token);
      return new NumberMap(_matrix, copy: true);
    }

    /// <summary>
    /// Process each individual row iteration.
    /// </summary>
    protected override void Process(int rowIndex, CancellationToken token)
    {
      // Each call writes only its own row index in every column of _matrix, so rows can be
      // processed in parallel.
      IInterpolation interpolation = CreateInterpolator(rowIndex, _scheme);
      // This is the (possibly fractional) count of source columns per output column. 100 columns
      // resampled to 25 gives 4, so column i integrates the span [4i, 4i + 4].
      double block = (double)_original.Width / _matrix.Length;
      for (int i = 0; i < _matrix.Length; i++)
      {
        double l = block * i;
        double r = block * (i + 1);
        // The stored value is the mean over the span. A constant row of value v
        // gives v.
        _matrix[i][rowIndex] = interpolation.Integrate(l, r) / block;
      }
    }

    private IInterpolation CreateInterpolator(int rowIndex, ResizingInterpolation scheme)
    {
      double[] x = new double[_original.Width];
      double[] y = new double[_original.Width];
      for (int i = 0; i < x.Length; i++)
      {
        // Samples sit at pixel centres, so source pixel i covers [i, i + 1] on the integration
        // axis.
        x[i] = i + 0.5;
        y[i] = _original[i, rowIndex];
      }

      // The sorted variants rely on x ascending, which the loop above guarantees.
      switch (scheme)
      {
        case ResizingInterpolation.Block:
          return NearestInterpolation.Interpolate(x, y);

        case ResizingInterpolation.Linear:
          return LinearSpline.InterpolateSorted(x, y);

        case ResizingInterpolation.Cubic:
          return CubicSpline.InterpolateNaturalSorted(x, y);

        default:
          throw new ArgumentOutOfRangeException(nameof(scheme));
      }
    }
  }
}
