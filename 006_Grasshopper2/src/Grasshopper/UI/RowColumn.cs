/*
 * An immutable grid cursor that holds one row and column inside fixed row and column counts, and
 * steps through every cell either across each row first or down each column first. Each step
 * returns a new value. Stepping past the last cell or before the first yields an invalid cursor
 * with Row and Col at -1, and Next or Prev on that cursor returns it unchanged. CellOutline maps
 * the current cell onto an even split of a given rectangle.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a specific row and column within a table, and a way to
  /// iterate through all possible combinations of rows/columns within
  /// the table's bounds.
  /// </summary>
  public struct RowColumn
  {
    /// <summary>
    /// Builds the invalid end-of-walk marker. It keeps the counts and order, so the marker still
    /// carries the table's shape.
    /// </summary>
    private RowColumn(int rowCount, int columnCount, bool rowsFirst)
    {
      if (rowCount < 1)
      {
        throw new ArgumentException(
          "Row count must be strictly positive.");
      }

      if (columnCount < 1)
      {
        throw new ArgumentException(
          "Column count must be strictly positive.");
      }

      IsValid = false;

      Row = -1;
      Col = -1;

      RowCount = rowCount;
      ColCount = columnCount;

      RowsFirst = rowsFirst;
    }
    /// <summary>
    /// Every out-of-range argument throws rather than being clamped, so Next, Prev, NextRow and
    /// NextCol only call this with pairs they have already checked.
    /// </summary>
    public RowColumn(int rowIndex, int columnIndex,
                     int rowCount, int columnCount, bool rowsFirst)
    {
      if (rowIndex < 0)
      {
        throw new ArgumentException(
          "Row index may not be negative.");
      }

      if (columnIndex < 0)
      {
        throw new ArgumentException(
          "Column index may not be negative.");
      }

      if (rowCount < 1)
      {
        throw new ArgumentException(
          "Row count must be strictly positive.");
      }

      if (columnCount < 1)
      {
        throw new ArgumentException(
          "Column count must be strictly positive.");
      }

      if (rowIndex >= rowCount)
      {
        throw new ArgumentException(
          "Row index must be less than the row count.");
      }

      if (columnIndex >= columnCount)
      {
        throw new ArgumentException(
          "Column index must be less than the column count.");
      }

      IsValid = true;

      Row = rowIndex;
      Col = columnIndex;

      RowCount = rowCount;
      ColCount = columnCount;

      RowsFirst = rowsFirst;
    }

    /// <summary>
    /// The start cursor at (0,0). It moves along the columns of a row before going down to the next
    /// row.
    /// </summary>
    public static RowColumn RowFill(int rowCount, int columnCount)
    {
      return new RowColumn(0, 0, rowCount, columnCount, true);
    }
    public static RowColumn ColumnFill(int rowCount, int columnCount)
    {
      return new RowColumn(0, 0, rowCount, columnCount, false);
    }

    /// <summary>
    /// Since this is a struct, i++ replaces i with i.Next().
    /// </summary>
    public static RowColumn operator ++(RowColumn index)
    {
      return index.Next();
    }
    public static RowColumn operator --(RowColumn index)
    {
      return index.Prev();
    }

    public bool IsValid { get; }
    public bool RowsFirst { get; }

    public int Row { get; }
    public int Col { get; }

    public int RowCount { get; }
    public int ColCount { get; }

    public RowColumn Next()
    {
      if (!IsValid)
      {
        return this;
      }

      var r = Row;
      var c = Col;

      // Only the inner index wraps. For example, with 2 rows and 3 columns filled row-first, (0,2)
      // becomes (1,0) and (1,2) becomes row 2.
      if (RowsFirst)
      {
        c++;

        if (c >= ColCount)
        {
          c = 0;
          r++;
        }
      }
      else
      {
        r++;

        if (r >= RowCount)
        {
          r = 0;
          c++;
        }
      }

      // Only the outer index can overflow here, because the inner one was already wrapped to zero.
      // Overflow gives the invalid marker.
      if (r >= RowCount || c >= ColCount)
      {
        return new RowColumn(RowCount, ColCount, RowsFirst);
      }

      return new RowColumn(r, c, RowCount, ColCount, RowsFirst);
    }
    public RowColumn Prev()
    {
      if (!IsValid)
      {
        return this;
      }

      var r = Row;
      var c = Col;

      // This mirrors Next. Row-first, (1,0) goes back to (0, ColCount-1) and (0,0) gives the
      // invalid marker.
      if (RowsFirst)
      {
        c--;

        if (c < 0)
        {
          c = ColCount - 1;
          r--;
        }
      }
      else
      {
        r--;

        if (r < 0)
        {
          r = RowCount - 1;
          c--;
        }
      }

      if (r < 0 || c < 0)
      {
        return new RowColumn(RowCount, ColCount, RowsFirst);
      }

      return new RowColumn(r, c, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Jumps to column 0 of the following row whatever RowsFirst is. Past the last row it returns
    /// the invalid marker.
    /// </summary>
    public RowColumn NextRow()
    {
      var r = Row + 1;

      if (r >= RowCount)
      {
        return new RowColumn(RowCount, ColCount, RowsFirst);
      }

      return new RowColumn(r, 0, RowCount, ColCount, RowsFirst);
    }
    public RowColumn NextCol()
    {
      var c = Col + 1;

      if (c >= ColCount)
      {
        return new RowColumn(RowCount, ColCount, RowsFirst);
      }

      return new RowColumn(0, c, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Each cell is Width/ColCount by Height/RowCount. For 3 columns and 2 rows, cell (1,2) has its
    /// corner at fractions 2/3 across and 1/2 down.
    /// </summary>
    public RectangleF CellOutline(RectangleF bounds)
    {
      var cw = bounds.Width / ColCount;
      var ch = bounds.Height / RowCount;

      var xT = (float)(Col) / ColCount;
      var yT = (float)(Row) / RowCount;
      var ul = bounds.PointAt(xT, yT);

      return new RectangleF(ul.X, ul.Y, cw, ch);
    }
  }
}
