using System;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using MathNet.Numerics.Interpolation;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a vertical resampling parallel process.
  /// </summary>
  internal class VerticalResampler : ParallelProcess<int>
  {
    private readonly NumberMap _original;
    private readonly double[][] _matrix;
    private readonly ResizingInterpolation _scheme;

    /// <summary>
    /// Construct a new vertical resampler.
    /// </summary>
    public VerticalResampler(NumberMap original, int height, ResizingInterpolation scheme)
    {
      if (height <= 0) throw new ArgumentException("Height must be strictly positive.");
      _original = original ?? throw new ArgumentNullException(nameof(original));
      // The output keeps the source width; only the number of rows changes.
      _matrix = ArrayEx.Create(0.0, original.Width, height);
      _scheme = scheme;
    }

    public NumberMap Perform(CancellationToken token = default)
    {
      Perform(0.ArrayTo(_original.Width), token);
      return new NumberMap(_matrix, copy: true);
    }

    /// <summary>
    /// Process each individual column iteration.
    /// </summary>
    protected override void Process(int columnIndex, CancellationToken token)
    {
      // Each call writes only its own column of _matrix, so columns can be processed in parallel.
      IInterpolation interpolation = CreateInterpolator(columnIndex, _scheme);
      // This is the possibly fractional count of source rows per output row. 100 rows resampled to 25 gives 4,
      // so row i integrates the span [4i, 4i + 4].
      double block = (double)_original.Height / _matrix[0].Length;
      for (int i = 0; i < _matrix[0].Length; i++)
      {
        double l = block * i;
        double r = block * (i + 1);
        // The stored value is the mean over the span, not its integral. A constant column of value
        // v gives v.
        _matrix[columnIndex][i] = interpolation.Integrate(l, r) / block;
      }
    }

    private IInterpolation CreateInterpolator(int columnIndex, ResizingInterpolation scheme)
    {
      double[] x = new double[_original.Height];
      double[] y = new double[_original.Height];
      for (int i = 0; i < x.Length; i++)
      {
        // Samples sit at pixel centres, so source pixel i covers [i, i + 1] on the integration
        // axis.
        x[i] = i + 0.5;
        y[i] = _original[columnIndex, i];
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
