/*
 * Holds one immutable number for expression evaluation. Kind says whether it is an exact
 * BigInteger, a double, a Complex or an Angle, and arithmetic goes through static Try methods that
 * return false with an error message for combinations that have no meaning. Each factory fills
 * only the fields its kind uses: integers keep a double copy in Real, angles keep their magnitude
 * in Real and their unit in Unit, and complex values use only Complex. Binary operations settle
 * angle cases first and then use Widest to promote both operands to the broadest of Integer, Real
 * and Complex.
 */
using System;
using System.Numerics;
using System.Threading;

using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Parsing
{
  internal readonly struct NumericValue
  {
    /// <summary>
    /// Real caches (double)value, so operations promoted to Real, such as an integer divided
    /// unevenly, can read Real without converting.
    /// </summary>
    public static NumericValue FromInteger(BigInteger value) =>
      new NumericValue(NumericKind.Integer, value, (double)value, default, AngleKind.Radian);

    public static NumericValue FromReal(double value) =>
      new NumericValue(NumericKind.Real, default, value, default, AngleKind.Radian);

    /// <summary>
    /// Real is left at 0, so complex operands must be read through AsComplex rather than Real.
    /// </summary>
    public static NumericValue FromComplex(System.Numerics.Complex value) =>
      new NumericValue(NumericKind.Complex, default, 0, value, AngleKind.Radian);

    /// <summary>
    /// AngleValue is stored unconverted together with its unit; the Angle property rebuilds an
    /// Angle from that pair.
    /// </summary>
    public static NumericValue FromAngle(Angle value) =>
      new NumericValue(NumericKind.Angle, default, value.AngleValue, default, value.Kind);

    private NumericValue(NumericKind kind, BigInteger integer, double real, System.Numerics.Complex complex, AngleKind unit)
    {
      Kind = kind;
      Integer = integer;
      Real = real;
      Complex = complex;
      Unit = unit;
    }

    public NumericKind Kind { get; }
    public BigInteger Integer { get; }
    public double Real { get; }
    public System.Numerics.Complex Complex { get; }
    public AngleKind Unit { get; }

    public bool IsAngle => Kind == NumericKind.Angle;

    public Angle Angle => new Angle(Real, Unit);

    /// <summary>
    /// Integers come out as BigInteger. A complex value with a zero imaginary part comes out as a
    /// plain double, so i·i yields -1.0.
    /// </summary>
    public object ToObject()
    {
      switch (Kind)
      {
        case NumericKind.Integer: return (Integer);
        case NumericKind.Angle: return (Angle);
        case NumericKind.Complex: return ((Complex.Imaginary == 0) ? (object)Complex.Real : Complex);
        default: return (Real);
      }
    }

    /// <summary>
    /// Angles convert to radians. Complex values fail with NaN even when their imaginary part is
    /// zero.
    /// </summary>
    public bool TryAsReal(out double value)
    {
      switch (Kind)
      {
        case NumericKind.Integer: case NumericKind.Real: value = Real; return (true);
        case NumericKind.Angle: value = Angle.Radians; return (true);
      }

      value = double.NaN;
      return (false);
    }

    private System.Numerics.Complex AsComplex() => (Kind == NumericKind.Complex) ? Complex : new System.Numerics.Complex(Real, 0);

    /// <summary>
    /// Ranks Complex over Real over Integer. Angles are not ranked, so every caller deals with them
    /// before calling this.
    /// </summary>
    private static NumericKind Widest(NumericValue a, NumericValue b)
    {
      if (a.Kind == NumericKind.Complex || b.Kind == NumericKind.Complex) { return NumericKind.Complex; }
      if (a.Kind == NumericKind.Real || b.Kind == NumericKind.Real) { return NumericKind.Real; }
      return NumericKind.Integer;
    }

    public static bool TryAdd(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      return TrySum(a, b, 1, out result, out error);
    }

    public static bool TrySubtract(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      return TrySum(a, b, -1, out result, out error);
    }

    /// <summary>
    /// sign is 1 for addition and -1 for subtraction; the complex branch picks + or - explicitly
    /// instead of scaling by sign.
    /// </summary>
    private static bool TrySum(NumericValue a, NumericValue b, int sign, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      // Angles combine only with angles: 30 plus 15 in the same unit gives 45 in that unit, while
      // mixed units are converted to radians and the result is in radians.
      if (a.IsAngle || b.IsAngle)
      {
        if (!(a.IsAngle && b.IsAngle))
        {
          error = "An angle and a plain number cannot be added, since nothing says which unit the number is in.";
          return (false);
        }

        // In the operands' shared unit whenever they agree, to avoid
        // conversion round-off; otherwise in radians.

        result = (a.Unit == b.Unit) ?
          FromAngle(new Angle(a.Real + sign * b.Real, a.Unit)) :
          FromAngle(new Angle(a.Angle.Radians + sign * b.Angle.Radians, AngleKind.Radian));
        return (true);
      }

      switch (Widest(a, b))
      {
        case NumericKind.Integer:
          // Uses exact BigInteger arithmetic, so integer sums cannot overflow.
          result = FromInteger(a.Integer + (sign * b.Integer));
          return (true);
        case NumericKind.Complex:
          result = FromComplex((sign > 0) ? (a.AsComplex() + b.AsComplex()) : (a.AsComplex() - b.AsComplex()));
          return (true);
        default:
          result = FromReal(a.Real + sign * b.Real);
          return (true);
      }
    }

    public static bool TryMultiply(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      if (a.IsAngle && b.IsAngle)
      {
        error = "Two angles cannot be multiplied.";
        return (false);
      }

      // An angle scaled by an integer or real keeps its unit: 2 times a 45 angle gives 90 in the
      // same unit.
      if (a.IsAngle || b.IsAngle)
      {
        // Scaling an angle by a plain number.

        var angle = a.IsAngle ? a : b;
        var other = a.IsAngle ? b : a;
        if (other.Kind == NumericKind.Complex)
        {
          error = "An angle cannot be scaled by a complex number.";
          return (false);
        }
        result = FromAngle(new Angle(angle.Real * other.Real, angle.Unit));
        return (true);
      }

      switch (Widest(a, b))
      {
        case NumericKind.Integer:
          result = FromInteger(a.Integer * b.Integer);
          return (true);
        case NumericKind.Complex:
          result = FromComplex(a.AsComplex() * b.AsComplex());
          return (true);
        default:
          result = FromReal(a.Real * b.Real);
          return (true);
      }
    }

    public static bool TryDivide(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      // Angle over angle is a plain ratio computed in radians, so the units need not match.
      if (a.IsAngle && b.IsAngle)
      {
        result = FromReal(a.Angle.Radians / b.Angle.Radians);
        return (true);
      }

      if (b.IsAngle)
      {
        error = "A number cannot be divided by an angle.";
        return (false);
      }

      if (a.IsAngle)
      {
        if (b.Kind == NumericKind.Complex)
        {
          error = "An angle cannot be divided by a complex number.";
          return (false);
        }
        result = FromAngle(new Angle(a.Real / b.Real, a.Unit));
        return (true);
      }

      switch (Widest(a, b))
      {
        case NumericKind.Integer:
          if (b.Integer.IsZero)
          {
            error = "Division by zero.";
            return (false);
          }
          // Integers stay integers only when the division is exact: 6/3 gives Integer 2, while 7/2
          // leaves remainder 1 and falls back to Real 3.5 from the cached doubles.
          var quotient = BigInteger.DivRem(a.Integer, b.Integer, out var remainder);
          result = remainder.IsZero ? FromInteger(quotient) : FromReal(a.Real / b.Real);
          return (true);
        case NumericKind.Complex:
          result = FromComplex(a.AsComplex() / b.AsComplex());
          return (true);
        default:
          // Double division has no zero check, so a zero divisor gives infinity or NaN rather than
          // an error.
          result = FromReal(a.Real / b.Real);
          return (true);
      }
    }

    public static bool TryModulo(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      if (a.IsAngle || b.IsAngle || a.Kind == NumericKind.Complex || b.Kind == NumericKind.Complex)
      {
        error = "The remainder operator only applies to plain numbers.";
        return (false);
      }

      if (Widest(a, b) == NumericKind.Integer)
      {
        if (b.Integer.IsZero)
        {
          error = "Division by zero.";
          return (false);
        }
        // BigInteger.Remainder takes the sign of the dividend, so -7 % 3 gives -1.
        result = FromInteger(BigInteger.Remainder(a.Integer, b.Integer));
        return (true);
      }

      // The double remainder follows the same truncated rule, so 7.5 % 2 gives 1.5.
      result = FromReal(a.Real % b.Real);
      return (true);
    }

    public static bool TryPower(NumericValue a, NumericValue b, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      if (a.IsAngle || b.IsAngle)
      {
        error = "An angle cannot be raised to a power.";
        return (false);
      }

      // A non-negative integer power up to int.MaxValue is computed exactly, so 2^100 stays an
      // Integer. A negative integer power such as 2^-1 falls through to Math.Pow and gives Real
      // 0.5.
      if (a.Kind == NumericKind.Integer && b.Kind == NumericKind.Integer &&
        b.Integer.Sign >= 0 && b.Integer <= int.MaxValue)
      {
        result = FromInteger(BigInteger.Pow(a.Integer, (int)b.Integer));
        return (true);
      }

      if (Widest(a, b) == NumericKind.Complex)
      {
        // Repeated multiplication for small whole exponents, since
        // Complex.Pow leaves rounding errors behind - i × i gives exactly -1
        // rather than -1 + ~10⁻¹⁶i.

        if (b.Kind == NumericKind.Integer && BigInteger.Abs(b.Integer) <= 64)
        {
          // A negative exponent multiplies |b| times and then takes the reciprocal; an exponent of
          // 0 runs no steps and gives One.
          var steps = (int)BigInteger.Abs(b.Integer);
          var value = System.Numerics.Complex.One;
          var @base = a.AsComplex();
          for (var i = 0; i < steps; i++) { value *= @base; }
          if (b.Integer.Sign < 0) { value = System.Numerics.Complex.One / value; }
          result = FromComplex(value);
          return (true);
        }

        result = FromComplex(System.Numerics.Complex.Pow(a.AsComplex(), b.AsComplex()));
        return (true);
      }

      // Any remaining mix of integers and reals goes through doubles, so Math.Pow's rules apply,
      // such as NaN for a negative base with a fractional exponent.
      result = FromReal(Math.Pow(a.Real, b.Real));
      return (true);
    }

    /// <summary>
    /// Angles keep their unit, and integers stay exact BigIntegers.
    /// </summary>
    public static NumericValue Negate(NumericValue value)
    {
      switch (value.Kind)
      {
        case NumericKind.Integer: return (FromInteger(-value.Integer));
        case NumericKind.Complex: return (FromComplex(-value.Complex));
        case NumericKind.Angle: return (FromAngle(new Angle(-value.Real, value.Unit)));
        default: return (FromReal(-value.Real));
      }
    }

    /// <summary>
    /// Integers are multiplied out exactly from 1 up to the value, and the token is checked on
    /// every step, so a huge argument can be cancelled with OperationCanceledException. 0 runs no
    /// steps and gives 1, and 5 gives 120. Reals are passed to Maths.Factorial with the same token.
    /// </summary>
    public static bool TryFactorial(NumericValue value, CancellationToken token, out NumericValue result, out string error)
    {
      result = default;
      error = null;

      if (value.IsAngle || value.Kind == NumericKind.Complex)
      {
        error = "Only plain numbers have a factorial.";
        return (false);
      }

      if (value.Kind == NumericKind.Integer)
      {
        if (value.Integer.Sign < 0)
        {
          error = "A negative number has no factorial.";
          return (false);
        }

        var product = BigInteger.One;
        for (var i = BigInteger.One; i <= value.Integer; i++)
        {
          token.ThrowIfCancellationRequested();
          product *= i;
        }
        result = FromInteger(product);
        return (true);
      }

      result = FromReal(Maths.Factorial(value.Real, token));
      return (true);
    }

    /// <summary>
    /// Goes through ToObject, so a complex value with a zero imaginary part prints as its real part
    /// alone.
    /// </summary>
    public override string ToString() => ToObject().ToString();
  }
}
