/*
 * Holds an integer index with two float offsets and never changes them. The one-offset constructor
 * sets both offsets equal, and CompareTo orders by Index alone, so the offsets never affect
 * sorting.
 */
using System;

namespace Grasshopper2.Extensions
{
  public sealed class LineProfile : IComparable<LineProfile>
  {
    public LineProfile(int index, float offset)
      : this(index, offset, offset)
    {

    }

    public LineProfile(int index, float offset0, float offset1)
    {
      Index = index;
      Offset0 = offset0;
      Offset1 = offset1;
    }

    public int Index { get; }
    public float Offset0 { get; }
    public float Offset1 { get; }

    public int CompareTo(LineProfile other)
    {
      return Index.CompareTo(other.Index);
    }
  }
}
