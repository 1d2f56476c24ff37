/*
 * An immutable bounded decimal for UI input, holding a precision of 0 to 12 decimals, a lower and
 * an upper limit, and a value kept between them. Every instance is built by the four-argument
 * constructor, which checks the precision, sorts and rounds the limits, widens limits that are
 * equal, and clamps the value. The operators, the With methods, and Increment and Decrement return
 * either this or a new instance from that constructor, so the same rules always apply. TryParse
 * uses InterpretNotation to split text into parts and then builds the number. Ticks and Tick count
 * discrete steps at the current precision and are cached lazily; WithIndexedValue maps a step
 * index back to a value.
 */
using System;
using System.Diagnostics;
using System.Numerics;

using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI
{
  /// <summary>
  /// Equals, GetHashCode and CompareTo look only at Value, so two instances with different limits
  /// or decimals can still be equal; EqualsFull compares all four properties.
  /// </summary>
  [DebuggerDisplay("{ToStringFull(),nq}"), IoId("00000000-ae61-4a68-ad31-356dbdee157f")]
  public sealed class UiNumber : IComparable<UiNumber>, IEquatable<UiNumber>, IStorable
  {
    //
    // static data related to decimals
    //

    private static readonly decimal[] _epsilon =
    {
      1.0E-00M, 1.0E-01M, 1.0E-02M, 1.0E-03M, 1.0E-04M,
      1.0E-05M, 1.0E-06M, 1.0E-07M, 1.0E-08M, 1.0E-09M,
      1.0E-10M, 1.0E-11M, 1.0E-12M,
    };

    /// <summary>
    /// Holds 10 to the power of the index, which is the number of steps in one whole unit at that
    /// precision; for example, 2 decimals gives 100.
    /// </summary>
    private static readonly long[] _ticksPerUnit =
    {
      1L, 10L, 100L, 1000L, 10000L,
      100000L, 1000000L, 10000000L, 100000000L, 1000000000L,
      10000000000L, 100000000000L, 1000000000000L,
    };

    /// <summary>
    /// Indexed by Decimals, so the formatted value always shows exactly that many fraction digits;
    /// for example, 3 gives "0.000".
    /// </summary>
    private static readonly string[] _format =
    {
      "0", "0.0", "0.00", "0.000", "0.0000",
      "0.00000", "0.000000", "0.0000000", "0.00000000", "0.000000000",
      "0.0000000000", "0.00000000000", "0.000000000000"
    };

    /// <summary>
    /// Indexing throws for decimals outside 0 to 12, so callers must pass a checked precision.
    /// </summary>
    private static decimal ComputeEpsilon(int decimals) => _epsilon[decimals];
    private static long TicksPerUnit(int decimals) => _ticksPerUnit[decimals];

    public const int MinDecimals = 0;
    public const int MaxDecimals = 12;

    //
    // fields
    //

    private long _tick = -1L;
    /// <summary>
    /// Zero means the count has not been computed yet; a computed count is always at least 1. In
    /// the same way, -1 in _tick means not computed, because a computed Tick is never negative.
    /// </summary>
    private long _ticks;


    //
    // constructors
    //

    public UiNumber(int decimals) : this(decimals, 0m)
    {
    }

    public UiNumber(int decimals, decimal value) : this(decimals, value,
      decimal.MinValue, decimal.MaxValue)
    {
    }

    /// <summary>
    /// The limits may arrive in either order. Math.Round on a decimal rounds midpoints to even, so
    /// 2.345 at 2 decimals becomes 2.34.
    /// </summary>
    public UiNumber(int decimals, decimal value, decimal lower, decimal upper)
    {
      if (decimals < MinDecimals || decimals > MaxDecimals)
      {
        throw new ArgumentException($"Decimals must be a value between {MinDecimals} and {MaxDecimals}.");
      }

      Maths.Sort(ref lower, ref upper);
      lower = Math.Round(lower, decimals);
      upper = Math.Round(upper, decimals);
      value = Math.Round(value, decimals);

      // Equal limits would leave a zero range, so one side is moved outward.
      if (lower.Equals(upper))
      {
        // When both limits sit at decimal.MaxValue, upper cannot grow, so lower is lowered
        // instead.
        if (upper.Equals(decimal.MaxValue))
        {
          lower -= 1.0M;
        }
        else if (lower.Equals(decimal.MinValue))
        {
          upper += 1.0M;
        }
        else
        {
          // Tries the finest step first, because at large magnitudes adding a tiny epsilon can
          // leave a decimal unchanged. For example, 5 to 5 at 2 decimals becomes 5 to 5.01.
          for (int i = decimals; i > 0; i--)
          {
            decimal fail = upper + ComputeEpsilon(i);
            if (fail != upper)
            {
              upper = fail;
              break;
            }
          }

          // Reached when no epsilon changed upper, or when decimals is 0 and the loop did not run;
          // for example, 5 to 5 at 0 decimals becomes 5 to 6.
          if (lower == upper)
          {
            upper += 1.0M;
          }
        }
      }

      // Clamping happens after the limits are widened, so the value always ends up within the
      // final range.
      if (value < lower)
      {
        value = lower;
      }
      else if (value > upper)
      {
        value = upper;
      }

      Decimals = decimals;
      Lower = lower;
      Upper = upper;
      Value = value;
    }

    //
    // static methods
    //

    public static UiNumber Zero => new UiNumber(2, 0.0M);
    public static UiNumber One => new UiNumber(2, 1.0M);

    /// <summary>
    /// With the defaults this gives -10 to 10, a value of 0 and 2 decimals. The value is clipped
    /// before the constructor sees it.
    /// </summary>
    public static UiNumber Standard(
      decimal lower = -10.0M, decimal upper = 10.0M,
      decimal value = 0.0M, int decimals = 2
      )
    {
      Maths.Sort(ref lower, ref upper);
      value = value.Clip(lower, upper);
      return new UiNumber(decimals, value, lower, upper);
    }

    public static bool TryParse(string text, out UiNumber number)
    {
      return TryParse(text, out number, out _);
    }

    /// <summary>
    /// On failure, number is null and message explains why; on success, message stays null.
    /// </summary>
    public static bool TryParse(string text, out UiNumber number, out string message)
    {
      number = null;
      message = null;

      if (string.IsNullOrWhiteSpace(text))
      {
        message = "Text must contain at least one non-whitespace character.";
        return false;
      }

      var notation = InterpretNotation(text, out string[] parts);
      if (notation == Notation.Unknown)
      {
        // An Unknown result carries its explanation in parts[0] rather than a number.
        message = parts[0];
        return false;
      }

      decimal lower, upper, value;
      int decimals = UiNumber.MinDecimals;
      switch (notation)
      {
        case Notation.SingleNumber:
          if (!Maths.Parse(parts[0], out value))
          {
            message = "Text cannot be interpreted as a number.";
            return false;
          }
          // A single number gets its precision from the parsed value, and its limits from
          // ComputeSensibleLimits.
          decimals = value.DecimalPrecision();
          UiNumber.ComputeSensibleLimits(value, out lower, out upper);
          break;

        case Notation.RangeBracket:
        case Notation.RangeDots:
        case Notation.RangeWord:
          if (!Maths.Parse(parts[0], out lower))
          {
            message = $"Lower limit ({parts[0]}) cannot be interpreted as a number.";
            return false;
          }
          if (!Maths.Parse(parts[1], out upper))
          {
            message = $"Upper limit ({parts[1]}) cannot be interpreted as a number.";
            return false;
          }
          if (lower > upper)
          {
            Maths.Swap(ref lower, ref upper);
          }
          decimals = Math.Max(decimals, lower.DecimalPrecision());
          decimals = Math.Max(decimals, upper.DecimalPrecision());
          // Writing the midpoint as the sum of two halves avoids forming lower + upper, which
          // could overflow near the decimal limits.
          value = 0.5M * lower + 0.5M * upper;
          break;

        // The parts are lower, value, upper. The value is not checked against the limits here; the
        // constructor clamps it.
        case Notation.NumberBrackets:
        case Notation.NumberDots:
          if (!Maths.Parse(parts[0], out lower))
          {
            message = $"Lower limit ({parts[0]}) cannot be interpreted as a number.";
            return false;
          }
          if (!Maths.Parse(parts[1], out value))
          {
            message = $"Value ({parts[1]}) cannot be interpreted as a number.";
            return false;
          }
          if (!Maths.Parse(parts[2], out upper))
          {
            message = $"Upper limit ({parts[2]}) cannot be interpreted as a number.";
            return false;
          }

          if (lower > upper)
          {
            Maths.Swap(ref lower, ref upper);
          }
          decimals = Math.Max(decimals, lower.DecimalPrecision());
          decimals = Math.Max(decimals, value.DecimalPrecision());
          decimals = Math.Max(decimals, upper.DecimalPrecision());
          break;

        default:
          throw new ArgumentException("Unrecognised number notation: " + notation.ToString());
      }

      // Text may carry more digits than the constructor accepts, so the precision is capped and
      // the constructor then rounds to 12 places.
      if (decimals > MaxDecimals)
      {
        decimals = MaxDecimals;
      }

      number = new UiNumber(decimals, value, lower, upper);
      return true;
    }
    internal enum Notation
    {
      Unknown,

      SingleNumber,
      RangeBracket,
      RangeDots,
      RangeWord,
      NumberBrackets,
      NumberDots,
    }

    /// <summary>
    /// The checks run in a fixed order: plain number, then '&lt;', then " TO ", then "..". So "1
    /// &lt; 5 &lt; 10" gives NumberBrackets with parts "1", "5" and "10", and "0 to 10" gives
    /// RangeWord.
    /// </summary>
    internal static Notation InterpretNotation(string text, out string[] parts)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        parts = new[] { "Text contains no relevant characters." };
        return Notation.Unknown;
      }

      text = text.Trim();
      // Upper-casing makes the word operator match in any case.
      text = text.ToUpperInvariant();
      // A plain number is tested first, so a lone value with a decimal point or sign never reaches
      // the operator checks below.
      if (Maths.Parse(text, out decimal _))
      {
        parts = new[] { text };
        return Notation.SingleNumber;
      }
      // anything below here must deal with multiple numbers and contain an operator

      if (text.Contains("<"))
      {
        // One '<' gives a range and two give lower, value, upper; three or more, such as
        // "1<2<3<4", are rejected.
        parts = text.Split('<');
        if (parts.Length == 2)
        {
          parts = new[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeBracket;
        }
        if (parts.Length == 3)
        {
          parts = new[] { parts[0].Trim(), parts[1].Trim(), parts[2].Trim() };
          return Notation.NumberBrackets;
        }

        parts = new[] { "Angle brackets must split the text into either 2 or 3 parts." };
        return Notation.Unknown;
      }
      if (text.Contains(" TO "))
      {
        parts = text.Split(new[] { " TO " }, StringSplitOptions.None);
        if (parts.Length == 2)
        {
          parts = new[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeWord;
        }

        parts = new[] { "The \"to\" operator may occur only once." };
        return Notation.Unknown;
      }
      if (text.Contains(".."))
      {
        // The number of parts produced by the split decides between a range and a lower, value,
        // upper triple.
        parts = text.SplitAtChar('.', 2);
        if (parts.Length == 2)
        {
          parts = new[] { parts[0].Trim(), parts[1].Trim() };
          return Notation.RangeDots;
        }
        if (parts.Length == 3)
        {
          parts = new[] { parts[0].Trim(), parts[1].Trim(), parts[2].Trim() };
          return Notation.NumberDots;
        }

        parts = new[] { "Double dots must split the text into either 2 or 3 parts." };
        return Notation.Unknown;
      }

      parts = new[] { "Unrecognised number/range notation." };
      return Notation.Unknown;
    }

    /// <summary>
    /// Zero gives 0 to 1. A negative value gets limits from NextOrderOfMagnitude up to 0, and a
    /// positive value gets limits from 0 up to NextOrderOfMagnitude.
    /// </summary>
    public static void ComputeSensibleLimits(decimal value, out decimal lower, out decimal upper)
    {
      if (value == 0.0M)
      {
        lower = 0.0M;
        upper = 1.0M;
      }
      else if (value < 0.0M)
      {
        lower = value.NextOrderOfMagnitude();
        upper = 0.0M;
      }
      else
      {
        lower = 0.0M;
        upper = value.NextOrderOfMagnitude();
      }
    }

    //
    // operators
    //

    public static UiNumber operator +(decimal value, UiNumber number) => number.WithValue(number.Value + value);
    /// <summary>
    /// Each result passes through WithValue, so it is rounded and clamped to the limits of the
    /// UiNumber operand.
    /// </summary>
    public static UiNumber operator +(UiNumber number, decimal value) => number.WithValue(number.Value + value);
    /// <summary>
    /// The decimal comes first here, so the new value is value - number.Value, not the reverse.
    /// </summary>
    public static UiNumber operator -(decimal value, UiNumber number) => number.WithValue(value - number.Value);
    public static UiNumber operator -(UiNumber number, decimal value) => number.WithValue(number.Value - value);


    //
    // instance methods
    //

    /// <summary>
    /// Limits and rounds a value, using the properties and methods of this instance.
    /// </summary>
    public decimal ProcessValue(decimal value)
    {
      // Rounding after limiting cannot leave the range, because Lower and Upper were already
      // rounded to the same precision.
      value = LimitValue(value);
      value = RoundValue(value);
      return value;
    }

    /// <summary>
    /// Applies midpoint rounding to a value, using the decimals of this instance.
    /// </summary>
    public decimal RoundValue(decimal value) => Math.Round(value, Decimals);

    /// <summary>
    /// Enforces the limits of this instance on a value.
    /// </summary>
    public decimal LimitValue(decimal value)
    {
      // Both limits count as inside the range and are returned as they are.
      if (value <= Lower)
      {
        return Lower;
      }

      if (value >= Upper)
      {
        return Upper;
      }

      return value;
    }

    /// <summary>
    /// Formats the value as a string, rounding off as required by the decimals of this instance.
    /// </summary>
    public string FormatValue(decimal value) => value.ToString(_format[Decimals], System.Globalization.NumberFormatInfo.InvariantInfo);

    public int Decimals { get; }
    /// <summary>
    /// One step at the current precision; for example, 3 decimals gives 0.001.
    /// </summary>
    public decimal Epsilon => DefaultEpsilon(Decimals);
    public static decimal DefaultEpsilon(int decimals) => _epsilon[decimals];

    public decimal Lower { get; }
    public decimal Upper { get; }
    /// <summary>
    /// If either side is unlimited the result is decimal.MaxValue, which also avoids an overflowing
    /// subtraction.
    /// </summary>
    public decimal Range => HasLowerLimit && HasUpperLimit
      ? Upper - Lower
      : decimal.MaxValue;

    /// <summary>
    /// decimal.MinValue and decimal.MaxValue serve as markers for "no limit"; they are what the
    /// two-argument constructor passes.
    /// </summary>
    public bool HasLowerLimit => !Lower.Equals(decimal.MinValue);
    public bool HasUpperLimit => !Upper.Equals(decimal.MaxValue);

    public decimal Value { get; }

    /// <summary>
    /// Scaling every term by 0.25 keeps the differences inside decimal range even when both limits
    /// are unlimited. For example, lower 0, upper 10 and value 2.5 give 0.625 / 2.5 = 0.25.
    /// </summary>
    public decimal NormalisedValue => (0.25M * Value - 0.25M * Lower) / (0.25M * Upper - 0.25M * Lower);

    /// <summary>
    /// Computes how many discrete steps in <see cref="Decimals"/> precision can be inserted between the
    /// <see cref="Lower"/> <see cref="Upper"/> limits.
    /// </summary>
    public long Ticks
    {
      get
      {
        // For example, 0 to 1 at 2 decimals gives 101 steps, 0.00 through 1.00.
        if (_ticks == 0L)
        {
          _ticks = MeasureSeparation(Lower, Upper, Decimals);
        }
        return _ticks;
      }
    }

    /// <summary>
    /// Computes how many discrete steps in <see cref="Decimals"/> precision between the lower limit and
    /// this base value.
    /// </summary>
    public long Tick
    {
      get
      {
        if (_tick < 0L)
        {
          long s;
          if (Ticks < long.MaxValue)
          {
            // The step index counts from 0 at Lower. For example, Lower 0 and Value 0.05 at 2
            // decimals measure 6 positions, so Tick is 5.
            s = MeasureSeparation(Lower, Value, Decimals) - 1L;
          }
          else
          {
            // When the step count has saturated, the index becomes the value's proportional
            // position scaled onto long.MaxValue, computed in double.
            s = (long)(((double)Value - (double)Lower) / ((double)Upper - (double)Lower) * long.MaxValue);
          }
          _tick = s;
        }
        return _tick;
      }
    }

    /// <summary>
    /// Using a specified number of digits, computes how many steps can be inserted between two
    /// decimal values, inclusively. When reflecting this in user interaction, the start value
    /// should never be shown, as it would be misleading; this because the start value is the beginning,
    /// but not in itself a step unit, as the difference between start and start is always zero.
    /// </summary>
    private static long MeasureSeparation(decimal decimal0, decimal decimal1, int digits)
    {
      // Equal values count as one position.
      if (decimal0 == decimal1)
      {
        return 1L;
      }
      if (decimal0 > decimal1)
      {
        Maths.Swap(ref decimal0, ref decimal1);
      }

      BigInteger result = BigInteger.One;
      long ticksPerUnit = TicksPerUnit(digits);

      // The span is split into whole units between the integers inside it, counted with
      // BigInteger, plus the fractional pieces at each end. For example, -0.5 to 2.25 at 2
      // decimals gives 1 + 2*100 + 50 + 25 = 276.
      decimal fullLowerInt = Math.Ceiling(decimal0);
      decimal fullUpperInt = Math.Floor(decimal1);
      BigInteger fullLower = new BigInteger(fullLowerInt);
      BigInteger fullUpper = new BigInteger(fullUpperInt);
      if (fullUpper > fullLower)
      {
        result += (fullUpper - fullLower) * ticksPerUnit;
      }
      else
      {
        // Both ends lie within one unit interval, so the step count is small enough to compute
        // directly as a long.
        long delta = (long)((decimal1 - decimal0) * ticksPerUnit);
        return delta + 1L;
      }

      if (decimal0 < fullLowerInt)
      {
        decimal lowerDecimal = ticksPerUnit * (fullLowerInt - decimal0);
        result += (long)lowerDecimal;
      }
      if (fullUpperInt < decimal1)
      {
        decimal upperDecimal = ticksPerUnit * (decimal1 - fullUpperInt);
        result += (long)upperDecimal;
      }

      // The result saturates at long.MaxValue, which Tick and WithIndexedValue treat as the marker
      // for "too many steps to index exactly".
      if (result >= long.MaxValue)
      {
        return long.MaxValue;
      }
      return (long)result;
    }

    //
    // immutation methods
    //

    public UiNumber WithDecimals(int decimals)
    {
      if (Decimals.Equals(decimals))
      {
        return this;
      }
      // The constructor re-rounds the value and limits to the new precision; limits that become
      // equal when rounded are widened again.
      return new UiNumber(decimals, Value, Lower, Upper);
    }

    public UiNumber WithLimits(decimal lower, decimal upper)
    {
      if (lower > upper)
      {
        Maths.Swap(ref lower, ref upper);
      }
      // Rounding happens before the comparison, so limits that differ only beyond the current
      // precision return this. The existing value is clamped by the constructor.
      lower = Math.Round(lower, Decimals);
      upper = Math.Round(upper, Decimals);

      if (Lower.Equals(lower))
      {
        if (Upper.Equals(upper))
        {
          return this;
        }
      }
      return new UiNumber(Decimals, Value, lower, upper);
    }

    public UiNumber WithValue(decimal value)
    {
      // The value is rounded and clamped first, so an input that lands on the current value
      // returns this rather than a copy.
      value = Math.Round(value, Decimals);
      if (value < Lower)
      {
        value = Lower;
      }
      else if (value > Upper)
      {
        value = Upper;
      }

      if (Value.Equals(value))
      {
        return this;
      }
      return new UiNumber(Decimals, value, Lower, Upper);
    }

    public UiNumber WithNormalisedValue(decimal value)
    {
      if (value <= 0.0M)
      {
        value = 0.0M;
      }
      else if (value >= 1.0M)
      {
        value = 1.0M;
      }
      // This is linear interpolation; for example, Lower 10, Upper 20 and 0.3 give 13.
      value = (1.0M - value) * Lower + value * Upper;
      return WithValue(value);
    }

    public UiNumber WithIndexedValue(long tick)
    {
      if (tick < 0L)
      {
        tick = 0L;
      }
      // The index is clamped to 0 through Ticks - 1, the valid step positions.
      if (tick >= Ticks)
      {
        tick = Ticks - 1L;
      }

      decimal value;
      if (Ticks == long.MaxValue)
      {
        // This mirrors the saturated branch of Tick by mapping the index back as a double
        // fraction.
        decimal normalised = (decimal)((double)tick / long.MaxValue);
        value = (1 - normalised) * Lower + normalised * Upper;
      }
      else
      {
        long ticksPerUnit = TicksPerUnit(Decimals);
        // The index splits into whole units plus leftover steps. For example, Lower 0.25 at 2
        // decimals and tick 130 give step 1 and remainder 30, so the value is 1.55, whose Tick is
        // 130 again.
        long step = tick / ticksPerUnit;
        long remainder = tick - step * ticksPerUnit;
        value = Lower + step + remainder * ComputeEpsilon(Decimals);
      }

      return WithValue(value);
    }

    public UiNumber Increment()
    {
      if (Value == Upper)
      {
        return this;
      }

      decimal epsilon = Epsilon;
      decimal originalValue = Value;
      decimal candidateValue = originalValue + epsilon;
      // Adding one epsilon can leave a decimal unchanged when its magnitude uses up the available
      // significant digits.
      if (candidateValue > originalValue)
      {
        return new UiNumber(Decimals, candidateValue, Lower, Upper);
      }

      // we've hit a rounding limit so treat this more carefully
      long bisectLower = 1L;
      long bisectUpper = TicksPerUnit(Decimals);
      // Bisects over multiples of epsilon between 1 and ticksPerUnit until the bounds are
      // adjacent, keeping the last multiple that changed the value. The constructor then rounds
      // the candidate and clamps it to Upper.
      do
      {
        long bisectTest = (bisectLower + bisectUpper) / 2L;
        decimal testValue = originalValue + bisectTest * epsilon;
        if (testValue == originalValue)
        {
          bisectLower = bisectTest;
        }
        else
        {
          bisectUpper = bisectTest;
          candidateValue = testValue;
        }
      } while ((bisectLower != bisectUpper) && (bisectLower != bisectUpper - 1L));

      return new UiNumber(Decimals, candidateValue, Lower, Upper);
    }
    public UiNumber Decrement()
    {
      if (Value == Lower)
      {
        return this;
      }

      decimal epsilon = Epsilon;
      decimal originalValue = Value;
      decimal candidateValue = originalValue - epsilon;
      // This mirrors Increment, stepping downward and stopping at Lower.
      if (candidateValue < originalValue)
      {
        return new UiNumber(Decimals, candidateValue, Lower, Upper);
      }

      // we've hit a rounding limit so treat this more carefully
      long bisectLower = 1L;
      long bisectUpper = TicksPerUnit(Decimals);
      do
      {
        long bisectTest = (bisectLower + bisectUpper) / 2L;
        decimal testValue = originalValue - bisectTest * epsilon;
        if (testValue == originalValue)
        {
          bisectLower = bisectTest;
        }
        else
        {
          bisectUpper = bisectTest;
          candidateValue = testValue;
        }
      } while ((bisectLower != bisectUpper) && (bisectLower != bisectUpper - 1L));

      return new UiNumber(Decimals, candidateValue, Lower, Upper);
    }

    //
    // non-override methods
    //

    public override string ToString() => FormatValue(Value);

    public string ToStringFull()
    {
      string valueText = FormatValue(Value);
      string lowerText = HasLowerLimit ? FormatValue(Lower) : "unlimited";
      string upperText = HasUpperLimit ? FormatValue(Upper) : "unlimited";
      // Unlimited sides are spelled out; for example, "0.00 < 0.50 < unlimited".
      return lowerText + " < " + valueText + " < " + upperText;
    }

    public override int GetHashCode() => Value.GetHashCode();

    public override bool Equals(object obj)
    {
      if (obj is UiNumber other)
      {
        return Equals(other);
      }

      // A boxed decimal is compared against Value directly.
      if (obj is decimal d)
      {
        return Value.Equals(d);
      }

      return false;
    }

    public bool Equals(UiNumber other)
    {
      if (other == null) return false;
      return Value.Equals(other.Value);
    }

    public bool EqualsFull(UiNumber other)
    {
      if (other == null) return false;
      if (ReferenceEquals(other, this)) return true;

      if (Value.Equals(other.Value))
      {
        if (Decimals.Equals(other.Decimals))
        {
          if (Lower.Equals(other.Lower))
          {
            return Upper.Equals(other.Upper);
          }
        }
      }

      return false;
    }

    public int CompareTo(UiNumber other)
    {
      // A null instance sorts before every instance.
      if (other == null) return 1;
      return Value.CompareTo(other.Value);
    }


    //
    // serialisation
    //

    public UiNumber(IReader reader)
    {
      int decimalIn = reader.Integer32("Decimals");
      decimal valueIn = reader.Decimal128("Value");
      decimal lowerIn = decimal.MinValue;
      decimal upperIn = decimal.MaxValue;

      // A missing Lower or Upper means unlimited, matching Store, which writes only limits that
      // are set.
      if (reader.HasItem("Lower"))
      {
        lowerIn = reader.Decimal128("Lower");
      }
      if (reader.HasItem("Upper"))
      {
        upperIn = reader.Decimal128("Upper");
      }

      // The stored data goes through the main constructor, so it is checked, rounded and clamped
      // just as new input is, and the results are then copied into this instance.
      UiNumber deserialisedNumber = new UiNumber(decimalIn, valueIn, lowerIn, upperIn);

      Decimals = deserialisedNumber.Decimals;
      Lower = deserialisedNumber.Lower;
      Upper = deserialisedNumber.Upper;
      Value = deserialisedNumber.Value;
    }

    public void Store(IWriter writer)
    {
      writer.Integer32("Decimals", Decimals);
      writer.Decimal128("Value", Value);

      if (HasLowerLimit)
      {
        writer.Decimal128("Lower", Lower);
      }
      if (HasUpperLimit)
      {
        writer.Decimal128("Upper", Upper);
      }
    }
  }
}
