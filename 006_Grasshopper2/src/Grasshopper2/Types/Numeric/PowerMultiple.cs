using Grasshopper2.Extensions;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Grasshopper2.Types.Numeric
{
  /// <summary>
  /// A <see cref="PowerMultiple"/> (alternative spelling 'power-multiple') is an exact
  /// numeric representation of the form C·R<sup>E</sup>, describing a number as a power
  /// function where C is an arbitrarily large integer coefficient, R is a radix number
  /// and E is a, potentially negative, integral exponent.<br/>
  /// 
  /// By representing numbers in this way, it is possible to:
  /// <list type="number">
  /// <item>losslessly represent any double-precision floating point number, and</item>
  /// <item>losslessly represent any multiple of an integer fraction 
  ///       (which can not be represented exactly using floating point).</item>
  /// </list>
  /// </summary>
  [IoId("00000000-AE93-48D3-8C0B-0D2EA0ADE15A")]
  public readonly struct PowerMultiple : IComparable<PowerMultiple>, IStorable
  {
    #region constants
    static readonly Dictionary<char, char> _symbolMap = new Dictionary<char, char>
    {
      {'0','⁰'},
      {'1','¹'},
      {'2','²'},
      {'3','³'},
      {'4','⁴'},
      {'5','⁵'},
      {'6','⁶'},
      {'7','⁷'},
      {'8','⁸'},
      {'9','⁹'},
      {'+','⁺'},
      {'-','⁻' }
    };
    const char Power0 = '⁰';
    const char Power1 = '¹';
    const char Power2 = '²';
    const char Power3 = '³';
    const char Power4 = '⁴';
    const char Power5 = '⁵';
    const char Power6 = '⁶';
    const char Power7 = '⁷';
    const char Power8 = '⁸';
    const char Power9 = '⁹';
    const char PowerPositive = '⁺';
    const char PowerNegative = '⁻';
    const char Multiplier = '×';
    const string PowerPrefix = "";
    #endregion

    #region constructor
    /// <summary>
    /// Construct a new PowerMultiple.
    /// </summary>
    /// <param name="coefficient">The large integer value of the multiple.</param>
    /// <param name="radix">The radix of the multiple.</param>
    /// <param name="exponent">The exponent of the multiple.</param>
    public PowerMultiple(BigInteger coefficient, int radix, int exponent)
    {
      if (radix < 2)
      {
        throw new ArgumentException("Radix must be at least 2.");
      }

      // The radix is stored offset by ten so that a default-initialised struct reads back as radix
      // 10 with a zero coefficient, which equals Zero.
      RadixNormalised = radix - 10;
      Exponent = exponent;
      Coefficient = coefficient;
      // Sign is cached from the coefficient at construction; every zero, negative and positive
      // test relies on it instead of re-reading the BigInteger.
      Sign = coefficient.Sign;
    }

    /// <summary>
    /// Deserialize a single PowerMultiple from the archive.
    /// </summary>
    /// <param name="reader">Storage interface.</param>
    public PowerMultiple(IReader reader) : this
    (
      reader.IntegerXx((Name)"c"),
      reader.Integer32((Name)"r"),
      reader.Integer32((Name)"e")
    )
    { }
    #endregion

    /// <summary>
    /// Serialize this <see cref="PowerMultiple"/> to the archive.
    /// </summary>
    /// <param name="writer">Storage interface.</param>
    public void Store(IWriter writer)
    {
      // Fields are written by name, so the write order need not match the read order in the reader
      // constructor.
      writer.Integer32((Name)"r", Radix);
      writer.Integer32((Name)"e", Exponent);
      writer.IntegerXx((Name)"c", Coefficient);
    }


    #region constants
    /// <summary>
    /// Get the <see cref="PowerMultiple"/> that defines zero.
    /// </summary>
    public static PowerMultiple Zero { get; } = new PowerMultiple(0, 10, 0);

    /// <summary>
    /// Get the <see cref="PowerMultiple"/> that defines one.
    /// </summary>
    public static PowerMultiple One { get; } = new PowerMultiple(1, 10, 0);

    /// <summary>
    /// Get the <see cref="PowerMultiple"/> that defines minus one.
    /// </summary>
    public static PowerMultiple MinusOne { get; } = new PowerMultiple(-1, 10, 0);
    #endregion


    #region operators
    public static implicit operator PowerMultiple(int value)
      => new PowerMultiple(value, 10, 0).Reduce();

    public static implicit operator PowerMultiple(long value)
      => new PowerMultiple(value, 10, 0).Reduce();

    public static implicit operator PowerMultiple(BigInteger value)
      => new PowerMultiple(value, 10, 0).Reduce();

    /// <summary>
    /// Doubles convert with six decimals of precision in radix 10, so the result can differ from
    /// the exact binary value, e.g. 0.1 becomes 1×10⁻¹.
    /// </summary>
    public static implicit operator PowerMultiple(double value)
      => FromFloatingPoint(value, 6, 10);

    public static PowerMultiple operator +(PowerMultiple a)
      => a;

    public static PowerMultiple operator -(PowerMultiple a)
      => new PowerMultiple(-a.Coefficient, a.Radix, a.Exponent);

    public static bool operator <(PowerMultiple a, PowerMultiple b)
    {
      int signA = a.Sign;
      int signB = b.Sign;
      if (signA < signB) { return true; }
      // Signs agree from here on, so magnitudes must be compared.
      if (signA > signB) { return false; } // Implies equality except for zero.

      var integerA = a.ToInteger();
      var integerB = b.ToInteger();

      if (a.IsInteger && b.IsInteger) // Get out fast if possible.
        return integerA < integerB;

      // Rounded integers that differ by more than one decide the order alone; within one, the
      // rounding may hide the true order, so doubles are compared instead.
      if (integerA < (integerB - BigInteger.One)) { return true; }
      if (integerA > (integerB + BigInteger.One)) { return false; } // Implies equality.

      double doubleA = a.ToDouble();
      double doubleB = b.ToDouble();
      return doubleA < doubleB;
    }

    public static bool operator >(PowerMultiple a, PowerMultiple b)
    {
      int signA = a.Sign;
      int signB = b.Sign;
      if (signA > signB) { return true; }
      if (signA < signB) { return false; } // Implies equality except for zero.

      var integerA = a.ToInteger();
      var integerB = b.ToInteger();

      if (a.IsInteger && b.IsInteger) // Get out fast if possible.
        return integerA > integerB;

      // Rounded integers that differ by more than one decide the order alone; within one, the
      // rounding may hide the true order, so doubles are compared instead.
      if (integerA > (integerB + BigInteger.One)) { return true; }
      if (integerA < (integerB - BigInteger.One)) { return false; } // Implies equality.

      double doubleA = a.ToDouble();
      double doubleB = b.ToDouble();
      return doubleA > doubleB;
    }

    public static PowerMultiple operator +(PowerMultiple a, PowerMultiple b)
    {
      if (a.IsZero) { return b; }
      if (b.IsZero) { return a; }

      // Both operands are brought to a's radix and to the smaller exponent, so the coefficients
      // add directly, e.g. 3×10² + 5×10⁻¹ becomes 3000×10⁻¹ + 5×10⁻¹.
      Normalise(a, b, out a, out b);
      return new PowerMultiple(a.Coefficient + b.Coefficient, a.Radix, a.Exponent).Reduce();
    }

    public static PowerMultiple operator -(PowerMultiple a, PowerMultiple b)
    {
      if (a.IsZero) { return -b; }
      if (b.IsZero) { return a; }

      Normalise(a, b, out a, out b);
      return new PowerMultiple(a.Coefficient - b.Coefficient, a.Radix, a.Exponent).Reduce();
    }

    public static PowerMultiple operator *(PowerMultiple a, PowerMultiple b)
    {
      if (a.IsZero || b.IsZero) { return Zero; }
      // Rebase throws for non-integral b when radices differ.
      if (a.Radix != b.Radix)
        b = b.Rebase(a.Radix);

      return new PowerMultiple(a.Coefficient * b.Coefficient, a.Radix, a.Exponent + b.Exponent).Reduce();
    }

    public static PowerMultiple operator /(PowerMultiple a, PowerMultiple b)
    {
      // Sanity early outs.
      if (a.IsZero) { return Zero; }
      if (b.IsZero) { throw new DivideByZeroException(); }
      if (b.IsOne) { return a; }

      int radix = a.Radix;
      if (b.Radix != radix) 
        b = b.Rebase(radix);

      // Exact division is tried first; if the truncated quotient times the divisor gives back the
      // dividend, no approximation is needed, e.g. 12×10⁰ / 4×10⁰ gives 3.
      var attemptCoefficient = a.Coefficient / b.Coefficient;
      var attempt = new PowerMultiple(attemptCoefficient, radix, a.Exponent - b.Exponent);
      if (attemptCoefficient * b.Coefficient == a.Coefficient) { return attempt.Reduce(); }

      // When the division is inexact, the result goes through Inverse and is therefore an
      // approximation.
      return a * b.Inverse;
    }

    static void Normalise(PowerMultiple a, PowerMultiple b, 
      out PowerMultiple normA, out PowerMultiple normB)
    {
      if (a.Radix != b.Radix)
        b = b.Rebase(a.Radix);

      // Expanding only works towards a smaller exponent, so the smaller of the two is the common
      // target.
      int exponent = Math.Min(a.Exponent, b.Exponent);
      normA = a.Expand(exponent);
      normB = b.Expand(exponent);
    }

    #endregion

    #region methods
    public bool IsZero => (Sign == 0);

    public bool IsOne
    {
      get
      {
        if (Exponent > 0)
        {
          return false;
        }

        if (Coefficient == 1 && Exponent == 0)
        {
          return true;
        }

        // A negative exponent is one when the coefficient equals the matching power of the radix,
        // e.g. 100×10⁻² is one.
        return BigInteger.Pow(Radix, -Exponent) == Coefficient;
      }
    }

    public bool IsNegative => (Sign < 0);

    public bool IsPositive => (Sign > 0);

    public bool IsInteger
    {
      get
      {
        if (IsZero) { return true; }
        if (Exponent >= 0) { return true; }

        // A negative exponent can still hide an integer, e.g. 50×10⁻¹ reduces to 5×10⁰.
        PowerMultiple reduced = Reduce();
        return (reduced.Exponent >= 0);
      }
    }

    public int Sign { get; }

    public PowerMultiple Absolute => new PowerMultiple(
      BigInteger.Abs(Coefficient),
      Radix, Exponent);

    public PowerMultiple Negative => -this;

    public PowerMultiple Inverse
    {
      get
      {
        int n = -1;
        var bestCoefficient = Coefficient;
        var absolute = BigInteger.Abs(Coefficient);

        // Powers of the radix up to the 33rd are tried until one divides evenly by the
        // coefficient; if none does, the last quotient is kept as a truncated approximation.
        while (n <= 32)
        {
          n++;
          var powerOfRadix = BigInteger.Pow(Radix, n);
          bestCoefficient = powerOfRadix / absolute;
          if ((powerOfRadix % absolute) == BigInteger.Zero)
            break;
        }
        if (IsNegative)
        {
          bestCoefficient = -bestCoefficient;
        }

        // The chosen power n moves into the exponent, e.g. 4×10⁰ finds 100/4 = 25 at n = 2 and
        // gives 25×10⁻², which is 0.25.
        return new PowerMultiple(bestCoefficient, Radix, -Exponent - n).Reduce();
      }
    }

    int RadixNormalised { get; }

    public int Radix => RadixNormalised + 10;

    public int Exponent { get; }

    public BigInteger Coefficient { get; }

    public override string ToString()
      => $"{Coefficient.ToString(NumberFormatInfo.InvariantInfo)}{Multiplier}{Radix}{Prose.ToSuperscript(Exponent.ToString())}";

    public string ToString(NumberFormat integerFormat, NumberFormat doubleFormat)
    {
      // Exponents beyond ±100 are shown in power form, since a double cannot format them
      // faithfully.
      if (Exponent > 100 || Exponent < -100)
        return ToString();

      bool isInteger = IsInteger;
      if (isInteger && integerFormat != null)
        return integerFormat.Format(ToDouble());

      if (!isInteger && doubleFormat != null)
        return doubleFormat.Format(ToDouble());

      return ToString();
    }

    public double ToDouble()
    {
      if (IsZero) { return 0.0; }
      if (Exponent == 0d) { return (double)Coefficient; }
      // Positive exponents go through the exact integer first, so the conversion to double rounds
      // only once.
      if (Exponent > 0d) { return (double)ToInteger(); }

      double amplitude = Math.Pow(Radix, Exponent);
      return (double)Coefficient * amplitude;
    }

    /// <summary>
    /// Convert the representation to an integer, rounding when a fraction is involved.
    /// </summary>
    public BigInteger ToInteger()
    {
      if (IsZero) { return BigInteger.Zero; }
      if (Exponent == 0d) { return Coefficient; }
      var reduced = Reduce();
      if (reduced.Exponent < 0)
      {
        // Implied fraction, just round to double to compute integer.
        // Sadly, this is necessary because reciprocals are noisy.
        double value = (double)Coefficient;
        double amplitude = Math.Pow(Radix, Exponent);
        // Midpoints round away from zero, so 2.5 gives 3 and −2.5 gives −3.
        return (BigInteger)Math.Round((value * amplitude), MidpointRounding.AwayFromZero);
      }

      return reduced.Coefficient * BigInteger.Pow(Radix, reduced.Exponent);
    }

    public PowerMultiple DecimalPart()
    {
      if (IsInteger)
        return new PowerMultiple(0, Radix, 0);

      // Integer division truncates towards zero, so a negative value keeps a negative remainder,
      // e.g. −15×10⁻¹ splits into −1 and −5×10⁻¹.
      var scale = BigInteger.Pow(Radix, -Exponent);
      var integral = Coefficient / scale;
      return new PowerMultiple(Coefficient - integral * scale, Radix, Exponent);
    }

    public PowerMultiple IntegralPart()
    {
      if (IsInteger)
        return this;

      return new PowerMultiple(Coefficient / BigInteger.Pow(Radix, -Exponent), Radix, 0);
    }

    public PowerMultiple Reduce()
    {
      if (Coefficient == 0)
      {
        // Every zero is reduced to exponent 0, so all zeros in one radix share a single form.
        return Exponent == 0 ? this : new PowerMultiple(0, Radix, 0);
      }

      int exponent = Exponent;
      var coeffient = Coefficient;
      while (true)
      {
        // Trailing factors of the radix move from the coefficient into the exponent, e.g. 1200×10⁰
        // becomes 12×10².
        if (!(coeffient % Radix).Equals(0)) 
          break;

        exponent++;
        coeffient /= Radix;
      }

      return new PowerMultiple(coeffient, Radix, exponent);
    }

    public PowerMultiple Rebase(int radix)
    {
      if (radix < 2)
      {
        throw new ArgumentException("Radix may not be smaller than 2.");
      }

      if (Radix == radix)
        return this;

      // Only integers can change radix, since fractions of one radix are usually not finite in
      // another.
      if (IsInteger)
        return new PowerMultiple(ToInteger(), radix, 0).Reduce();

      throw new NotSupportedException("Only integral numbers can be rebased.");
    }

    public PowerMultiple Expand(int exponent)
    {
      if (exponent == Exponent)
        return this;

      // Raising the exponent would divide the coefficient and lose digits, so only lowering is
      // allowed.
      if (exponent > Exponent)
        throw new ArgumentException("New exponent must be smaller than the existing one.");

      if (IsZero)
        return new PowerMultiple(0, Radix, exponent);

      // The coefficient is multiplied by the radix power difference, e.g. 3×10² expanded to
      // exponent 0 gives 300×10⁰.
      var delta = BigInteger.Pow(Radix, Exponent - exponent);
      return new PowerMultiple(Coefficient * delta, Radix, exponent);
    }

    public PowerMultiple Round(int digits)
    {
      if (digits < 1) { throw new ArgumentException("At least a single digit must remain after rounding."); }
      if (IsZero) { return new PowerMultiple(0, Radix, 0); }

      // Rounding works on the magnitude, and the sign is put back at the end, so halves round away
      // from zero.
      var abs = IsNegative ? -this : this;

      if (Radix == 10)
        abs = RoundBase10(abs, digits);
      else
        abs = RoundBaseOther(abs, digits);

      return IsNegative ? -abs : abs;
    }


    static PowerMultiple RoundBase10(PowerMultiple value, int digits)
    {
      RoundDigits(value.Coefficient, digits, out var reduced, out int shift);
      return new PowerMultiple(reduced, value.Radix, value.Exponent + shift);
    }

    static PowerMultiple RoundBaseOther(PowerMultiple value, int digits)
    {
      RoundDigits(value.Coefficient, digits, out var reduced, out int shift);

      int exponent = value.Exponent + shift;
      var left = BigInteger.Zero;
      var middle = reduced;
      var right = MaximumBigInteger(reduced);

      
      // The exponent grows until the largest coefficient with the same digit count reaches the
      // value.
      while (new PowerMultiple(right, value.Radix, exponent) < value)
      {
        exponent++;
      }

      var best = value;
      var discrepancy = 2 * right;
      // Binary search for a coefficient at this exponent that best approximates the value, keeping
      // the candidate with the smallest difference.
      for (; ; middle = (left + right) / 2)
      {
        var candidate = new PowerMultiple(middle, value.Radix, exponent);
        var expanded = candidate.Expand(value.Exponent);
        if (expanded.Coefficient == value.Coefficient)
        {
          best = candidate;
          break;
        }

        var delta = BigInteger.Abs(expanded.Coefficient - value.Coefficient);
        if (delta < discrepancy)
        {
          best = candidate;
          discrepancy = delta;
        }
        if (expanded.Coefficient < value.Coefficient)
          left = middle;
        else
          right = middle;

        middle = (left + right) / 2;
        if (left == right) break;
        // When the midpoint sticks at the left bound, the search jumps to the right bound so the
        // loop ends.
        if (middle == left)
          { middle = right; left = right; }
        
      }
      return best;
    }

    static void RoundDigits(BigInteger number, int digits, 
      out BigInteger reduced, out int shift)
    {
      // Rounding is done on the decimal digit string, keeping the given number of leading digits.
      string value = BigInteger.Abs(number).ToString("R");
      if (value.Length <= digits) 
      {
        reduced = number;
        shift = 0;
        return; 
      }

      string reducedAsString = value.Substring(0, digits);
      if (!BigInteger.TryParse(reducedAsString, out reduced))
        throw new StringParseException("Reduced big integer could not be parsed: " + reducedAsString);

      // Round to higher from digit 5 to 9.
      switch (value[digits])
      {
        case '5':
        case '6':
        case '7':
        case '8':
        case '9':
          // Rounding up can add a digit, e.g. 999 to two digits gives 100 with shift 1, which is
          // 100×10¹ rather than 1000.
          reduced += BigInteger.One;
          break;
      }

      // The shift is the number of dropped digits, added to the exponent to keep the magnitude,
      // e.g. 12345 to two digits gives 12×10³.
      shift = value.Length - reducedAsString.Length;
    }

    static BigInteger MaximumBigInteger(BigInteger initial)
    {
      // There's probably a cheaper way to do this.
      var number = initial.ToString("R");
      // The result is the largest number with the same count of decimal digits, e.g. 472 gives
      // 999.
      var shifted = new string('9', number.Length);
      return BigInteger.Parse(shifted);
    }
    #endregion

    #region factory methods
    public static PowerMultiple FromFloatingPoint(double number, int decimals)
      => FromFloatingPoint(number, decimals, radix: 10);

    public static PowerMultiple FromFloatingPoint(double number, int decimals, int radix)
    {
      if (double.IsNaN(number))
      {
        throw new ArgumentException("Number may not be NaN.");
      }
      if (double.IsInfinity(number))
      {
        throw new ArgumentException("Number may not be infinite.");
      }
      if (decimals <= 0)
      {
        throw new ArgumentException("Number of decimals must be equal to or larger than one.");
      }
      // The limit is twenty because the tolerance is 10 raised to minus the decimals, and finer
      // tolerances reach the precision limit of a double.
      if (decimals > 20)
      {
        throw new ArgumentException("Number of decimals must be equal to or less than twenty.");
      }

      if (number.Equals(0.0))
      {
        return new PowerMultiple(0, radix, 0);
      }

      if (FloatingPointExtensionMethods.IsInteger64(number))
      {
        // Whole numbers that fit in a long are converted exactly and skip the fraction search.
        return new PowerMultiple((BigInteger)(Int64)number, radix, 0).Reduce();
      }

      // If we can't represent the number as an integer, we must see which fraction
      // of the given radix the fractional digits represents. So we first split the
      // given number in an integral part and a fractional part.
      // We only care about the absolute value.
      double absoluteSource = Math.Abs(number);
      double floored = Math.Floor(absoluteSource);
      // The fractional part lies in [0, 1), since the magnitude is used here.
      double fractional = absoluteSource - floored;

      // Start with an empty fraction.
      var fraction = new PowerMultiple(0, radix, 0);
      double absoluteDelta = double.MaxValue;

      // Negative exponents give decimal fractions when the radix is ten.
      // Smaller negative exponents give largers denominators which result in higher precision.
      // We therefore start with one less than zero and increment the denominator
      // until we find a good enough approximation (which also depends on the size of the
      // fractional part; a small fractional part makes for a bad fraction...).
      for (int k = -1; k > -1000000; k--)
      {
        // Counting nominators for the current radix.
        double nominator = Math.Round(fractional * Math.Pow(radix, -k));
        // The error of the best numerator at this denominator, e.g. 0.25 with k = −2 gives
        // numerator 25 and error 0.
        double delta = Math.Abs((nominator * Math.Pow(radix, k)) - fractional);
        if (delta < absoluteDelta)
        {
          fraction = new PowerMultiple((BigInteger)nominator, radix, k);
          absoluteDelta = delta;
          // A new fraction is only taken when it is strictly better, and the search stops once the
          // error is below 10 raised to minus the decimals.
          if (absoluteDelta < Math.Pow(10.0, -decimals))
          {
            break;
          }
        }
      }

      // Finally, recompose integral and fractional parts and return.
      var recomposed = new PowerMultiple((BigInteger)absoluteSource, radix, 0) + fraction;
      return (number < 0.0) ? -recomposed : recomposed;
    }

    public static bool TryParse(string text, out PowerMultiple pm)
    {
      // Only whole numbers parse; text with a decimal point or exponent returns false with Zero.
      if (long.TryParse(text,
        NumberStyles.Integer,
        NumberFormatInfo.InvariantInfo,
        out long integer))
      {
        pm = integer;
        return true;
      }

      pm = Zero;
      return false;
    }
    #endregion

    #region utility functions
    public int CompareTo(PowerMultiple other)
    {
      // First things first: zero?
      if (IsZero)
      {
        if (other.IsZero)
          return 0;

        if (other.IsNegative)
          return 1;

        return -1;
      }
      // Then, performance relevant negative vs positive comparison...
      if (IsPositive && !other.IsPositive)
        return 1;

      if (IsNegative && !other.IsNegative)
        return -1;

      // Alright, let's do a integer comparison...
      var valueLeft = ToInteger();
      var valueRight = other.ToInteger();
      // Two integers give an exact order from the rounded values; a tie falls through to the
      // tie-breaks below.
      if (IsInteger && other.IsInteger)
      {
        if (valueLeft < valueRight)
          return -1;
        
        if (valueLeft > valueRight)
          return 1;
      }
      else
      {
        if (valueLeft < (valueRight - 1))
          return -1;
        
        if (valueLeft > (valueRight + 1))
          return 1;
      }

      // Next stop: double comparison...
      double representedLeft = ToDouble();
      double representedRight = other.ToDouble();
      int comparison = representedLeft.CompareTo(representedRight);
      if (comparison != 0)
        return comparison;

      // We definitely want to favour larger exponents over shorter ones.
      comparison = other.Exponent.CompareTo(Exponent);
      if (comparison != 0)
        return comparison;

      // The cost of a large radix number is higher than the cost of computing a a smaller radix;
      // still, for efficiency we may need to cache high-radix numbers.
      comparison = Radix.CompareTo(other.Radix);
      if (comparison != 0)
        return comparison;

      comparison = Exponent.CompareTo(other.Exponent);
      if (comparison != 0)
        return comparison;

      return 0;
    }
    #endregion
  }
}
