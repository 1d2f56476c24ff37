using Eto.Drawing;
using System;
using System.Collections.Generic;

namespace Grasshopper.Imaging.Shaders
{
  /// <summary>
  /// MaskRow represents a row of pixels in a mask.
  /// </summary>
  public struct MaskRow
  {
    /// <summary>
    /// Creates a new mask row.
    /// </summary>
    /// <param name="y">The vertical coordinate of the row.</param>
    /// <param name="x0">The first horizontal coordinate in the row.</param>
    /// <param name="x1">The last horizontal coordinate of the row.</param>
    public MaskRow(int y, int x0, int x1)
    {
      // No ordering is enforced here, so a row built with x1 < x0 is legal and reports IsEmpty
      // with a Length of zero.
      Y = y;
      X0 = x0;
      X1 = x1;
    }

    /// <summary>
    /// The vertical coordinate of the row.
    /// </summary>
    public int Y { get; }

    /// <summary>
    /// The first horizontal coordinate in the row.
    /// </summary>
    public int X0 { get; }

    /// <summary>
    /// The last horizontal coordinate of the row.
    /// </summary>
    public int X1 { get; }

    /// <summary>
    /// The pixel length of the row. If X1 is smaller than X0, the length is zero.
    /// </summary>
    public int Length => Math.Max(0, X1 - X0 + 1);

    /// <summary>
    /// If true, the length of the row is zero.
    /// </summary>
    public bool IsEmpty => X1 < X0;

    /// <summary>
    /// Returns horizontal coordinates that are enclosed by the row, first to last.
    /// </summary>
    public IEnumerable<int> Xs
    {
      get
      {
        // Xs and Points are lazy iterators, so nothing is yielded when X1 is smaller than X0. They
        // also reread X0, X1 and Y each time they are enumerated.
        for (int x = X0; x <= X1; x++)
        {
          yield return x;
        }
      }
    }

    /// <summary>
    /// Returns coordinates that are enclosed by the row, from first to final.
    /// </summary>
    public IEnumerable<Point> Points
    {
      get
      {
        for (int x = X0; x <= X1; x++)
        {
          yield return new Point(x, Y);
        }
      }
    }
  }
}
