/*
 * An immutable row and column pair. Equality compares both values, and ordering is by row, then by
 * column, so [r:1, c:9] sorts before [r:2, c:0]. The hash XORs the row, a fixed prime from
 * Maths.NthPrime(50) and the column.
 */
using System;

namespace Grasshopper2.Types.Graphs
{
  public readonly struct RC : IComparable<RC>, IEquatable<RC>
  {
    public RC(int row, int column)
    {
      Row = row;
      Column = column;
    }

    public int Row { get; }
    public int Column { get; }

    public override string ToString()
    {
      return $"[r:{Row}, c:{Column}]";
    }
    public override int GetHashCode()
    {
      return Row.GetHashCode() ^ (Maths.NthPrime(50) ^ Column.GetHashCode());
    }
    public override bool Equals(object obj)
    {
      return obj is RC rc && Equals(rc);
    }
    public bool Equals(RC other)
    {
      return Row == other.Row && Column == other.Column;
    }

    public int CompareTo(RC other)
    {
      int c = Row.CompareTo(other.Row);
      if (c == 0) c = Column.CompareTo(other.Column);
      return c;
    }
  }
}
