using System;
using System.Globalization;
using System.Numerics;

using Grasshopper2.Expressions;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Tells which member of Value holds meaningful content.
	/// </summary>
	public enum ValueKind
	{
		Number,
		Coordinate,
		Expression
	}

	/// <summary>
	/// Defines a value in a constraint system.
	/// For example, the target length for a line goal.
	/// </summary>
	public sealed class Value
	{
		/// <summary>
		/// Creates a new <see cref="Value"/> with a specified number.
		/// </summary>
		/// <param name="number"></param>
		/// <returns></returns>
		public static implicit operator Value(decimal number) => CreateNumber(number);

		/// <summary>
		/// Creates a <see cref="Value"/> from text.
		/// If the text is a number, the value will be of <see cref="ValueKind.Number"/> type.
		/// If the text is a valid coordinate pair, the value will be of <see cref="ValueKind.Coordinate"/> type.
		/// The text is assumed to be an expression and the <see cref="ValueKind.Expression"/> will be assigned.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static Value Create(string text)
		{
			// Numbers are tried first, so "5" or "1e3" becomes a Number even though it could also
			// be read as an expression; parsing is invariant-culture, so "1.5" parses everywhere
			// and "1,5" falls through to the coordinate check.
			if (decimal.TryParse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out decimal number))
				return CreateNumber(number);
			else if (text.Contains(","))
			{
				// Brackets are only stripped from the outer ends, so "(3, 4)" and "3,4" both give
				// the coordinate (3, 4); three or more parts fall through to an expression.
				string[] split = text.Split(',');
				if (split.Length == 2 && decimal.TryParse(split[0].Replace("(", string.Empty).Trim(), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out decimal x) && decimal.TryParse(split[1].Replace(")", string.Empty).Trim(), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out decimal y))
					return CreateCoordinate(x, y);
			}

			// decimal.MinValue marks "no number"; the resolve methods treat it as unresolved
			// rather than as a real value.
			return new Value(ValueKind.Expression, text, decimal.MinValue, decimal.MinValue, null);
		}

		/// <summary>
		/// Creates a <see cref="Value"/> from a number.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Value CreateNumber(decimal value) => new Value(ValueKind.Number, value.ToString(CultureInfo.InvariantCulture), value, value, null);

		/// <summary>
		/// Creates a <see cref="Value"/> from the given coordinate pair.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Value CreateCoordinate(decimal x, decimal y) => new Value(ValueKind.Coordinate, FormattableString.Invariant($"{x},{y}"), x, y, null);

		/// <summary>
		/// Creates a <see cref="Value"/> from an expression.
		/// </summary>
		/// <param name="expression">The non-null expression.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static Value CreateExpression(Grasshopper2.Expressions.Expression expression)
		{
			if (expression is null)
				throw new ArgumentNullException(nameof(expression));
			
			// The expression is stored directly, so the Expression getter never has to reparse
			// UserCode.
			return new Value(ValueKind.Expression, expression.UserCode, decimal.MinValue, decimal.MinValue, expression);
		}

		private Grasshopper2.Expressions.Expression _expression;
		private Value(ValueKind type, string text, decimal numberA, decimal numberB, Grasshopper2.Expressions.Expression expression)
		{
			this.Type = type;
			this.Text = text;
			this.Number = numberA;
			// Both fields are filled for every kind: a Number value also carries the coordinate
			// (n, n), which callers must ignore by checking Type first.
			this.Coordinate = (numberA, numberB);
			this._expression = expression;
		}

		/// <summary>
		/// The type of content encapsulated by this <see cref="Value"/> instance.
		/// </summary>
		public ValueKind Type { get; }

		/// <summary>
		/// If <see cref="Type"/>=<see cref="ValueKind.Number"/>, the number of this value.
		/// </summary>
		public decimal Number { get; }

		/// <summary>
		/// If <see cref="Type"/>=<see cref="ValueKind.Coordinate"/>, the coordinate pair for this value.
		/// </summary>
		public (decimal X, decimal Y) Coordinate { get; }

		/// <summary>
		/// If <see cref="Type"/>=<see cref="ValueKind.Expression"/>, the expression of this value.
		/// </summary>
		public Grasshopper2.Expressions.Expression Expression
		{
			get
			{
				if (Type == ValueKind.Expression)
				{
					// Expressions built from text are parsed lazily on first access and cached; a
					// parse failure is cached as Expression.NaN, so it is never retried and the
					// getter never returns null for this kind.
					if (_expression is null)
					{
						_expression = Grasshopper2.Expressions.Expression.TryCreate(Text) ?? Grasshopper2.Expressions.Expression.NaN;
					}
					return _expression;
				}

				// Null for Number and Coordinate values, so callers can use a null check instead
				// of testing Type.
				return null;
			}
		}

		/// <summary>
		/// Solver userText representation.
		/// </summary>
		public string Text { get; }
	}
}
