/*
 * Represents an immutable cursor over a grid of cells that steps through them row by row or column
 * by column. Stepping returns new values, and stepping past either end yields an invalid value
 * that keeps the grid size and order but has Row and Col at -1. The public constructor validates
 * every index and count. CellOutline maps the current cell onto a rectangle split evenly into the
 * grid.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI;

/// <summary>
/// Consider a rectangular space consisting of a number of columns and rows. This struct helps track the position
/// within said space.
/// </summary>
public struct RowColumn
{
    /// <summary>
    /// Builds the past-the-end value: counts and order are kept, IsValid is false and Row and Col
    /// are -1.
    /// </summary>
    private RowColumn(int rowCount, int columnCount, bool rowsFirst)
    {
        if (rowCount < 1)
            throw new ArgumentException("Row count must be strictly positive.");
        if (columnCount < 1)
            throw new ArgumentException("Column count must be strictly positive.");

        IsValid = false;

        Row = -1;
        Col = -1;

        RowCount = rowCount;
        ColCount = columnCount;
        RowsFirst = rowsFirst;
    }

    /// <summary>
    /// Throws ArgumentException unless 0 &lt;= rowIndex &lt; rowCount and 0 &lt;= columnIndex &lt;
    /// columnCount, so a value built here is always valid.
    /// </summary>
    public RowColumn(int rowIndex, int columnIndex, int rowCount, int columnCount, bool rowsFirst)
    {
        if (rowIndex < 0)
            throw new ArgumentException("Row index may not be negative.");
        if (columnIndex < 0)
            throw new ArgumentException("Column index may not be negative.");
        if (rowCount < 1)
            throw new ArgumentException("Row count must be strictly positive.");
        if (columnCount < 1)
            throw new ArgumentException("Column count must be strictly positive.");
        if (rowIndex >= rowCount)
            throw new ArgumentException("Row index must be less than the row count.");
        if (columnIndex >= columnCount)
            throw new ArgumentException("Column index must be less than the column count.");

        IsValid = true;

        Row = rowIndex;
        Col = columnIndex;

        RowCount = rowCount;
        ColCount = columnCount;
        RowsFirst = rowsFirst;
    }

    /// <summary>
    /// Starts at the first cell and fills each row across its columns before moving down.
    /// </summary>
    public static RowColumn RowFill(int rowCount, int columnCount)
    {
        return new RowColumn(0, 0, rowCount, columnCount, true);
    }

    /// <summary>
    /// Starts at the first cell and fills each column down its rows before moving right.
    /// </summary>
    public static RowColumn ColumnFill(int rowCount, int columnCount)
    {
        return new RowColumn(0, 0, rowCount, columnCount, false);
    }

    /// <summary>
    /// The operators return the stepped value, so index++ reassigns the variable to a new struct.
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

    /// <summary>
    /// Obtain the next slot in the fill ordering.
    /// </summary>
    public RowColumn Next()
    {
        // An invalid value stays invalid; stepping never wraps back into the grid.
        if (!IsValid)
            return this;

        int row = Row;
        int col = Col;

        // With 2 rows and 3 columns filled by rows, (0,2) steps to (1,0), and (1,2) steps to row
        // 2, which is past the end and gives the invalid value.
        if (RowsFirst)
        {
            col++;
            if (col >= ColCount)
            {
                col = 0;
                row++;
            }
        }
        else
        {

            row++;
            if (row >= RowCount)
            {
                row = 0;
                col++;
            }
        }

        if (row >= RowCount || col >= ColCount)
            return new RowColumn(RowCount, ColCount, RowsFirst);

        return new RowColumn(row, col, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Obtain the previous slot in the fill ordering.
    /// </summary>
    public RowColumn Prev()
    {
        if (!IsValid)
            return this;

        int row = Row;
        int col = Col;

        // Mirror of Next: with 3 columns filled by rows, (1,0) steps back to (0,2), and (0,0)
        // yields the invalid value.
        if (RowsFirst)
        {
            col--;
            if (col < 0)
            {
                col = ColCount - 1;
                row--;
            }
        }
        else
        {
            row--;
            if (row < 0)
            {
                row = RowCount - 1;
                col--;
            }
        }

        if (row < 0 || col < 0)
            return new RowColumn(RowCount, ColCount, RowsFirst);

        return new RowColumn(row, col, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Ignores RowsFirst and IsValid; on the invalid value Row is -1, so this returns the first
    /// cell (0,0).
    /// </summary>
    public RowColumn NextRow()
    {
        int row = Row + 1;
        if (row >= RowCount)
            return new RowColumn(RowCount, ColCount, RowsFirst);

        return new RowColumn(row, 0, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Column counterpart of NextRow; it also turns the invalid value into (0,0).
    /// </summary>
    public RowColumn NextCol()
    {
        int col = Col + 1;
        if (col >= ColCount)
            return new RowColumn(RowCount, ColCount, RowsFirst);

        return new RowColumn(0, col, RowCount, ColCount, RowsFirst);
    }

    /// <summary>
    /// Splits bounds evenly into cells. For a 300×200 bounds with 3 columns and 2 rows, the cell at
    /// row 1, column 2 is 100×100 and starts at the fractions 2/3 and 1/2 of bounds.
    /// </summary>
    public RectangleF CellOutline(RectangleF bounds)
    {
        float sx = bounds.Width / ColCount;
        float sy = bounds.Height / RowCount;

        float rx = (float)Col / ColCount;
        float ry = (float)Row / RowCount;
        PointF pt = bounds.PointAt(rx, ry);

        return new RectangleF(pt.X, pt.Y, sx, sy);
    }
}
