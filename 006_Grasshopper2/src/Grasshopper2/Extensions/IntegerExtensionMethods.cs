using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using System.Threading;
using Grasshopper2.Parameters.Standard;

namespace Grasshopper2.Extensions;


/// <summary>
/// Provides commonly used extension methods for integers.
/// </summary>
public static class IntegerExtensionMethods
{
  /// <summary>
  /// Log10 results closer than this to a whole number are treated as possibly wrong by one digit,
  /// and DigitCount then checks them exactly.
  /// </summary>
  const double LogarithmTolerance = 1e-9;
  /// <summary>
  /// Magnitudes with more digits than this skip exact BigInteger powers of ten in DigitCount and
  /// ToShortString, because building such powers costs too much.
  /// </summary>
  const int ExactDigitLimit = 250000;
  /// <summary>
  /// Cap on the leading digits ToShortString shows past ExactDigitLimit, since those digits come
  /// from a double, which holds only about 15 to 17 significant digits.
  /// </summary>
  const int ApproximateDigits = 8;

  /// <summary>
  /// Combines an enumeration typed value with a flag.
  /// </summary>
  /// <typeparam name="T">
  /// The value's type.
  /// </typeparam>
  /// <param name="flags">
  /// The original flags.
  /// </param>
  /// <param name="flag">
  /// The flag to add.
  /// </param>
  /// <returns>
  /// The combined flags.
  /// </returns>
  public static T With<T>(this T flags,
    T flag) where T : Enum
  {
    // Unboxing to int only succeeds for enums whose underlying type is int; any other underlying
    // type throws InvalidCastException here.
    int left = (int)(object)flags;
    int right = (int)(object)flag;

    // A bitwise OR sets the flag bits and leaves the bits already set in flags unchanged.
    return (T)(object)(left | right);
  }

  /// <summary>
  /// Removes a flag from an enumeration typed value.
  /// </summary>
  /// <typeparam name="T">
  /// The value's type.
  /// </typeparam>
  /// <param name="flags">
  /// The original flags.
  /// </param>
  /// <param name="flag">
  /// The flag to remove.
  /// </param>
  /// <returns>
  /// The diminished flags.
  /// </returns>
  public static T Without<T>(this T flags,
    T flag) where T : Enum
  {
    // Same rule as With: the enum's underlying type must be int, or the unboxing throws.
    int left = (int)(object)flags;
    int right = (int)(object)flag;

    // AND with the complement clears only the bits of flag; removing a flag that was never set
    // returns flags unchanged.
    return (T)(object)(left & ~right);
  }

  /// <summary>
  /// Returns the
  /// <see href="https://en.wikipedia.org/wiki/Rounding?useskin=vector#Rounding_half_to_even"> rounded half 
  /// value</see>
  /// of <paramref name="integer"/>.
  /// </summary>
  public static int Half(this int integer)
  {
    // Math.Round rounds halves to even by default, so 5 gives 2 (from 2.5) and 7 gives 4 (from
    // 3.5).
    return (int)Math.Round(0.5 * integer);
  }

  /// <summary>
  /// Applies indexing modifiers to a number so that it can be in a range of <paramref name="length"/> items.
  /// </summary>
  /// <param name="map">
  /// The map modifier to use.
  /// </param>
  /// <param name="index">
  /// The index in <b>1-based</b> order.
  /// </param>
  /// <param name="length">
  /// The length of a list that this index should be valid with.
  /// </param>
  /// <returns>
  /// If <paramref name="index"/> is valid, it is returned as is (none of the map modifiers make sense here).
  /// Otherwise, the return value depends on <paramref name="map"/>:
  /// <list type="table">
  /// <item>
  /// <term><see cref="IndexModifier.None"/></term>
  /// <description><paramref name="index"/> as is</description>
  /// </item>
  /// <item>
  /// <term><see cref="IndexModifier.Clip"/></term>
  /// <description><paramref name="index"/> clipped to valid range</description>
  /// </item>
  /// <item>
  /// <term><see cref="IndexModifier.Wrap"/></term>
  /// <description><paramref name="index"/> wrapped around</description>
  /// </item>
  /// <item>
  /// <term><see cref="IndexModifier.Ping"/></term>
  /// <description><paramref name="index"/> "bounced around", like a ping-pong ball</description>
  /// </item>
  /// </list>
  /// If <paramref name="length"/> is zero or negative, <paramref name="index"/> is always returned as-is.
  /// </returns>
  public static int Map(this IndexModifier map,
    int index,
    int length)
  {
    // An empty or negative length has no valid index to map onto, so every modifier would divide
    // by zero or clip into an empty range.
    if (length <= 0) return index; // Invalid list anyway
    // In-range indices skip the modifier, so Wrap and Ping only ever affect indices that fall
    // outside the list.
    if (index >= 0 && index < length) return index; // Valid index

    switch (map)
    {
      case IndexModifier.None: return index;
      // Clip and Ping take an inclusive upper bound (length - 1), while Wrap takes an exclusive
      // one (length).
      case IndexModifier.Clip: return Maths.Clip(index, 0, length - 1);
      case IndexModifier.Wrap: return Maths.Wrap(index, 0, length);
      case IndexModifier.Ping: return Maths.Ping(index, 0, length - 1);
    }

    // An IndexModifier value outside the four handled cases behaves like None.
    return index;
  }
  
  /// <summary>
  /// Wraps this integer cyclically into the range [<paramref name="min"/>..<paramref name="max"/>),
  /// see <see cref="Maths.Wrap(int, int, int)"/>.
  /// </summary>
  public static int Wrap(this int integer, int min, int max)
  {
    return Maths.Wrap(integer, min, max);
  }

  /// <summary>
  /// Clips this integer to the range [0..<paramref name="upperLimit"/>].
  /// </summary>
  /// <param name="integer">
  /// The integer to clip.
  /// </param>
  /// <param name="upperLimit">
  /// The upper limit of the allowed range (inclusive).
  /// </param>
  /// <returns>
  /// <paramref name="integer"/> clipped to the range [0..<paramref name="upperLimit"/>].
  /// </returns>
  public static int Clip(this int integer,
    int upperLimit)
  {
    return Clip(integer, 0, upperLimit);
  }

  /// <summary>
  /// Clips this integer to the range [<paramref name="lowerLimit"/>..<paramref name="upperLimit"/>].
  /// </summary>
  /// <param name="integer">
  /// The integer to clip.
  /// </param>
  /// <param name="lowerLimit">
  /// The lower limit of the allowed range (inclusive).
  /// </param>
  /// <param name="upperLimit">
  /// The upper limit of the allowed range (inclusive).
  /// </param>
  /// <returns>
  /// <paramref name="integer"/> clipped to the range [<paramref name="lowerLimit"/>..
  /// <paramref name="upperLimit"/>].
  /// </returns>
  public static int Clip(this int integer,
    int lowerLimit,
    int upperLimit)
  {
    // If lowerLimit is greater than upperLimit, upperLimit wins, because Min is applied last.
    return Math.Min(upperLimit, Math.Max(integer, lowerLimit));
  }

