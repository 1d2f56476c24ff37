using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents an immutable number usage, bounded by lower and upper limits, with a displayed decimal precision,
  /// and with usage tracking.
  /// </summary>
  [IoId("00000000-ae61-4a68-ad31-356dbdee157f")]
  [DebuggerDisplay("{ToStringFull(),nq}")]
  public sealed class UiNumber : IComparable<UiNumber>, IEquatable<UiNumber>, IStorable
  {
    /// <summary>
    /// Describes which text form InterpretNotation recognised; Unknown carries an error message in
    /// parts[0] instead of numbers.
    /// </summary>
    internal enum Notation
    {
      Unknown,
      SingleNumber,
      RangeBracket,
      RangeDots,
      RangeWord,
      NumberBrackets,
      NumberDots
    }

    /// <summary>
    /// Minimum allowed value for the <see cref="Decimals"/> property.
    /// </summary>
    public const int MinDecimals = 0;

    /// <summary>
    /// Maximum allowed value for the <see cref="Decimals"/> property.
    /// </summary>
    public const int MaxDecimals = 12;

    /// <summary>
    /// Index n holds 10^-n, one step of the last displayed digit at n decimals; indexed by
    /// Decimals, so its length must stay MaxDecimals + 1.
    /// </summary>
    private static readonly decimal[] _epsilon = new decimal[] {
      new decimal(1, 0, 0, false, 0),
      new decimal(1, 0, 0, false, 1),
      new decimal(1, 0, 0, false, 2),
      new decimal(1, 0, 0, false, 3),
      new decimal(1, 0, 0, false, 4),
      new decimal(1, 0, 0, false, 5),
      new decimal(1, 0, 0, false, 6),
      new decimal(1, 0, 0, false, 7),
      new decimal(1, 0, 0, false, 8),
      new decimal(1, 0, 0, false, 9),
      new decimal(1, 0, 0, false, 10),
      new decimal(1, 0, 0, false, 11),
      new decimal(1, 0, 0, false, 12)
    };

    /// <summary>
    /// Index n holds 10^n, the number of steps per whole unit at n decimals; for example 2 decimals
    /// gives 100 steps per unit.
    /// </summary>
    private static readonly long[] _ticksPerUnit = new long[]
    {
      1,
      10,
      100,
      1000,
      10000,
      100000,
      1000000,
      10000000,
      100000000,
      1000000000,
      10000000000,
      100000000000,
      1000000000000
    };

    /// <summary>
    /// Format string per decimal count, so values always show exactly Decimals digits after the
    /// point, e.g. 1.5 at 3 decimals shows "1.500".
    /// </summary>
    private static readonly string[] _format = new string[]
    {
      "0",
      "0.0",
      "0.00",
      "0.000",
      "0.0000",
      "0.00000",
      "0.000000",
      "0.0000000",
      "0.00000000",
      "0.000000000",
      "0.0000000000",
      "0.00000000000",
      "0.000000000000"
    };

    /// <summary>
    /// No bounds check; callers must pass a value already validated to lie in 0..MaxDecimals.
    /// </summary>
    static decimal ComputeEpsilon(int decimals)
    {
      return _epsilon[decimals];
    }
    static long TicksPerUnit(int decimals)
    {
      return _ticksPerUnit[decimals];
    }

    /// <summary>
    /// Zero means not yet computed; real counts are at least 1, so zero is free to act as the
    /// marker.
    /// </summary>
    long _ticks;
    /// <summary>
    /// Negative means not yet computed; Tick is cached on first read.
    /// </summary>
    long _tick = -1;

    /// <summary>
    /// Initialises a new number, with unbounded limits.
    /// </summary>
    /// <param name="decimals">Number of decimals with which to display the value of the number.</param>
    /// <param name="value">Value of the number.</param>
    public UiNumber(int decimals, decimal value)
      : this(decimals, value, decimal.MinValue, decimal.MaxValue)
    { }
    /// <summary>
    /// Initialises a new number.
    /// </summary>
    /// <param name="decimals">Number of decimals with which to display the value of the number.</param>
    /// <param name="value">Value of the number.</param>
    /// <param name="lower">The lower limit of the number.</param>
    /// <param name="upper">The upper limit of the number.</param>
    public UiNumber(int decimals, decimal value, decimal lower, decimal upper)
    {
      // Range check comes first because every lookup table below is indexed by decimals.
      if (decimals < MinDecimals || decimals > MaxDecimals) { throw new ArgumentException(string.Format("Decimals must be a value between {0} and {1}.", MinDecimals, MaxDecimals)); }

      // Limits may arrive in either order; after sorting, lower <= upper holds for everything
      // below.
      Maths.Sort(ref lower, ref upper);

      // Limits and value are rounded to the display precision so that stored values always sit on
      // the tick grid.
      lower = Math.Round(lower, decimals);
      upper = Math.Round(upper, decimals);
      value = Math.Round(value, decimals);

      // Equal limits would give a zero range and divide by zero in NormalisedValue, so the range
      // is widened here.
      if (lower.Equals(upper))
      {
        // At the decimal extremes the limit is moved inward by one, since moving outward would
        // overflow.
        if (upper.Equals(decimal.MaxValue)) { lower -= decimal.One; }
        else if (lower.Equals(decimal.MinValue)) { upper += decimal.One; }
        else
        {
          // Tries the finest step first; at large magnitudes decimal cannot hold a fine step and
          // the sum equals upper, so coarser steps are tried.
          for (int i = decimals; i > 0; i--)
          {
            var large = upper + ComputeEpsilon(i);
            if (large != upper) { upper = large; break; }
          }
          // Falls back to a whole unit if no fractional step changed the value, including when
          // decimals is 0.
          if (lower == upper) { upper += decimal.One; }
        }
      }

      // Value is clamped after the limits are final, so Lower <= Value <= Upper always holds.
      if (value < lower) { value = lower; }
      else if (value > upper) { value = upper; }

      Decimals = decimals;
      Lower = lower;
      Upper = upper;
      Value = value;
    }

    /// <summary>
    /// Gets a standard number initialised to zero.
    /// </summary>
    public static UiNumber Zero => new UiNumber(2, 0.0m);
    /// <summary>
    /// Gets a standard number initialised to one.
    /// </summary>
    public static UiNumber One => new UiNumber(2, 1.0m);
    /// <summary>
    /// Gets a standard number.
    /// </summary>
    /// <param name="lower">The lower limit of the number.</param>
    /// <param name="upper">The upper limit of the number.</param>
    /// <param name="value">The value of the number</param>
    /// <param name="decimals">The number of decimals to display, and to limit the number to.</param>
    /// <returns>A number, initialised to the supplied values.</returns>
    public static UiNumber Standard(
      decimal lower = -10.0m,
      decimal upper = 10.0m,
      decimal value = 0.0m,
      int decimals = 2)
    {
      // Sorting and clipping here repeat what the constructor does; the constructor still rounds
      // the limits afterwards.
      Maths.Sort(ref lower, ref upper);
      value = value.Clip(lower, upper);
      return new UiNumber(decimals, value, lower, upper);
    }

    #region parsing
    /// <summary>
    /// Converts the supplied text into a number.
    /// </summary>
    /// <param name="text">The text to convert.</param>
    /// <param name="number">The converted number result.</param>
    /// <remarks>The conversion supports single numbers, ranges, and broad clues of user intent, when parsing text.</remarks>
    public static bool TryParse(string text, out UiNumber number)
    {
      return TryParse(text, out number, out string _);
    }
    /// <summary>
    /// Converts the supplied text into a number.
    /// </summary>
    /// <param name="text">The text to convert.</param>
    /// <param name="number">The converted number result.</param>
    /// <param name="message">The detailed message arising from the attempted conversion.</param>
    /// <remarks>The conversion supports single numbers, ranges, and broad clues of user intent, when parsing text.</remarks>
    public static bool TryParse(string text, out UiNumber number, out string message)
    {
      number = null;
      message = null;

      // Blank text fails early with a message; number stays null whenever false is returned.
      if (string.IsNullOrWhiteSpace(text))
      {
        message = "Text must contain at least one non-whitespace character.";
        return false;
      }

      var notation = InterpretNotation(text, out var parts);

      if (notation == Notation.Unknown)
      {
        // For Unknown notation, parts holds a single explanatory message rather than numeric text.
        message = parts[0];
        return false;
      }

      decimal lower;
      decimal upper;
      decimal value;
      var decimals = 0;
      switch (notation)
      {
        case Notation.SingleNumber:
          if (!Maths.Parse(parts[0], out value))
          {
            message = "Text cannot be interpreted as a number.";
            return false;
          }
          // Display precision is taken from the digits typed, so "2.50" keeps 2 decimals.
          decimals = value.DecimalPrecision();
          ComputeSensibleLimits(value, out lower, out upper);
          break;

        case Notation.RangeBracket:
        case Notation.RangeDots:
        case Notation.RangeWord:
          if (!Maths.Parse(parts[0], out lower))
          {
            message = string.Format("Lower limit ({0}) cannot be interpreted as a number.", parts[0]);
            return false;
          }
          if (!Maths.Parse(parts[1], out upper))
          {
            message = string.Format("Upper limit ({0}) cannot be interpreted as a number.", parts[1]);
            return false;
          }
          // Reversed ranges such as "10 to 0" are accepted and swapped.
          if (lower > upper) { Maths.Swap(ref lower, ref upper); }
          decimals = Math.Max(decimals, lower.DecimalPrecision());
          decimals = Math.Max(decimals, upper.DecimalPrecision());
          // A range without an explicit value starts at its midpoint, e.g. "0<10" gives value 5;
          // halving each limit first avoids overflow near the decimal extremes.
          value = (0.5m * lower) + (0.5m * upper);
          break;

        case Notation.NumberBrackets:
        case Notation.NumberDots:
          if (!Maths.Parse(parts[0], out lower))
          {
            message = string.Format("Lower limit ({0}) cannot be interpreted as a number.", parts[0]);
            return false;
          }
          if (!Maths.Parse(parts[1], out value))
          {
            message = string.Format("Value ({0}) cannot be interpreted as a number.", parts[1]);
            return false;
          }
          if (!Maths.Parse(parts[2], out upper))
          {
            message = string.Format("Upper limit ({0}) cannot be interpreted as a number.", parts[2]);
            return false;
          }
          // Only the limits are swapped; an out-of-range value is clamped later by the
          // constructor.
          if (lower > upper) { Maths.Swap(ref lower, ref upper); }
          decimals = Math.Max(decimals, lower.DecimalPrecision());
          decimals = Math.Max(decimals, value.DecimalPrecision());
          decimals = Math.Max(decimals, upper.DecimalPrecision());
          break;

        default:
          throw new ArgumentException("Unrecognised number notation: " + notation.ToString());
      }

      // Typed text can carry more digits than the tables hold, so precision is capped rather than
      // rejected.
      if (decimals > MaxDecimals) { decimals = MaxDecimals; }

      number = new UiNumber(decimals, value, lower, upper);
      return true;
    }

    internal static Notation InterpretNotation(string text, out string[] parts)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        parts = new string[] { "Text contains no relevant characters." };
        return Notation.Unknown;
      }

      // Upper-casing lets " to " match in any case as " TO ".
      text = text.Trim();
      text = text.ToUpperInvariant();

      // Plain numbers are tried before any separator, so text that parses as a number is never
      // split.
      if (Maths.Parse(text, out var value))
      {
        parts = new string[] { text };
        return Notation.SingleNumber;
      }

      if (text.Contains("<"))
      {
        // Two parts read as lower<upper; three as lower<value<upper.
        parts = text.Split('<');
        if (parts.Length == 2)
        {
          parts = new string[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeBracket;
        }
        else if (parts.Length == 3)
        {
          parts = new string[] { parts[0].Trim(), parts[1].Trim(), parts[2].Trim() };
          return Notation.NumberBrackets;
        }

        parts = new string[] { "Angle brackets must split the text into either 2 or 3 parts." };
        return Notation.Unknown;
      }

      if (text.Contains(" TO "))
      {
        // Splitting on the word with its spaces keeps letters inside numbers from matching.
        parts = text.Split(new string[] { " TO " }, StringSplitOptions.None);
        if (parts.Length == 2)
        {
          parts = new string[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeWord;
        }

        parts = new string[] { "The \"to\" operator may occur only once." };
        return Notation.Unknown;
      }

      if (text.Contains(".."))
      {
        // Split on the double dot, so single dots inside decimal numbers stay intact.
        parts = text.Split(new string[] { ".." }, StringSplitOptions.None);
        if (parts.Length == 2)
        {
          parts = new string[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeDots;
        }
        else if (parts.Length == 3)
        {
          parts = new string[] { parts[0].Trim(), parts[1].Trim(), parts[2].Trim() };
          return Notation.NumberDots;
        }

        parts = new string[] { "Double dots must split the text into either 2 or 3 parts." };
        return Notation.Unknown;
      }

      parts = new string[] { "Unrecognised number/range notation." };
      return Notation.Unknown;
    }

    /// <summary>
    /// Computes sensible lower and upper limits around a single value.
    /// </summary>
    /// <param name="value">The number around which to compute limits.</param>
    /// <param name="lower">The lower limit of the number, that will be computed.</param>
    /// <param name="upper">The upper limit of the number, that will be computed.</param>
    public static void ComputeSensibleLimits(decimal value, out decimal lower, out decimal upper)
    {
      // Zero has no order of magnitude, so it gets a fixed 0..1 range.
      if (value == decimal.Zero) { lower = 0.0m; upper = 1.0m; return; }

      if (value < decimal.Zero)
      {
        // Negative values get a range from a bound on the magnitude up to zero; positive values
        // mirror this.
        lower = value.NextOrderOfMagnitude();
        upper = 0.0m;
      }
      else
      {
        lower = 0.0m;
        upper = value.NextOrderOfMagnitude();
      }
    }
    #endregion

    #region operators
    /// <summary>
    /// Returns a new number with a value based on a supplied number, increased by a specified value.
    /// </summary>
    public static UiNumber operator +(decimal value, UiNumber number)
    {
      // All arithmetic goes through WithValue, so results are rounded and clamped to the limits,
      // not overflowing past them.
      return number.WithValue(number.Value + value);
    }
    /// <summary>
    /// Returns a new number with a value based on a supplied number, increased by a specified value.
    /// </summary>
    public static UiNumber operator +(UiNumber number, decimal value)
    {
      return number.WithValue(number.Value + value);
    }
    /// <summary>
    /// Returns a new number with a value based on a supplied number, decreased by a specified value.
    /// </summary>
    public static UiNumber operator -(decimal value, UiNumber number)
    {
      // Note the order: this is value minus the number's Value, not the reverse.
      return number.WithValue(value - number.Value);
    }
    /// <summary>
    /// Returns a new number with a value based on a supplied number, decreased by a specified value.
    /// </summary>
    public static UiNumber operator -(UiNumber number, decimal value)
    {
      return number.WithValue(number.Value - value);
    }
    #endregion

    #region computations
    /// <summary>
    /// Enforces the instance's limits and rounds the given value using the instance's display precision.
    /// </summary>
    /// <param name="value">The value to process.</param>
    /// <returns>The processed value count.</returns>
    public decimal ProcessValue(decimal value)
    {
      return RoundValue(LimitValue(value));
    }
    /// <summary>
    /// Returns the given value rounded to the instance's decimal count, using the semantics of
    /// <see cref="Math.Round(decimal,int)"/>.
    /// </summary>
    /// <param name="value">The value to round.</param>
    /// <returns>The rounded value.</returns>
    public decimal RoundValue(decimal value)
    {
      return Math.Round(value, Decimals);
    }
    /// <summary>
    /// Enforces the instance's limits to the provided value, returning a value within the limits.
    /// </summary>
    /// <param name="value">The value to enforce limits on.</param>
    /// <returns>The limited value.</returns>
    public decimal LimitValue(decimal value)
    {
      // Inclusive tests return the limit itself, so values outside the range collapse exactly onto
      // Lower or Upper.
      if (value <= Lower) { return Lower; }
      if (value >= Upper) { return Upper; }
      return value;
    }

    /// <summary>
    /// Returns the string representation of the supplied value, optimised for the display of an instance's <see cref="Value"/>.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <returns>The formatted string representation of the value.</returns>
    public string FormatValue(decimal value)
    {
      // Invariant culture keeps the decimal point a dot whatever the user's locale.
      return value.ToString(_format[Decimals], NumberFormatInfo.InvariantInfo);
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the number of decimals with which to display the instance's <see cref="Value"/>.
    /// </summary>
    public int Decimals { get; }
    /// <summary>
    /// Gets the precision of the real (decimal) numbers series as implied by the current <see cref="Decimals"/> property.
    /// </summary>
    public decimal Epsilon => _epsilon[Decimals];

    /// <summary>
    /// Gets the lower limit under which the instance's <see cref="Value"/> may not fall.
    /// </summary>
    public decimal Lower { get; }
    /// <summary>
    /// Gets the upper limit over which the instance's <see cref="Value"/> may not climb.
    /// </summary>
    public decimal Upper { get; }
    /// <summary>
    /// Gets the range between the instance's <see cref="Upper"/> and <see cref="Lower"/> limits,
    /// or the largest decimal value if either limit is unbounded.
    /// </summary>
    public decimal Range
    {
      get
      {
        // An unbounded side would overflow Upper - Lower, so MaxValue is returned instead.
        if (!HasLowerLimit || !HasUpperLimit) { return decimal.MaxValue; }
        return Upper - Lower;
      }
    }
    /// <summary>
    /// Gets a value indicating whether the instance has a lower limit; this is always true for an instance
    /// that was constructed with a lower limit.
    /// </summary>
    public bool HasLowerLimit => !Lower.Equals(decimal.MinValue);
    /// <summary>
    /// Gets a value indicating whether the instance has an upper limit; this is always true for an instance
    /// that was constructed with an upper limit.
    /// </summary>
    public bool HasUpperLimit => !Upper.Equals(decimal.MaxValue);

    /// <summary>
    /// Gets the value of the instance, bounded by the instance's <see cref="Lower"/> and <see cref="Upper"/>
    /// limits.
    /// </summary>
    public decimal Value { get; }
    /// <summary>
    /// Gets the normalised value of the instance, in the range [0..1].
    /// </summary>
    public decimal NormalisedValue => (0.25M * Value - 0.25M * Lower) / (0.25M * Upper - 0.25M * Lower);

    /// <summary>
    /// Gets the number of values between the instance's <see cref="Lower"/> and <see cref="Upper"/> limits,
    /// including these values.
    /// </summary>
    public long Ticks
    {
      get
      {
        // Lazy because counting may involve big-integer work; instances are immutable, so the
        // cache never goes stale.
        if (_ticks == 0) { _ticks = MeasureSeparation(Lower, Upper, Decimals); }
        return _ticks;
      }
    }
    /// <summary>
    /// Gets the index of the instance's <see cref="Value"/> within its [Lower..Upper) limits;
    /// the value of this property will always reside in [0..<see cref="Ticks"/>).
    /// </summary>
    public long Tick
    {
      get
      {
        if (_tick < 0)
        {
          long index;
          // Exact counting is used while the range fits in a long; beyond that a double ratio is
          // used, so ticks lose precision for very wide ranges.
          if (Ticks < long.MaxValue)
          {
            // Separation counts both ends, so subtracting one gives a zero-based index: Value
            // equal to Lower gives tick 0.
            index = MeasureSeparation(Lower, Value, Decimals) - 1;
          }
          else
          {
            index = (long)(((double)Value - (double)Lower) / ((double)Upper - (double)Lower) * long.MaxValue);
          }
          _tick = index;
        }

        return _tick;
      }
    }

    /// <summary>
    /// Counts grid points from decimal0 to decimal1 inclusive, e.g. 0..1 at 2 decimals gives 101.
    /// </summary>
    static long MeasureSeparation(decimal decimal0, decimal decimal1, int digits)
    {
      if (decimal0 == decimal1) { return 1; }
      if (decimal0 > decimal1) { Maths.Swap(ref decimal0, ref decimal1); }

      // BigInteger because whole units times steps per unit can exceed a long for wide ranges.
      var tickCount = BigInteger.One;

      var tpu = TicksPerUnit(digits);
      var lowerCeiling = decimal.Ceiling(decimal0);
      var upperFloor = decimal.Floor(decimal1);

      // Whole units between the inner integer bounds are counted first; fractional ends are added
      // below.
      var lowerInt = new BigInteger(lowerCeiling);
      var upperInt = new BigInteger(upperFloor);
      if (upperInt > lowerInt)
      {
        tickCount += (upperInt - lowerInt) * tpu;
      }
      else
      {
        // Both ends lie within one unit, so the steps are counted directly; e.g. 0.2..0.7 at 1
        // decimal gives 5 + 1 = 6.
        return (long)((decimal1 - decimal0) * tpu) + 1;
      }

      if (decimal0 < lowerCeiling)
      {
        // Adds the steps from decimal0 up to the next whole number, e.g. 0.25 at 2 decimals adds
        // 75.
        var precision = tpu * (lowerCeiling - decimal0);
        tickCount += (long)precision;
      }

      if (upperFloor < decimal1)
      {
        // Adds the steps from the last whole number up to decimal1.
        var precision = tpu * (decimal1 - upperFloor);
        tickCount += (long)precision;
      }

      // Clip to INT64_MAX in case of overflow.
      if (tickCount >= long.MaxValue) { return long.MaxValue; }

      return (long)tickCount;
    }
    #endregion

    #region withies
    /// <summary>
    /// Returns either the instance, or a new number the same as the instance, but storing the specified number of decimals.
    /// </summary>
    /// <param name="decimals">The new number of decimals.</param>
    /// <returns>Either the instance, or a new number if the number of decimals differ; otherwise, this instance.</returns>
    public UiNumber WithDecimals(int decimals)
    {
      // Returns the same instance when nothing changes, so callers may compare by reference to
      // detect an edit.
      if (Decimals.Equals(decimals)) { return this; }
      return new UiNumber(decimals, Value, Lower, Upper);
    }
    /// <summary>
    /// Returns either the instance, or a new number, the same as the instance but storing the specified limits.
    /// </summary>
    /// <param name="lower">The new lower limit.</param>
    /// <param name="upper">The new upper limit.</param>
    /// <returns>Either the instance, or a new number if the new limits differ; otherwise, this instance.</returns>
    public UiNumber WithLimits(decimal lower, decimal upper)
    {
      // Limits are rounded before comparing, so limits that round to the current ones give back
      // this instance.
      if (lower > upper) { Maths.Swap(ref lower, ref upper); }
      lower = Math.Round(lower, Decimals);
      upper = Math.Round(upper, Decimals);
      if (Lower.Equals(lower) && Upper.Equals(upper)) { return this; }
      return new UiNumber(Decimals, Value, lower, upper);
    }
    /// <summary>
    /// Returns either the instance, or a new number, the same as the instance but storing the specified value.
    /// </summary>
    /// <param name="value">The new value.</param>
    /// <returns>Either the instance, or a new number if the value provided is valid and different; otherwise, this instance.</returns>
    public UiNumber WithValue(decimal value)
    {
      // Rounding happens before clamping and the equality check, so a change smaller than one step
      // returns this instance.
      value = Math.Round(value, Decimals);
      if (value < Lower) { value = Lower; } else if (value > Upper) { value = Upper; }
      if (Value.Equals(value)) { return this; }
      return new UiNumber(Decimals, value, Lower, Upper);
    }
    /// <summary>
    /// Returns either the instance, or a new number, the same as the instance but storing the specified scaled value.
    /// </summary>
    /// <param name="value">The new normalised value. This will be clipped to the range [0..1].</param>
    /// <returns>Either the instance, or a new number if the value is different from the current normalised value provided;
    /// otherwise, this instance.</returns>
    public UiNumber WithNormalisedValue(decimal value)
    {
      // Input is clipped to 0..1, so the result always lies within the limits; e.g. 0.5 on -10..10
      // gives 0.
      if (value <= decimal.Zero) { value = 0; } else if (value >= decimal.One) { value = decimal.One; }
      value = (1.0M - value) * Lower + value * Upper;
      return WithValue(value);
    }
    /// <summary>
    /// Returns either the instance, or a new number, the same as the instance but storing the specified tick value.
    /// </summary>
    /// <param name="tick">The tick number.</param>
    /// <returns>Either the instance, or a new number with the tick value as its value.</returns>
    public UiNumber WithIndexedValue(long tick)
    {
      // Out-of-range ticks are clamped instead of throwing.
      if (tick < 0) { tick = 0; }
      if (tick >= Ticks) { tick = Ticks - 1; }

      decimal value;
      if (Ticks == long.MaxValue)
      {
        // For saturated tick counts the tick is treated as a fraction of the whole range.
        var ratio = (decimal)(tick / (double)long.MaxValue);
        value = ((1.0m - ratio) * Lower) + (ratio * Upper);
      }
      else
      {
        var tpu = TicksPerUnit(Decimals);
        // Splits the tick into whole units and leftover steps, e.g. tick 250 at 2 decimals gives
        // Lower + 2 + 0.50.
        var basic = tick / tpu;
        var remainder = tick - (basic * tpu);
        value = Lower + basic + (decimal)remainder * ComputeEpsilon(Decimals);
      }

      return WithValue(value);
    }
    /// <summary>
    /// Increments the value of the instance by a single tick.
    /// </summary>
    /// <returns>A copy of this instance, bounded by Lower and Upper, with its value incremented by exactly 1
    /// least significant digit.</returns>
    public UiNumber Increment()
    {
      // Already at the limit, so no new instance is made.
      if (Value == Upper) { return this; }

      var epsilon = ComputeEpsilon(Decimals);

      var oldValue = Value;
      var newValue = oldValue + epsilon;
      // The ordinary case: one epsilon step is representable and changes the value.
      if (newValue > oldValue) { return new UiNumber(Decimals, newValue, Lower, Upper); }

      // At large magnitudes one epsilon is lost to decimal precision, so a binary search finds the
      // smallest multiple of epsilon, at most one whole unit, that changes the value.
      long lowOffset = 1;
      long highOffset = TicksPerUnit(Decimals);

      do
      {
        var midOffset = (lowOffset + highOffset) / 2;
        var midValue = oldValue + (midOffset * epsilon);
        if (midValue == oldValue) { lowOffset = midOffset; }
        else { highOffset = midOffset; newValue = midValue; }
      }
      while (lowOffset != highOffset && lowOffset != (highOffset - 1));

      return new UiNumber(Decimals, newValue, Lower, Upper);
    }
    /// <summary>
    /// Decrements the value of the instance by a single tick.
    /// </summary>
    /// <returns>A copy of this instance, bounded by Lower and Upper, with its value decremented by exactly 1
    /// least significant digit.</returns>
    public UiNumber Decrement()
    {
      // Mirror of Increment, stepping downward and stopping at Lower.
      if (Value == Lower) { return this; }

      var epsilon = ComputeEpsilon(Decimals);

      var oldValue = Value;
      var newValue = oldValue - epsilon;
      if (newValue < oldValue) { return new UiNumber(Decimals, newValue, Lower, Upper); }

      long lowOffset = 1;
      long highOffset = TicksPerUnit(Decimals);

      do
      {
        var midOffset = (lowOffset + highOffset) / 2;
        var midValue = oldValue - (midOffset * epsilon);
        if (midValue == oldValue) { lowOffset = midOffset; }
        else { highOffset = midOffset; newValue = midValue; }
      }
      while (lowOffset != highOffset && lowOffset != (highOffset - 1));

      return new UiNumber(Decimals, newValue, Lower, Upper);
    }
    #endregion

    #region implementations
    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
      return FormatValue(Value);
    }
    /// <summary>
    /// Returns a string that represents the current object, with additional ranging information.
    /// </summary>
    /// <returns>A string that represents the current object, including ranging information.</returns>
    public string ToStringFull()
    {
      var valueText = FormatValue(Value);
      var lowerText = HasLowerLimit ? FormatValue(Lower) : "unlimited";
      var upperText = HasUpperLimit ? FormatValue(Upper) : "unlimited";

      return lowerText + " < " + valueText + " < " + upperText;
    }

    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    public override int GetHashCode()
    {
      // Hashes only Value, matching Equals, which also ignores limits and decimals.
      return Value.GetHashCode();
    }
    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with the current object.</param>
    /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    /// <remarks>This method uses <see cref="Equals(UiNumber)"/> if the supplied object is a <see cref="UiNumber"/>,
    /// and compares the value of this number to the supplied decimal instance value, otherwise.</remarks>
    public override bool Equals(object obj)
    {
      var number = obj as UiNumber;
      if (number != null) { return Equals(number); }
      // A boxed decimal compares equal to a number with the same Value, so this equality is not
      // symmetric with decimal.Equals.
      if (obj is decimal decimalValue) { return Value.Equals(decimalValue); }
      return false;
    }
    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An instance to compare with this object.</param>
    /// <returns><c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.</returns>
    /// <remarks>This method only tests for equality between the current values of the instances.</remarks>
    public bool Equals(UiNumber other)
    {
      if (other == null) { return false; }
      return Value.Equals(other.Value);
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type, considering
    /// all members of the instances.
    /// </summary>
    /// <param name="other">An instance to compare with this object.</param>
    /// <returns><c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.</returns>
    /// <remarks>This method tests for equality between the properties of the instances.</remarks>
    public bool EqualsFull(UiNumber other)
    {
      if (other == null) { return false; }
      if (ReferenceEquals(other, this)) { return true; }

      // Unlike Equals, this also compares precision and both limits.
      return
        Value.Equals(other.Value) &&
        Decimals.Equals(other.Decimals) &&
        Lower.Equals(other.Lower) &&
        Upper.Equals(other.Upper);
    }

    /// <summary>
    /// Compares the number to another number.
    /// </summary>
    /// <param name="other">The number to compare to.</param>
    /// <returns>A signed integer that indicates the relative number of this instance to the other object.</returns>
    public int CompareTo(UiNumber other)
    {
      // Null sorts before any number.
      if (other == null) { return 1; }
      return Value.CompareTo(other.Value);
    }
    #endregion

    #region IO
    /// <summary>
    /// Deserialises an instance from the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public UiNumber(IReader reader)
    {
      // Missing limits mean unbounded, matching Store, which skips them when unlimited.
      var decimals = reader.Integer32("Decimals");
      var value = reader.Decimal128("Value");
      var lower = decimal.MinValue;
      var upper = decimal.MaxValue;
      if (reader.HasItem("Lower")) { lower = reader.Decimal128("Lower"); }
      if (reader.HasItem("Upper")) { upper = reader.Decimal128("Upper"); }

      // Stored data goes through the full constructor, so bad decimals throw and bad values are
      // sorted, rounded and clamped as usual.
      var number = new UiNumber(decimals, value, lower, upper);
      Decimals = number.Decimals;
      Lower = number.Lower;
      Upper = number.Upper;
      Value = number.Value;
    }
    /// <summary>
    /// Serialises this instance to the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public void Store(IWriter writer)
    {
      writer.Integer32("Decimals", Decimals);
      writer.Decimal128("Value", Value);
      // Unbounded limits are left out rather than writing the extreme values.
      if (HasLowerLimit) { writer.Decimal128("Lower", Lower); }
      if (HasUpperLimit) { writer.Decimal128("Upper", Upper); }
    }
    #endregion
  }
}
