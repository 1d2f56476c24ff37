using System;

namespace Grasshopper2.Types.Numeric
{
  /// <summary>
  /// 1-dimensional R-space interval, augmented with the minimal set of operations
  /// required by the Unzoomable Language.
  /// </summary>
  internal readonly struct R1 : IEquatable<R1>, IComparable<R1>
  {
    #region constructors
    /// <summary>
    /// Construct a new real number interval.
    /// </summary>
    /// <param name="lower">Smalled number on the number line.</param>
    /// <param name="upper">Largest number on the number line.</param>
    /// <exception cref="ArgumentException">One of the given limits was NaN.</exception>
    public R1(double lower, double upper)
    {
      if (double.IsNaN(lower) || double.IsNaN(upper))
        throw new ArgumentException("Stretch limits may not be NaNs.");

      // The limits are swapped if needed, so Lower is never greater than Upper.
      if (lower < upper)
      {
        Lower = lower;
        Upper = upper;
      }
      else
      {
        Lower = upper;
        Upper = lower;
      }
    }
    #endregion

    #region accessors
    /// <summary>
    /// The lower limit of this <see cref="R1"/> <see cref="Interval"/>.
    /// </summary>
    public double Lower { get; }

    /// <summary>
    /// The upper limit of this <see cref="R1"/> <see cref="Interval"/>.
    /// </summary>
    public double Upper { get; }

    /// <summary>
    /// <strong>True</strong> when the lower and upper limit are equal,
    /// <strong>false</strong> otherwise.
    /// </summary>
    public bool IsEmpty => (Lower.Equals(Upper));

    /// <summary>
    /// The length of this <see cref="R1"/> <see cref="Interval"/>,
    /// which is the upper limit minus the lower limit.
    /// </summary>
    public double Length => (Upper - Lower);
    #endregion

    #region methods
    /// <summary>
    /// Convert this <see cref="R1"/> <see cref="Interval"/> to text.
    /// </summary>
    public override string ToString()
    {
      string xl = NumberFormat.Honest.Format(Lower);
      string xu = NumberFormat.Honest.Format(Upper);
      return $"({xl} → {xu})";
    }

    /// <summary>
    /// Compare two <see cref="R1"/> <see cref="Interval"/>s.
    /// </summary>
    /// <remarks>
    /// This is really a comparison of lower limits, not lengths.
    /// </remarks>
    public int CompareTo(R1 other)
    {
      // Lower limits are compared first, so the order is by start and then by end.
      int comparison = Lower.CompareTo(other.Lower);
      if (comparison != 0)
        return comparison;

      return Upper.CompareTo(other.Upper);
    }

    /// <summary>
    /// Determine whether this <see cref="R1"/> <see cref="Interval"/> is equal
    /// mathematically to another interval.
    /// </summary>
    public bool Equals(R1 other)
    {
      // Equals compares both limits exactly, with no tolerance for floating point noise.
      bool lowerEqual = Lower.Equals(other.Lower);
      bool upperEqual = Upper.Equals(other.Upper);
      return (lowerEqual && upperEqual);
    }
    #endregion


    #region join/trim operations
    /// <summary>
    /// Attempt to combine <see cref="R1"/> <see cref="Interval"/>s
    /// into output <see cref="Interval"/>s.
    /// </summary>
    /// <param name="a">First input interval.</param>
    /// <param name="b">Second input interval.</param>
    /// <param name="aʹ">
    /// First output interval. When the result is <see cref="R1Join.None"/>, the
    ///  <paramref name="a"/> parameter is copied to output. In all other cases,
    ///  the <see langword="default"/> <see cref="R1"/> <see cref="Interval"/>
    ///  is returned to indicate the interval is absent alltogether.
    /// </param>
    /// <param name="bʹ">
    /// Second output interval. When the result is <see cref="R1Join.None"/>, the
    ///  <paramref name="b"/> parameter is copied to output. In all other cases,
    ///  the <see langword="default"/> <see cref="R1"/> <see cref="Interval"/>
    ///  is returned to indicate the interval is absent alltogether.
    /// </param>
    /// <returns>
    /// An <see cref="R1Join"/> enumeration value is returned that indicates which
    /// of three joining cases have been encountered.
    /// </returns>
    public static R1Join Join(R1 a, R1 b, out R1 aʹ, out R1 bʹ)
    {
      // The arguments are swapped, together with their outputs, so that a always starts no later
      // than b.
      if (a.Lower > b.Lower)
        return Join(b, a, out bʹ, out aʹ);

      // Intervals that only touch at an end point do not pass this test, so they are joined.
      if (a.Upper < b.Lower)
      {
        aʹ = a; bʹ = b;
        return R1Join.None;
      }

      // Here b starts inside a, so the two either nest or overlap.
      if (a.Upper >= b.Upper)
      {
        aʹ = a;
        bʹ = default;
        return R1Join.Encapsulated;
      }

      aʹ = new R1(a.Lower, b.Upper);
      bʹ = default;
      return R1Join.Extended;
    }

    /// <summary>
    /// Attempt to subtract one <see cref="R1"/> <see cref="Interval"/>
    /// from another <see cref="R1"/> <see cref="Interval"/>.
    /// </summary>
    /// <param name="a">First input interval.</param>
    /// <param name="b">Second input interval.</param>
    /// <param name="aʹ">
    /// First output interval. When the result is <see cref="R1Trim.None"/>, the
    ///  <paramref name="a"/> parameter is copied to output. In <see cref="R1Trim.Lower"/>
    ///  and <see cref="R1Trim.Upper"/> cases one of the output intervals is returned.
    ///  When there is one remaining interval, the other <see cref="R1"/>
    ///  <see cref="Interval"/> is empty (evaluates to <strong>true</strong>
    ///  for the <see cref="IsEmpty"/> property).<br/>
    ///  
    /// When the two intervals have no overlapping a whatsoever, they are copied into the
    /// output <see cref="R1"/> <see cref="Interval"/>s to avoid defunct output.
    /// </param>
    /// <param name="bʹ">
    /// Second output interval. When the result is <see cref="R1Trim.None"/>, the
    ///  <paramref name="b"/> parameter is copied to output. In all other cases,
    ///  the <see langword="default"/> <see cref="R1"/> <see cref="Interval"/>
    ///  is returned to indicate the second interval is empty.
    ///  
    /// When the two intervals have no overlapping a whatsoever, they are copied into the
    /// output <see cref="R1"/> <see cref="Interval"/>s to avoid defunct output.
    /// </param>
    /// <returns>
    /// An <see cref="R1Trim"/> enumeration value is returned that indicates which
    /// of five trimming cases have been encountered.
    /// </returns>
    public static R1Trim Trim(R1 a, R1 b, out R1 aʹ, out R1 bʹ)
    {
      // Full coverage is checked first, so the later branches all have partial overlap.
      if ((b.Lower <= a.Lower) && (b.Upper >= a.Upper))
      {
        aʹ = default;
        bʹ = default;
        return R1Trim.Total;
      }

      // Touching only at an end point counts as no overlap, so a is returned whole.
      if ((b.Upper <= a.Lower) || (b.Lower >= a.Upper))
      {
        aʹ = a;
        bʹ = default;
        return R1Trim.None;
      }

      // A strictly inner b splits a into two pieces, one in each output.
      if ((b.Lower > a.Lower) && (b.Upper < a.Upper))
      {
        aʹ = new R1(a.Lower, b.Lower);
        bʹ = new R1(b.Upper, a.Upper);
        return R1Trim.Middle;
      }

      // Here b covers a's lower end, leaving the part above b.
      if (b.Upper < a.Upper)
      {
        aʹ = new R1(b.Upper, a.Upper);
        bʹ = default;
        return R1Trim.Lower;
      }

      // Here b covers a's upper end, leaving the part below b.
      if (b.Lower > a.Lower)
      {
        aʹ = new R1(a.Lower, b.Lower);
        bʹ = default;
        return R1Trim.Upper;
      }

      throw new InvalidOperationException("Illegal line in R.Trim() reached.");
    }
    #endregion
  }
}
