/*
 * Runs unary and binary arithmetic on dynamic operands by looking up an implementation for their
 * runtime types; when none exists, operands are converted by Fallback and the lookup is retried,
 * otherwise an ArgumentException describing the operation is returned as the result rather than
 * thrown.
 */
using System;
using Grasshopper2.Types;

namespace Grasshopper2
{
	public static partial class Arithmetic
	{
		public static object Apply(Arithmetic.Unary fn, dynamic a)
		{
			if (a == null)
			{
				return null;
			}
			dynamic function = Arithmetic.Details.Find(fn, a.GetType());
			if (function == null)
			{
				// Fallback overwrites a with its converted value before the recursive retry.
				if (Fallback(a, out a))
				{
					return Arithmetic.Apply(fn, a);
				}
				dynamic description = string.Format(Format(fn), Grasshopper2.Types.Naming.Format(a.GetType()));
				return new ArgumentException($"There is no defined behaviour for {description}.");
			}
			return function(a);
		}

		public static object Apply(Arithmetic.Binary fn, dynamic a, dynamic b)
		{
			// Either operand being null gives null.
			if (a == null || b == null)
			{
				return null;
			}
			dynamic function = Arithmetic.Details.Find(fn, a.GetType(), b.GetType());
			if (function == null)
			{
				// Both operands are replaced together, so the retry sees the converted pair.
				if (Fallback(a, b, out a, out b))
				{
					return Arithmetic.Apply(fn, a, b);
				}
				dynamic description = string.Format(Format(fn), Grasshopper2.Types.Naming.Format(a.GetType()), Grasshopper2.Types.Naming.Format(b.GetType()));
				return new ArgumentException($"There is no defined behaviour for {description}.");
			}
			return function(a, b);
		}
	}
}
