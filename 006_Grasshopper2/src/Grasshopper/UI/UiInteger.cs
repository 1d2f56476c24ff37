/*
 * An immutable integer for UI controls, with a value between lower and upper limits, all within
 * plus or minus 10^12. The main constructor normalises each triple: it swaps the limits, clamps
 * them, widens an empty range and clamps the value. Modify, Increment and Decrement go through it
 * and return new instances. TryParse turns the notations found by UiNumber.InterpretNotation into
 * a triple. Equality, hashing and ordering look only at Value, while EqualsFull also compares the
 * limits. Instances are stored and read as three named fields.
 */
using System;
using System.Numerics;

using Grasshopper.Extensions;
using GrasshopperIO;
using static GrasshopperIO.Name;

namespace Grasshopper.UI
{
  /// <summary>
  /// A number that is designed to be used in UI controls.
  /// As such it requires a certain set of minimum parameters
  /// Lower, Upper, and Value that control the way it is
  /// interacted with.
  /// </summary>
  [IoIdAttribute("00000000-bd72-4608-94bd-31765e246fee")]
  [System.Diagnostics.DebuggerDisplay("{ToStringFull(),nq}")]
  public sealed class UiInteger : IComparable<UiInteger>, IEquatable<UiInteger>, IStorable
  {
    /// <summary>
    /// The maximum absolute value an integer can hold, which is one trillion.
    /// </summary>
    public static readonly BigInteger Maximum = BigInteger.Pow(10, 12);

    #region constructors

    /// <summary>
    /// The lower limit is 0 for non-negative values and the value itself otherwise. The upper limit
    /// is the larger of the value and its NextOrderOfMagnitude.
    /// </summary>
    public UiInteger(BigInteger value)
      : this(
        value,
        BigInteger.Min(0, value),
        BigInteger.Max(value, value.NextOrderOfMagnitude()))
    {
    }
    public UiInteger(BigInteger value, BigInteger lower, BigInteger upper)
    {
      // Step zero, number errors.
      if (lower > upper)
      {
        // Swapping happens before clamping, so reversed limits are still clamped correctly.
        Maths.Swap(ref lower, ref upper);
      }

      // Step one, limit the bounds.
      if (lower < -Maximum)
      {
        lower = -Maximum;
      }

      if (lower > +Maximum)
      {
        lower = +Maximum;
      }

      if (upper < -Maximum)
      {
        upper = -Maximum;
      }

      if (upper > +Maximum)
      {
        upper = +Maximum;
      }

      // Step two, ensure a non-zero range.
      if (lower.Equals(upper))
      {
        // Widens by one toward the side that stays within Maximum. For example, 5..5 becomes 5..6,
        // and two limits clamped to +Maximum become Maximum-1..Maximum.
        if (upper == Maximum)
        {
          lower -= 1;
        }
        else
        {
          upper += 1;
        }
      }

      // Step three, check the limits.
      if (value < lower)
      {
        // The value is clamped into the widened range, so out-of-range input never throws.
        value = lower;
      }
      else if (value > upper)
      {
        value = upper;
      }

      // Step four, assign.
      Lower = lower;
      Upper = upper;

      Value = value;
    }

    #endregion

    #region static methods

    public static bool TryParse(string text, out UiInteger number)
    {
      string message;
      return TryParse(text, out number, out message);
    }
    public static bool TryParse(string text, out UiInteger number, out string message)
    {
      number = null;
      message = null;

      if (string.IsNullOrWhiteSpace(text))
      {
        message = "Text must contain at least one non-whitespace characters.";
        return false;
      }

      // notations holds the text parts of the notation. On Error, its first element is the
      // message.
      var notation = UiNumber.InterpretNotation(text, out var notations);

      if (notation == UiNumber.Notation.Error)
      {
        message = notations[0];
        return false;
      }

      BigInteger lower;
      BigInteger upper;
      BigInteger value;

      switch (notation)
      {
        case UiNumber.Notation.SingleNumber:

          // Process the only element to be expected in notations.
          if (!BigInteger.TryParse(notations[0], out value))
          {
            message = "Text cannot be interpreted as a number.";
            return false;
          }

          ComputeSensibleLimits(value, out lower, out upper);

          break;

        case UiNumber.Notation.RangeBracket:
        case UiNumber.Notation.RangeDots:
        case UiNumber.Notation.RangeWord:

          // Process the two numbers we may expect.
          if (!BigInteger.TryParse(notations[0], out lower))
          {
            message = $"Lower limit ({notations[0]}) cannot be interpreted as a number.";
            return false;
          }

          if (!BigInteger.TryParse(notations[1], out upper))
          {
            message = $"Upper limit ({notations[1]}) cannot be interpreted as a number.";
            return false;
          }

          // Just in case, we switch them to respect a lower to upper order.
          if (lower > upper)
          {
            Maths.Swap(ref lower, ref upper);
          }

          // The default value is the medium value between the lower and upper.
          value = lower + (upper - lower) / 2;

          break;

        case UiNumber.Notation.NumberBrackets:
        case UiNumber.Notation.NumberDots:

          // Process the three numbers we may expect.
          if (!BigInteger.TryParse(notations[0], out lower))
          {
            message = $"Lower limit ({notations[0]}) cannot be interpreted as a number.";
            return false;
          }

          if (!BigInteger.TryParse(notations[1], out value))
          {
            message = $"Value ({notations[1]}) cannot be interpreted as a number.";
            return false;
          }

          if (!BigInteger.TryParse(notations[2], out upper))
          {
            message = $"Upper limit ({notations[2]}) cannot be interpreted as a number.";
            return false;
          }

          // Just in case, we switch them to respect a lower to upper order.
          if (lower > upper)
          {
            Maths.Swap(ref lower, ref upper);
          }

          // The middle value is not range-checked here; the constructor clamps it.
          break;

        default:
          throw new ArgumentException("Unrecognised number notation: " + notation.ToString());
      }

      // Numbers beyond plus or minus 10^12 parse successfully and are clamped by the constructor.
      number = new UiInteger(value, lower, upper);
      return true;
    }
    /// <summary>
    /// Values from 0 to 100 get 0..100. Other negatives get -(NextOrderOfMagnitude of the absolute
    /// value)..0, and other positives get 0..NextOrderOfMagnitude.
    /// </summary>
    public static void ComputeSensibleLimits(BigInteger value, out BigInteger lower, out BigInteger upper)
    {
      if (value >= 0 && value <= 100)
      {
        lower = 0;
        upper = 100;
        return;
      }

      if (value < 0)
      {
        // The magnitude is computed on the positive counterpart and then negated.
        lower = -(-value).NextOrderOfMagnitude();
        upper = 0;
        return;
      }

      lower = 0;
      upper = value.NextOrderOfMagnitude();
    }

