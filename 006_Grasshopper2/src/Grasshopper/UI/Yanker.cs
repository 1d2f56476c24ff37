/*
 * Finds the number under a character position in a text and steps it by a place value chosen from
 * that position. Find scans outward over digits, points and signs, and rejects runs with a sign
 * after the first character or more than one point. It records the text before and after the run,
 * and Yank rebuilds the text with the stepped value in place of the run. Equality compares all
 * five parts with ordinal text comparison.
 */
using System;
using System.Globalization;

namespace Grasshopper.UI
{
    class Yanker
    {
		private readonly char[] _internal = "0123456789".ToCharArray();

		private Yanker(string prefix, string suffix, string infix, decimal number, decimal increment)
		{
			Prefix    = prefix ?? string.Empty;
			Suffix    = suffix ?? string.Empty;
			Infix     = infix ?? throw new ArgumentNullException(nameof(infix));
			Number    = number;
			Increment = increment;
		}

		public string Prefix { get; }
		public string Suffix { get; }
		public string Infix { get; }
		public decimal Number { get; }
		public decimal Increment { get; }

		public override bool Equals(object obj) 
		{
			if (obj is Yanker that)
			{
				if (!string.Equals(Prefix, that.Prefix, StringComparison.Ordinal)) return false;
				if (!string.Equals(Suffix, that.Suffix, StringComparison.Ordinal)) return false;
				if (!string.Equals(Infix, that.Infix, StringComparison.Ordinal)) return false;
				if (Number != that.Number) return false;
				if (Increment != that.Increment) return false;
			}
			else return false;
			return true;
		}
		public override int GetHashCode() => Prefix.GetHashCode() ^ Infix.GetHashCode() ^ Suffix.GetHashCode() ^ Number.GetHashCode() ^ Increment.GetHashCode();

		public string Yank(int steps)
		{
			// Zero steps returns the original run text, so the number's formatting is left as it
			// was.
			if (steps == 0)
				return Prefix + Infix + Suffix;

			// Decimal arithmetic keeps exact place values: 12.5 with increment 0.1 and 2 steps
			// gives 12.7, written with an invariant point.
			var value = Number + steps * Increment;
			return $"{Prefix}{value.ToString(CultureInfo.InvariantCulture)}{Suffix}";
		}

		public static Yanker Find(string text, int index)
		{
			bool IsNumeric(char c) => c >= '0' && c <= '9' || c == '.' || c == '-' || c == '+';

			if (string.IsNullOrWhiteSpace(text))
				return null;
			if (index < 0 || index >= text.Length)
				return null;
			if (!IsNumeric(text[index]))
				return null;

			// a walks left to the first numeric character of the run. If it runs past the start it
			// ends at -1, which is clamped to 0 below.
			var a = index - 1;
			for (; a >= 0; a--)
			{
				if (!IsNumeric(text[a]))
				{
					a++;
					break;
				}
			}

			var b = index + 1;
			for (; b < text.Length; b++)
			{
				if (!IsNumeric(text[b]))
					break;
			}

			a = Math.Max(a, 0);
			b = Math.Min(b, text.Length);

			var infix = text.Substring(a, b-a);
			// A sign is allowed only as the first character of the run.
			if (infix.IndexOf('-', 1) > 0)
				return null;
			if (infix.IndexOf('+', 1) > 0)
				return null;
			if (!decimal.TryParse(infix, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
				return null;
			
			var point = infix.IndexOf('.');
			if (point >= 0 && infix.IndexOf('.', point + 1) > point)
				return null;
			if (point < 0)
				point = infix.Length;

			// The increment comes from the distance between the index and the point. In "x=12.5"
			// the run starts at 2 and its point is at offset 2. Index 3 ('2') gives -1 and steps
			// by 1, index 2 ('1') gives -2 and steps by 10, and index 5 ('5') gives 1 and steps by
			// 0.1. The point itself gives 0 and steps by 1. Steps are capped at 1000 and 0.00001.
			var pointshift = (index - a) - point;
			decimal increment;
			if (pointshift <= 0)
			{
				increment = decimal.One;
				if (pointshift == -2)
					increment = new decimal(10);
				else if (pointshift == -3)
					increment = new decimal(100);
				else if (pointshift <= -4)
					increment = new decimal(1000);
			}
			else
			{
				if (pointshift == 1)
					increment = 0.1m;
				else if (pointshift == 2)
					increment = 0.01m;
				else if (pointshift == 3)
					increment = 0.001m;
				else if (pointshift == 4)
					increment = 0.0001m;
				else
					increment = 0.00001m;
			}

			return new Yanker(text.Substring(0, a), text.Substring(b), infix, number, increment);
		}
	}
}
