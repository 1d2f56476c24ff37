/*
 * Holds an integer value together with its own lower and upper limits. The main constructor swaps,
 * clamps and widens the limits and then clamps the value. Every modifying method returns a new
 * instance built through it, so instances never change. TryParse turns text in the notations that
 * UiNumber.InterpretNotation recognises into a value and limits for that same constructor.
 * Equality, hashing and ordering use only Value, while EqualsFull also compares the limits.
 */
using System;
using System.Numerics;
using System.Globalization;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI
{
  [IoIdAttribute("00000000-bd72-4608-94bd-31765e246fee")]
  [System.Diagnostics.DebuggerDisplay("{ToStringFull(),nq}")]
  public sealed class UiInteger
    : IComparable<UiInteger>, IEquatable<UiInteger>, IStorable
  {
    /// <summary>
    /// Limits are clamped to plus or minus this bound, and ToStringFull shows a limit at the bound
    /// as unlimited.
    /// </summary>
    public static readonly int Maximum = 2000000000;

    /// <summary>
    /// Lower is 0 for a non-negative value and the value itself for a negative one; upper is never
    /// below the value.
    /// </summary>
    public UiInteger(int value)
      : this(value, Math.Min(0, value), Math.Max(value, FloatingPointExtensionMethods.NextOrderOfMagnitude(value)))
    {
    }

    /// <summary>
    /// Equal limits are pulled one apart so the range is never empty: 5..5 becomes 5..6, and
    /// Maximum..Maximum becomes Maximum-1..Maximum. The value is clamped last, so 150 with limits
    /// 0..100 becomes 100.
    /// </summary>
    public UiInteger(int value, int lower, int upper)
    {
      if (lower > upper)
        Maths.Swap(ref lower, ref upper);

      if (lower < -Maximum) lower = -Maximum;
      if (lower > +Maximum) lower = +Maximum;
      if (upper < -Maximum) upper = -Maximum;
      if (upper > +Maximum) upper = +Maximum;

      if (lower.Equals(upper))
      {
        if (upper == Maximum)
          lower--;
        else
          upper++;
      }

      if (value < lower)
        value = lower;
      else if (value > upper)
        value = upper;

      Lower = lower;
      Upper = upper;
      Value = value;
    }

    public static bool TryParse(string text, out UiInteger number)
    {
      return TryParse(text, out number, out _);
    }

    /// <summary>
    /// Reports a reason through message instead of throwing, except for a notation the switch does
    /// not handle. For an Unknown notation, the first item is passed back as the message.
    /// </summary>
    public static bool TryParse(string text, out UiInteger number, out string message)
    {
      number = null;
      message = null;

      if (string.IsNullOrWhiteSpace(text))
      {
        message = "Text must contain at least one non-whitespace characters.";
        return false;
      }

      var notation = UiNumber.InterpretNotation(text, out string[] items);

      if (notation == UiNumber.Notation.Unknown)
      {
        message = items[0];
        return false;
      }

      int lower;
      int upper;
      int value0;

      switch (notation)
      {
        // [ value ]
        case UiNumber.Notation.SingleNumber:
          if (!int.TryParse(items[0], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value0))
          {
            message = "Text cannot be interpreted as a number.";
            return false;
          }

          ComputeSensibleLimits(value0, out lower, out upper);
          break;

        case UiNumber.Notation.RangeBracket:
        case UiNumber.Notation.RangeDots:
        case UiNumber.Notation.RangeWord:
          if (!int.TryParse(items[0], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out lower))
          {
            message = $"Lower limit ({items[0]}) cannot be interpreted as a number.";
            return false;
          }

          if (!int.TryParse(items[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out upper))
          {
            message = $"Upper limit ({items[1]}) cannot be interpreted as a number.";
            return false;
          }

          if (lower > upper)
            Maths.Swap(ref lower, ref upper);

          // Range notations carry no value, so the midpoint is taken with integer division: 10..21
          // gives 10 + 11/2 = 15.
          value0 = lower + (upper - lower) / 2;
          break;

        // These notations give lower, value and upper in that order, and the constructor clamps
        // the value.
        case UiNumber.Notation.NumberBrackets:
        case UiNumber.Notation.NumberDots:
          if (!int.TryParse(items[0], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out lower))
          {
            message = $"Lower limit ({items[0]}) cannot be interpreted as a number.";
            return false;
          }

          if (!int.TryParse(items[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value0))
          {
            message = $"Value ({items[1]}) cannot be interpreted as a number.";
            return false;
          }

          if (!int.TryParse(items[2], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out upper))
          {
            message = $"Upper limit ({items[2]}) cannot be interpreted as a number.";
            return false;
          }

          if (lower > upper)
            Maths.Swap(ref lower, ref upper);
          break;

        default:
          throw new ArgumentException("Unrecognised number notation: " + notation.ToString());
      }

      number = new UiInteger(value0, lower, upper);
      return true;
    }

    /// <summary>
    /// Values from 0 to 100 share the window 0..100. Other negative values run from
    /// NextOrderOfMagnitude up to 0, and larger values run from 0 up to NextOrderOfMagnitude.
    /// </summary>
    public static void ComputeSensibleLimits(int value, out int lower, out int upper)
    {
      if (value >= 0 && value <= 100)
      {
        lower = 0;
        upper = 100;
        return;
      }

      if (value < 0)
      {
        lower = value.NextOrderOfMagnitude();
        upper = 0;
        return;
      }

      lower = 0;
      upper = value.NextOrderOfMagnitude();
    }

    /// <summary>
    /// Clamps any value into the current limits, so 150 with limits 0..100 gives 100.
    /// </summary>
    public BigInteger ProcessValue(int value)
    {
      if (value <= Lower) return Lower;
      if (value >= Upper) return Upper;
      return value;
    }

    public string FormatValue(int value)
    {
      return value.ToString();
    }

    public int Lower { get; }
    public int Upper { get; }
    /// <summary>
    /// Uses long because the span between the limits can reach 4,000,000,000, which does not fit in
    /// an int.
    /// </summary>
    public long Range => (long)Upper - (long)Lower;
    public int Value { get; }

    public UiInteger ModifyLimits(int lower, int upper)
    {
      return new UiInteger(Value, lower, upper);
    }

    public UiInteger ModifyValue(int value)
    {
      return new UiInteger(value, Lower, Upper);
    }

    /// <summary>
    /// The constructor clamps the result, so incrementing at Upper leaves the value at Upper.
    /// </summary>
    public UiInteger Increment()
    {
      return new UiInteger(Value + 1, Lower, Upper);
    }

    public UiInteger Decrement()
    {
      return new UiInteger(Value - 1, Lower, Upper);
    }

    public override string ToString()
    {
      return FormatValue(Value);
    }

    public string ToStringFull()
    {
      string value = FormatValue(Value);
      // Produces text such as "0 < 5 < 100", or "unlimited < 5 < 100" when Lower is at -Maximum.
      string lower = (Lower != -Maximum) ? FormatValue(Lower) : "unlimited";
      string upper = (Upper != Maximum) ? FormatValue(Upper) : "unlimited";
      return $"{lower} < {value} < {upper}";
    }

    /// <summary>
    /// Hashes only Value, which matches Equals ignoring the limits.
    /// </summary>
    public override int GetHashCode()
    {
      return Value.GetHashCode();
    }

    /// <summary>
    /// Besides another UiInteger, a boxed int or BigInteger with the same value also counts as
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is UiInteger other)
        return Equals(other);

      if (obj is BigInteger bigValue)
        return bigValue.Equals(Value);

      if (obj is int intValue)
        return Value.Equals(intValue);

      return false;
    }

    public bool Equals(UiInteger other)
    {
      if (other is null)
        return false;

      return Value.Equals(other.Value);
    }

    public bool Equals(BigInteger other)
    {
      return other.Equals(Value);
    }

    public bool EqualsFull(UiInteger other)
    {
      if (other is null)
        return false;

      if (ReferenceEquals(other, this))
        return true;

      if (Value.Equals(other.Value))
      {
        if (Lower.Equals(other.Lower))
        {
          return Upper.Equals(other.Upper);
        }
      }

      return false;
    }

    public int CompareTo(UiInteger other)
    {
      if (other is null)
        return 1;

      return Value.CompareTo(other.Value);
    }
    #region serialisation
    /// <summary>
    /// Each of the three items may be stored as a 32-bit or a big integer, and big values are
    /// clipped to the int range. An item of any other type leaves its property at 0. These values
    /// do not pass through the main constructor, so no swapping or clamping to Maximum happens
    /// here.
    /// </summary>
    public UiInteger(IReader reader)
    {
      int Clip(BigInteger b)
      {
        if (b <= int.MinValue)
          return int.MinValue;

        if (b >= int.MaxValue)
          return int.MaxValue;

        return (int)b;
      }

      var value = reader.FindItem("Value");

      if (value.Type == GrasshopperIO.DataBase.DataType.Integer32)
        Value = value.GetInteger32;
      else if (value.Type == GrasshopperIO.DataBase.DataType.BigInteger)
        Value = Clip(value.GetBigInteger);

      value = reader.FindItem("Lower");

      if (value.Type == GrasshopperIO.DataBase.DataType.Integer32)
        Lower = value.GetInteger32;
      else if (value.Type == GrasshopperIO.DataBase.DataType.BigInteger)
        Lower = Clip(value.GetBigInteger);

      value = reader.FindItem("Upper");

      if (value.Type == GrasshopperIO.DataBase.DataType.Integer32)
        Upper = value.GetInteger32;
      else if (value.Type == GrasshopperIO.DataBase.DataType.BigInteger)
        Upper = Clip(value.GetBigInteger);
  }

    /// <summary>
    /// Writes all three as 32-bit integers, a form the reader constructor accepts directly.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Integer32("Value", Value);
      writer.Integer32("Lower", Lower);
      writer.Integer32("Upper", Upper);
  }
    #endregion
  }
}