    #endregion

    #region methods

    /// <summary>
    /// Clamps inclusively to the limits without creating a new instance.
    /// </summary>
    public BigInteger ProcessValue(BigInteger value)
    {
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
    public string FormatValue(BigInteger value)
    {
      return value.ToString();
    }

    #endregion

    #region properties

    public BigInteger Lower { get; }
    public BigInteger Upper { get; }

    public BigInteger Range => Upper - Lower;

    public BigInteger Value { get; }

    public UiInteger ModifyLimits(BigInteger lower, BigInteger upper)
    {
      return new UiInteger(Value, lower, upper);
    }
    public UiInteger ModifyValue(BigInteger value)
    {
      return new UiInteger(value, Lower, Upper);
    }

    public UiInteger Increment()
    {
      return new UiInteger(Value + 1, Lower, Upper);
    }
    public UiInteger Decrement()
    {
      return new UiInteger(Value - 1, Lower, Upper);
    }

    #endregion

    #region overrides

    public override string ToString()
    {
      return FormatValue(Value);
    }
    public string ToStringFull()
    {
      var v = FormatValue(Value);
      // Limits at plus or minus Maximum print as "unlimited", for example "0 < 5 < unlimited".
      var l = Lower == -Maximum
        ? "unlimited"
        : FormatValue(Lower);

      var h = Upper == +Maximum
        ? "unlimited"
        : FormatValue(Upper);

      return $"{l} < {v} < {h}";
    }

    #endregion

    #region object overrides

    /// <summary>
    /// The hash uses Value only, matching Equals, which ignores the limits.
    /// </summary>
    public override int GetHashCode()
    {
      return Value.GetHashCode();
    }
    /// <summary>
    /// Also matches a boxed BigInteger or int by comparing it with Value.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is UiInteger n)
      {
        return Equals(n);
      }

      if (obj is BigInteger b)
      {
        return Value.Equals(b);
      }

      if (obj is int i)
      {
        return Value.Equals(i);
      }

      return false;
    }

    #endregion

    #region IEquatable

    public bool Equals(UiInteger other)
    {
      if (other is null)
      {
        return false;
      }

      return Value.Equals(other.Value);
    }
    public bool Equals(BigInteger other)
    {
      return Value.Equals(other);
    }

    public bool EqualsFull(UiInteger other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(other, this))
      {
        return true;
      }

      if (Value.Equals(other.Value))
      {
        if (Lower.Equals(other.Lower))
        {
          if (Upper.Equals(other.Upper))
          {
            return true;
          }
        }
      }

      return false;
    }

    #endregion

    #region IComparable

    /// <summary>
    /// null sorts before any instance.
    /// </summary>
    public int CompareTo(UiInteger other)
    {
      if (other is null)
      {
        return 1;
      }

      return Value.CompareTo(other.Value);
    }

    #endregion

    #region IStorable

    /// <summary>
    /// Assigns the stored fields directly, without the main constructor's normalisation. The field
    /// names match those written by Store.
    /// </summary>
    public UiInteger(IReader reader)
    {
      Value = reader.IntegerXx("Value");
      Lower = reader.IntegerXx("Lower");
      Upper = reader.IntegerXx("Upper");
    }
    public void Store(IWriter writer)
    {
      writer.IntegerXx("Value", Value);
      writer.IntegerXx("Lower", Lower);
      writer.IntegerXx("Upper", Upper);
    }

    #endregion
  }
}
