/*
 * Holds a set of numbers as an array of pieces, each with a Lower and Upper bound, where a null
 * array means empty and one piece from negative to positive infinity means full. Offsets and
 * factors map every bound, unary minus takes the complement, and binary plus and minus walk both
 * arrays in ascending order, so they expect sorted pieces. Store and the reader constructor
 * round-trip the bounds as one flat number array. Queries locate a value, total the covered length
 * and map a length back to a value.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Numeric;

[IoId("00000000-E7EB-4FFD-99EC-2EA9F2368B2C")]
public struct Region1 : IStorable, IEquatable<Region1>, IComparable<Region1>
{
  /// <summary>
  /// A null array means the region is empty, so default(Region1) is empty too.
  /// </summary>
  readonly R1[] _rs;

  public static Region1 Empty => default;
  public static Region1 Full => new(double.NegativeInfinity, double.PositiveInfinity);

  /// <summary>
  /// Equal bounds give the empty region; other pairs become one piece as given.
  /// </summary>
  public Region1(double lower, double upper)
  {
    if (lower.Equals(upper))
      _rs = null;
    else
      _rs = [new(lower, upper)];
  }
  /// <summary>
  /// Drops pieces that report IsEmpty, walking backwards so each removal leaves unvisited indices
  /// in place, and turns an all-empty array into null.
  /// </summary>
  private Region1(params R1[] intervals)
  {
    _rs = intervals;
    for (var i = _rs.Length - 1; i >= 0; i--)
    {
      if (_rs[i].IsEmpty)
        _rs = _rs.RemoveAt(i);
    }
    if (_rs.Length == 0)
      _rs = null;
  }
  /// <summary>
  /// Writes each piece as Lower then Upper, so [1,3] and [5,7] become 1, 3, 5, 7; the empty region
  /// writes a null array.
  /// </summary>
  public void Store(IWriter writer)
  {
    if (_rs == null)
    {
      writer.Number64Array("ts", default(double[]));
      return;
    }
    var nums = new double[_rs.Length * 2];
    for (var i = 0; i < _rs.Length; i++)
    {
      nums[i * 2] = _rs[i].Lower;
      nums[i * 2 + 1] = _rs[i].Upper;
    }
    writer.Number64Array("ts", nums);
  }
  /// <summary>
  /// Rebuilds pieces from consecutive pairs; an odd trailing number is dropped by the halving, and
  /// pieces skip the filtering of the private constructor.
  /// </summary>
  public Region1(IReader reader)
  {
    var nums = reader.Number64Array("ts");
    if (nums.IsNullOrEmpty())
    {
      _rs = null;
      return;
    }
    _rs = new R1[nums.Length / 2];
    for (var i = 0; i < _rs.Length; i++)
    {
      _rs[i] = new(nums[i * 2], nums[i * 2 + 1]);
    }
  }

  /// <summary>
  /// Each conversion goes through the bounds constructor, so equal ends give the empty region.
  /// </summary>
  public static implicit operator Region1((double, double) interval) => new(interval.Item1, interval.Item2);
  public static implicit operator Region1((int, int) interval) => new(interval.Item1, interval.Item2);
  public static implicit operator Region1(Interval interval) => new(interval.T0, interval.T1);
  /// <summary>
  /// Shifts both bounds of every piece, so [1,3] plus 2 gives [3,5].
  /// </summary>
  public static Region1 operator +(Region1 region, double offset) =>
    new(region._rs.Convert(t => new R1(t.Lower + offset, t.Upper + offset)));
  public static Region1 operator -(Region1 region, double offset) =>
    region + -offset;
  /// <summary>
  /// The bounds are laid out flat, an infinite end is removed or a missing one added, and the list
  /// is paired again. Example: [1,3],[5,7] becomes -inf,1,3,5,7,+inf, read as
  /// [-inf,1],[3,5],[7,+inf]; [-inf,2] becomes 2,+inf.
  /// </summary>
  public static Region1 operator -(Region1 region)
  {
    if (region.IsEmpty)
      return Full;
    if (region.IsFull)
      return Empty;
    var nums = new double[region._rs.Length * 2];
    for (var i = 0; i < region._rs.Length; i++)
    {
      nums[2 * i] = region._rs[i].Lower;
      nums[2 * i + 1] = region._rs[i].Upper;
    }
    if (double.IsNegativeInfinity(nums[0]))
      nums = nums.RemoveAt(0);
    else
      nums = nums.Insert(0, double.NegativeInfinity);
    var last = nums.Length - 1;
    if (double.IsPositiveInfinity(nums[last]))
      nums = nums.RemoveAt(last);
    else
      nums = nums.Insert(last + 1, double.PositiveInfinity);
    var rs = new R1[nums.Length / 2];
    for (var i = 0; i < rs.Length; i++)
    {
      rs[i] = new(nums[i * 2], nums[i * 2 + 1]);
    }
    return new(rs);
  }
  public static Region1 operator *(Region1 region, double factor) =>
    new(region._rs.Convert(t => new R1(t.Lower * factor, t.Upper * factor)));
  public static Region1 operator /(Region1 region, double factor) =>
    region * (1 / factor);
  /// <summary>
  /// When b starts after a ends, plain concatenation keeps ascending order and needs no joining.
  /// </summary>
  public static Region1 operator +(Region1 a, Region1 b)
  {
    if (a.IsEmpty || b.IsFull)
      return b;
    if (b.IsEmpty || a.IsFull)
      return a;
    if (b._rs[0].Lower > a._rs.Last().Upper)
    {
      var rs = new R1[a._rs.Length + b._rs.Length];
      Array.Copy(a._rs, rs, a._rs.Length);
      Array.Copy(b._rs, 0, rs, a._rs.Length, b._rs.Length);
      return new(rs);
    }
    else
    {
      return new(SortedMerge(a._rs, b._rs));
    }
  }
  /// <summary>
  /// Starts each output piece from whichever current piece has the lower Lower, lets LinearMerge
  /// absorb what joins it, and copies the other array's tail once one runs out. The buffer fits the
  /// case of no joins and is trimmed to the pieces written.
  /// </summary>
  static R1[] SortedMerge(R1[] a, R1[] b)
  {
    var result = new R1[a.Length + b.Length];
    var index = 0;
    int ai, bi;
    ai = bi = 0;
    while (true)
    {
      var track = a[ai].Lower < b[bi].Lower ? a[ai] : b[bi];
      track = LinearMerge(track, a, b, ref ai, ref bi);
      result[index++] = track;
      if (ai >= a.Length)
      {
        while (bi < b.Length)
        {
          result[index++] = b[bi];
          bi++;
        }
        break;
      }
      if (bi >= b.Length)
      {
        while (ai < a.Length)
        {
          result[index++] = a[ai];
          ai++;
        }
        break;
      }
    }
    Array.Resize(ref result, index);
    return result;
  }
  /// <summary>
  /// Grows track with joinable pieces, advancing ai and bi past each one absorbed. A piece of b
  /// that extends track repeats the outer loop, so a is tested against the grown track; it returns
  /// once a piece of b neither lies inside nor extends track, or b runs out without an extension.
  /// </summary>
  static R1 LinearMerge(R1 track, R1[] a, R1[] b, ref int ai, ref int bi)
  {
    while (true)
    {
      if (ai < a.Length)
      {
        switch (R1.Join(track, a[ai], out var combined, out _))
        {
          case R1Join.Encapsulated:
            ai++;
            continue;
          case R1Join.Extended:
            ai++;
            track = combined;
            break;
        }
      }
      var extended = false;
      while (bi < b.Length && !extended)
      {
        switch (R1.Join(track, b[bi], out var combined, out _))
        {
          case R1Join.Encapsulated:
            bi++;
            continue;
          case R1Join.Extended:
            bi++;
            track = combined;
            extended = true;
            continue;
        }
        return track;
      }
      if (!extended)
        return track;
    }
  }

  public static Region1 operator -(Region1 a, Region1 b)
  {
    if (b.IsEmpty)
      return a;
    if (a.IsEmpty || b.IsFull)
      return Empty;
    if (a.IntervalCount == 1 && b.IntervalCount == 1)
      return SingularSubtraction(a, b);
    return new(SortedSubtract(a._rs, b._rs));
  }
  /// <summary>
  /// For Lower and Upper trims the remaining piece comes back in trimLeft; Middle yields a left and
  /// a right piece.
  /// </summary>
  static Region1 SingularSubtraction(Region1 a, Region1 b)
  {
    switch (R1.Trim(a._rs[0], b._rs[0], out var trimLeft, out var trimRight))
    {
      case R1Trim.None: return a;
      case R1Trim.Total: return Empty;
      case R1Trim.Lower:
      case R1Trim.Upper: return new(trimLeft);
      case R1Trim.Middle: return new(trimLeft, trimRight);
      default: throw new ArgumentOutOfRangeException("Unknown region trim code.");
    }
  }
  /// <summary>
  /// Each Middle split adds one piece beyond a's own, so at most a.Length + b.Length pieces appear,
  /// which the buffer always covers. bi never moves back, so both arrays must be ascending.
  /// </summary>
  static R1[] SortedSubtract(R1[] a, R1[] b)
  {
    var result = new R1[Math.Max(0, a.Length - b.Length) + 2 * b.Length];
    var index = 0;
    int bi = 0;
    for (int ai = 0; ai < a.Length; ai++)
    {
      var track = a[ai];
      while (bi < b.Length)
      {
        // This b piece ends before the track starts, so it cannot touch this or any later piece of
        // a.
        if (b[bi].Upper <= track.Lower)
        {
          bi++;
          continue;
        }
        // This b piece starts after the track ends; it is kept for the next piece of a.
        if (b[bi].Lower >= track.Upper)
          break;
        switch (R1.Trim(track, b[bi], out var trimLeft, out var trimRight))
        {
          case R1Trim.None:
            bi++;
            continue;
          // Total and Upper clear the track without advancing bi, so the same b piece can still
          // trim the next piece of a.
          case R1Trim.Total:
            track = new(0.0, 0.0);
            break;
          case R1Trim.Lower:
            track = trimLeft;
            bi++;
            continue;
          case R1Trim.Upper:
            result[index++] = trimLeft;
            track = new(0.0, 0.0);
            break;
          // The left part is final; the right part continues against later pieces of b.
          case R1Trim.Middle:
            result[index++] = trimLeft;
            track = trimRight;
            bi++;
            continue;
        }
        if (track.IsEmpty)
          break;
        bi++;
      }
      if (!track.IsEmpty)
        result[index++] = track;
    }
    Array.Resize(ref result, index);
    return result;
  }
  public int IntervalCount => _rs?.Length ?? 0;
  public double Length
  {
    get
    {
      if (_rs == null)
        return 0;
      // An unbounded piece makes the sum infinite and finite pieces cannot change that, so the
      // loop stops there.
      var sum = 0.0;
      for (var i = 0; i < _rs.Length; i++)
      {
        sum += _rs[i].Length;
        if (double.IsPositiveInfinity(sum))
          return sum;
      }
      return sum;
    }
  }
  /// <summary>
  /// Only a single piece spanning both infinities counts; several pieces that together cover
  /// everything do not.
  /// </summary>
  public bool IsFull
  {
    get
    {
      if (IntervalCount != 1)
        return false;
      return double.IsNegativeInfinity(_rs[0].Lower) && double.IsPositiveInfinity(_rs[0].Upper);
    }
  }
  public bool IsEmpty => _rs == null;
  public bool Equals(Region1 other)
  {
    if (IsEmpty && other.IsEmpty)
      return true;
    if (IsFull && other.IsFull)
      return true;
    if (IsEmpty || other.IsEmpty)
      return false;
    if (_rs.Length != other._rs.Length)
      return false;
    for (var i = 0; i < _rs.Length; i++)
    {
      if (!_rs[i].Equals(other._rs[i]))
        return false;
    }
    return true;
  }
  /// <summary>
  /// Empty sorts first, then pieces compare pairwise and the first difference decides; with equal
  /// prefixes, fewer pieces sorts first.
  /// </summary>
  public int CompareTo(Region1 other)
  {
    if (IsEmpty && other.IsEmpty)
      return 0;
    if (IsEmpty)
      return -1;
    if (other.IsEmpty)
      return 1;
    for (var i = 0; i < Math.Min(_rs.Length, other._rs.Length); i++)
    {
      var temp = _rs[i].CompareTo(other._rs[i]);
      if (temp != 0)
        return temp;
    }
    if (_rs.Length == other._rs.Length)
      return 0;
    if (_rs.Length < other._rs.Length)
      return -1;
    return 1;
  }
  public bool Contains(double value, bool includeBoundaries = true)
  {
    var index = FindInterval(value);
    if (index < 0)
      return false;
    // The bounds checked are those of the first piece containing the value.
    if (!includeBoundaries)
    {
      if (_rs[index].Lower.Equals(value))
        return false;
      if (_rs[index].Upper.Equals(value))
        return false;
    }
    return true;
  }
  public double ValueAtLength(double length) => ValueAtLength(length, 0);
  /// <summary>
  /// Uses up length piece by piece from intervalIndex. For [0,2],[5,9] and length 3, the first
  /// piece takes 2 and 1 remains, giving 5 + 1 = 6. Past the last piece, a remainder under 1e-16
  /// counts as rounding and returns the last Upper; a larger one gives NaN.
  /// </summary>
  public double ValueAtLength(double length, int intervalIndex)
  {
    for (var i = intervalIndex; i < _rs.Length; i++)
    {
      var r = _rs[i];
      if (double.IsNegativeInfinity(r.Lower))
        return double.NegativeInfinity;
      var l = r.Length;
      if (l >= length)
        return r.Lower + length;
      length -= l;
    }
    if (length < 1e-16)
      return _rs.Last().Upper;
    return double.NaN;
  }
  public int FindInterval(double value)
  {
    if (_rs == null)
      return -1;
    // NaN fails both comparisons below, so without this check it would match the first piece.
    if (double.IsNaN(value))
      return -1;
    for (var i = 0; i < _rs.Length; i++)
    {
      var r = _rs[i];
      if (value < r.Lower || value > r.Upper)
        continue;
      return i;
    }
    return -1;
  }
  /// <summary>
  /// index is used unchecked, so it must lie below IntervalCount.
  /// </summary>
  public void IntervalBoundaries(int index, out double lower, out double upper)
  {
    lower = _rs[index].Lower;
    upper = _rs[index].Upper;
  }
  public override string ToString()
  {
    if (IsEmpty)
      return "empty";
    if (IsFull)
      return "full";
    return string.Join(", ", _rs);
  }
}