  #region Clip (Int64)

  /// <summary>
  /// Clips this integer to the range [0..<paramref name="upperLimit"/>].
  /// </summary>
  /// <param name="integer">
  /// The integer to clip.
  /// </param>
  /// <param name="upperLimit">
  /// The upper limit of the allowed range (inclusive).
  /// </param>
  /// <returns>
  /// <paramref name="integer"/> clipped to the range [0..<paramref name="upperLimit"/>].
  /// </returns>
  public static long Clip(this long integer,
    long upperLimit)
  {
    return Clip(integer, 0, upperLimit);
  }

  /// <summary>
  /// Clips this integer to the range [<paramref name="lowerLimit"/>..<paramref name="upperLimit"/>].
  /// </summary>
  /// <param name="integer">
  /// The integer to clip.
  /// </param>
  /// <param name="lowerLimit">
  /// The lower limit of the allowed range (inclusive).
  /// </param>
  /// <param name="upperLimit">
  /// The upper limit of the allowed range (inclusive).
  /// </param>
  /// <returns>
  /// <paramref name="integer"/> clipped to the range [<paramref name="lowerLimit"/>..
  /// <paramref name="upperLimit"/>].
  /// </returns>
  public static long Clip(this long integer,
    long lowerLimit,
    long upperLimit)
  {
    // If lowerLimit is greater than upperLimit, upperLimit wins, because Min is applied last.
    return Math.Min(upperLimit, Math.Max(integer, lowerLimit));
  }

  #endregion

  #region ArrayTo & MarchTo

  /// <summary>
  /// Creates an array of integers that starts with <paramref name="index0"/> and incrementally increases/decreases 
  /// towards <paramref name="index1"/> specified, by 1.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <returns>
  /// Sequence of integers.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>returned array</b>
  ///       3        8       [3, 4, 5, 6, 7]
  ///       8        3       [8, 7, 6, 5, 4]
  ///      -3        2       [-3, -2, -1, 0, 1]
  ///       2       -3       [2, 1, 0, -1, -2]
  ///       3        3       []
  ///       3       -3       [3, 2, 1, 0, -1, -2]
  /// </code>
  /// </example>
  public static int[] ArrayTo(this int index0,
    int index1)
  {
    return ArrayTo(index0, index1, 1);
  }

  /// <summary>
  /// Creates an array of integers that starts with <paramref name="index0"/> and incrementally increases/decreases 
  /// towards <paramref name="index1"/> specified, by <paramref name="stepSize"/>.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <param name="stepSize">
  /// Integer denoting the increment/interval between the outputted terms.
  /// This must be a non-zero number.
  /// </param>
  /// <returns>
  /// Sequence of integers.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>stepSize</b>   <b>returned array</b>
  ///       3        8        1      [3, 4, 5, 6, 7]
  ///       8        3        1      [8, 7, 6, 5, 4]
  ///      -3        2        1      [-3, -2, -1, 0, 1]
  ///       2       -3        1      [2, 1, 0, -1, -2]
  ///       3        3        1      []
  ///       3       -3        1      [3, 2, 1, 0, -1, -2]
  ///       3       11        2      [3, 5, 7, 9]
  ///      11        3        2      [11, 9, 7, 5]
  ///      -3        3        3      [-3, 0]
  ///       8        3        2      [8, 6, 4]
  /// </code>
  /// </example>
  public static int[] ArrayTo(this int index0,
    int index1,
    int stepSize)
  {
    // The length is worked out before the array is allocated, so a zero step throws before any
    // memory is used.
    long length = RequiredArrayLength(index0, index1, stepSize);

    if (length <= 0) return new int[] { };
    // Caps the allocation at under a billion elements, so a huge range throws an ArgumentException
    // instead of running out of memory.
    if (length >= 1000000000) throw new ArgumentException("This ArrayTo() would contain too many elements: " + length);

    var output = new int[length];

    // Only the magnitude of stepSize counts: its sign is flipped to point from index0 toward
    // index1, so 8 to 3 with step 2 yields 8, 6, 4.
    if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
      stepSize *= -1;

    int n = index0;
    // The loop runs exactly length times rather than testing against index1, so the last term
    // never passes the exclusive limit.
    for (int term = 0; term < output.Length; term++)
    {
      output[term] = n;
      n += stepSize;
    }

    return output;

  }

  /// <summary>
  /// Creates an array of integers that starts with <paramref name="index0"/> and incrementally increases/decreases
  /// towards <paramref name="index1"/> specified, by 1.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <returns>
  /// Sequence of integers.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>returned array</b>
  ///       3        8       [3L, 4L, 5L, 6L, 7L]
  ///       8        3       [8L, 7L, 6L, 5L, 4L]
  ///      -3        2       [-3L, -2L, -1L, 0L, 1L]
  ///       2       -3       [2L, 1L, 0L, -1L, -2L]
  ///       3        3       []
  ///       3       -3       [3L, 2L, 1L, 0L, -1L, -2L]
  /// </code>
  /// </example>
  public static long[] ArrayTo(this long index0, long index1)
  {
    return ArrayTo(index0, index1, 1L);
  }

  /// <summary>
  /// Creates an array of integers that starts with <paramref name="index0"/> and incrementally increases/decreases
  /// towards <paramref name="index1"/> specified, by <paramref name="stepSize"/>.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <param name="stepSize">
  /// Integer denoting the increment/interval between the outputted terms.
  /// This must be a non-zero number.
  /// </param>
  /// <returns>
  /// Sequence of integers.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>stepSize</b>   <b>returned array</b>
  ///       3        8        1      [3L, 4L, 5L, 6L, 7L]
  ///       8        3        1      [8L, 7L, 6L, 5L, 4L]
  ///      -3        2        1      [-3L, -2L, -1L, 0L, 1L]
  ///       2       -3        1      [2L, 1L, 0L, -1L, -2L]
  ///       3        3        1      []
  ///       3       -3        1      [3L, 2L, 1L, 0L, -1L, -2L]
  ///       3       11        2      [3L, 5L, 7L, 9L]
  ///      11        3        2      [11L, 9L, 7L, 5L]
  ///      -3        3        3      [-3L, 0L]
  ///       8        3        2      [8L, 6L, 4L]
  /// </code>
  /// </example>
  public static long[] ArrayTo(this long index0, long index1, long stepSize)
  {
    // The length is worked out before the array is allocated, so a zero step throws before any
    // memory is used.
    long length = RequiredArrayLength(index0, index1, stepSize);

    if (length <= 0) return new long[] { };
    if (length >= 1000000000) throw new ArgumentException("This ArrayTo() would contain too many elements: " + length);

    var output = new long[length];

    // Only the magnitude of stepSize counts: its sign is made to point from index0 toward index1.
    if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
      stepSize *= -1;

    long n = index0;
    for (int term = 0; term < output.Length; term++)
    {
      output[term] = n;
      n += stepSize;
    }

    return output;

  }

