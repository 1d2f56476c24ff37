using GrasshopperIO;
using Grasshopper2.Extensions;
using System.Numerics;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Numeric;

/// <summary>
/// Represents a fraction of two numbers. The constructor uses the following rules,
/// starting from the top;
/// 1. If both the numerator and denominator are negative, then return a positive fraction.
/// 2. Otherwise, simply use the given values.
/// </summary>
[IoId("00000000-DF18-4DBC-951A-94ACCDF1B835")]
public readonly struct Fraction : IStorable
{
  /// <summary>
    /// This static instance represents (0 / 1)
    /// </summary>
    public static Fraction Zero { get; } = new Fraction(0, 1);

    /// <summary>
    /// This static instance represents (1 / 1)
    /// </summary>
    public static Fraction One { get; } = new Fraction(1, 1);

    /// <summary>
    /// This static instance represents (- 1 / 1)
    /// </summary>
    public static Fraction MinusOne { get; } = new Fraction(-1, 1);

    /// <summary>
    /// This static instance represents an undefined fraction, usually when the denominator is zero.
    /// </summary>
    public static Fraction Unset { get; } = new Fraction(0, 0);

    /// <summary>
    /// Initializes a new fraction from a numerator and a denominator.
    /// If both the numerator and denominator are negative, then the result will be a positive fraction, since
    /// a / b == (-a / -b).
    /// </summary>
    public Fraction(BigInteger numerator, BigInteger denominator)
    {
        // Only the case where both values are negative is normalised. A sign on the denominator
        // alone, such as 1/-2, is kept, which is why sign tests elsewhere compare the signs of
        // both parts.
        if (numerator < 0 && denominator < 0)
        {
            Numerator = -numerator;
            Denominator = -denominator;
        }
        else
        {
            Numerator = numerator;
            Denominator = denominator;
        }
    }

    /// <summary>
    /// Initializes a new fraction from a reader.
    /// </summary>
    public Fraction(IReader reader)
      : this(reader.IntegerXx((Name)"n"), reader.IntegerXx((Name)"d")) { }

    /// <summary>
    /// Writes the fraction values to a writer.
    /// </summary>
    public void Store(IWriter writer)
    {
        writer.IntegerXx((Name)"n", Numerator);
        writer.IntegerXx((Name)"d", Denominator);
    }

    /// <summary>
    /// Attempts to interpret a fraction as a double. If the fraction is undefined,
    /// then -Infinity, NaN, or Infinity is returned, depending on whether the numerator
    /// is negative, zero, or positive, respectively.
    /// </summary>
    public static implicit operator double(Fraction fraction) => fraction.ToDouble();

    /// <summary>
    /// Implicitly treats an integer as the numerator of a fraction where the
    /// denominator is 1.
    /// </summary>
    public static implicit operator Fraction(int integer) =>
      new Fraction(integer, 1);

    /// <summary>
    /// Implicitly treats an integer as the numerator of a fraction where the
    /// denominator is 1.
    /// </summary>
    public static implicit operator Fraction(long integer) =>
      new Fraction(integer, 1);

    /// <summary>
    /// Implicitly treats an integer as the numerator of a fraction where the
    /// denominator is 1.
    /// </summary>
    public static implicit operator Fraction(BigInteger integer) =>
      new Fraction(integer, 1);

    public override int GetHashCode()
    {
        // Hashes the reduced parts with a positive denominator, so equal values with different
        // parts, such as 1/2 and 2/4, hash the same.
        var r = Reduce();
        var hn = r.Denominator < 0 ? -r.Numerator : r.Numerator;
        var hd = BigInteger.Abs(r.Denominator);
        return (Maths.NthPrime(167) * hn.GetHashCode() ^
               Maths.NthPrime(834) * hd.GetHashCode());
    }

    public override bool Equals(object obj)
    {
        if (obj is Fraction f)
            return this == f;
        return false;
    }

    public static bool operator ==(Fraction a, Fraction b)
    {
        // Undefined fractions compare unequal to everything, including themselves, so Unset ==
        // Unset is false.
        if (a.IsUndefined || b.IsUndefined) return false;

        // Cross-multiplication compares values without reducing, so 1/2 == 2/4. The ordering
        // operators below rely on the same product, scaled by the sign of the denominators.
        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        return lhs == rhs;
    }

    public static bool operator !=(Fraction a, Fraction b)
    {
        if (a.IsUndefined || b.IsUndefined)
            return true;

        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        return lhs != rhs;
    }

    public static bool operator <(Fraction a, Fraction b)
    {
        if (a.IsUndefined || b.IsUndefined)
            return false;

        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        var s = a.Denominator.Sign * b.Denominator.Sign;
        return lhs * s < rhs * s;
    }

    public static bool operator >(Fraction a, Fraction b)
    {
        if (a.IsUndefined || b.IsUndefined)
            return true;

        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        var s = a.Denominator.Sign * b.Denominator.Sign;
        return lhs * s > rhs * s;
    }

    public static bool operator <=(Fraction a, Fraction b)
    {
        if (a.IsUndefined || b.IsUndefined)
            return false;

        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        var s = a.Denominator.Sign * b.Denominator.Sign;
        return lhs * s <= rhs * s;
    }

    public static bool operator >=(Fraction a, Fraction b)
    {
        if (a.IsUndefined || b.IsUndefined)
            return true;

        var lhs = a.Numerator * b.Denominator;
        var rhs = b.Numerator * a.Denominator;
        var s = a.Denominator.Sign * b.Denominator.Sign;
        return lhs * s >= rhs * s;
    }

    /// <summary>
    /// Finds a fraction between two existing fractions.
    /// </summary>
    public static Fraction Mediant(Fraction a, Fraction b) =>
      new Fraction(a.Numerator + b.Numerator, a.Denominator + b.Denominator);

    /// <summary>
    /// Finds a "mean" between two existing fractions.
    /// </summary>
    public static Fraction Mean(Fraction a, Fraction b)
    {
        if (a.Denominator == b.Denominator) return new Fraction(a.Numerator + b.Numerator, 2 * a.Denominator);
        // Opposite denominators: b equals (-b.Numerator)/a.Denominator, so the numerators are
        // subtracted over the shared denominator.
        if (a.Denominator == -b.Denominator) return new Fraction(a.Numerator - b.Numerator, 2 * a.Denominator);
        return new Fraction(
          a.Numerator * b.Denominator + b.Numerator * a.Denominator,
          2 * a.Denominator * b.Denominator
        );
    }

    public static Fraction operator +(Fraction a, Fraction b)
    {
        if (a.Denominator == b.Denominator) return new Fraction((a.Numerator + b.Numerator), a.Denominator);
        // Same rewrite as in Mean. For 1/2 + 1/-2 this gives (1-1)/2 = 0.
        if (a.Denominator == -b.Denominator) return new Fraction((a.Numerator - b.Numerator), a.Denominator);
        var n = (a.Numerator * b.Denominator + b.Numerator * a.Denominator);
        var d = (a.Denominator * b.Denominator);
        return new Fraction(n, d);
    }

    public static Fraction operator -(Fraction a, Fraction b)
    {
        if (a.Denominator == b.Denominator) return new Fraction(a.Numerator - b.Numerator, a.Denominator);
        // With b rewritten over a's denominator, subtraction turns into addition of the
        // numerators.
        if (a.Denominator == -b.Denominator) return new Fraction(a.Numerator + b.Numerator, a.Denominator);
        var n = (a.Numerator * b.Denominator - b.Numerator * a.Denominator);
        var d = (a.Denominator * b.Denominator);
        return new Fraction(n, d);
    }

    public static Fraction operator *(Fraction a, Fraction b) =>
      new Fraction(a.Numerator * b.Numerator, a.Denominator * b.Denominator);

    public static Fraction operator /(Fraction a, Fraction b) =>
      new Fraction(a.Numerator * b.Denominator, a.Denominator * b.Numerator);

    /// <summary>
    /// Gets the numerator of a fraction.
    /// </summary>
    public BigInteger Numerator { get; }

    /// <summary>
    /// Gets the denominator of a fraction.
    /// </summary>
    public BigInteger Denominator { get; }

    public BigInteger Magnitude
    {
        get
        {
            if (IsUndefined)
                return 0;
            if (Denominator == 1)
                return Numerator;
            if (Denominator == -1)
                return -Numerator;
            // BigInteger division truncates toward zero, so -7/2 has magnitude -3, which matches
            // the separated "-3½" output.
            return Numerator / Denominator;
        }
    }

    public Fraction Partial
    {
        get
        {
            var d = BigInteger.Abs(Denominator);
            // The remainder is taken on absolute values, and the sign is then applied to the
            // numerator. For -7/2 this gives -1/2.
            var n = BigInteger.Abs(Numerator) % d;

            return new Fraction(IsNegative ? -n : n, d);
        }
    }

    /// <summary>
    /// Returns whether a fraction is defined and has a zero numerator.
    /// </summary>
    public bool IsZero
    {
        get { return IsUndefined ? false : Numerator == 0; }
    }

    /// <summary>
    /// Returns whether a fraction is neither zero nor positive, nor undefined.
    /// </summary>
    public bool IsNegative
    {
        get
        {
            if (IsUndefined)
                return false;
            if (Numerator == 0)
                return false;
            // A value is negative when exactly one of its parts is negative.
            var n = (Numerator > 0);
            var d = (Denominator > 0);
            return (n != d);
        }
    }

    /// <summary>
    /// Returns whether a fraction is neither zero nor negative, nor undefined.
    /// </summary>
    public bool IsPositive
    {
        get
        {
            if (IsUndefined)
                return false;
            if (Numerator == 0)
                return false;
            var n = (Numerator > 0);
            var d = (Denominator > 0);
            return (n == d);
        }
    }

    /// <summary>
    /// Returns whether this fraction is undefined.
    /// </summary>
    public bool IsUndefined
    {
        get { return Denominator == 0; }
    }

    public double ToDouble()
    {
        if (IsUndefined)
        {
            if (Numerator > 0)
                return double.PositiveInfinity;
            if (Numerator < 0)
                return double.NegativeInfinity;
            return double.NaN;
        }
        // Very large parts can overflow to infinity before the division, which gives NaN or
        // ±Infinity for finite values.
        return (double)Numerator / (double)Denominator;
    }

    public Fraction Absolute()
    {
        if (!IsNegative)
            return this;
        return new Fraction(
          BigInteger.Abs(Numerator),
          BigInteger.Abs(Denominator)
        );
    }

    public Fraction Reduce()
    {
        if (IsUndefined)
            return this;
        // All zero values collapse to 0/1, because the GCD of 0 and d is |d| and would otherwise
        // give 0/±1.
        if (IsZero)
            return new Fraction(0, 1);
        var gcd = BigInteger.GreatestCommonDivisor(Numerator, Denominator);
        if (gcd == 1)
            return this;
        // The GCD is positive, so each part keeps its sign.
        return new Fraction(Numerator / gcd, Denominator / gcd);
    }

    /// <summary>
    /// Returns the best string representation possible, which in this case
    /// can mean anything from a numeric value ("1") to a human-readable notation
    /// such as "1¾" (magnitude 1, numerator 3, denominator 4).
    /// </summary>
    public override string ToString() => ToString(true, true);

    /// <summary>
    /// Returns a string representation of the fraction. The human-readable notation uses
    /// conventional typographical characters such as "¼", "⅜", "⅘", i.e. commonly used fractions
    /// plus fractions with denominators 2, 3, 4, 5, 6, 8.
    /// </summary>
    /// <param name="reduceToInteger">
    /// True if the numerator is reduced by fractions that are neatly divided by the numerator,
    /// so for instance 2/1 becomes "2" and 20/5 becomes "4". Fractions that do not have a "clean"
    /// fraction will still be shown as a fraction, e.g. 4/7 maps to "⁴/₇".
    /// </param>
    /// <param name="separateMagnitude">
    /// True if the magnitude of the fraction (the amount of times an improper fraction wraps over
    /// the 1-barrier) is separated. So 27/4 appears as "6¾" instead of "27/4".
    /// </param>
    public string ToString(bool reduceToInteger, bool separateMagnitude)
    {
        // Undefined values always print as raw super/subscript parts, such as ¹/₀, regardless of
        // the flags.
        if (IsUndefined) return $"{Prose.ToSuperscript(Numerator.ToString("R"))}/{Prose.ToSubscript(Denominator.ToString("R"))}";

        if (reduceToInteger)
        {
            if (IsZero)
                return "0";

            var reduced = Reduce();
            if (reduced.Denominator == 1)
                return $"{reduced.Numerator}";
            // Only for a reduced negative denominator, where the numerator is positive. For 4/-2
            // this reduces to 2/-1 and prints "-2".
            if (reduced.Denominator == -1)
                return $"-{reduced.Numerator}";
        }

        if (separateMagnitude && Magnitude != 0)
        {
            var m = BigInteger.Abs(Magnitude);
            var d = BigInteger.Abs(Denominator);
            // Works on absolute values so that the remainder is non-negative. The sign comes from
            // Magnitude's own text, so 27/4 gives 6 and 3 and prints "6¾".
            var n = BigInteger.Abs(Numerator) - (m * d);
            return Magnitude.ToString("R") + FormatFraction(n, d);
        }

        return FormatFraction(Numerator, Denominator);
    }

    // Helper function that prints a fraction as "⁵/₁₂" or a unicode character
    // from the Number Forms block like "⅚".
    private static string FormatFraction(BigInteger n, BigInteger d)
    {
        // The sign is computed before taking absolute values, so a negative part on either side
        // still prints as a leading minus.
        var sign = ((n < 0) != (d < 0)) ? "-" : string.Empty;
        n = BigInteger.Abs(n);
        d = BigInteger.Abs(d);

        if (n == 1)
        {
            if (d == 2) return sign + "½";
            if (d == 3) return sign + "⅓";
            if (d == 4) return sign + "¼";
            if (d == 5) return sign + "⅕";
            if (d == 6) return sign + "⅙";
            if (d == 8) return sign + "⅛";
        }
        else if (n == 2)
        {
            if (d == 3) return sign + "⅔";
            if (d == 5) return sign + "⅖";
        }
        else if (n == 3)
        {
            if (d == 4) return sign + "¾";
            if (d == 5) return sign + "⅗";
            if (d == 8) return sign + "⅜";
        }
        else if (n == 4)
        {
            if (d == 5) return sign + "⅘";
        }
        else if (n == 5)
        {
            if (d == 6) return sign + "⅚";
            if (d == 8) return sign + "⅝";
        }
        else if (n == 7)
        {
            if (d == 8) return sign + "⅞";
        }

        var ns = Prose.ToSuperscript(n.ToString("R"));
        var ds = Prose.ToSubscript(d.ToString("R"));
        return sign + ns + "/" + ds;
    }

    /// <summary>
    /// Attempts to find a rational approximation of a floating-point number.
    /// </summary>
    /// <param name="value">The floating-point number to approximate.</param>
    /// <param name="maximumNumerator">The limit of the size of the numerator.</param>
    /// <param name="maximumDenominator">The limit of the size of the denominator.</param>
    /// <returns>
    /// A rational number that approximates value or <see cref="Unset"/> when value is a
    /// number that cannot be approximated this way, such as <see cref="double.NaN"/>.
    /// </returns>
    /// <remarks>
    /// Specify relatively small values for maximumNumerator and maximumDenominator.
    /// Typical values are in the hundreds range.
    /// </remarks>
    public static Fraction Rationalise(double value, int maximumNumerator, int maximumDenominator)
    {
        if (double.IsNaN(value))
            return Unset;
        if (double.IsPositiveInfinity(value))
            return new Fraction(1, 0);
        if (double.IsNegativeInfinity(value))
            return new Fraction(-1, 0);

        int signum = Math.Sign(value);

        // I'm manipulating an absolute value here and putting back the
        // sign at the end.

        double a = Math.Abs(value);

        // The smallest fraction that can be represented is 1/maximumDenominator, so anything
        // within half that fraction of a magnitude should be treated as zero.

        double smallestFraction = 1.0 / maximumDenominator;
        // Values within half of 1/maximumDenominator of zero round to Zero. For example, with a
        // limit of 100, anything up to 0.005 gives 0/1.
        if (a <= 0.5 * smallestFraction)
        {
            return Zero;
        }

        // The special case above is to handle integers, so that n / d == n.
        // We round such floating-point numbers to the nearest integer here and check
        // how close that value is in relation to smallestFraction.

        long r = (long)Math.Round(a);
        // Values that close to an integer become n/1 directly, so the mediant search only ever
        // sees fractional parts that are clearly away from 0 and 1.
        if (Math.Abs(r - a) < (0.5 * smallestFraction))
        {
            return (Fraction)(signum * r);
        }

        long magnitude = (long)a.IntegralPart();
        double fraction = a.FractionalPart();
        BigInteger numerator = BigInteger.Zero;
        BigInteger denominator = BigInteger.One;
        ulong numbersBetween = ulong.MaxValue;

        // The mediants only approximate the fractional part; the integral magnitude is added back
        // afterwards so that the limit test applies to the whole numerator.
        foreach (var f in RationalMediants(fraction))
        {
            var r1 = (double)f.Numerator / (double)f.Denominator;
            var d = f.Denominator;
            var n = f.Numerator;

            if (magnitude != 0)
            {
                // Folds the integral part into the numerator only for the limit check. For 2.25
                // with the candidate 1/4, n becomes 9. The kept numerator stays the fractional
                // one.
                n += (f.Denominator * magnitude);
            }

            // The mediant sequence has growing denominators, so once a candidate exceeds either
            // limit no later candidate fits and the search ends.
            if (n > maximumNumerator || d > maximumDenominator)
                break;

            // Closeness is measured by NumbersBetween applied to the fractional part and the
            // candidate value, and only a strictly closer candidate replaces the best one.
            var numbersInBetween = fraction.NumbersBetween(r1);
            if (numbersInBetween < numbersBetween)
            {
                numerator = f.Numerator;
                denominator = f.Denominator;
                numbersBetween = numbersInBetween;
                if (numbersBetween < 0.5 * smallestFraction)
                {
                    break;
                }
            }
        }

        // Rebuilds magnitude * denominator + fractional numerator and reapplies the sign to the
        // numerator only, so the denominator stays positive. For -2.25 this gives -9/4.
        return new Fraction(signum * ((BigInteger)magnitude * denominator + numerator), denominator);
    }

    /// <summary>
    /// Attempts to find a rational approximation of a floating-point number.
    /// </summary>
    /// <param name="value">The floating-point number to approximate.</param>
    /// <param name="allowedFractionElements">
    /// An array of integers representing allowed values for either numerators or denominators.
    /// The array must be sorted for this to work. For instance to accept "normal" fractions where both
    /// the numerator and denominator are a power-of-two from 2 to 16384:
    ///   Rationalise(d, 2, 4, 8, 16, 32, ..., 16384)
    /// </param>
    /// <returns>
    /// A rational number that approximates value or <see cref="Unset"/> when value is a
    /// number that cannot be approximated using a given rule, such as <see cref="double.NaN"/>
    /// or when none of the fraction's elements match <paramref name="allowedFractionElements"/>.
    /// </returns>
    public static Fraction Rationalise(double value, params int[] allowedFractionElements)
    {
        // Last() is the largest allowed element only when the array is sorted ascending; an empty
        // array throws here.
        var maxFraction = allowedFractionElements.Last();
        var fraction = Rationalise(value, maxFraction, maxFraction);
        // Rejects an approximation more than 64 NumbersBetween steps away from the input.
        if (fraction.ToDouble().NumbersBetween(value) > 64)
            return Unset;

        // Only the proper part is checked against the allowed elements, so 2¾ passes when 3 and 4
        // are allowed. The casts assume both parts fit in an int.
        var p = fraction.Absolute().Partial;

        // BinarySearch requires the ascending order that the parameter documentation asks for.
        if (Array.BinarySearch(allowedFractionElements, (int)p.Numerator) >= 0 &&
            Array.BinarySearch(allowedFractionElements, (int)p.Denominator) >= 0) 
            return fraction;
        return Unset;
    }

    /// <summary>
    /// Computes a sequence of fractions as an estimate of a target value, starting from the mediant
    /// of 0 / 1 and 1 / 1, after which the fractions approach the target value
    /// until a reasonable estimate is found. Eg. for the fractional part of π, the sequence of fractions is:
    /// 1 / 2, 1 / 3, ..., 1 / 7, 1 / 8, 2 / 15,..., 14 / 99, 15 / 106, 16 / 113
    /// </summary>
    /// <param name="target">The target value, which must be in the range [0, 1). If the target value is
    /// larger, use <see cref="System.Math.Floor(double)"/> to separate the value into an integer-part and a
    /// fractional-part, then use the fractional-part (a number always below 1), to retrieve the estimates.</param>
    public static IEnumerable<Fraction> RationalMediants(double target)
    {
        if (target < 0 || target >= 1)
            throw new ArgumentException("This method only works for values in the range [0, 1).");

        // Targets below 1e-32 yield only Zero, since no mediant with parts under one billion gets
        // that close to them.
        if (target < 1e-32)
        {
            yield return Zero;
            yield break;
        }
        if (target > 1)
        {
            yield return One;
            yield break;
        }

        Fraction lower = Zero;
        Fraction upper = One;

        int chicken = 0;
        while (chicken < 1000000)
        {
            chicken++;

            var mediant = Mediant(lower, upper);
            // Stops once either part of the mediant exceeds one billion; with the 1,000,000-step
            // cap this bounds the sequence even when the target is irrational or very close to a
            // bound.
            if (mediant.Numerator > 1000000000 || mediant.Denominator > 1000000000)
                break;

            // The mediant is yielded before the comparison, so the caller sees every step,
            // including the last one that matches the target.
            yield return mediant;

            var value = (double)mediant.Numerator / (double)mediant.Denominator;
            var delta = Math.Abs(value - target);
            if (delta < 1e-32)
                break;
            // Stern-Brocot descent: the target stays between lower and upper, so each mediant
            // narrows the interval. For 0.3: 1/2 becomes upper, then 1/3 becomes upper, then 1/4
            // becomes lower, then 2/7, and so on.
            if (target < value)
                upper = mediant;
            else if (target > value)
                lower = mediant;
            else
                break;
        }
    }
}
