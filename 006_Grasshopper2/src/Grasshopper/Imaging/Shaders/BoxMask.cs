using Eto.Drawing;
using System;
using System.Collections.Generic;

namespace Grasshopper.Imaging.Shaders
{
  /// <summary>
  /// BoxMask represents a rectangle pixel mask.
  /// </summary>
  public sealed class BoxMask : IShapeMask
  {
    private BoxMask(int width, int height)
    {
      // Negative sizes are mirrored to positive ones, so Create(-3, 5) gives the same mask as
      // Create(3, 5).
      Width = Math.Abs(width);
      Height = Math.Abs(height);

      // Integer division centres the box on the origin. A width of 5 gives X0 = -2 and covers
      // -2..2. A width of 4 gives X0 = -2 and covers -2..1, one pixel off-centre, which is why odd
      // sizes are preferred.
      X0 = -Width / 2;
      Y0 = -Height / 2;
    }

    /// <summary>
    /// Create a rectangle mask of the specified size.
    /// </summary>
    /// <param name="width">The width of the mask, ideally an uneven number.</param>
    /// <param name="height">The height of the mask, ideally an uneven number.</param>
    /// <returns>A BoxMask instance.</returns>
    public static BoxMask Create(int width, int height)
    {
      return new BoxMask(width, height);
    }

    /// <summary>
    /// Gets the lower vertical coordinate of the box mask.
    /// </summary>
    public int Y0 { get; }

    /// <summary>
    /// Gets the leftmost horizontal coordinate of the box mask.
    /// </summary>
    public int X0 { get; }

    /// <summary>
    /// Gets the width of the box mask.
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Gets the height of the box mask.
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// Gets the number of pixels in the box mask.
    /// </summary>
    public int SampleCount => Width * Height;

    /// <summary>
    /// Gets the number of pixel rows in the box mask.
    /// </summary>
    public int RowCount => Height;

    /// <summary>
    /// Gets the shape of the mask.
    /// </summary>
    public ShapeMaskGeometry Geometry
    {
      get
      {
        if (Width == Height)
          return ShapeMaskGeometry.Square;

        return ShapeMaskGeometry.Rectangle;
      }
    }

    /// <summary>
    /// Gets the pixel row at the specified index. You can grab any row using square bracket notation.
    /// </summary>
    /// <param name="index">The index of the row to grab. Index must be in the range [0, RowCount).</param>
    public MaskRow this[int index]
    {
      get
      {
        if (index < 0 || index >= Height)
        {
          throw new IndexOutOfRangeException("Index must be in the [0, RowCount) range.");
        }

        // The row spans Width pixels starting at X0, and rows are numbered upwards from Y0, the
        // bottom row.
        return new MaskRow(Y0 + index, X0, X0 + Width - 1);
      }
    }

    /// <summary>
    /// Enumerates pixel rows of the box mask, from bottom to top. Pixel rows may be <see cref="MaskRow.IsEmpty"/>.
    /// </summary>
    public IEnumerable<MaskRow> Rows
    {
      get
      {
        for (int i = 0; i < Height; i++)
        {
          yield return new MaskRow(Y0 + i, X0, X0 + Width - 1);
        }
      }
    }

    /// <summary>
    /// Enumerates all pixels in a box mask, in order of columns, then rows.
    /// </summary>
    public IEnumerable<Point> Samples
    {
      get
      {
        // Columns form the outer loop, so samples come out column by column, which is not the
        // order the Rows property uses.
        for (int x = 0; x < Width; x++)
        {
          for (int y = 0; y < Height; y++)
          {
            yield return new Point(X0 + x, Y0 + y);
          }
        }
      }
    }
  }
}