  /// <summary>
  /// Creates an array of integers that starts with <paramref name="index0"/> and incrementally increases/decreases towards <paramref name="index1"/> specified, by <paramref name="stepSize"/>.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <param name="stepSize">
  /// Integer denoting the increment/interval between the outputted terms.
  /// This must be a non-zero number.
  /// </param>
  /// <returns>
  /// Sequence of integers.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>stepSize</b>   <b>returned array</b>
  ///       3        8        1      [3, 4, 5, 6, 7]
  ///       8        3        1      [8, 7, 6, 5, 4]
  ///      -3        2        1      [-3, -2, -1, 0, 1]
  ///       2       -3        1      [2, 1, 0, -1, -2]
  ///       3        3        1      []
  ///       3       -3        1      [3, 2, 1, 0, -1, -2]
  ///       3       11        2      [3, 5, 7, 9]
  ///      11        3        2      [11, 9, 7, 5]
  ///      -3        3        3      [-3, 0]
  ///       8        3        2      [8, 6, 4]
  /// </code>
  /// </example>
  public static BigInteger[] ArrayTo(this BigInteger index0, BigInteger index1, BigInteger stepSize)
  {
    // The length is clamped to long.MaxValue by RequiredArrayLength, so the size check below still
    // applies to enormous BigInteger ranges.
    long length = RequiredArrayLength(index0, index1, stepSize);

    if (length <= 0) return new BigInteger[] { };
    if (length >= 1000000000) throw new ArgumentException("This ArrayTo() would contain too many elements: " + length);

    var output = new BigInteger[length];

    // The direction is fixed with explicit comparisons here; when index0 equals index1 the length
    // is already zero and this point is never reached.
    if (index1 > index0 && stepSize < 0) stepSize *= -1;
    if (index1 < index0 && stepSize > 0) stepSize *= -1;

    BigInteger n = index0;
    for (int term = 0; term < output.Length; term++)
    {
      output[term] = n;
      n += stepSize;
    }

    return output;

  }

  /// <summary>
  /// Return the total number of items using the defined style of start, limit and step.
  /// </summary>
  /// <param name="start">
  /// Start is inclusive.
  /// </param>
  /// <param name="limit">
  /// Limit is exclusive.
  /// </param>
  /// <param name="step">
  /// The step size cannot be zero.
  /// </param>
  /// <returns>
  /// The total number of items that would need to be populated into a list.
  /// </returns>
  private static long RequiredArrayLength(int start, int limit, int step)
  {
    // A zero step would never reach the limit, so it is rejected before any counting starts.
    if (step == 0) throw new ArgumentException("Step size may not be zero.");
    if (start == limit) return 0;

    step = Math.Abs(step);
    // The subtraction is done in long so that int ranges such as int.MinValue to int.MaxValue do
    // not overflow.
    long range = Math.Abs((long)limit - start);
    long length = range / step;
    // Rounds up so the last partial step still produces a term: start 8, limit 3, step 2 gives
    // range 5, 5 / 2 = 2, plus 1 = 3 terms (8, 6, 4).
    if (length * step < range) length++;
    return length;
  }

  /// <summary>
  /// Return the total number of items using the defined style of start, limit and step.
  /// </summary>
  /// <param name="start">
  /// Start is inclusive.
  /// </param>
  /// <param name="limit">
  /// Limit is exclusive.
  /// </param>
  /// <param name="step">
  /// The step size cannot be zero.
  /// </param>
  /// <returns>
  /// The total number of items that would need to be populated into a list.
  /// </returns>
  private static long RequiredArrayLength(long start, long limit, long step)
  {
    if (step == 0) throw new ArgumentException("Step size may not be zero.");
    if (start == limit) return 0;

    step = Math.Abs(step);
    // The subtraction is done in BigInteger because the difference between two longs can exceed
    // the long range.
    var range = BigInteger.Abs((BigInteger)limit - start);
    var length = range / step;
    if (length * step < range) length++;
    // Counts too large for a long are clamped so that callers always receive a value they can
    // compare with their size cap.
    if (length >= long.MaxValue) return long.MaxValue;
    return (long)length;
  }

  /// <summary>
  /// Return the total number of items using the defined style of start, limit and step.
  /// </summary>
  /// <param name="start">
  /// Start is inclusive.
  /// </param>
  /// <param name="limit">
  /// Limit is exclusive.
  /// </param>
  /// <param name="step">
  /// The step size cannot be zero.
  /// </param>
  /// <returns>
  /// The total number of items that would need to be populated into a list.
  /// </returns>
  private static long RequiredArrayLength(BigInteger start, BigInteger limit, BigInteger step)
  {
    if (step == 0) throw new ArgumentException("Step size may not be zero.");
    if (start == limit) return 0;

    step = BigInteger.Abs(step);
    var range = BigInteger.Abs(limit - start);
    var length = range / step;
    if (length * step < range) length++;
    // Counts too large for a long are clamped so that callers always receive a value they can
    // compare with their size cap.
    if (length >= long.MaxValue) return long.MaxValue;
    return (long)length;
  }

  /// <summary>
  /// Streams a range of integers starting with <paramref name="index0"/> and incrementally increasing/decreasing
  /// towards <paramref name="index1"/> specified, by 1.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <returns>
  /// An enumerator yielding the range.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>returned range</b>
  ///       3        8       [3, 4, 5, 6, 7]
  ///       8        3       [8, 7, 6, 5, 4]
  ///      -3        2       [-3, -2, -1, 0, 1]
  ///       2       -3       [2, 1, 0, -1, -2]
  ///       3        3       []
  ///       3       -3       [3, 2, 1, 0, -1, -2]
  /// </code>
  /// </example>
  public static IEnumerable<int> MarchTo(this int index0,
    int index1)
  {
    return MarchTo(index0, index1, 1);
  }

