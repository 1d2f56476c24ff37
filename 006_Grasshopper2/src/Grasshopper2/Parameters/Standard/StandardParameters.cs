using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using System;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Defines how Index parameters will behave when a number that exceeds the bounds
  /// of a list is encountered.
  /// </summary>
  public enum IndexModifier
  {
    /// <summary>
    /// No modification. Out of range items are equivalent to Missing.
    /// </summary>
    None,

    /// <summary>
    /// Index is clip. Out of range items are equivalent to the last item or the first item.
    /// </summary>
    Clip,

    /// <summary>
    /// Index is wrap. Out of range items are equivalent to the item at a modulo of the index.
    /// </summary>
    Wrap,

    /// <summary>
    /// Index is ping-pong. The same behaviour as wrap, except out of range items are equivalent to an item that is a reflection of the item obtained via wrap.
    /// </summary>
    Ping,
  }

  /// <summary>
  /// Bit flags, so one value can accept several curve shapes at once. None (0) means no shape is
  /// accepted.
  /// </summary>
  [Flags]
  public enum CurveType
  {
    None      = 0,
    Line      = 1 << 0,
    Polyline  = 1 << 1,
    Triangle  = 1 << 2,
    Rectangle = 1 << 3,
    Circle    = 1 << 4,
    Arc       = 1 << 5,
    /// <summary>
    /// Curve takes the highest bit of the set.
    /// </summary>
    Curve     = 1 << 6,
  }

  /// <summary>
  /// Bit flags, so a parameter can accept any mix of number-like types.
  /// </summary>
  [Flags]
  public enum NumberLikeType
  {
    None     = 0,
    Integer  = 1 << 0,
    IntegerX = 1 << 1,
    Angle    = 1 << 2,
    Decimal  = 1 << 3,
    Complex  = 1 << 4,
  }

  /// <summary>
  /// Bit flags for extra numeric types beyond the plain ones. All equals 7, the three flags
  /// together.
  /// </summary>
  [Flags]
  public enum NumericFilter
  {
    None       = 0,
    Angle      = 1 << 0,
    Complex    = 1 << 1,
    BigInteger = 1 << 2,
    All        = Angle | Complex | BigInteger,
  }

  /// <summary>
  /// Bit flags for surface-like geometry. Bit 1 is not assigned, so Brep is 4 and SubD is 8.
  /// </summary>
  [Flags]
  public enum SurfaceLikeType
  {
    None = 0,
    Surf = 1 << 0,
    Brep = 1 << 2,
    SubD = 1 << 3,
  }
}
