/*
 * Circular sampling mask stored as one row per y with a symmetric half-width. Masks are cached per
 * radius in a shared ConcurrentDictionary, so each radius is normally computed once.
 * ComputeBoundary builds the rows and the constructor totals the samples. The row and sample
 * enumerations expand each half-width into an x-range from -x to +x.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Grasshopper2.Imaging.Shaders
{
  public sealed class CircleMask : IShapeMask
  {
    private static readonly ConcurrentDictionary<int, CircleMask> _circles = new ConcurrentDictionary<int, CircleMask>();
    private readonly int[] _x;
    private readonly int[] _y;

    private CircleMask(int radius, int[] x, int[] y)
    {
      _x = x;
      _y = y;


      // Each row with half-width w holds 2w+1 samples. Radius 2 gives the half-widths 1,2,2,2,1,
      // so the total is 3+5+5+5+3 = 21.
      int count = 0;
      foreach (int xx in _x)
        count += (2 * xx) + 1;

      Radius = radius;
      SampleCount = count;
    }

    /// <summary>
    /// Gets or adds an existing circle mask for the specified radius.
    /// </summary>
    /// <param name="radius">0 or positive radius.</param>
    public static CircleMask Create(int radius)
    {
      // Negative radii share the cache entry of their absolute value. Under contention, GetOrAdd
      // may run ComputeBoundary more than once, but it stores only one mask.
      return _circles.GetOrAdd(System.Math.Abs(radius), ComputeBoundary);
    }

    private static CircleMask ComputeBoundary(int radius)
    {
      if (radius == 0)
      {
        return new CircleMask(0, new int[1], new int[1]);
      }

      if (radius == 1)
      {
        return new CircleMask(1, new[] {0, 1, 0}, new[] {-1, 0, 1});
      }

      int length = radius;
      int size = 2 * length + 1; // Worst case

      int[] output_x = new int[size];
      int[] output_y = new int[size];

      int index = radius;
      int x = radius;
      int y = 0;


      output_x[index] = x;
      output_y[index] = y;


      y = 1;
      // Fills rows outward from the centre row with the rounded value of sqrt(r²-y²), for as long
      // as the half-width stays at least y. Rows beyond that point are left for the next loop.
      for (; y <= length; y++)
      {
        int i0 = length - y;
        int i1 = length + y;

        int z = System.Convert.ToInt32(System.Math.Sqrt(radius * radius - y * y));
        if (z < y)
          break;

        output_x[i0] = z;
        output_y[i0] = -y;
        output_x[i1] = z;
        output_y[i1] = y;

        if (z == y)
          break; // No more value
      }

      int offset = length;
      // Fills the rows still unset at the top and bottom by mirroring across the diagonal. For
      // radius 2, the loop above stops at y=2. Here the rows at y=±2 get half-width 1 from the |y|
      // of the row at y=±1, whose half-width of 2 becomes their y.
      for (int upIndex = 0; upIndex < length; upIndex++)
      {
        // A symmetrical bottom point index
        int botIndex = size - upIndex - 1;

        // Early exit
        if (output_y[upIndex] != 0)
          break;

        // Moves offset to the outermost row in a run of equal half-widths, so each run contributes
        // only one mirrored row.
        while (offset > 0)
        {
          if (output_x[offset] != output_x[offset - 1])
            break;

          offset--;
        }

        output_x[upIndex] = -output_y[offset];
        output_y[upIndex] = -output_x[offset];
        output_x[botIndex] = -output_y[offset];
        output_y[botIndex] = output_x[offset];
        offset--;
      }

      return new CircleMask(radius, output_x, output_y);
    }

    /// <inheritdoc />
    public int Radius { get; }

    /// <inheritdoc />
    public int SampleCount { get; }

    /// <inheritdoc />
    public int RowCount => _x.Length;

    /// <inheritdoc />
    public ShapeMaskGeometry Geometry => ShapeMaskGeometry.Circle;

    /// <inheritdoc />
    public MaskRow this[int index] => new MaskRow(_y[index], -_x[index], _x[index]);

    /// <inheritdoc />
    public IEnumerable<MaskRow> Rows
    {
      get
      {
        for (int i = 0; i < _y.Length; i++)
          yield return new MaskRow(_y[i], -_x[i], _x[i]);
      }
    }

    /// <inheritdoc />
    public IEnumerable<global::Eto.Drawing.Point> Samples
    {
      get
      {
        for (int i = 0; i < _y.Length; i++)
        for (int x = -_x[i]; x <= _x[i]; x++)
          yield return new global::Eto.Drawing.Point(x, _y[i]);
      }
    }
  }
}