  /// <summary>
  /// Streams a range of integers starting with <paramref name="index0"/> and incrementally increasing/decreasing 
  /// towards <paramref name="index1"/> specified, by <paramref name="stepSize"/>.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <param name="stepSize">
  /// Integer denoting the increment/interval between the outputted terms.
  /// This must be a non-zero number.
  /// </param>
  /// <returns>
  /// An enumerator yielding the range.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>stepSize</b>   <b>returned range</b>
  ///       3        8        1      [3, 4, 5, 6, 7]
  ///       8        3        1      [8, 7, 6, 5, 4]
  ///      -3        2        1      [-3, -2, -1, 0, 1]
  ///       2       -3        1      [2, 1, 0, -1, -2]
  ///       3        3        1      []
  ///       3       -3        1      [3, 2, 1, 0, -1, -2]
  ///       3       11        2      [3, 5, 7, 9]
  ///      11        3        2      [11, 9, 7, 5]
  ///      -3        3        3      [-3, 0]
  ///       8        3        2      [8, 6, 4]
  /// </code>
  /// </example>
  public static IEnumerable<int> MarchTo(this int index0,
    int index1,
    int stepSize)
  {
    // The count is computed eagerly, but because this is an iterator the zero-step exception only
    // surfaces on the first MoveNext.
    long count = RequiredArrayLength(index0, index1, stepSize);

    if (count <= 0) yield break;

    // Only the magnitude of stepSize counts: its sign is made to point from index0 toward index1.
    if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
      stepSize *= -1;

    int k = index0;
    // Iterating by count instead of comparing k with index1 stops exactly at the last term before
    // the exclusive limit.
    for (long i = 0; i < count; i++)
    {
      yield return k;
      k += stepSize;
    }
  }

  /// <summary>
  /// Streams a range of integers starting with <paramref name="index0"/> and incrementally increasing/decreasing
  /// towards <paramref name="index1"/> specified, by 1.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <returns>
  /// An enumerator yielding the range.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>returned range</b>
  ///       3        8       [3L, 4L, 5L, 6L, 7L]
  ///       8        3       [8L, 7L, 6L, 5L, 4L]
  ///      -3        2       [-3L, -2L, -1L, 0L, 1L]
  ///       2       -3       [2L, 1L, 0L, -1L, -2L]
  ///       3        3       []
  ///       3       -3       [3L, 2L, 1L, 0L, -1L, -2L]
  /// </code>
  /// </example>
  public static IEnumerable<long> MarchTo(this long index0,
    long index1)
  {
    return MarchTo(index0, index1, 1L);
  }

  /// <summary>
  /// Streams a range of integers starting with <paramref name="index0"/> and incrementally increasing/decreasing
  /// towards <paramref name="index1"/> specified, by <paramref name="stepSize"/>.
  /// </summary>
  /// <param name="index0">
  /// The starting integer.
  /// </param>
  /// <param name="index1">
  /// The ending integer (exclusive).
  /// </param>
  /// <param name="stepSize">
  /// Integer denoting the increment/interval between the outputted terms.
  /// This must be a non-zero number.
  /// </param>
  /// <returns>
  /// An enumerator yielding the range.
  /// </returns>
  /// <example>
  /// The following sequence of outputs will be produced in C#, depending on the input variations:
  /// <code>
  /// <b>index0</b>   <b>index1</b>   <b>stepSize</b>   <b>returned range</b>
  ///       3        8        1      [3L, 4L, 5L, 6L, 7L]
  ///       8        3        1      [8L, 7L, 6L, 5L, 4L]
  ///      -3        2        1      [-3L, -2L, -1L, 0L, 1L]
  ///       2       -3        1      [2L, 1L, 0L, -1L, -2L]
  ///       3        3        1      []
  ///       3       -3        1      [3L, 2L, 1L, 0L, -1L, -2L]
  ///       3       11        2      [3L, 5L, 7L, 9L]
  ///      11        3        2      [11L, 9L, 7L, 5L]
  ///      -3        3        3      [-3L, 0L]
  ///       8        3        2      [8L, 6L, 4L]
  /// </code>
  /// </example>
  public static IEnumerable<long> MarchTo(this long index0,
    long index1,
    long stepSize)
  {
    // The count is computed eagerly, but because this is an iterator the zero-step exception only
    // surfaces on the first MoveNext.
    long count = RequiredArrayLength(index0, index1, stepSize);

    if (count <= 0) yield break;

    // Only the magnitude of stepSize counts: its sign is made to point from index0 toward index1.
    if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
      stepSize *= -1;

    long k = index0;
    for (long i = 0; i < count; i++)
    {
      yield return k;
      k += stepSize;
    }
  }

  #endregion

  #region statistics

  /// <summary>
  /// Returns the smallest number of the collection.
  /// </summary>
  /// <param name="integers">
  /// The collection of integers from which to find the smallest number.
  /// </param>
  /// <returns>
  /// The integer with the lowest value, or <see cref="int.MaxValue"/> if the sequence is empty.
  /// </returns>
  public static int Lowest(this IEnumerable <int> integers)
  {
    // Starting at int.MaxValue means an empty sequence returns int.MaxValue, which cannot be told
    // apart from a sequence whose lowest value really is int.MaxValue.
    int smallest = int.MaxValue;
    foreach (int value in integers)
    {
      if (value < smallest)
        smallest = value;
    }

    return smallest;
  }

  /// <summary>
  /// Returns the largest number of the collection.
  /// </summary>
  /// <param name="integers">
  /// The collection of integers from which to find the largest number.
  /// </param>
  /// <returns>
  /// The integer with the highest value, or <see cref="int.MinValue"/> if the sequence is empty.
  /// </returns>
  public static int Highest(this IEnumerable<int> integers)
  {
    // Starting at int.MinValue means an empty sequence returns int.MinValue, which cannot be told
    // apart from a sequence whose lowest value really is int.MinValue.
    int largest = int.MinValue;
    foreach (int value in integers)
    {
      if (value > largest)
        largest = value;
    }

    return largest;
  }

  /// <summary>
  /// Returns calculated mean of the sequence. It could lie in between values which cannot otherwise be captured in the 
  /// integer format.
  /// </summary>
  /// <param name="integers">
  /// Collection of integers from which to calculate the average.
  /// </param>
  /// <returns>
  /// Calculated mean based on <paramref name="integers"/>.
  /// </returns>
  /// <exception cref="InvalidOperationException">
  /// The <paramref name="integers"/> passed in does not contain any actual numbers. An empty sequence
  /// would throw this exception.
  /// </exception>
  public static double Average(this IEnumerable<int> integers)
  {
    var buckets = new List<NumberBucket>();
    long total = 0;
    int count = 0;

    foreach (int integer in integers)
    {
      // The running total is held in a long, so adding one more int can never overflow before the
      // range check below.
      long totalSoFar = total + integer;

      // Once the running total would leave the int range, the current total is closed off as a
      // bucket and a new one is started with this value.
      if (totalSoFar > int.MaxValue || totalSoFar < int.MinValue)
      {
        buckets.Add(new NumberBucket((double)total / count, count));
        total = integer;
        count = 1;
      }
      else
      {
        total = totalSoFar;
        count++;
      }
    }

    // The empty-sequence check comes after the loop, because the sequence may be lazy and its size
    // is only known after enumerating it.
    if (count == 0) throw new InvalidOperationException("Collection must contain at least one number");

    buckets.Add(new NumberBucket((double)total / count, count));

    while (true)
    {
      if (buckets.Count == 1) break;
      if (buckets.Count == 2)
      {
        buckets[0] = buckets[0].Merge(buckets[1]);
        break;
      }

      // Merges neighbouring buckets in pairs from the end; with an odd count the first bucket goes
      // unpaired until a later pass.
      for (int i = buckets.Count - 1; i > 0; i -= 2)
      {
        buckets[i - 1] = buckets[i - 1].Merge(buckets[i]);
        buckets.RemoveAt(i);
      }
    }

    return buckets[0].Value;
  }
  #endregion

