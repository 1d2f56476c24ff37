/*
 * Buckets2D<T> is a fixed grid of cells over an axis-aligned 2D region, stored row-major in one
 * flat array. The Create overloads either derive the row and column counts from a cell size,
 * rounding up, or derive the cell size from the counts, and then pass normalised bounds to the
 * private constructor. FindCellIndex maps a point to a clamped cell. CellCorners and CellEvaluate
 * map a cell back to coordinates. The enumerators walk the whole grid, a cell's neighbours or a
 * rectangular subset, optionally gated by a Buckets2D<bool> filter that is indexed with the same
 * column and row.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Shaders;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Rhino.Geometry;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// A grid of buckets holding values of <typeparamref name="T"/> across a rectilinear region.
  /// </summary>
  /// <typeparam name="T">The type of buckets to create.</typeparam>
  public sealed class Buckets2D<T>
  {
    /// <summary>
    /// Cells in row-major order: cell (column, row) lives at row * Columns + column, so each row of
    /// Columns items is contiguous.
    /// </summary>
    readonly T[] _array;

    /// <summary>
    /// Creates a new bucket array.
    /// </summary>
    Buckets2D(double originX, double originY, double cellWidth, double cellHeight, int columns, int rows)
    {
      OriginX = originX;
      OriginY = originY;

      Rows = rows;
      Columns = columns;

      CellWidth = cellWidth;
      CellHeight = cellHeight;

      // The reciprocals are cached so FindCellIndex can multiply instead of divide for every
      // lookup.
      WidthInverse = 1.0 / cellWidth;
      HeightInverse = 1.0 / cellHeight;

      // The product is computed in long so that, for example, 50000 × 50000 = 2.5e9 is caught here
      // instead of wrapping to a negative int; equality with int.MaxValue is rejected too.
      var count = (long)columns * rows;
      if (count >= int.MaxValue)
      {
        throw new ArgumentException("Total number of cells may not exceed int.MaxValue.");
      }

      _array = new T[(int)count];
    }

    /// <summary>
    /// A square-cell shortcut that passes the same size for width and height.
    /// </summary>
    public static Buckets2D<T> Create(BoundingBox region, double cellSize)
      => Create(region, cellSize, cellSize);

    /// <summary>
    /// Only the X and Y of the box corners are used; Z is discarded by To2d.
    /// </summary>
    public static Buckets2D<T> Create(BoundingBox region, double cellWidth, double cellHeight)
      => Create(region.Min.To2d(), region.Max.To2d(), cellWidth, cellHeight);

    /// <summary>
    /// Min and max may be given in either order. The grid starts at the lower-left corner and may
    /// extend past the upper-right one, because partial cells are rounded up: a width of 10 with a
    /// cell width of 3 gives ceil(3.33) = 4 columns spanning 12 units.
    /// </summary>
    public static Buckets2D<T> Create(Point2d min, Point2d max, double cellWidth, double cellHeight)
    {
      if (cellWidth <= 0)
      {
        throw new ArgumentException("Cell width must be strictly positive.");
      }
      if (cellHeight <= 0)
      {
        throw new ArgumentException("Cell height must be strictly positive.");
      }

      var x0 = Math.Min(min.X, max.X);
      var x1 = Math.Max(min.X, max.X);

      var y0 = Math.Min(min.Y, max.Y);
      var y1 = Math.Max(min.Y, max.Y);

      var w = x1 - x0;
      var h = y1 - y0;

      // Round up so the whole region is covered.
      var rows = (int)Math.Ceiling(h / cellHeight);
      var columns = (int)Math.Ceiling(w / cellWidth);

      // A degenerate region with zero width or height would give 0 rows or columns, so it is
      // forced to a single cell instead of being rejected.
      if (rows < 1)
      {
        rows = 1;
      }
      if (columns < 1)
      {
        columns = 1;
      }

      return new Buckets2D<T>(x0, y0, cellWidth, cellHeight, columns, rows);
    }

    /// <summary>
    /// The int overloads split the region into an exact number of cells, unlike the double
    /// overloads, which fix the cell size.
    /// </summary>
    public static Buckets2D<T> Create(BoundingBox region, int cellCount)
      => Create(region, cellCount, cellCount);

    public static Buckets2D<T> Create(BoundingBox region, int horizontalCount, int verticalCount)
      => Create(region.Min.To2d(), region.Max.To2d(), horizontalCount, verticalCount);

    public static Buckets2D<T> Create(Point2d min, Point2d max, int horizontalCount, int verticalCount)
    {
      if (horizontalCount <= 0)
      {
        throw new ArgumentException("Cell count must be strictly positive.");
      }
      if (verticalCount <= 0)
      {
        throw new ArgumentException("Cell count must be strictly positive.");
      }

      // Corners are normalised the same way as in the cell-size overload.
      var x0 = Math.Min(min.X, max.X);
      var x1 = Math.Max(min.X, max.X);

      var y0 = Math.Min(min.Y, max.Y);
      var y1 = Math.Max(min.Y, max.Y);

      var w = x1 - x0;
      var h = y1 - y0;

      // Cell size is the exact fraction of the extent: a width of 10 over 4 columns gives cells
      // 2.5 wide, so the grid ends exactly at the region edge.
      var width = w / horizontalCount;
      // A flat region would give zero-sized cells and infinite reciprocals in the constructor, so
      // it is rejected here.
      if (width.Equals(0))
      {
        throw new ArgumentException("Region may not have zero width.");
      }

      var height = h / verticalCount;
      if (height.Equals(0))
      {
        throw new ArgumentException("Region may not have zero height.");
      }

      return new Buckets2D<T>(x0, y0, width, height, horizontalCount, verticalCount);
    }

    public double OriginX { get; }
    public double OriginY { get; }

    public double CellWidth { get; }
    public double CellHeight { get; }

    /// <summary>
    /// Precomputed 1 / CellWidth and 1 / CellHeight used only by FindCellIndex.
    /// </summary>
    double WidthInverse { get; }
    double HeightInverse { get; }

    public int Rows { get; }
    public int Columns { get; }
    /// <summary>
    /// This cannot overflow because the constructor rejects grids with int.MaxValue or more cells.
    /// </summary>
    public int Count => Rows * Columns;

    /// <summary>
    /// Flat access by storage index with no grid check of its own; an out-of-range index fails in
    /// the array access itself.
    /// </summary>
    public T this[int index]
    {
      get => _array[index];
      set => _array[index] = value;
    }

    /// <summary>
    /// Two-dimensional access that validates both indices before mapping them through LinearIndex,
    /// so a column past the end cannot silently wrap into the next row.
    /// </summary>
    public T this[int column, int row]
    {
      get
      {
        ValidateIndex(column, row);
        var location = LinearIndex(column, row);
        return _array[location];
      }

      set
      {
        ValidateIndex(column, row);
        var location = LinearIndex(column, row);
        _array[location] = value;
      }
    }

    /// <summary>
    /// Example: with 4 columns, cell (1, 2) maps to 2 * 4 + 1 = 9.
    /// </summary>
    int LinearIndex(int column, int row) => (row * Columns) + column;

    /// <summary>
    /// Throws for the first failing bound, checked in the order column low, column high, row low,
    /// row high.
    /// </summary>
    void ValidateIndex(int column, int row)
    {
      if (column < 0)
      {
        throw new IndexOutOfRangeException("Column index is too small.");
      }
      if (column >= Columns)
      {
        throw new IndexOutOfRangeException("Column index is too large.");
      }
      if (row < 0)
      {
        throw new IndexOutOfRangeException("Row index is too small.");
      }
      if (row >= Rows)
      {
        throw new IndexOutOfRangeException("Row index is too large.");
      }
    }

    /// <summary>
    /// Non-throwing counterpart of ValidateIndex, used by the neighbour enumerators to skip cells
    /// past the grid edge.
    /// </summary>
    public bool IsValidIndex(int column, int row)
    {
      if (row < 0 || column < 0)
      {
        return false;
      }
      if (row >= Rows || column >= Columns)
      {
        return false;
      }
      return true;
    }

    // Clamps if required
    public bool FindCellIndex(Point2d locus, out int column, out int row)
    {
      // The offset from the origin is scaled by the cached reciprocal and floored, so negative
      // offsets round towards minus infinity. An X of -1 with cells 2 wide gives floor(-0.5) = -1,
      // which is then clamped to 0.
      var a = locus.X - OriginX;
      var b = locus.Y - OriginY;
      column = (int)Math.Floor(a * WidthInverse);
      row = (int)Math.Floor(b * HeightInverse);

      // Stays true only if neither axis needed clamping; the out parameters always hold a valid
      // cell either way.
      var inside = true;
      if (column < 0)
      {
        column = 0;
        inside = false;
      }
      else if (column >= Columns)
      {
        // A point exactly on the far edge of a grid that ends at the region boundary lands at
        // index Columns. It is clamped into the last column but reported as outside: width 10,
        // cell width 2 and X = 10 give column 5, which becomes 4 with a false result.
        column = Columns - 1;
        inside = false;
      }

      if (row < 0)
      {
        row = 0;
        inside = false;
      }
      else if (row >= Rows)
      {
        row = Rows - 1;
        inside = false;
      }

      // The return value tells callers whether the point really lay inside the grid or was snapped
      // to the nearest edge cell.
      return inside;
    }

    /// <summary>
    /// No index check is made, so columns or rows outside the grid yield corners outside the
    /// covered region.
    /// </summary>
    public void CellCorners(int column, int row, out Point2d min, out Point2d max)
    {
      var x0 = OriginX + (column * CellWidth);
      var y0 = OriginY + (row * CellHeight);

      var x1 = x0 + CellWidth;
      var y1 = y0 + CellHeight;

      min = new Point2d(x0, y0);
      max = new Point2d(x1, y1);
    }

    /// <summary>
    /// Interpolates a normalised cell value to an absolute position.
    /// </summary>
    public Point2d CellEvaluate(int column, int row, double x, double y)
    {
      // Cell-local coordinates are scaled by the cell size from the cell's lower corner. Column 2
      // with cells 2 wide, origin 0 and x = 0.5 gives 4 + 1 = 5. Values outside 0..1 reach into
      // neighbouring cells.
      var x0 = OriginX + (column * CellWidth);
      var y0 = OriginY + (row * CellHeight);

      x = x0 + (x * CellWidth);
      y = y0 + (y * CellHeight);

      return new Point2d(x, y);
    }

    /// <summary>
    /// Iterates all of the items row by row, in storage order,
    /// beginning with the first item and ending with the last.
    /// </summary>
    public IEnumerable<T> EnumerateHorizontal
    {
      get
      {
        // Storage order is row-major, so each row is yielded left to right before moving up to the
        // next row.
        for (var index = 0; index < _array.Length; index++)
        {
          yield return _array[index];
        }
      }
    }

    /// <summary>
    /// Iterates all of the items column by column,
    /// beginning with the first cell.
    /// </summary>
    public IEnumerable<T> EnumerateVertical
    {
      get
      {
        // Column-major traversal: each column is walked bottom to top through LinearIndex, which
        // strides Columns items through the flat array.
        for (var column = 0; column < Columns; column++)
        {
          for (var row = 0; row < Rows; row++)
          {
            yield return _array[LinearIndex(column, row)];
          }
        }
      }
    }

    /// <summary>
    /// Iterates all items around the cell at the supplied column and row.
    /// Enumeration respects bucket boundaries and does not
    /// enumerate indices outside of their valid range.
    /// </summary>
    public IEnumerable<T> EnumerateAroundCell(int column, int row)
    {
      // The 3×3 block around the cell is visited row by row from (column-1, row-1). An interior
      // cell yields 8 items; a corner cell yields 3 because the off-grid cells are skipped.
      for (var rowOffset = -1; rowOffset < 2; rowOffset++)
      {
        for (var colOffset = -1; colOffset < 2; colOffset++)
        {
          // The centre cell itself is excluded.
          if (colOffset == 0 && rowOffset == 0)
          {
            continue;
          }

          var r = row + rowOffset;
          var c = column + colOffset;

          if (!IsValidIndex(c, r))
          {
            continue;
          }

          yield return this[c, r];
        }
      }
    }

    /// <summary>
    /// Same walk as the unfiltered overload, but a neighbour is yielded only when filter is true at
    /// that same column and row. The filter is read through its own validating indexer, so it must
    /// be at least as large as this grid.
    /// </summary>
    public IEnumerable<T> EnumerateAroundCell(int column, int row, Buckets2D<bool> filter)
    {
      for (var rowOffset = -1; rowOffset < 2; rowOffset++)
      {
        for (var colOffset = -1; colOffset < 2; colOffset++)
        {
          if (colOffset == 0 && rowOffset == 0)
          {
            continue;
          }

          var r = row + rowOffset;
          var c = column + colOffset;

          if (!IsValidIndex(c, r))
          {
            continue;
          }

          if (!filter[c, r])
          {
            continue;
          }

          yield return this[c, r];
        }
      }
    }

    /// <summary>
    /// The neighbourhood comes from the mask's samples instead of a fixed 3×3 block. Each sample's
    /// X and Y are offsets added to column and row, in the order the mask supplies them.
    /// </summary>
    public IEnumerable<T> EnumerateAroundCell(int column, int row, Buckets2D<bool> filter, CircleMask mask)
    {
      foreach (var component in mask.Samples)
      {
        // The zero offset is the cell itself and is skipped, as in the other overloads.
        if (component.X == 0 && component.Y == 0)
        {
          continue;
        }

        var r = row + component.Y;
        var c = column + component.X;

        if (!IsValidIndex(c, r))
        {
          continue;
        }

        if (!filter[c, r])
        {
          continue;
        }

        yield return this[c, r];
      }
    }

    /// <summary>
    /// Column and row ranges are half-open, [column0, column1) by [row0, row1), and are first
    /// clipped to the grid. Out-of-range bounds are trimmed, and an empty or reversed range yields
    /// nothing.
    /// </summary>
    public IEnumerable<T> EnumerateSubset(int column0, int column1, int row0, int row1)
    {
      if (!ClipDomain(ref column0, ref column1, ref row0, ref row1))
      {
        yield break;
      }

      for (var ri = row0; ri < row1; ri++)
      {
        for (var ci = column0; ci < column1; ci++)
        {
          yield return this[ci, ri];
        }
      }
    }

    /// <summary>
    /// The filter is read through its flat indexer at this grid's LinearIndex, so it only lines up
    /// cell for cell when it has the same column count as this grid.
    /// </summary>
    public IEnumerable<T> EnumerateSubset(int column0, int column1, int row0, int row1, Buckets2D<bool> filter)
    {
      if (!ClipDomain(ref column0, ref column1, ref row0, ref row1))
      {
        yield break;
      }

      for (var ri = row0; ri < row1; ri++)
      {
        for (var ci = column0; ci < column1; ci++)
        {
          var location = LinearIndex(ci, ri);
          if (!filter[location])
          {
            continue;
          }

          yield return this[location];
        }
      }
    }

    /// <summary>
    /// Upper bounds are clipped against Columns and Rows themselves, not Columns-1, because they
    /// are exclusive. The result is false when the clipped range has no width or no height.
    /// </summary>
    bool ClipDomain(ref int c0, ref int c1, ref int r0, ref int r1)
    {
      c0 = c0.Clip(0, Columns);
      c1 = c1.Clip(0, Columns);

      r0 = r0.Clip(0, Rows);
      r1 = r1.Clip(0, Rows);

      // Clipping can produce a zero sized subset
      if (c0 >= c1)
      {
        return false;
      }
      if (r0 >= r1)
      {
        return false;
      }
      return true;
    }

    public override string ToString()
    {
      // The element type name is formatted in singular form, without an article and in upper case,
      // then followed by the grid dimensions.
      var name = Naming.Format<T>(
        GrammarNumber.Singular,
        GrammarArticle.None,
        GrammarCasing.Upper);
      return $"{name} [cols:{Columns}, rows:{Rows}]";
    }

    /// <summary>
    /// Converts the array into a flat (one-dimensional) array.
    /// </summary>
    public T[] ToArray() => _array.Duplicate();

    /// <summary>
    /// Converts the array into a nested (multi-dimensional) array.
    /// </summary>
    public T[][] ToNestedArray()
    {
      // The outer array is indexed by row and each inner array by column, the reverse argument
      // order of this[column, row].
      var rows = new T[Rows][];
      for (var ri = 0; ri < Rows; ri++)
      {
        var columns = new T[Columns];
        // Each row is copied out of the flat array, so the nested arrays do not share storage with
        // the grid.
        Array.Copy(_array, ri * Columns, columns, 0, Columns);
        rows[ri] = columns;
      }
      return rows;
    }

    /// <summary>
    /// Sets all of the items within the bucket array to the supplied value.
    /// </summary>
    public void SetAll(T instance) => _array.SetAll(instance);
  }
}
