/*
 * Maps one-argument math operations onto gradients. Each public static method takes a single
 * Gradient and returns a new UnaryGradient that holds that operand together with one Unary value,
 * and the method's Function attribute names the same Unary value. No numbers are computed in this
 * class; the returned object carries both the source gradient and the operation code.
 */
namespace Grasshopper
{
  using Types.Colour;
  using Arithmetic;

  /// <summary>
  /// Every method here follows one pattern, so a new operation needs a Function attribute and a
  /// UnaryGradient argument that name the same Unary member; if the two differ, the attribute and
  /// the operation actually passed on no longer agree.
  /// </summary>
  internal sealed class GradientArithmetic : ArithmeticRepository
  {
    /// <summary>
    /// The method is named Absolute while the Unary member is Abs, so the attribute value, not the
    /// method name, carries the operation.
    /// </summary>
    [Function(Unary.Abs)]
    public static Gradient Absolute(Gradient operand) => new UnaryGradient(operand, Unary.Abs);

    [Function(Unary.Ceiling)]
    public static Gradient Ceiling(Gradient operand) => new UnaryGradient(operand, Unary.Ceiling);

    [Function(Unary.Floor)]
    public static Gradient Floor(Gradient operand) => new UnaryGradient(operand, Unary.Floor);

    [Function(Unary.Log)]
    public static Gradient Log(Gradient operand) => new UnaryGradient(operand, Unary.Log);

    [Function(Unary.Log2)]
    public static Gradient Log2(Gradient operand) => new UnaryGradient(operand, Unary.Log2);

    [Function(Unary.Log10)]
    public static Gradient Log10(Gradient operand) => new UnaryGradient(operand, Unary.Log10);

    [Function(Unary.Remainder)]
    public static Gradient Remainder(Gradient operand) => new UnaryGradient(operand, Unary.Remainder);

    [Function(Unary.Sign)]
    public static Gradient Sign(Gradient operand) => new UnaryGradient(operand, Unary.Sign);

    [Function(Unary.Sqrt)]
    public static Gradient Sqrt(Gradient operand) => new UnaryGradient(operand, Unary.Sqrt);

    [Function(Unary.Cbrt)]
    public static Gradient Cbrt(Gradient operand) => new UnaryGradient(operand, Unary.Cbrt);

    [Function(Unary.Truncate)]
    public static Gradient Truncate(Gradient operand) => new UnaryGradient(operand, Unary.Truncate);

    /// <summary>
    /// The trigonometric group, including the reciprocal forms Cot, Csc and Sec, uses the same
    /// wrapping as the rounding and logarithm cases above.
    /// </summary>
    [Function(Unary.Cos)]
    public static Gradient Cos(Gradient operand) => new UnaryGradient(operand, Unary.Cos);

    [Function(Unary.Cot)]
    public static Gradient Cot(Gradient operand) => new UnaryGradient(operand, Unary.Cot);

    [Function(Unary.Csc)]
    public static Gradient Csc(Gradient operand) => new UnaryGradient(operand, Unary.Csc);

    [Function(Unary.Sec)]
    public static Gradient Sec(Gradient operand) => new UnaryGradient(operand, Unary.Sec);

    [Function(Unary.Sin)]
    public static Gradient Sin(Gradient operand) => new UnaryGradient(operand, Unary.Sin);

    [Function(Unary.Tan)]
    public static Gradient Tan(Gradient operand) => new UnaryGradient(operand, Unary.Tan);

    /// <summary>
    /// The inverse trigonometric operations follow, each paired with its own Unary member in the
    /// same way.
    /// </summary>
    [Function(Unary.Acos)]
    public static Gradient Acos(Gradient operand) => new UnaryGradient(operand, Unary.Acos);

    [Function(Unary.Acot)]
    public static Gradient Acot(Gradient operand) => new UnaryGradient(operand, Unary.Acot);

    [Function(Unary.Acsc)]
    public static Gradient Acsc(Gradient operand) => new UnaryGradient(operand, Unary.Acsc);

    [Function(Unary.Asec)]
    public static Gradient Asec(Gradient operand) => new UnaryGradient(operand, Unary.Asec);

    [Function(Unary.Asin)]
    public static Gradient Asin(Gradient operand) => new UnaryGradient(operand, Unary.Asin);

    [Function(Unary.Atan)]
    public static Gradient Atan(Gradient operand) => new UnaryGradient(operand, Unary.Atan);
  }
}
