// Stand-in for the host SDK: Rhino.Geometry.Matrix (a dense row-major matrix of doubles).
using System;

namespace Rhino.Geometry
{
  public class Matrix
  {
    readonly double[,] m_values;

    public Matrix(int rowCount, int columnCount)
    {
      if (rowCount < 1 || columnCount < 1) throw new ArgumentOutOfRangeException(rowCount < 1 ? nameof(rowCount) : nameof(columnCount));
      m_values = new double[rowCount, columnCount];
    }

    public int RowCount => m_values.GetLength(0);
    public int ColumnCount => m_values.GetLength(1);

    public double this[int row, int column]
    {
      get => m_values[row, column];
      set => m_values[row, column] = value;
    }
  }
}
