using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.Statistics;
using Eto.Drawing;

namespace Grasshopper2.Extensions
{
	/// <summary>
	/// Provides extension methods for floating point numbers.
	/// </summary>
	public static class FloatingPointExtensionMethods
	{
		#region Floats

		/// <summary>
		/// Limits self to the unit interval [0, 1].
		/// </summary>
		/// <param name="number">Self</param>
		/// <returns>The closest value to self in [0, 1].</returns>
		public static float Clip(this float number)
		{
			return number.Clip(0f, 1f);
		}

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to zero if less than zero.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>Self or upperLimit</returns>
		public static float Clip(this float number, float upperLimit)
		{
			return number.Clip(0, upperLimit);
		}

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to the lower limit if it is less than that.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="lowerLimit">Minimum value to allow</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>The closest value to self in [lowerLimit, upperLimit].</returns>
		public static float Clip(this float number, float lowerLimit, float upperLimit)
		{
			return Math.Min(Math.Max(number, lowerLimit), upperLimit);
		}

		#endregion

		#region Doubles

		/// <summary>
		/// Limits self to the unit interval [0, 1].
		/// </summary>
		/// <param name="number">Self</param>
		/// <returns>The closest value to self in [0, 1].</returns>
		public static double Clip(this double number)
		{
			return number.Clip(0.0, 1.0);
		}

		/// <summary>
		/// Wraps self cyclically into the range [min, max), see <see cref="Maths.Wrap(double, double, double)"/>.
		/// </summary>
		public static double Wrap(this double number, double min, double max)
		{
			return Maths.Wrap(number, min, max);
		}

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to zero if less than zero.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>Self or upperLimit</returns>
		public static double Clip(this double number, double upperLimit)
		{
			return number.Clip(0.0, upperLimit);
		}

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to the lower limit if it is less than that.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="lowerLimit">Minimum value to allow</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>The closest value to self in [lowerLimit, upperLimit].</returns>
		public static double Clip(this double number, double lowerLimit, double upperLimit)
		{
			return Math.Min(Math.Max(number, lowerLimit), upperLimit);
		}

		#endregion

		#region Decimals

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to zero if less than zero.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>Self or upperLimit</returns>
		public static decimal Clip(this decimal number, decimal upperLimit)
		{
			return number.Clip(0.0M, upperLimit);
		}

		/// <summary>
		/// Rounds up self to the upper limit if it exceeds that limit, and down
		/// to the lower limit if it is less than that.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="lowerLimit">Minimum value to allow</param>
		/// <param name="upperLimit">Maximum value to allow</param>
		/// <returns>The closest value to self in [lowerLimit, upperLimit].</returns>
		public static decimal Clip(this decimal number, decimal lowerLimit, decimal upperLimit)
		{
			return Math.Min(Math.Max(number, lowerLimit), upperLimit);
		}

		#endregion

		/// <summary>
		/// Returns the next representable value higher than the current value.
		/// Useful when a program needs to get the minimum value that will
		/// change the current number.
		/// </summary>
		/// <param name="number">Self</param>
		public static double Next(this double number)
		{
			return number.Next(1);
		}

		/// <summary>
		/// Returns the previous representable value lower than the current value.
		/// Useful when a program needs to get the minimum value that will
		/// change the current number.
		/// </summary>
		/// <param name="number">Self</param>
		public static double Prev(this double number)
		{
			return number.Prev(1);
		}

		/// <summary>
		/// Returns the nth next increment higher than the current value. Useful
		/// when a program needs to get the minimum set of values that will
		/// change the current number.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="count">Count</param>
		public static double Next(this double number, int count)
		{
			// NaN and infinities have no neighbouring representable values, so they come back
			// unchanged; a count of zero is a no-op.
			if (count == 0 || double.IsNaN(number) || double.IsInfinity(number))
				return number;

			// A negative count steps the other way, so Next(-3) equals Prev(3).
			if (count < 0)
				return number.Prev(-count);

			// Negative inputs that would step across zero are split into two walks: the walk up to
			// zero, then the rest of the steps from zero upwards.
			if (number < 0.0)
			{
				var delta = MathNet.Numerics.Precision.NumbersBetween(number, 0.0);
				// The delta is checked against int.MaxValue before the cast, so a huge distance to
				// zero is never truncated into a small or negative int.
				if (delta < int.MaxValue && (int) delta <= count)
					return 0.0.Next(count - (int) delta);
			}

			return MathNet.Numerics.Precision.Increment(number, count);
		}

		/// <summary>
		/// Returns the nth previous increment lower than the current value. Useful
		/// when a program needs to get the minimum set of values that will
		/// change the current number.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="count">Count.</param>
		public static double Prev(this double number, int count)
		{
			if (count == 0 || double.IsNaN(number) || double.IsInfinity(number))
				return number;

			if (count < 0)
				return number.Next(-count);

			// This mirrors Next: positive inputs that would step past zero walk down to zero
			// first, then take the remaining steps below it.
			if (number > 0.0)
			{
				var delta = MathNet.Numerics.Precision.NumbersBetween(0.0, number);
				if (delta < int.MaxValue && (int) delta <= count)
					return 0.0.Prev(count - (int) delta);
			}

			return MathNet.Numerics.Precision.Decrement(number, count);
		}

