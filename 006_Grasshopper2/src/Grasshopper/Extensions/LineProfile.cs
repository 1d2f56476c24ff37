using System;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Simple profile along a line.
  /// </summary>
  public sealed class LineProfile : IComparable<LineProfile>
  {
    #region construction
    /// <summary>
    /// Simple profile along a line, with iso parameters at start and end.
    /// </summary>
    /// <param name="index">Index of data.</param>
    /// <param name="offset">Offset of iso at start and end (horizontal=0, vertical=height).</param>
    public LineProfile(int index, float offset)
      : this(index, offset, offset) { }
    /// <summary>
    /// Simple profile along a line, with offsets at start and end.
    /// </summary>
    /// <param name="index">Index of data.</param>
    /// <param name="offset0">Offset of iso at start (horizontal=0, vertical=height).</param>
    /// <param name="offset1">Offset of iso at end (horizontal=0, vertical=height).</param>
    public LineProfile(int index, float offset0, float offset1)
    {
      // Offsets are stored as given, with no ordering or range check between start and end.
      this.Index = index;
      this.Offset0 = offset0;
      this.Offset1 = offset1;
    }
    #endregion

    /// <summary>
    /// Index of data.
    /// </summary>
    public int Index { get; }
    /// <summary>
    /// Offset of iso at start (horizontal=0, vertical=height).
    /// </summary>
    public float Offset0 { get; }
    /// <summary>
    /// Offset of iso at end (horizontal=0, vertical=height).
    /// </summary>
    public float Offset1 { get; }

    #region IComparable<LineProfile>
    /// <summary>
    /// Compares profiles by their index.
    /// </summary>
    public int CompareTo(LineProfile other)
    {
      // Only Index is compared, so profiles with equal index but different offsets sort as equal;
      // a null other throws.
      return this.Index.CompareTo(other.Index);
    }
    #endregion
  }
}
