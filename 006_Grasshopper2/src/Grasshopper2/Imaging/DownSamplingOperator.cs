using System;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Performs the downsampling process in parallel.
  /// This implementation is not even close to ideal - if the downsampling factor is indivisible
  /// is source image, you'll see moire patterns.
  /// </summary>
  internal class DownSamplingOperator : ParallelProcess<int>
  {
    private readonly int _blockWidth;
    private readonly int _blockHeight;
    private readonly double[][] _source;
    private readonly double[][] _target;
    private readonly int _sourceWidth;
    private readonly int _sourceHeight;
    private readonly int _targetWidth;
    private readonly int _targetHeight;

    public DownSamplingOperator(NumberMap original, int width, int height)
    {
      if (width <= 0) throw new ArgumentException("Width must be strictly positive.");
      if (height <= 0) throw new ArgumentException("Height must be strictly positive.");

      // width and height are block sizes in source pixels, not output dimensions.
      _blockWidth = width;
      _blockHeight = height;
      _sourceWidth = original.Width;
      _sourceHeight = original.Height;
      _source = original.Map ?? throw new ArgumentNullException(nameof(original));
      // Integer division drops partial blocks. A 10 by 7 source with 3 by 2 blocks gives a 3 by 3
      // target, and source column 9 and row 6 are never read.
      _targetWidth = _sourceWidth / width;
      _targetHeight = _sourceHeight / height;
      _target = ArrayEx.Create(0.0, _targetWidth, _targetHeight);
    }

    /// <summary>
    /// Performs the down-sampling operation.
    /// </summary>
    public NumberMap Perform(CancellationToken token = default)
    {
      // Equal sizes occur only with 1 by 1 blocks, and the source array is then handed back
      // without averaging.
      if (_sourceWidth == _targetWidth && _sourceHeight == _targetHeight)
      {
        // Short circuit, no work to be done.
        return new NumberMap(_source, copy: true);
      }

      // Work is split by target column, and each call writes only its own column of _target.
      Perform(0.ArrayTo(_targetWidth), token);
      return new NumberMap(_target, copy: true);
    }

    /// <summary>
    /// Process individual columns in parallel.
    /// </summary>
    protected override void Process(int column, CancellationToken token)
    {
      // Determine the left and right bounds of this block in the source map.
      int xMin = column * _blockWidth;
      int xMax = Math.Min(xMin + _blockWidth, _sourceWidth);

      for (int y = 0; y < _targetHeight; y++)
      {
        // Determine the upper and lower bounds of this block in the source map.
        int yMin = y * _blockHeight;
        int yMax = Math.Min(yMin + _blockHeight, _sourceHeight);

        double result = 0.0;

        // The weight is based on the actual size of this block, which may be
        // clipped by the remaining width and height of the source map.
        double weight = 1.0 / ((yMax - yMin) * (xMax - xMin));
        for (int x = xMin; x < xMax; x++)
        {
          for (int j = yMin; j < yMax; j++)
          {
            result += _source[x][j];
          }
        }

        // The result is the mean of the block. A 3 by 2 block divides the sum of its six values by
        // 6.
        _target[column][y] = result * weight;
      }
    }
  }
}
