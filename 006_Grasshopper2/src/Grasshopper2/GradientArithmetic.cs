/*
 * Exposes unary maths on colour gradients as static functions. Each method pairs an
 * Arithmetic.Function attribute with the same Arithmetic.Unary value it passes to UnaryGradient,
 * so the tag and the behaviour always agree. No method here does any colour or numeric work
 * itself: each only builds a new UnaryGradient that holds the operand and names the operation to
 * apply. The operand is passed on as it is, with no check for null.
 */
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2
{
	/// <summary>
	/// Every member follows one pattern. Adding an operation means adding a Unary value to both the
	/// attribute and the constructor call, and the two must match.
	/// </summary>
	internal sealed class GradientArithmetic : ArithmeticRepository
	{
		/// <summary>
		/// The attribute value and the UnaryGradient argument are the same enum member. A mismatch
		/// would register the function under one operation while it computes another.
		/// </summary>
		[Arithmetic.Function(Arithmetic.Unary.Abs)]
		public static Gradient Absolute(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Abs);

		[Arithmetic.Function(Arithmetic.Unary.Ceiling)]
		public static Gradient Ceiling(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Ceiling);

		[Arithmetic.Function(Arithmetic.Unary.Floor)]
		public static Gradient Floor(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Floor);

		[Arithmetic.Function(Arithmetic.Unary.Log)]
		public static Gradient Log(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Log);

		[Arithmetic.Function(Arithmetic.Unary.Log2)]
		public static Gradient Log2(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Log2);

		[Arithmetic.Function(Arithmetic.Unary.Log10)]
		public static Gradient Log10(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Log10);

		[Arithmetic.Function(Arithmetic.Unary.Remainder)]
		public static Gradient Remainder(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Remainder);

		[Arithmetic.Function(Arithmetic.Unary.Sign)]
		public static Gradient Sign(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Sign);

		[Arithmetic.Function(Arithmetic.Unary.Sqrt)]
		public static Gradient Sqrt(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Sqrt);

		[Arithmetic.Function(Arithmetic.Unary.Cbrt)]
		public static Gradient Cbrt(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Cbrt);

		[Arithmetic.Function(Arithmetic.Unary.Truncate)]
		public static Gradient Truncate(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Truncate);

		/// <summary>
		/// The trigonometric group, including the reciprocal forms Cot, Csc and Sec, uses the same
		/// wrapper, so any domain handling belongs to UnaryGradient and not to this class.
		/// </summary>
		[Arithmetic.Function(Arithmetic.Unary.Cos)]
		public static Gradient Cos(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Cos);

		[Arithmetic.Function(Arithmetic.Unary.Cot)]
		public static Gradient Cot(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Cot);

		[Arithmetic.Function(Arithmetic.Unary.Csc)]
		public static Gradient Csc(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Csc);

		[Arithmetic.Function(Arithmetic.Unary.Sec)]
		public static Gradient Sec(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Sec);

		[Arithmetic.Function(Arithmetic.Unary.Sin)]
		public static Gradient Sin(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Sin);

		[Arithmetic.Function(Arithmetic.Unary.Tan)]
		public static Gradient Tan(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Tan);

		/// <summary>
		/// The inverse functions, Acos to Atan, differ from the forward ones only in the enum value
		/// they pass.
		/// </summary>
		[Arithmetic.Function(Arithmetic.Unary.Acos)]
		public static Gradient Acos(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Acos);

		[Arithmetic.Function(Arithmetic.Unary.Acot)]
		public static Gradient Acot(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Acot);

		[Arithmetic.Function(Arithmetic.Unary.Acsc)]
		public static Gradient Acsc(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Acsc);

		[Arithmetic.Function(Arithmetic.Unary.Asec)]
		public static Gradient Asec(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Asec);

		[Arithmetic.Function(Arithmetic.Unary.Asin)]
		public static Gradient Asin(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Asin);

		[Arithmetic.Function(Arithmetic.Unary.Atan)]
		public static Gradient Atan(Gradient operand) => new UnaryGradient(operand, Arithmetic.Unary.Atan);
	}
}