  #region Roman numerals

  /// <summary>
  /// Returns the integer as a Roman numeral, i.e. a sequence of letters.
  /// </summary>
  public static string ToRomanNumeral(this int integer)
  {
    // Zero has no Roman numeral, so the word "nil" stands in for it.
    if (integer == 0) return "nil";

    string signPrefix = string.Empty;
    if (integer < 0) signPrefix = "-";

    int n = Math.Abs(integer);
    // Standard Roman numerals stop at 3999 (MMMCMXCIX), so larger magnitudes fall back to decimal
    // digits. The magnitude is tested rather than the signed value.
    if (n >= 4000) return integer.ToString();

    return signPrefix + ToRomanNumeralInternal(n);
  }

  /// <summary>
  /// Peels off the largest value in the table that fits and recurses on the rest: 1994 gives M, CM,
  /// XC, IV, i.e. "MCMXCIV".
  /// </summary>
  private static string ToRomanNumeralInternal(int number)
  {
    if (number == 0) return string.Empty;

    if (number >= 1000) return "M" + ToRomanNumeralInternal(number - 1000);
    if (number >= 900) return "CM" + ToRomanNumeralInternal(number - 900);
    if (number >= 500) return "D" + ToRomanNumeralInternal(number - 500);
    if (number >= 400) return "CD" + ToRomanNumeralInternal(number - 400);
    if (number >= 100) return "C" + ToRomanNumeralInternal(number - 100);
    if (number >= 90) return "XC" + ToRomanNumeralInternal(number - 90);
    if (number >= 50) return "L" + ToRomanNumeralInternal(number - 50);
    if (number >= 40) return "XL" + ToRomanNumeralInternal(number - 40);
    if (number >= 10) return "X" + ToRomanNumeralInternal(number - 10);
    if (number >= 9) return "IX" + ToRomanNumeralInternal(number - 9);
    if (number >= 5) return "V" + ToRomanNumeralInternal(number - 5);
    if (number >= 4) return "IV" + ToRomanNumeralInternal(number - 4);
    if (number >= 1) return "I" + ToRomanNumeralInternal(number - 1);

    // Only reached for negative input, which the public method never passes.
    return number.ToString();
  }
  #endregion

  #region English numerals

