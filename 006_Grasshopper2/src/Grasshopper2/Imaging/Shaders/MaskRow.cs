using System.Collections.Generic;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// A container for information regarding a single row in a shape mask.
  /// </summary>
  public struct MaskRow
  {
    /// <summary>
    /// Rows with X1 below X0 are empty; nothing here enforces X0 &lt;= X1, so Length clamps to zero
    /// and the enumerators yield nothing.
    /// </summary>
    public MaskRow(int y, int x0, int x1)
    {
      Y = y;
      X0 = x0;
      X1 = x1;
    }

    /// <summary>
    /// Row index or y-coordinate.
    /// </summary>
    public int Y { get; }

    /// <summary>
    /// Start index (inclusive).
    /// </summary>
    public int X0 { get; }

    /// <summary>
    /// End index (inclusive).
    /// </summary>
    public int X1 { get; }

    /// <summary>
    /// Length of the X interval.
    /// </summary>
    public int Length => System.Math.Max(0, X1 - X0 + 1);

    /// <summary>
    /// Forward enumeration of all X coordinates inside this row.
    /// </summary>
    public IEnumerable<int> Xs
    {
      get
      {
        for (int x = X0; x <= X1; x++)
          yield return x;
      }
    }

    /// <summary>
    /// Forward enumeration of all points inside this row.
    /// </summary>
    public IEnumerable<global::Eto.Drawing.Point> Points
    {
      get
      {
        for (int x = X0; x <= X1; x++)
          yield return new global::Eto.Drawing.Point(x, Y);
      }
    }

    /// <summary>
    /// True exactly when Length is zero, so callers may test either.
    /// </summary>
    public bool IsEmpty => X1 < X0;
  }
}