		/// <summary>
		/// Gets the fractional part of this number.
		/// </summary>
		public static double FractionalPart(this double value)
		{
			if (double.IsNaN(value))
				return double.NaN;
			if (double.IsInfinity(value))
				return 0.0;
			// Values strictly between -1 and 1 are already their own fractional part, sign
			// included.
			if (value > -1.0 && value < 1.0)
				return value;

			// Whole numbers within the long range have no fraction. This check also keeps the text
			// scan below from getting a string with no '.'.
			if (value.IsInteger64())
				return 0;

			// "R" gives round-trip text, so the digits after the point are exactly those of the
			// stored value. Example: 12.375 gives ".375", which parses back to 0.375.
			var d = value.ToString("R", NumberFormatInfo.InvariantInfo);
			if (d.IndexOf('E') >= 0)
				return value - Math.Truncate(value);

			for (var i = 0; i < d.Length; i++)
			{
				if (d[i] == '.')
				{
					d = d.Substring(i);
					break;
				}
			}

			// The text keeps only the digits after the point and drops the sign, so the sign is
			// put back here. Example: -12.375 gives -0.375.
			if (value > 0)
				return double.Parse(d, NumberFormatInfo.InvariantInfo);

			return -double.Parse(d, NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Return the integral part of the current number, i.e. the integer portion.
		/// </summary>
		public static double IntegralPart(this double value)
		{
			return Math.Truncate(value);
		}

		/// <summary>
		/// Calculates the number of unique (finite) values between the two values.
		/// </summary>
		/// <param name="number">Self.</param>
		/// <param name="other">Other.</param>
		public static ulong UniqueValuesBetween(this double number, double other)
		{
			if (double.IsNaN(number) || double.IsNaN(other))
				return 0;
			if (number == other)
				return 0;

			// The count starts at 1, and each infinite end adds one more before being clamped to
			// the largest finite value of the same sign.
			ulong infs = 1;

			if (double.IsInfinity(number))
			{
				infs++;
				if (double.IsPositiveInfinity(number))
					number = double.MaxValue;
				else
					number = double.MinValue;
			}

			if (double.IsInfinity(other))
			{
				infs++;
				if (double.IsPositiveInfinity(other))
					other = double.MaxValue;
				else
					other = double.MinValue;
			}

			ulong left;
			ulong right;

			// When the range spans zero, each side is counted against zero and the two counts are
			// added.
			if (number < 0.0 && other > 0.0)
			{
				left = MathNet.Numerics.Precision.NumbersBetween(number, 0);
				right = MathNet.Numerics.Precision.NumbersBetween(0, other);
			}
			else if (number > 0.0 && other < 0.0)
			{
				left = MathNet.Numerics.Precision.NumbersBetween(other, 0);
				right = MathNet.Numerics.Precision.NumbersBetween(0, number);
			}
			else
			{
				left = MathNet.Numerics.Precision.NumbersBetween(number, other);
				right = 0;
			}

			return left + right + infs;
		}

		/// <summary>
		/// Determines if the current value is a valid integer, and in the range
		/// of a 32-bit signed integer.
		/// </summary>
		/// <param name="number">Self</param>
		public static bool IsInteger32(this double number)
		{
			// The range checks come before the cast, because casting an out-of-range double to int
			// gives an unspecified value.
			return number >= int.MinValue &&
			       number <= int.MaxValue &&
			       number.Equals((int)number);
		}

		/// <summary>
		/// Determines if the current value is a valid integer, and in the range
		/// of a 64-bit signed integer.
		/// </summary>
		/// <param name="number">Self</param>
		public static bool IsInteger64(this double number)
		{
			return number >= long.MinValue &&
			       number <= long.MaxValue &&
			       number.Equals((long)number);
		}

		/// <summary>
		/// Gets the next machine epsilon value, respecting the current value's
		/// order of magnitude.
		/// </summary>
		/// <param name="number">Self</param>
		public static double NextEpsilon(this double number)
		{
			return MathNet.Numerics.Precision.PositiveEpsilonOf(number);
		}

		/// <summary>
		/// Gets the previous machine epsilon value, respecting the current
		/// value's order of magnitude.
		/// </summary>
		/// <param name="number">Self</param>
		public static double PrevEpsilon(this double number)
		{
			// The value is stepped down one representable value first, so at a power-of-two
			// boundary the epsilon comes from the lower binade.
			number = MathNet.Numerics.Precision.Decrement(number, 1);
			return MathNet.Numerics.Precision.PositiveEpsilonOf(number);
		}

		/// <summary>
		/// Gets the magnitude and scaled value of this number.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="magnitude">Magnitude</param>
		/// <param name="scaledValue">Scaled value in [-10, 10]</param>
		public static void GetMagnitude(this double number, out int magnitude, out double scaledValue)
		{
			magnitude = MathNet.Numerics.Precision.Magnitude(number);
			scaledValue = MathNet.Numerics.Precision.ScaleUnitMagnitude(number);
		}

		/// <summary>
		/// Gets the magnitude of this number.
		/// </summary>
		/// <param name="number">Self</param>
		/// <param name="magnitude">Magnitude</param>
		public static void GetMagnitude(this double number, out int magnitude)
		{
			magnitude = MathNet.Numerics.Precision.Magnitude(number);
		}

		/// <summary>
		/// Rounds up to the next order of magnitude, e.g. 542 would yield 1000.
		/// If the current value is 999, the result is 1000.
		/// </summary>
		/// <param name="number">Self</param>
		public static int NextOrderOfMagnitude(this int number)
		{
			var abs = Math.Abs(number);
			if (abs == 0) return 0;

			// Example: 542 gives log 2 and bar 100. Since 100 < 542, bar becomes 1000. An exact
			// power such as 1000 is returned unchanged.
			var log = (int)Math.Log10(abs);
			var bar = Math.Pow(10, log);
			if (bar < abs)
				bar = Math.Pow(10, log + 1);

			// The sign is applied after the cast, so -542 gives -1000.
			return (int)bar * Math.Sign(number);
		}

		/// <summary>
		/// Rounds down to the previous order of magnitude, e.g. 542 would yield 100.
		/// </summary>
		/// <param name="number">Self</param>
		public static int PrevOrderOfMagnitude(this int number)
		{
			var abs = Math.Abs(number);
			if (abs == 0) return 0;

			var log = (int)Math.Log10(abs);
			var bar = Math.Pow(10, log);
			// Casting Log10 down already gives a power no larger than abs, so this branch only
			// corrects floating-point error in Log10.
			if (bar > abs)
				bar = Math.Pow(10, log - 1);

			return (int)bar * Math.Sign(number);
		}

		/// <summary>
		/// Rounds up to the next order of magnitude, e.g. 542 would yield 1000.
		/// If the current value is 999, the result is 1000.
		/// </summary>
		/// <param name="number">Self</param>
		public static BigInteger NextOrderOfMagnitude(this BigInteger number)
		{
			var abs = BigInteger.Abs(number);
			if (abs == 0) return 0;

			// BigInteger.Log10 returns a double, and the cast truncates it towards zero to get the
			// exponent.
			var log = (int)BigInteger.Log10(abs);
			var bar = BigInteger.Pow(10, log);
			if (bar < abs)
				bar = BigInteger.Pow(10, log + 1);
			if (number < 0)
				return -bar;

			return bar;
		}

		/// <summary>
		/// Rounds down to the previous order of magnitude, e.g. 542 would yield 100.
		/// </summary>
		/// <param name="number">Self</param>
		public static BigInteger PrevOrderOfMagnitude(this BigInteger number)
		{
			var abs = BigInteger.Abs(number);
			if (abs == 0) return 0;

			var log = (int)BigInteger.Log10(abs);
			var bar = BigInteger.Pow(10, log);
			if (bar > abs)
				bar = BigInteger.Pow(10, log - 1);
			if (number < 0)
				return -bar;

			return bar;
		}

		/// <summary>
		/// Determines whether self lies in between the two specified limits.
		/// </summary>
		/// <param name="number">The value to test</param>
		/// <param name="limitA">First limit</param>
		/// <param name="limitB">Second limit</param>
		public static bool IsBetween(this double number, double limitA, double limitB)
		{
			// The limits can come in either order, and both ends count as inside.
			if (limitA < limitB)
				return number >= limitA && number <= limitB;
			return number >= limitB && number <= limitA;
		}

		/// <summary>
		/// Determines whether self lies in between the two specified limits.
		/// </summary>
		/// <param name="number">The value to test</param>
		/// <param name="limitA">First limit</param>
		/// <param name="limitB">Second limit</param>
		public static bool IsBetween(this int number, int limitA, int limitB)
		{
			if (limitA < limitB)
				return number >= limitA && number <= limitB;
			return number >= limitB && number <= limitA;
		}
		/// <summary>
		/// Rounds up to the next order of magnitude, e.g. 542 would yield 1000.
		/// If the current value is 999, the result is 1000.
		/// </summary>
		/// <param name="number">Self</param>
		public static double NextOrderOfMagnitude(this double number)
		{
			var abs = Math.Abs(number);
			if (abs.Equals(0)) return 0;

			var log = MathNet.Numerics.Precision.Magnitude(abs);

			// This searches upwards from the magnitude in powers of ten and returns the first
			// power at or above abs. Example: 542 has magnitude 2, and the search gives 100 and
			// then 1000.
			for (var i = 0; i < 64; i++)
			{
				var bar = Math.Pow(10, log + i);
				if (bar >= abs)
					return bar * Math.Sign(number);
			}

			throw new InvalidProgramException("Invalid line reached in double.NextOrderOfMagnitude()");
		}

		/// <summary>
		/// Rounds down to the previous order of magnitude, e.g. 542 would yield 100.
		/// </summary>
		/// <param name="number">Self</param>
		public static double PrevOrderOfMagnitude(this double number)
		{
			var abs = Math.Abs(number);
			if (abs.Equals(0)) return 0;

			var log = MathNet.Numerics.Precision.Magnitude(abs);

			// This searches downwards in powers of ten and returns the first power at or below
			// abs.
			for (var i = 0; i < 64; i++)
			{
				var bar = Math.Pow(10, log - i);
				if (bar <= abs)
					return bar * Math.Sign(number);
			}

			throw new InvalidProgramException("Invalid line reached in double.PrevOrderOfMagnitude()");
		}

		/// <summary>
		/// Rounds up to the next order of magnitude, e.g. 542 would yield 1000.
		/// If the current value is 999, the result is 1000.
		/// </summary>
		/// <param name="number">Self</param>
		public static decimal NextOrderOfMagnitude(this decimal number)
		{
			var abs = Math.Abs(number);
			if (abs.Equals(0M)) return 0M;

			// The decimal is converted to double only to get the exponent. The power of ten is
			// then converted back to decimal.
			var log = (int)Math.Log10((double)abs);
			var bar = (decimal)Math.Pow(10, log);
			if (bar < abs)
				bar = (decimal)Math.Pow(10, log + 1);

			return bar * Math.Sign(number);
		}

		/// <summary>
		/// Rounds down to the previous order of magnitude, e.g. 542 would yield 100.
		/// </summary>
		/// <param name="number">Self</param>
		public static decimal PrevOrderOfMagnitude(this decimal number)
		{
			var abs = Math.Abs(number);
			if (abs.Equals(0M)) return 0M;

			var log = (int)Math.Log10((double)abs);
			var bar = (decimal)Math.Pow(10, log);
			if (bar > abs)
				bar = (decimal)Math.Pow(10, log - 1);

			return bar * Math.Sign(number);
		}
		/// <summary>
		/// Returns the amount of valid discrete floating point values that fit
		/// between self and other. 0 is returned if number or other is NaN.
		/// </summary>
		public static ulong NumbersBetween(this double number, double other)
		{
			return MathNet.Numerics.Precision.NumbersBetween(number, other);
		}

		/// <summary>
		/// Determines if the current floating point value is about equal to a target value,
		/// either by approximation (number of distinct values between the two values within a discrete representation)
		/// or by comparison (a direct absolute error as the maximum difference in the two values).
		/// If either error threshold is crossed, the result will be true.
		/// </summary>
		/// <param name="number">Value to compare</param>
		/// <param name="other">Value to compare with</param>
		/// <param name="discreteError">The maximum number of discrete values allowed between the two values.</param>
		/// <param name="absoluteError">The maximum error/difference of the two values.</param>
		public static bool AboutEqual(this double number, double other, uint discreteError = 16u, double absoluteError = 1e-8)
		{
			if (double.IsNaN(number) || double.IsNaN(other))
				return false;
			// Infinities are equal only to an infinity of the same sign. The step count and the
			// difference both mean nothing for them.
			if (double.IsInfinity(number) || double.IsInfinity(other))
				return number.Equals(other);
			// Either test is enough. The step count covers values of large magnitude, and the
			// absolute error covers values near zero.
			if (number.NumbersBetween(other) <= discreteError)
				return true;
			return Math.Abs(number - other) < absoluteError;
		}

		/// <summary>
		/// Formats the specified value using scientific notation.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="minimumDigits">The minimum amount of decimals.</param>
		/// <param name="maximumDigits">The maximum amount of decimals.</param>
		/// <param name="superscript">If true, the exponent part will be in superscript.</param>
		/// <returns></returns>
		public static string FormatScientific(this double value, int minimumDigits, int maximumDigits, bool superscript)
		{
			if (minimumDigits < 0) throw new ArgumentException("minimumDigits may not be a negative number.");
			if (maximumDigits < minimumDigits) throw new ArgumentException("maximumDigits must be equal to or larger than minimumDigits.");

			if (double.IsNaN(value)) return "NaN";
			if (double.IsNegativeInfinity(value)) return "-∞";
			if (double.IsPositiveInfinity(value)) return "+∞";

			// The "e" format pads the mantissa to maximumDigits decimals, and CleanMantissa trims
			// it back to no fewer than minimumDigits.
			var exponentFormat = "e" + maximumDigits;
			var digits = value.ToString(exponentFormat, NumberFormatInfo.InvariantInfo).Split('e');

			var mantissa = CleanMantissa(digits[0], minimumDigits);
			var exponent = CleanExponent(digits[1]);

			if (superscript) return mantissa + "×10" + Prose.ToSuperscript(exponent);
			return mantissa + "e" + exponent;
		}

		/// <summary>
		/// Formats the specified value using scientific notation.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="minimumDigits">The minimum amount of decimals.</param>
		/// <param name="maximumDigits">The maximum amount of decimals.</param>
		/// <param name="superscript">If true, the exponent part will be in superscript.</param>
		/// <returns></returns>
		public static string FormatScientific(this BigInteger value, int minimumDigits, int maximumDigits, bool superscript)
		{
			if (minimumDigits < 0) throw new ArgumentException("minimumDigits may not be a negative number.");
			if (maximumDigits < minimumDigits) throw new ArgumentException("maximumDigits must be equal to or larger than minimumDigits.");

			var exponentFormat = "e" + maximumDigits;
			var digits = value.ToString(exponentFormat, NumberFormatInfo.InvariantInfo).Split('e');

			var mantissa = CleanMantissa(digits[0], minimumDigits);
			var exponent = CleanExponent(digits[1]);

			if (superscript) return mantissa + "×10" + Prose.ToSuperscript(exponent);
			return mantissa + "e" + exponent;
		}

		private static string CleanMantissa(string mantissa, int digits)
		{
			var dot = mantissa.IndexOf('.');
			if (dot < 0)
				return mantissa;

			// Only the characters past the first minimumDigits decimals may be trimmed. Example:
			// "1.2300" with digits 1 becomes "1.23".
			var trim = dot + digits + 1;
			var trimLength = mantissa.Length - trim;

			return mantissa.TrimEnd(trimLength, '0', ' ');
		}

		private static string CleanExponent(string exponent)
		{
			bool neg = exponent[0] == '-';
			// This strips the sign and leading zeros, so "+005" becomes "5" and "-012" becomes
			// "-12". An exponent of all zeros ends up as "0".
			exponent = exponent.TrimStart('-', '+', '0');
			if (exponent.Length == 0) return "0";
			if (neg) exponent = "-" + exponent;

			return exponent;
		}

		/// <summary>
		/// Formats this value using a truthful decimal notation.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="minimumDigits">The minimum number of decimal digits.</param>
		/// <param name="maximumDigits">The maximum number of decimal digits.</param>
		/// <returns>The number formatted as a string.</returns>
		public static string FormatHonest(this double value, int minimumDigits, int maximumDigits)
		{
			var format = NumberFormatInfo.InvariantInfo;
			// Small values use the long custom pattern so that tiny fractions are written out in
			// full. Larger values use round-trip text with any E notation expanded.
			var s = Math.Abs(value) < 1.0
				        ? value.ToString(_onlyDecimals, format)
				        : ExpandENotation(value.ToString("R", format));

			//Truncate excess decimals.
			var decimalIndex = s.IndexOf('.');
			if (decimalIndex > 0)
			{
				var left = s.Substring(0, decimalIndex);
				var right = s.Substring(decimalIndex + 1);

				var digitCount = left.Length;
				if (left[0] == '-' || left[0] == '+') digitCount--;

				// maximumDigits caps the total digit count, counting digits on both sides of the
				// point but never the sign, while minimumDigits still applies. Example: 123.456
				// with max 4 and min 1 allows 1 decimal.
				var allowedRightCount = Math.Max(maximumDigits - digitCount, minimumDigits);

				if (right.Length < minimumDigits)
				{
					//Not enough decimals, pad.
					right = right.PadRight(minimumDigits, '0');
				}
				else if (right.Length > allowedRightCount)
				{
					// One digit fewer than allowed is kept, which leaves room for the ellipsis
					// that marks the truncation.
					var k = Math.Max(allowedRightCount - 1, 0);
					var br = value.ToString("F" + k, format);
					decimalIndex = br.IndexOf('.');
					if (decimalIndex < 0)
						return br + "…";

					left = br.Substring(0, decimalIndex);
					right = br.Substring(decimalIndex + 1);

					var length = right.Length;
					// Trailing zeros are removed down to minimumDigits, so a rounded "1.50" shows
					// as "1.5…".
					while (length > minimumDigits && right[length - 1] == '0')
						length--;

					if (length == 0)
						return left + "…";

					right = right.Substring(0, length) + "…";
				}

				s = left + format.NumberDecimalSeparator + right;
			}
			else if (minimumDigits > 0)
			{
				s = s + "." + new string('0', minimumDigits);
			}

			return s;
		}

		/// <summary>
		/// 338 optional digits are enough to write out the smallest double without exponent
		/// notation.
		/// </summary>
		static readonly string _onlyDecimals = "0.0" + new string('#', 338);

		static string ExpandENotation(string format)
		{
			var indexE = format.IndexOf('E');
			if (indexE < 0)
				return format;

			var e = int.Parse(format.Substring(indexE + 1), NumberFormatInfo.InvariantInfo);
			var f = format.Substring(0, indexE);
			var n = string.Empty;

			if (f[0] == '-')
			{
				n = "-";
				f = f.Substring(1);
			}

			var indexDotInF = f.IndexOf('.');
			var f2 = indexDotInF < 0 ? f : f.Remove(indexDotInF, 1);
			// The new position of the point is its position in the mantissa plus the exponent.
			// Example: "1.5E-3" gives f2 "15" and index -2, which becomes "0.0015".
			var newIndexDotInF = (indexDotInF < 0 ? f.Length : indexDotInF) + e;

			if (newIndexDotInF <= 0)
				return n + "0." + new string('0', -newIndexDotInF) + f2;
			if (newIndexDotInF >= f2.Length)
				return n + f2 + new string('0', newIndexDotInF - f2.Length);

			return n + f2.Substring(0, newIndexDotInF) + "." + f2.Substring(newIndexDotInF);
		}

		/// <summary>
		/// Enumerates the numbers between this and some other floating point number.
		/// This is a really fast way of generating a precisely equalized group of
		/// numbers between two extremes, and a great way to get consistent floating
		/// point parameters for plotting functions or dividing a curve with N segments.
		/// </summary>
		/// <param name="number0">Start value (inclusive).</param>
		/// <param name="number1">End value (inclusive).</param>
		/// <param name="steps">The number of steps (the amount of intermediate values).</param>
		public static IEnumerable<double> EnumerateTo(this double number0, double number1, int steps)
		{
			if (steps < 0)
				throw new ArgumentException("Step count may not be negative.");

			if (steps == 0)
			{
				yield return number0;
				yield break;
			}

			if (steps == 1)
			{
				yield return number0;
				yield return number1;
				yield break;
			}

			// This limit is checked only after the small cases, and it caps how many values are
			// produced.
			if (steps > 1000000000)
				throw new ArgumentException("Step count is too large.");

			var factor = 1.0 / steps;

			yield return number0;

			for (var i = 1; i < steps; i++)
			{
				var time = i * factor;
				// Each value is an interpolation between the two ends rather than a running sum,
				// so rounding error does not build up. The last value is exactly number1.
				yield return (1.0 - time) * number0 + (0.0 + time) * number1;
			}

			yield return number1;
		}

		/// <summary>
		/// Outputs an array of linearly distributed double precision floating
		/// point numbers between this and some other number.
		/// </summary>
		/// <param name="number0">Start value.</param>
		/// <param name="number1">End value.</param>
		/// <param name="steps">Intermediate lines count.</param>
		public static double[] ArrayTo(this double number0, double number1, int steps)
		{
			if (steps < 0)
				throw new ArgumentException("Step count may not be negative.");

			switch (steps)
			{
				case 0:
					return new[] { number0 };
				case 1:
					return new[] { number0, number1 };
			}

			if (steps > 1000000000)
				throw new ArgumentException("Step count is too large.");

			// steps counts the intervals, so the array holds steps + 1 values with both ends
			// included.
			var numbers = new double[steps + 1];
			numbers[0] = number0;
			numbers[steps] = number1;
			var factor = 1.0 / steps;

			for (var i = 1; i < steps; i++)
			{
				var time = i * factor;
				numbers[i] = (1.0 - time) * number0 + (0.0 + time) * number1;
			}

			return numbers;
		}

		/// <summary>
		/// Outputs an array of linearly distributed single precision floating
		/// point numbers between this and some other number.
		/// </summary>
		/// <param name="number0">Start value.</param>
		/// <param name="number1">End value.</param>
		/// <param name="steps">Intermediate lines count.</param>
		public static float[] ArrayTo(this float number0, float number1, int steps)
		{
			if (steps < 0)
				throw new ArgumentException("Step count may not be negative.");

			switch (steps)
			{
				case 0:
					return new[] { number0 };
				case 1:
					return new[] { number0, number1 };
			}

			var numbers = new float[steps + 1];
			numbers[0] = number0;
			numbers[steps] = number1;
			var factor = 1.0f / steps;

			for (var i = 1; i < steps; i++)
			{
				var time = i * factor;
				numbers[i] = (1.0f - time) * number0 + (0.0f + time) * number1;
			}

			return numbers;
		}

		/// <summary>
		/// Outputs an array of doubles, starting from this number, adding a step
		/// amount repeatedly until the value exceeds the limit.
		/// </summary>
		/// <param name="start">Start value.</param>
		/// <param name="limit">End value.</param>
		/// <param name="stepSize">The difference between consecutive numbers. This value may not be 0. If the start and limit differ, it must be non-zero. It may be any other value. The cardinality of elements in the output array is (limit - start) / step.</param>
		/// <returns>The specified range of numbers.</returns>
		public static double[] ArrayTo(this double start, double limit, double stepSize)
		{
			if (stepSize.Equals(0.0))
				throw new ArgumentException("Step size may not be zero.");

			if (start.Equals(limit))
				return new[] { start };

			if (limit > start && stepSize < 0.0)
				throw new ArgumentException("If the stepsize is negative, the limit must be less than the start.");
			if (limit < start && stepSize > 0.0)
				throw new ArgumentException("If the stepsize is positive, the limit must be larger than the start.");

			// Floor gives the number of whole steps that fit inside the range. The sign checks
			// above make this count non-negative.
			var longCount = Convert.ToInt64(Math.Floor((limit - start) / stepSize));
			if (longCount > 1000000000)
				throw new ArgumentException("This combination of start, limit and stepsize results in too many values.");

			var count = (int)longCount;
			var numbers = new double[count + 1];
			numbers[0] = start;

			for (var i = 1; i < numbers.Length; i++)
				numbers[i] = start + i * stepSize;

			if (stepSize > 0.0)
			{
				// If start + count*step lands past the limit because of rounding, the last value
				// is dropped.
				if (numbers[count] > limit)
					Array.Resize(ref numbers, count);
			}
			else
			{
				if (numbers[count] < limit)
					Array.Resize(ref numbers, count);
			}

			return numbers;
		}
		/// <summary>
		/// Gets the lowest value within this list. If the list is empty, MaxValue is returned.
		/// </summary>
		/// <param name="numbers">The numbers to inspect.</param>
		public static float Lowest(this IEnumerable<float> numbers)
		{
			var lowest = float.MaxValue;

			foreach (float number in numbers)
			{
				if (number < lowest)
					lowest = number;
			}

			return lowest;
		}

		/// <summary>
		/// Gets the highest value within this list. If the list is empty, MinValue is returned.
		/// </summary>
		/// <param name="numbers">The numbers to inspect.</param>
		public static float Highest(this IEnumerable<float> numbers)
		{
			var highest = float.MinValue;

			foreach (var number in numbers)
			{
				if (number > highest)
					highest = number;
			}

			return highest;
		}

		/// <summary>
		/// Calculates the average (or mean) of the given list.
		/// </summary>
		/// <param name="numbers">The numbers to average.</param>
		public static float Average(this IEnumerable<float> numbers)
		{
			// The float values are averaged as doubles by MathNet and then narrowed back to float.
			return (float)numbers.Mean();
		}

		/// <summary>
		/// Gets the lowest value within this list. If the list is empty, infinity is returned.
		/// </summary>
		/// <param name="numbers">The numbers to inspect.</param>
		public static double Lowest(this IEnumerable<double> numbers)
		{
			var lowest = double.PositiveInfinity;

			foreach (var number in numbers)
			{
				if (number < lowest)
					lowest = number;
			}

			return lowest;
		}

		/// <summary>
		/// Gets the highest value within this list. If the list is empty, negative infinity is returned.
		/// </summary>
		/// <param name="numbers">The numbers to inspect.</param>
		public static double Highest(this IEnumerable<double> numbers)
		{
			var highest = double.NegativeInfinity;

			foreach (var number in numbers)
			{
				if (number > highest)
					highest = number;
			}

			return highest;
		}

		/// <summary>
		/// Calculates the average (or mean) of the given list.
		/// </summary>
		/// <param name="numbers">The numbers to average.</param>
		public static double Average(this IEnumerable<double> numbers)
		{
			return numbers.Mean();
		}

		/// <summary>
		/// Calculates the median of a given list of values. The median is computed by sorting the list of values in increasing order and returning the middle value. If there is an even number of values, the two middle values are averaged.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If <paramref name="values"/> is <c>null</c>.</exception>
		/// <param name="values">The values to find a median of.</param>
		public static double Median(this IEnumerable<double> values)
		{
			if (values == null) throw new ArgumentNullException(nameof(values));

			// The values are copied into an array because the partitioning below reorders them in
			// place.
			var array = values.ToArray();

			var length = array.Length;
			// An empty input gives 0 rather than throwing an exception.
			if (length == 0) return 0.0;
			if (length == 1) return array[0];

			var i = 0;
			var j = length - 1;
			var ihalf = length / 2;

			// This is a quickselect: partitioning narrows [i, j] until the element at ihalf is in
			// its sorted place.
			while (i < j)
			{
				var estimate = array[ihalf];

				var i0 = i;
				var j0 = j;
				MedianSplit(array, estimate, ref i0, ref j0);

				if (j0 < ihalf) i = i0;  // Left side too small? Do right side
				if (ihalf < i0) j = j0;  // Right side too small? Do left side
			}

			if (length % 2 != 0) // odd length
				return array[ihalf];

			// For even lengths, the other middle value is the largest value in the lower half. The
			// lower half is unsorted, so it is found by a scan.
			var v0 = array[ihalf];
			var v1 = array[ihalf - 1]; // next smaller value
			var eps = v0 - v1;

			for (var x = ihalf - 2; x >= 0; x--) // scan for a potentially smaller matching value
			{
				if (eps.Equals(0.0))
					break; // no improvement left, we're done

				var v2 = v0 - array[x];
				if (v2 < eps) // smaller epsilon found?
				{
					eps = v2;
					v1 = array[x];
				}
			}

			return 0.5 * v0 + 0.5 * v1;
		}

		/// <summary>
		/// This is a Hoare partition around the estimate. On return, the values at or below j are
		/// no larger than the estimate, and the values at or above i are no smaller than it.
		/// </summary>
		private static void MedianSplit(double[] array, double estimate, ref int i, ref int j)
		{
			for (;;)
			{
				while (array[i] < estimate) i++;
				while (estimate < array[j]) j--;

				if (i > j) break;

				var value = array[i];
				array[i] = array[j];
				array[j] = value;

				i++;
				j--;

				if (i > j) break;
			}
		}

		/// <summary>
		/// Calculates the median of a given list of values. The median is computed by sorting the list of values in increasing order and returning the middle value. If there is an even number of values, the two middle values are averaged.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If <paramref name="values"/> is <c>null</c>.</exception>
		/// <param name="values">The values to find a median of.</param>
		public static float Median(this IEnumerable<float> values)
		{
			if (values == null) throw new ArgumentNullException(nameof(values));

			var array = values.ToArray();

			var length = array.Length;
			if (length == 0) return 0.0f;
			if (length == 1) return array[0];

			var i = 0;
			var j = length - 1;
			var ihalf = length / 2;

			while (i < j)
			{
				var estimate = array[ihalf];

				var i0 = i;
				var j0 = j;
				MedianSplit(array, estimate, ref i0, ref j0);

				if (j0 < ihalf) i = i0;  // Left side too small? Do right side
				if (ihalf < i0) j = j0;  // Right side too small? Do left side
			}

			if (length % 2 != 0) // odd length
				return array[ihalf];

			// This mirrors the double version: the other middle value is the largest value in the
			// unsorted lower half.
			var v0 = array[ihalf];
			var v1 = array[ihalf - 1]; // next smaller value
			var eps = v0 - v1;

			for (var x = ihalf - 2; x >= 0; x--) // scan for a potentially smaller matching value
			{
				if (eps.Equals(0.0f))
					break; // no improvement left, we're done

				var v2 = v0 - array[x];
				if (v2 < eps) // smaller epsilon found?
				{
					eps = v2;
					v1 = array[x];
				}
			}

			return 0.5f * v0 + 0.5f * v1;
		}

		private static void MedianSplit(float[] array, float estimate, ref int i, ref int j)
		{
			for (;;)
			{
				while (array[i] < estimate) i++;
				while (estimate < array[j]) j--;

				if (i > j) break;

				var value = array[i];
				array[i] = array[j];
				array[j] = value;

				i++;
				j--;

				if (i > j) break;
			}
		}

		/// <summary>
		/// Maps a value from [0, 1] to [targetMinimum, targetMaximum].
		/// </summary>
		/// <param name="value">Value to map</param>
		/// <param name="targetMinimum">Target minimum</param>
		/// <param name="targetMaximum">Target maximum</param>
		public static float Map(this float value, float targetMinimum, float targetMaximum)
		{
			// The identity target range returns the value unchanged, and the exact ends are
			// returned exactly so interpolation cannot shift them.
			if (targetMinimum.Equals(0.0f) && targetMaximum.Equals(1.0f))
				return value;

			if (value.Equals(0.0f))
				return targetMinimum;

			if (value.Equals(1.0f))
				return targetMaximum;

			return targetMinimum * (1.0f - value) + targetMaximum * value;
		}

		/// <summary>
		/// Maps a value from [sourceMinimum, sourceMaximum] to
		/// [targetMinimum, targetMaximum].
		/// </summary>
		/// <param name="value">Value to map</param>
		/// <param name="sourceMinimum">Source minimum</param>
		/// <param name="sourceMaximum">Source maximum</param>
		/// <param name="targetMinimum">Target minimum</param>
		/// <param name="targetMaximum">Target maximum</param>
		public static float Map(this float value, float sourceMinimum, float sourceMaximum, float targetMinimum, float targetMaximum)
		{
			if (sourceMinimum.Equals(targetMinimum) && sourceMaximum.Equals(targetMaximum))
				return value;

			if (!sourceMinimum.Equals(0.0f) || !sourceMaximum.Equals(1.0f))
			{
				var valueDif = value - sourceMinimum;
				var rangeDif = sourceMaximum - sourceMinimum;

				// A source range of zero width has no scale, so every value maps to the middle of
				// the target range. As a float, 1e-128 rounds to zero, so here only an exactly
				// zero-width range is caught.
				if (Math.Abs(rangeDif) < 1e-128)
					value = 0.5f;
				else
					value = valueDif / rangeDif;
			}
			else
			{
				if (value.Equals(0.0f))
					return targetMinimum;

				if (value.Equals(1.0f))
					return targetMaximum;
			}

			return targetMinimum * (1.0f - value) + targetMaximum * value;
		}

		/// <summary>
		/// Maps a value from [0, 1] to [targetMinimum, targetMaximum].
		/// </summary>
		/// <param name="value">Value to map</param>
		/// <param name="targetMinimum">Target minimum</param>
		/// <param name="targetMaximum">Target maximum</param>
		public static double Map(this double value, double targetMinimum, double targetMaximum)
		{
			if (targetMinimum.Equals(0.0) && targetMaximum.Equals(1.0))
				return value;

			if (value.Equals(0.0))
				return targetMinimum;

			if (value.Equals(1.0))
				return targetMaximum;

			return targetMinimum * (1.0 - value) + targetMaximum * value;
		}

		/// <summary>
		/// Maps a value from [sourceMinimum, sourceMaximum] to
		/// [targetMinimum, targetMaximum].
		/// </summary>
		/// <param name="value">Value to map</param>
		/// <param name="sourceMinimum">Source minimum</param>
		/// <param name="sourceMaximum">Source maximum</param>
		/// <param name="targetMinimum">Target minimum</param>
		/// <param name="targetMaximum">Target maximum</param>
		public static double Map(this double value, double sourceMinimum, double sourceMaximum, double targetMinimum, double targetMaximum)
		{
			if (sourceMinimum.Equals(targetMinimum) && sourceMaximum.Equals(targetMaximum))
				return value;

			if (!sourceMinimum.Equals(0.0) || !sourceMaximum.Equals(1.0))
			{
				var valueDif = value - sourceMinimum;
				var rangeDif = sourceMaximum - sourceMinimum;

				// A source range narrower than 1e-128 counts as having no width, and every value
				// maps to the middle of the target range.
				if (Math.Abs(rangeDif) < 1e-128)
					value = 0.5;
				else
					value = valueDif / rangeDif;
			}
			else
			{
				if (value.Equals(0.0))
					return targetMinimum;

				if (value.Equals(1.0))
					return targetMaximum;
			}

			return targetMinimum * (1.0 - value) + targetMaximum * value;
		}
		/// <summary>
		/// Determines the number of significant decimals in a decimal floating point number. This includes trailing zeros, effectively giving the "precision" of the number at hand.
		/// If you parse a textual literal into a decimal, then this extension will return the number of decimals of that literal, including trailing zeros.
		/// </summary>
		/// <returns>The number of decimals of precision.</returns>
		public static int DecimalPrecision(this decimal value)
		{
			var bits = decimal.GetBits(value);

			// The scale of a decimal, from 0 to 28, is stored in byte 2 of its flags word.
			// Example: 1.50M has scale 2.
			var bytes = BitConverter.GetBytes(bits[3]);
			return bytes[2];
		}
		/// <summary>
		/// Gets an opaque greyscale Eto color for the given luminance value, where a value of zero
		/// represents pure black and a value of one represents pure white.
		/// </summary>
		public static Color AsColour(this float luminance)
		{
			return new Color(luminance, luminance, luminance, 1.0f);
		}
	}
}