  /// <summary>
  /// Index 0 is empty so that a zero digit adds no word.
  /// </summary>
  static readonly string[] _ones = new[] { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };
  /// <summary>
  /// Indices 0 and 1 are empty because values below 20 are spelled with _ones or _teens.
  /// </summary>
  static readonly string[] _tens = new[] { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
  /// <summary>
  /// Indexed by value minus ten, so _teens[0] is "Ten".
  /// </summary>
  static readonly string[] _teens = new[] { "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };

  /// <summary>
  /// Returns the integer as an English numeral.
  /// </summary>
  /// <param name="integer">
  /// The integer to convert.
  /// </param>
  /// <param name="separator">
  /// The word separator to use. Default is a single empty space.
  /// </param>
  /// <returns>
  /// A string representing the English numeral.
  /// </returns>
  public static string ToEnglishNumeral(this int integer, string separator = " ")
  {
    if (integer == 0) return "Zero";
    if (integer < 0) return "Negative " + ToEnglishNumeral(-integer);

    return ToEnglishNumeral(integer, string.Empty, separator);
  }

  /// <summary>
  /// Builds the words from the largest unit down, appending each group to prefix. Recursive calls
  /// pass a null prefix, so each group starts fresh.
  /// </summary>
  private static string ToEnglishNumeral(int integer,
    string prefix,
    string separator)
  {
    if (integer == 0) return prefix;

    bool hyphenate = false;

    void appendToPrefix(string text)
    {
      // The hyphen is only used with the default space separator, and only right after a tens
      // word, which gives "Forty-Two".
      if (string.IsNullOrEmpty(prefix)) prefix = text.Trim();
      else if (separator == " " & hyphenate) prefix = prefix + "-" + text.Trim();
      else prefix = prefix + separator + text.Trim();
      hyphenate = false;
    } 

    if (integer >= 1000000000) { int quint = integer / 1000000000; appendToPrefix(ToEnglishNumeral(quint, null, separator) + separator + "Billion"); integer -= (quint * 1000000000); }
    if (integer >= 1000000) { int quint = integer / 1000000; appendToPrefix(ToEnglishNumeral(quint, null, separator) + separator + "Million"); integer -= (quint * 1000000); }
    // Values from 1000 to 1999 are spelled in hundreds, so 1500 becomes "Fifteen Hundred" rather
    // than "One Thousand Five Hundred".
    if (integer >= 1000) {
      if (integer >= 2000) { int quint = integer / 1000; appendToPrefix(ToEnglishNumeral(quint, null, separator) + separator + "Thousand"); integer -= (quint * 1000); }
      else { int quint = integer / 100; appendToPrefix(ToEnglishNumeral(quint, null, separator) + separator + "Hundred"); integer -= (quint * 100); }
    }
    if (integer >= 100) { int quint = integer / 100; appendToPrefix(ToEnglishNumeral(quint, null, separator) + separator + "Hundred"); integer -= (quint * 100); }
    // Sets hyphenate after appending the tens word, so that only a following ones word is joined
    // with a hyphen.
    if (integer >= 20) { int quint = integer / 10; appendToPrefix(_tens[quint]); integer -= (quint * 10); hyphenate = true; }
    if (integer >= 10) appendToPrefix((_teens[integer - 10]));
    else if (integer > 0) appendToPrefix((_ones[integer]));

    return prefix;
  }

  #endregion

  /// <summary>
  /// Determines the number of digits in the integer-part of the number; ignoring the sign.
  /// </summary>
  /// <returns>
  /// Number of digits.
  /// </returns>
  public static int Digits(this int integer)
  {
    // Math.Abs throws OverflowException for int.MinValue.
    integer = Math.Abs(integer);
    if (integer < 10) return 1;
    if (integer < 100) return 2;
    if (integer < 1000) return 3;
    if (integer < 10000) return 4;
    if (integer < 100000) return 5;
    if (integer < 1000000) return 6;
    if (integer < 10000000) return 7;
    if (integer < 100000000) return 8;
    if (integer < 1000000000) return 9;
    // An int has at most 10 decimal digits (int.MaxValue is 2147483647).
    return 10;
  }

  static readonly string[] _ordinals = new[] { "Zeroth", "First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth", "Eleventh", "Twelfth" };

  /// <summary>
  /// Gets the English ordinal representation of the integer.
  /// </summary>
  public static string ToEnglishOrdinal(this int integer)
  {
    if (integer < 0)
    {
      // int.MinValue cannot be negated in an int, so it gets its own word.
      if (integer == int.MinValue) return "Smallest";
      return "Negative " + ToEnglishOrdinal(-integer);
    }

    if (integer == int.MaxValue) return "Largest";
    // Values 0 to 12 are written out in words; from 13 onwards the number is shown with a suffix,
    // e.g. "13th".
    if (integer < _ordinals.Length) return _ordinals[integer];
    return integer + OrdinalSuffix(integer);
  }

  /// <summary>
  /// Returns a string containing the proper abbreviated English suffix for the specified number, excluding the number itself.
  /// </summary>
  /// <param name="integer">
  /// The value for which to retrieve a suffix.
  /// </param>
  /// <returns>
  /// The ordinal suffix for numeral <paramref name="integer"/>.
  /// </returns>
  /// <example>
  ///   <code language="C#">
  /// // Displays "This Girl Scout is ranked 1st."
  /// GirlScoutRank = 1;
  /// Response.Write("This Girl Scout is ranked " + GirlScoutRank + OrdinalSuffix(GirlScoutRank) + ".");
  /// 
  /// // Displays "He plays section 63rd string."
  /// BandSection = 63;
  /// lblDisplay.Text = string.Format("He plays section {0}{1} string.", BandSection, OrdinalSuffix(BandSection));
  /// 
  /// // Displays "May 11th Order"
  /// var OrderDate = new DateTime(2019, 5, 11);
  /// Console.WriteLine($"{OrderDate.ToString("MMMM")} {OrderDate.Day}{OrderDate.Day.OrdinalSuffix()} Order");
  ///   </code>
  /// </example>
  public static string OrdinalSuffix(this int integer)
  {
    string integerString = integer.ToString();
    // The integer > 10 test also makes sure the string has at least two characters before the tens
    // digit is read. A tens digit of 1 means 11, 12 and 13 (and 111, 211 and so on) all take "th".
    bool teen = integer > 10 && integerString[integerString.Length - 2] == '1';
    switch (integerString[integerString.Length - 1])
    {
      case '1':
        if (teen)
          return "th";
        return "st";
      case '2':
        if (teen)
          return "th";
        return "nd";
      case '3':
        if (teen)
          return "th";
        return "rd";
      default: return "th";
    }
  }

  /// <summary>
  /// Converts the specified integer array into its difference array. If the size of the source array is 'SOURCE' the resulting difference array will have a size of 'SOURCE-1'.
  /// </summary>
  /// <param name="array">
  /// The source array to analyze.
  /// </param>
  /// <returns>
  /// Transformed array.
  /// </returns>
  public static int[] ToDifferenceArray(this int[] array)
  {
    // An empty array is reported with the same ArgumentNullException as a null one.
    if (array == null || array.Length == 0) throw new ArgumentNullException(nameof(array));
    if (array.Length == 1) return new int[] { };

    var result = new int[array.Length - 1];
    for (int i = 0; i < array.Length - 1; i++)
    {
      // Each entry is the step between neighbours: [1, 4, 9] gives [3, 5].
      result[i] = array[i + 1] - array[i];
    }

    return result;
  }

  /// <summary>
  /// Automatically detects a repeating cycle in the array. That means this method needs to find at least two similar occurrences of the seed sequence.
  /// </summary>
  /// <param name="array">
  /// The array to search in.
  /// </param>
  /// <returns>
  /// Either zero or representing the cycle size.
  /// </returns>
  public static int FindCycle(this int[] array)
  {
    return FindCycle(array, 0);
  }

  /// <summary>
  /// Automatically detects a repeating cycle in the array. That means this method needs to find at least two similar occurrences of the seed sequence.
  /// </summary>
  /// <param name="array">
  /// The array to search in.
  /// </param>
  /// <param name="start">
  /// The first cell to search at.
  /// </param>
  /// <returns>
  /// Either zero or representing the cycle size.
  /// </returns>
  public static int FindCycle(this int[] array, int start)
  {
    if (array == null || array.Length == 0) throw new ArgumentNullException(nameof(array));
    if (start < 0) throw new IndexOutOfRangeException("Search start may not be a negative number.");
    if (start >= array.Length) throw new IndexOutOfRangeException("Search start may not be larger than or equal to the length of the array.");

    // Each pass takes the next repeat of array[start] as a candidate cycle length, then checks
    // that everything after it repeats at that distance.
    int current = start;
    int next = current;
    int sequenceLength;
    bool matches;

    do
    {
      next = ArrayEx.FirstIndexOf(array, array[current], next + 1);
      if (next < 0)
        return 0;

      sequenceLength = next - current;
      matches = true;
      // Only positions after the candidate repeat are compared, each with the element one cycle
      // length earlier. A repeat at the very end of the array therefore matches without any
      // further checks.
      for (int i = next + 1; i < array.Length; i++)
      {
        if (array[i] != array[i - sequenceLength])
        {
          matches = false;
          break;
        }
      }
    } while (!matches);

    return sequenceLength;
  }

  /// <summary>
  /// Extends any flat integer pattern by one term.
  /// </summary>
  /// <param name="array">
  /// The source sequence of integers.
  /// </param>
  /// <returns>
  /// The next integer following the integer sequence.
  /// </returns>
  public static int ExtendSequence(this int[] array)
  {
    // An empty or null array extends to 0; a single element is repeated, because there is no
    // pattern to read from one value.
    if (array == null || array.Length == 0)
      return 0;

    if (array.Length == 1)
      return array[0];

    bool flat = true;
    for (int i = 1; i < array.Length; i++)
    {
      if (array[0] != array[i])
      {
        flat = false;
        break;
      }
    }

    if (flat)
      return array[0];

    // Linear sequence?
    flat = true;
    // Checks for a constant difference: [2, 5, 8] extends to 11.
    int difference = array[1] - array[0];
    
    for (int i = 2; i < array.Length; i++)
    {
      if (array[i] - array[i - 1] != difference)
      {
        flat = false;
        break;
      }
    }

    if (flat) return array[array.Length - 1] + difference;
    
    // Check if we have a cycle.
    int sequenceLength = FindCycle(array);
    if (sequenceLength > 0)
    {
      // The next element sits at position Length mod cycle. For 1 2 1 2 1 the cycle is 2 and 5 - 4
      // = 1, so the result is array[1] = 2.
      int totalCycles = array.Length / sequenceLength;

      // 1 2 1 2 1 2 1 2 1 2 x
      int extended = array.Length - (totalCycles * sequenceLength);
      return array[extended];
    }

    // Do cycle analysis on the differences.
    int[] differences = ToDifferenceArray(array);

    // Check if we have a cycle.
    sequenceLength = FindCycle(differences);
    if (sequenceLength > 0)
    {
      int totalCycles = differences.Length / sequenceLength;

      // 1 2 1 2 1 2 1 2 1 2 x
      int extended = differences.Length - (totalCycles * sequenceLength);
      return array[array.Length - 1] + differences[extended];
    }

    // With no pattern found, the last value is repeated.
    return array[array.Length - 1];
  }
  #region BigInteger

  /// <summary>
  /// Attempts to simplify a <see cref="BigInteger"/> into an <see cref="int"/>, which has a shorter memory footprint.
  /// </summary>
  /// <param name="integer">
  /// The integer to simplify.
  /// </param>
  /// <returns>
  /// If <paramref name="integer"/> can be represented as a 4 byte integer, the output will be an <see cref="int"/> 
  /// representing the same value. If the <paramref name="integer"/> is above or below the range of an <see cref="int"/>,
  /// the output will be a <see cref="BigInteger"/> representing the same value.
  /// </returns>
  public static object Simplify(this BigInteger integer)
  {
    // Both bounds are inclusive, so int.MinValue and int.MaxValue still come back as int.
    if (integer >= int.MinValue && integer <= int.MaxValue)
      return (int)integer;

    return integer;
  }

  /// <summary>
  /// Attempts to simplify a <see cref="BigInteger"/> into an <see cref="int"/>, which has a shorter memory footprint.
  /// </summary>
  /// <param name="integer">
  /// The integer to simplify.
  /// </param>
  /// <param name="thirtytwobit">
  /// If <paramref name="integer"/> can be converted into a signed 4 byte integer, this value will get assigned.
  /// Otherwise, the value of this field will be 0.
  /// </param>
  /// <returns>
  /// true if the value was succesfully converted to <see cref="Int32"/>; false otherwise.
  /// </returns>
  public static bool Simplify(this BigInteger integer, out int thirtytwobit)
  {
    if (integer >= int.MinValue && integer <= int.MaxValue)
    {
      thirtytwobit = (int)integer;
      return true;
    }

    // On failure the out value is 0, so callers must rely on the return value rather than the
    // number.
    thirtytwobit = 0;
    return false;
  }

  /// <summary>
  /// Counts the number of digits in the specified integer, ignoring the sign.
  /// </summary>
  /// <param name="integer">
  /// The integer to process.
  /// </param>
  /// <returns>
  /// The number of decimal digits in the integer's portion.
  /// </returns>
  public static int DigitCount(this BigInteger integer)
  {
    integer = BigInteger.Abs(integer);
    // Log10 is undefined at zero, so values 0 to 9 are answered directly.
    if (integer < 10) return 1;

    // Log10 of a large BigInteger goes through a double and can land just on the wrong side of a
    // whole number, e.g. 10^n - 1 may give exactly n.
    double log = BigInteger.Log10(integer);
    double floor = Math.Floor(log);
    int digits = (int)floor + 1;

    // In this digit range, we could validate the estimated digit count with an
    // exact power comparison. For larger magnitudes, the approximation below is
    // sufficient for display purposes and avoids expensive big-number work.
    if (digits <= ExactDigitLimit)
    {
      // If the log isn't right on the edge between two orders of magnitude,
      // skip any exact power validation.
      if (log - floor >= LogarithmTolerance && floor + 1.0 - log >= LogarithmTolerance)
        return digits;

      // If the log does sit close to an order-of-magnitude boundary, compute
      // the smallest power of ten with the estimated number of digits and compare.
      BigInteger powerRequired = BigInteger.Pow(10, digits - 1);

      // If we are below that power, then log rounded up.
      if (integer < powerRequired)
        digits--;

      // Or we are at or above the next power of ten, then log rounded down.
      else if (integer >= powerRequired * 10)
        digits++;

      return digits;
    }

    // If the log computation rounded down just below the next power of ten, adjust for it.
    if (floor + 1.0 - log < LogarithmTolerance)
      digits++;

    return digits;
  }

  /// <summary>
  /// Converts a <see cref="BigInteger"/> value into a string, truncating the display to a reasonable length. Large 
  /// values will be truncated to only <paramref name="headDigits"/> significant digits.
  /// </summary>
  /// <param name="value">
  /// The value to convert into a string and truncate.
  /// </param>
  /// <param name="fullDigits">
  /// The maximum number of digits that can be displayed as-is before rounding kicks in.
  /// </param>
  /// <param name="headDigits">
  /// The number of digits to round values to when <paramref name="fullDigits"/> is exceeded.
  /// </param>
  /// <returns>
  /// The truncated value.
  /// </returns>
  /// <example>
  /// 
  /// The following sequence of outputs will be produced in C# when the parameters are set as they are below, depending 
  /// on the input variations:
  /// 
  /// <b>value</b>                               <b>returned string</b>
  /// 123                                    "123"
  /// 12345678901234567890                   "12345678901234567890"
  /// 123456789012345678901                  "1234567890…(11 more digits)"
  /// 1234567890123456789012345678           "1234567890…(18 more digits)"
  /// 1200000000000000000000000000           "1200000000…(18 more digits)"
  /// 12345678900000000000000000000          "1234567890…(19 more digits)"
  /// 12345678901234567890000000000000000    "1234567890…(25 more digits)"
  /// 123456789012345678900000000000000000   "1234567890…(26 more digits)"
  /// 1234567890123456789012345678901234567  "1234567890…(27 more digits)"
  /// </example>
  public static string ToShortString(this BigInteger value, int fullDigits = 20, int headDigits = 10)
  {
    // At least one digit is always shown in full.
    if (fullDigits < 1) fullDigits = 1;

    int totalDigits = value.DigitCount();
    if (totalDigits <= fullDigits) return value.ToString();

    // The head can never be longer than the full-display limit, and is never less than one digit.
    headDigits = Math.Max(1, Math.Min(headDigits, fullDigits));
    string sign = (value.Sign < 0)
      ? "-"
      : string.Empty;
    var v = BigInteger.Abs(value);

    if (totalDigits <= ExactDigitLimit)
    {
      // Integer division drops the trailing digits without rounding. With 21 digits and a head of
      // 10 this divides by 10^11 and reports "(11 more digits)".
      var truncated = v / BigInteger.Pow(10, totalDigits - headDigits);
      return string.Format("{0}{1}…({2:N0} more digits)", sign, truncated, totalDigits - headDigits);
    }
    else
    {
      headDigits = Math.Min(headDigits, ApproximateDigits);
      double resultDigits = Math.Pow(10, headDigits - 1);
      double log = BigInteger.Log10(v);
      // Past the exact limit, the leading digits are recovered from the fractional part of log10
      // and then scaled to headDigits digits.
      long truncated = (long)(Math.Pow(10, log - (totalDigits - 1)) * resultDigits);
      // Clamping keeps exactly headDigits digits when floating-point error would give one digit
      // too few or too many.
      truncated = Math.Max((long)resultDigits, Math.Min((long)(resultDigits * 10) - 1, truncated));
      return string.Format("{0}{1}…({2:N0} more digits)", sign, truncated, totalDigits - headDigits);
    }
  }

  /// <summary>
  /// Determines an intermediate value between integers.
  /// </summary>
  public static BigInteger Interpolate(this BigInteger from,
    BigInteger to,
    double factor)
  {
    var delta = to - from;
    // The whole and fractional parts of factor are applied separately, so factors above 1 still
    // multiply delta exactly before the double step.
    var wholeDelta = (BigInteger)factor.IntegralPart();
    var decimalDelta = factor.FractionalPart();
    // Only the fractional share goes through double, so it loses precision when delta is too large
    // for a double to hold exactly.
    return from + (wholeDelta * delta) + new BigInteger(decimalDelta * (double)delta);
  }

  /// <summary>
  /// Divides a <see cref="BigInteger"/> value by another to a 64-bit real floating point number.
  /// </summary>
  public static double DivideAsDecimal(this BigInteger numerator, BigInteger denominator)
  {
    // Division by zero follows IEEE rules: infinity with the numerator's sign, except 0/0, which
    // throws instead of returning NaN.
    if (denominator == 0)
    {
      if (numerator < BigInteger.Zero) return double.NegativeInfinity;
      if (numerator > BigInteger.Zero) return double.PositiveInfinity;
      throw new DivideByZeroException();
    }

    if (numerator == BigInteger.Zero)
      return 0.0;

    // The sign is settled first, so the rest of the work is done on magnitudes only.
    bool sign = numerator.Sign != denominator.Sign;
    numerator = BigInteger.Abs(numerator);
    denominator = BigInteger.Abs(denominator);

    var quotient = BigInteger.DivRem(numerator, denominator, out var remainder);
    // Quotients beyond the double range saturate to infinity with the result's sign.
    if (quotient > new BigInteger(double.MaxValue))
    {
      if (!sign)
        return double.PositiveInfinity;

      return double.NegativeInfinity;
    }

    if (remainder == 0)
    {
      if (!sign)
        return (double)quotient;

      return -(double)quotient;
    }

    // The fraction keeps 15 decimal places, e.g. 1 / 3 gives 10^15 / 3 = 333333333333333, divided
    // by 10^15, giving 0.333333333333333.
    double fractionPart = (double)BigInteger.DivRem(remainder * BigInteger.Pow(10, 15), denominator, out var discard) / Math.Pow(10, 15);
    double result = (double)quotient + fractionPart;

    if (!sign)
      return result;

    return -result;
  }

  /// <summary>
  /// Converts a <see cref="BigInteger"/> to its decimal string representation while allowing the conversion loop to
  /// stop if the supplied <see cref="CancellationToken"/> is triggered.
  /// </summary>
  /// <param name="value">
  /// The big integer to convert to a string.
  /// </param>
  /// <param name="cancellationToken">
  /// A cancellation token that will be checked between segment conversions.
  /// </param>
  /// <returns>
  /// The string representing the entire big integer.
  /// </returns>
  /// <exception cref="OperationCanceledException">
  /// Thrown when <paramref name="cancellationToken"/> is canceled before the conversion completes.
  /// </exception>
  public static string ToStringCancellable(this BigInteger value, CancellationToken cancellationToken)
  {
    if (value.Sign == 0) return "0";

    bool negative = value.Sign < 0;
    if (negative) value = BigInteger.Negate(value);

    // Nine decimal digits per segment, because 999999999 still fits in an int.
    const int SegmentSize = 9;
    var segmentBase = (BigInteger)1000000000;
    var segments = new List<int>(64);

    while (value.Sign > 0)
    {
      // The token is checked once per segment, so cancellation can interrupt even very large
      // values between divisions.
      cancellationToken.ThrowIfCancellationRequested();

      value = BigInteger.DivRem(value, segmentBase, out var remainder);
      // Segments are collected from least to most significant.
      segments.Add((int)remainder);
    }

    var result = new StringBuilder((negative ? 1 : 0) + segments.Count * SegmentSize);
    if (negative) result.Append('-');

    int last = segments.Count - 1;
    // Only the most significant segment is left without zero padding; all others are padded to
    // nine digits, so 1000000005 becomes "1" followed by "000000005".
    result.Append(segments[last].ToString());
    for (int i = last - 1; i >= 0; i--)
      result.Append(segments[i].ToString().PadLeft(SegmentSize, '0'));

    return result.ToString();
  }

  #endregion

  /// <summary>
  /// Converts a Guid ID to a presentation string.
  /// </summary>
  /// <param name="id">
  /// The Guid to convert.
  /// </param>
  /// <returns>
  /// For most Guids, a simple <b>ToString("D")</b> is done.
  /// <para>
  /// For Guids starting with eight zeroes, those zeroes are replaced with "STANDARD".
  /// </para>
  /// </returns>
  public static string ToGrasshopperString(this Guid id)
  {
    var result = id.ToString("D");

    // Only the first group of the "D" format is compared, so any Guid whose first 32 bits are zero
    // gets the prefix.
    if (result.StartsWith("00000000"))
      result = "STANDARD" + result.Substring(8);

    return result;
  }

  /// <summary>
  /// A weighted value used to combine partial results without overflow.
  /// </summary>
  internal readonly struct NumberBucket
  {
    public NumberBucket(double value,
      double weight)
    {
      Value = value;
      Weight = weight;
    }

    public double Value { get; }
    public double Weight { get; }

    public NumberBucket Merge(NumberBucket bucket)
    {
      double newWeight = Weight + bucket.Weight;
      // Merging is a weighted mean: values 4 (weight 2) and 7 (weight 1) give 4 * 2/3 + 7 * 1/3 =
      // 5, with weight 3.
      double frac1 = Weight / newWeight;
      double part1 = Value * frac1;
      double part2 = bucket.Value * (1 - frac1);
      double newValue = part1 + part2;

      return new NumberBucket(newValue, newWeight);
    }
  }
}
