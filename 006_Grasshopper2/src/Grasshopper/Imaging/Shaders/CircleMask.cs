using Eto.Drawing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Grasshopper.Imaging.Shaders
{
  /// <summary>
  /// CircleMask represents a pixel disk boundary mask.
  /// </summary>
  public sealed class CircleMask : IShapeMask
  {
    /// <summary>
    /// Masks are shared process-wide and keyed by absolute radius. Instances must stay immutable
    /// because every caller holds the same object.
    /// </summary>
    private static readonly ConcurrentDictionary<int, CircleMask> _circles;

    static CircleMask()
    {
      _circles = new ConcurrentDictionary<int, CircleMask>();
    }

    private CircleMask(int radius, int[] x, int[] y)
    {
      _x = x;
      _y = y;

      int count = 0;
      foreach (int x0 in _x)
      {
        // Each row stores its half-width x0, so it covers -x0..x0, which is 2*x0 + 1 pixels. For
        // radius 1 the half-widths {0,1,0} give 1 + 3 + 1 = 5 pixels.
        count += (2 * x0 + 1);
      }

      Radius = radius;
      SampleCount = count;
    }

    /// <summary>
    /// Gets the boundary mask for a circle, with the specified radius. Boundary masks are
    /// cached, so you can request multiple copies without running into memory issues.
    /// </summary>
    /// <param name="radius">The radius of the circle.</param>
    public static CircleMask Create(int radius)
    {
      radius = Math.Abs(radius);

      // GetOrAdd can run ComputeBoundary more than once under contention, but only one result is
      // kept per radius.
      return _circles.GetOrAdd(radius, ComputeBoundary);
    }

    /// <summary>
    /// Gets the radius of the circle.
    /// </summary>
    public int Radius { get; }

    /// <summary>
    /// Gets the number of pixels in the circle mask.
    /// </summary>
    public int SampleCount { get; }

    /// <summary>
    /// Gets the number of pixel rows in the circle mask.
    /// </summary>
    public int RowCount => _x.Length;

    /// <summary>
    /// Gets the geometry of the mask.
    /// </summary>
    public ShapeMaskGeometry Geometry => ShapeMaskGeometry.Circle;

    /// <summary>
    /// Gets the pixel row at the specified index. You can grab any row using square bracket notation.
    /// </summary>
    /// <param name="index">The index of the row to grab.</param>
    public MaskRow this[int index] => new MaskRow(_y[index], -_x[index], _x[index]);

    /// <summary>
    /// Enumerates pixel rows of the circular mask. Pixel rows may be <see cref="MaskRow.IsEmpty"/>.
    /// </summary>
    public IEnumerable<MaskRow> Rows
    {
      get
      {
        for (int i = 0; i < _y.Length; i++)
        {
          yield return new MaskRow(_y[i], -_x[i], _x[i]);
        }
      }
    }

    /// <summary>
    /// Enumerates points in the circular mask, row by row.
    /// </summary>
    public IEnumerable<Point> Samples
    {
      get
      {
        for (int i = 0; i < _y.Length; i++)
        {
          for (int x = -_x[i]; x <= _x[i]; x++)
          {
            yield return new Point(x, _y[i]);
          }
        }
      }
    }

    private static CircleMask ComputeBoundary(int radius)
    {
      // Handle null and unit masks explicitly.

      if (radius == 0)
      {
        // Radius 0 (a single pixel)

        return new CircleMask(0, new int[1], new int[1]);
      }

      if (radius == 1)
      {
        // Radius 1 (five pixels)

        return new CircleMask(1, new int[] { 0, 1, 0 }, new int[] { -1, 0, 1 });
      }

      // Prepare the arrays for boundary storage.
      // All masks have a height of 2N + 1, so the boundary
      // array can be easily defined.

      int n = radius;
      // For radius 3 the mask has 7 rows, indexed so that row n is y = 0, rows below n are
      // negative y and rows above n are positive y.
      int h = 2 * n + 1;

      var x = new int[h];
      var y = new int[h];

      // Quadrant drift is defined as the concurrent downwards slope
      // of the circumference.

      int driftX = radius;
      int driftY = 0;

      // Midpoint is always defined.

      x[n] = driftX;
      y[n] = driftY;

      // Determine the mask boundary by looking at drift.

      driftY = 1;
      // The first pass fills rows outward from the centre while the arc is steeper than 45
      // degrees. It stops once the rounded half-width drops to or below the row offset.
      for (; driftY <= n; driftY++)
      {
        // Both quadrants share the same laws.

        int down = n - driftY;
        int up = n + driftY;

        // Determine where drift would place the circle.
        // Round to the nearest pixel.

        int drift = Convert.ToInt32(Math.Sqrt(radius * radius - driftY * driftY));

        // Drift can't be negative, and if it's smaller
        // than procedural drift it's been computed before.

        if (drift < driftY) break;

        // Store the current boundary row.

        x[down] = drift;
        y[down] = -driftY;
        x[up] = drift;
        y[up] = driftY;

        // Break when the circle slope becomes horizontal.

        if (drift == driftY) break;
      }

      // Boundary now defines only part of the circle, with
      // the midpoint in the center of the array. Fill the
      // remaining rows by mirroring the computed ones.

      int handle = n;
      for (int i = 0; i < n; i++)
      {
        int x0 = i;
        int x1 = h - i - 1;

        // A y of zero in a row other than the centre marks a row that the first pass did not fill.
        // Filled rows always have a non-zero y, so the fill stops at the first row that is already
        // set.
        if (y[i] != 0) break;

        // Shrink the handle:

        for (; handle > 0; handle--)
        {
          // The handle is moved back past rows that share the same half-width, so that each
          // flipped row comes from a distinct column of the arc.
          if (x[handle] != x[handle - 1])
          {
            break;
          }
        }

        // Create a flipped row.

        x[x0] = -y[handle];
        y[x0] = -x[handle];
        x[x1] = -y[handle];
        y[x1] = x[handle];

        // The handle steps down one more row each time, so successive flipped rows take successive
        // source rows.
        handle--;
      }

      return new CircleMask(radius, x, y);
    }

    private readonly int[] _x;
    private readonly int[] _y;
  }
}
