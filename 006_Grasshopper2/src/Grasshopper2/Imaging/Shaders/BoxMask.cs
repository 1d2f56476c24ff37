/*
 * Rectangular sampling mask centred on the origin, described both as rows of inclusive x-ranges
 * and as individual points. The constructor makes the sizes non-negative and fixes the offsets,
 * and the rows, the indexer and the samples all derive from those values.
 */
using System.Collections.Generic;

namespace Grasshopper2.Imaging.Shaders
{
  public sealed class BoxMask : IShapeMask
  {
    private BoxMask(int width, int height)
    {
      Width = System.Math.Abs(width);
      Height = System.Math.Abs(height);
      // Integer halving centres odd sizes exactly and shifts even sizes toward negative
      // coordinates: width 4 spans -2..1, while width 5 spans -2..2.
      X0 = -Width / 2;
      Y0 = -Height / 2;
    }

    public static BoxMask Create(int width, int height)
    {
      return new BoxMask(width, height);
    }

    /// <inheritdoc />
    public int Y0 { get; }

    /// <inheritdoc />
    public int X0 { get; }

    public int Width { get; }

    public int Height { get; }

    /// <inheritdoc />
    public int SampleCount => Width * Height;

    /// <inheritdoc />
    public int RowCount => Height;

    /// <inheritdoc />
    public ShapeMaskGeometry Geometry
    {
      get
      {
        if (Width == Height)
          return ShapeMaskGeometry.Square;
        return ShapeMaskGeometry.Rectangle;
      }
    }

    /// <inheritdoc />
    public MaskRow this[int index]
    {
      get
      {
        if (index < 0 || index >= Height)
          throw new System.IndexOutOfRangeException("Index must be in the [0, RowCount) range.");
        return new MaskRow(Y0 + index, X0, X0 + Width - 1);
      }
    }

    /// <inheritdoc />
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

    /// <inheritdoc />
    public IEnumerable<global::Eto.Drawing.Point> Samples
    {
      get
      {
        // Samples run column by column, with x in the outer loop and y in the inner one, unlike
        // Rows, which go by y.
        for (int x = 0; x < Width; x++)
        for (int y = 0; y < Height; y++)
          yield return new global::Eto.Drawing.Point(X0 + x, Y0 + y);
      }
    }
  }
}
