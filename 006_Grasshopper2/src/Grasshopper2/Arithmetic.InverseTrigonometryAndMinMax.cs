/*
 * Supplies the inverse trigonometric functions acos, acot, asec and acsc, plus the binary min,
 * max, round and snap-to-multiple operations. These are static overloads for integers, big
 * integers, doubles, angles, complex numbers, intervals, Rhino points and vectors, functions and
 * fields. Every public overload carries a Function attribute naming its Unary or Binary operation,
 * so the overloads of one operation can be grouped by that tag. Min, Max, Round and Multiple on
 * Complex, Interval and Point3d act per component through the double overloads. Function and Field
 * overloads return new objects tagged with the operation instead of computing a number. Mixed-type
 * overloads convert one operand and forward to a same-type overload.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;

using MathNet.Numerics;

using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Arithmetic
  {
    public static partial class Details
    {
      /// <summary>
      /// Holds a unary operation tag, an operand type and a delegate slot; the delegate starts out
      /// null.
      /// </summary>
      static (Unary Func, Type A, Delegate Fn1) _cacheUnary = (Unary.Cbrt, typeof(Arithmetic), null);

      /// <summary>
      /// Same shape as the unary tuple, but with two operand types for a binary operation.
      /// </summary>
      static (Binary Func, Type A, Type B, Delegate Fn2) _cacheBinary = (Binary.Multiple, typeof(Arithmetic), typeof(Arithmetic), null);

      /// <summary>
      /// Same shape again, keyed by an Operation tag instead of a Binary one, with two operand
      /// types and a null delegate.
      /// </summary>
      static (Operation Oper, Type A, Type B, Delegate Op2) _cacheOp = (Operation.Div, typeof(Arithmetic), typeof(Arithmetic), null);
    }

    #region Unary

    #region Acos

    [Function(Unary.Acos)]
    public static Angle Acos(BigInteger x) => Angle.FromRadians(Math.Acos((double)x));
    [Function(Unary.Acos)]
    public static Angle Acos(double x) => Angle.FromRadians(Math.Acos(x));
    /// <summary>
    /// The angle's radian value is used as the cosine input, so an angle of 0.5 radians gives
    /// acos(0.5), which is π/3.
    /// </summary>
    [Function(Unary.Acos)]
    public static Angle Acos(Angle x) => Acos(x.Radians);
    [Function(Unary.Acos)]
    public static Complex Acos(Complex x) => x.Acos();
    /// <summary>
    /// Wraps x and the Unary.Acos tag in a UnaryArithmeticFunction rather than producing a value
    /// here.
    /// </summary>
    [Function(Unary.Acos)]
    public static Function Acos(Function x) => new UnaryArithmeticFunction(x, Unary.Acos);
    [Function(Unary.Acos)]
    public static Field Acos(Field x) => new UnaryArithmeticField(x, Unary.Acos);
    /// <summary>
    /// Acos is decreasing, so an increasing interval comes back decreasing: [0, 1] maps to [π/2,
    /// 0].
    /// </summary>
    [Function(Unary.Acos)]
    public static Interval Acos(Interval x) => new Interval(Math.Acos(x.T0), Math.Acos(x.T1));

    #endregion

    #region Acot
    /// <summary>
    /// Integer inputs are widened to double and handed to MathNet's Trig.Acot; the other scalar
    /// overloads below follow the same pattern.
    /// </summary>
    [Function(Unary.Acot)]
    public static Angle Acot(int x) => Angle.FromRadians(Trig.Acot((double)x));
    [Function(Unary.Acot)]
    public static Angle Acot(BigInteger x) => Angle.FromRadians(Trig.Acot((double)x));
    [Function(Unary.Acot)]
    public static Angle Acot(double x) => Angle.FromRadians(Trig.Acot(x));
    [Function(Unary.Acot)]
    public static Angle Acot(Angle x) => Acot(x.Radians);
    [Function(Unary.Acot)]
    public static Complex Acot(Complex x) => x.Acot();
    [Function(Unary.Acot)]
    public static Function Acot(Function x) => new UnaryArithmeticFunction(x, Unary.Acot);
    [Function(Unary.Acot)]
    public static Field Acot(Field x) => new UnaryArithmeticField(x, Unary.Acot);
    [Function(Unary.Acot)]
    public static Interval Acot(Interval x) => new Interval(Trig.Acot(x.T0), Trig.Acot(x.T1));

    #endregion

    #region Asec
    [Function(Unary.Asec)]
    public static Angle Asec(int x) => Angle.FromRadians(Trig.Asec((double)x));
    [Function(Unary.Asec)]
    public static Angle Asec(BigInteger x) => Angle.FromRadians(Trig.Asec((double)x));
    [Function(Unary.Asec)]
    public static Angle Asec(double x) => Angle.FromRadians(Trig.Asec(x));
    [Function(Unary.Asec)]
    public static Angle Asec(Angle x) => Asec(x.Radians);
    /// <summary>
    /// The complex inverse secant comes from MathNet's Trig.Asec overload for Complex, not from an
    /// extension method as Acos and Acot use.
    /// </summary>
    [Function(Unary.Asec)]
    public static Complex Asec(Complex x) => Trig.Asec(x);
    [Function(Unary.Asec)]
    public static Function Asec(Function x) => new UnaryArithmeticFunction(x, Unary.Asec);
    [Function(Unary.Asec)]
    public static Field Asec(Field x) => new UnaryArithmeticField(x, Unary.Asec);
    /// <summary>
    /// Each endpoint is mapped on its own, so the ends keep their order only where asec is
    /// monotonic between them.
    /// </summary>
    [Function(Unary.Asec)]
    public static Interval Asec(Interval x) => new Interval(Trig.Asec(x.T0), Trig.Asec(x.T1));

    #endregion

    #region Acsc

    [Function(Unary.Acsc)]
    public static Angle Acsc(int x) => Angle.FromRadians(Trig.Acsc((double)x));
    [Function(Unary.Acsc)]
    public static Angle Acsc(BigInteger x) => Angle.FromRadians(Trig.Acsc((double)x));
    [Function(Unary.Acsc)]
    public static Angle Acsc(double x) => Angle.FromRadians(Trig.Acsc(x));
    [Function(Unary.Acsc)]
    public static Angle Acsc(Angle x) => Acsc(x.Radians);
    [Function(Unary.Acsc)]
    public static Complex Acsc(Complex x) => Trig.Acsc(x);
    [Function(Unary.Acsc)]
    public static Function Acsc(Function x) => new UnaryArithmeticFunction(x, Unary.Acsc);
    [Function(Unary.Acsc)]
    public static Field Acsc(Field x) => new UnaryArithmeticField(x, Unary.Acsc);
    /// <summary>
    /// Like the other interval overloads, only the two endpoints are transformed; the range between
    /// them is not examined.
    /// </summary>
    [Function(Unary.Acsc)]
    public static Interval Acsc(Interval x) => new Interval(Trig.Acsc(x.T0), Trig.Acsc(x.T1));

    #endregion


    #endregion

    #region Binary

    #region Min

    [Function(Binary.Min)]
    public static int Min(int x, int y) => Math.Min(x, y);
    [Function(Binary.Min)]
    public static BigInteger Min(BigInteger x, BigInteger y) => BigInteger.Min(x, y);
    [Function(Binary.Min)]
    public static double Min(double x, double y) => Math.Min(x, y);
    /// <summary>
    /// The BigInteger is converted to double before comparing, so the result is always a double
    /// even when the big integer is smaller.
    /// </summary>
    [Function(Binary.Min)]
    public static double Min(double x, BigInteger y) => Math.Min(x, (double)y);
    [Function(Binary.Min)]
    public static double Min(BigInteger x, double y) => Math.Min((double)x, y);
    [Function(Binary.Min)]
    public static Angle Min(Angle x, Angle y)
    {
      switch (x.Kind)
      {
        // Grade and seximal angles share the degree branch, so they are compared and rebuilt
        // through Angle.FromDegrees.
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Math.Min(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Math.Min(x.Turns, y.Turns));
        default:
          return Angle.FromRadians(Math.Min(x.Radians, y.Radians));
      }
    }
    /// <summary>
    /// The plain number is read in x's own unit: Min(90°, 45) builds a 45-degree angle and returns
    /// it.
    /// </summary>
    [Function(Binary.Min)]
    public static Angle Min(Angle x, double y) => Min(x, new Angle(y, x.Kind));
    [Function(Binary.Min)]
    public static Angle Min(double x, Angle y) => Min(new Angle(x, y.Kind), y);
    /// <summary>
    /// The big integer is widened to double and then treated like the double overload, in x's unit.
    /// </summary>
    [Function(Binary.Min)]
    public static Angle Min(Angle x, BigInteger y) => Min(x, (double)y);
    [Function(Binary.Min)]
    public static Angle Min(BigInteger x, Angle y) => Min((double)x, y);
    /// <summary>
    /// Real and imaginary parts are minimised separately, not by magnitude: Min(1+5i, 3+2i) gives
    /// 1+2i.
    /// </summary>
    [Function(Binary.Min)]
    public static Complex Min(Complex x, Complex y) => new Complex(Min(x.Real, y.Real), Min(x.Imaginary, y.Imaginary));
    /// <summary>
    /// Only the real part takes part in the comparison; the imaginary part of y passes through
    /// unchanged.
    /// </summary>
    [Function(Binary.Min)]
    public static Complex Min(double x, Complex y) => new Complex(Min(x, y.Real), y.Imaginary);
    [Function(Binary.Min)]
    public static Complex Min(Complex x, double y) => new Complex(Min(x.Real, y), x.Imaginary);
    [Function(Binary.Min)]
    public static Interval Min(Interval x, Interval y) => new Interval(Math.Min(x.T0, y.T0), Math.Min(x.T1, y.T1));
    /// <summary>
    /// Clamps both endpoints to at most y: Min([2, 8], 5) gives [2, 5].
    /// </summary>
    [Function(Binary.Min)]
    public static Interval Min(Interval x, double y) => new Interval(Math.Min(x.T0, y), Math.Min(x.T1, y));
    [Function(Binary.Min)]
    public static Interval Min(double x, Interval y) => new Interval(Math.Min(x, y.T0), Math.Min(x, y.T1));
    [Function(Binary.Min)]
    public static Point3d Min(Point3d x, Point3d y) => new Point3d(Min(x.X, y.X), Min(x.Y, y.Y), Min(x.Z, y.Z));
    /// <summary>
    /// The vector's components are compared as coordinates, giving a point whose X, Y and Z are
    /// each the smaller value.
    /// </summary>
    [Function(Binary.Min)]
    public static Point3d Min(Point3d x, Vector3d y) => new Point3d(Min(x.X, y.X), Min(x.Y, y.Y), Min(x.Z, y.Z));
    /// <summary>
    /// Picks the shorter vector as a whole rather than per component; on equal lengths x wins.
    /// </summary>
    [Function(Binary.Min)]
    public static Vector3d Min(Vector3d x, Vector3d y) => x.Length <= y.Length ? x : y;
    /// <summary>
    /// The point is read as a position vector, then compared by length.
    /// </summary>
    [Function(Binary.Min)]
    public static Vector3d Min(Vector3d x, Point3d y) => Min(x, new Vector3d(y));
    [Function(Binary.Min)]
    public static Function Min(Function x, Function y) => new MinimumFunction(x, y);
    [Function(Binary.Min)]
    public static Field Min(Field x, Field y) => new MinimumField(x, y);

    #endregion

    #region Max

    [Function(Binary.Max)]
    public static int Max(int x, int y) => Math.Max(x, y);
    [Function(Binary.Max)]
    public static BigInteger Max(BigInteger x, BigInteger y) => BigInteger.Max(x, y);
    [Function(Binary.Max)]
    public static double Max(double x, double y) => Math.Max(x, y);
    [Function(Binary.Max)]
    public static double Max(double x, BigInteger y) => Math.Max(x, (double)y);
    [Function(Binary.Max)]
    public static double Max(BigInteger x, double y) => Math.Max((double)x, y);
    /// <summary>
    /// Same unit selection as Min: x.Kind decides the unit, and y is converted into it.
    /// </summary>
    [Function(Binary.Max)]
    public static Angle Max(Angle x, Angle y)
    {
      switch (x.Kind)
      {
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Math.Max(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Math.Max(x.Turns, y.Turns));
        default:
          return Angle.FromRadians(Math.Max(x.Radians, y.Radians));
      }
    }
    [Function(Binary.Max)]
    public static Angle Max(Angle x, double y) => Max(x, new Angle(y, x.Kind));
    [Function(Binary.Max)]
    public static Angle Max(double x, Angle y) => Max(new Angle(x, y.Kind), y);
    [Function(Binary.Max)]
    public static Angle Max(Angle x, BigInteger y) => Max(x, (double)y);
    [Function(Binary.Max)]
    public static Angle Max(BigInteger x, Angle y) => Max((double)x, y);
    /// <summary>
    /// Componentwise like Min: Max(1+5i, 3+2i) gives 3+5i.
    /// </summary>
    [Function(Binary.Max)]
    public static Complex Max(Complex x, Complex y) => new Complex(Max(x.Real, y.Real), Max(x.Imaginary, y.Imaginary));
    [Function(Binary.Max)]
    public static Complex Max(double x, Complex y) => new Complex(Max(x, y.Real), y.Imaginary);
    [Function(Binary.Max)]
    public static Complex Max(Complex x, double y) => new Complex(Max(x.Real, y), x.Imaginary);
    [Function(Binary.Max)]
    public static Interval Max(Interval x, Interval y) => new Interval(Max(x.T0, y.T0), Max(x.T1, y.T1));
    [Function(Binary.Max)]
    public static Interval Max(Interval x, double y) => new Interval(Math.Max(x.T0, y), Math.Max(x.T1, y));
    [Function(Binary.Max)]
    public static Interval Max(double x, Interval y) => new Interval(Math.Max(x, y.T0), Math.Max(x, y.T1));
    [Function(Binary.Max)]
    public static Point3d Max(Point3d x, Point3d y) => new Point3d(Max(x.X, y.X), Max(x.Y, y.Y), Max(x.Z, y.Z));
    [Function(Binary.Max)]
    public static Point3d Max(Point3d x, Vector3d y) => new Point3d(Max(x.X, y.X), Max(x.Y, y.Y), Max(x.Z, y.Z));
    /// <summary>
    /// Returns the longer vector; on equal lengths x is returned, matching Min's tie rule.
    /// </summary>
    [Function(Binary.Max)]
    public static Vector3d Max(Vector3d x, Vector3d y)
    {
      if (x.Length >= y.Length)
      {
        return x;
      }

      return y;
    }
    [Function(Binary.Max)]
    public static Vector3d Max(Vector3d x, Point3d y) => Max(x, new Vector3d(y));
    [Function(Binary.Max)]
    public static Function Max(Function x, Function y) => new MaximumFunction(x, y);
    [Function(Binary.Max)]
    public static Field Max(Field x, Field y) => new MaximumField(x, y);

    #endregion

    #region Round

    /// <summary>
    /// Integers have no fractional digits, so digits is ignored and x comes back unchanged.
    /// </summary>
    [Function(Binary.Round)]
    public static int Round(int x, int digits) => x;
    [Function(Binary.Round)]
    public static BigInteger Round(BigInteger x, int digits) => x;
    /// <summary>
    /// The digit count is clamped to 0 through 15 before use, because Math.Round throws for any
    /// value outside 0 to 15. Halves round away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
    /// </summary>
    [Function(Binary.Round)]
    public static double Round(double x, int digits) => Math.Round(x, Maths.Clip(digits, 0, 15), MidpointRounding.AwayFromZero);
    /// <summary>
    /// Rounds the value as expressed in x's own kind, then rebuilds an angle of that kind, so
    /// 12.345° at one digit becomes 12.3°.
    /// </summary>
    [Function(Binary.Round)]
    public static Angle Round(Angle x, int digits) => new Angle(Round(x.AngleValue, digits), x.Kind);
    [Function(Binary.Round)]
    public static Complex Round(Complex x, int digits) => new Complex(Round(x.Real, digits), Round(x.Imaginary, digits));
    /// <summary>
    /// Both endpoints are rounded independently with the same clamped digit count.
    /// </summary>
    [Function(Binary.Round)]
    public static Interval Round(Interval x, int digits) => new Interval(Round(x.T0, digits), Round(x.T1, digits));
    [Function(Binary.Round)]
    public static Point3d Round(Point3d x, int digits) => new Point3d(Round(x.X, digits), Round(x.Y, digits), Round(x.Z, digits));
    [Function(Binary.Round)]
    public static Vector3d Round(Vector3d x, int digits) => new Vector3d(Round(x.X, digits), Round(x.Y, digits), Round(x.Z, digits));
    [Function(Binary.Round)]
    public static Function Round(Function x, int digits) => new RoundingFunction(x, digits);
    /// <summary>
    /// Here the digit count is itself a Function, passed straight to the RoundingFunction wrapper.
    /// </summary>
    [Function(Binary.Round)]
    public static Function Round(Function x, Function digits) => new RoundingFunction(x, digits);
    [Function(Binary.Round)]
    public static Field Round(Field x, int digits) => new RoundingField(x, digits);

    #endregion

    #region Multiple

    /// <summary>
    /// Uses integer division, which truncates toward zero before multiplying back: Multiple(7, 3)
    /// gives 6 and Multiple(-7, 3) gives -6.
    /// </summary>
    [Function(Binary.Multiple)]
    public static int Multiple(int x, int y)
    {
      // With a zero step, only x = 0 has an answer (0); any other x throws DivideByZeroException.
      if (y == 0)
      {
        if (x == 0)
        {
          return 0;
        }

        throw new DivideByZeroException("Integer multiples of zero are not allowed.");
      }

      return x / y * y;
    }
    /// <summary>
    /// Same truncating rule and zero handling as the int overload, on arbitrary-size integers.
    /// </summary>
    [Function(Binary.Multiple)]
    public static BigInteger Multiple(BigInteger x, BigInteger y)
    {
      if (y == 0)
      {
        if (x == 0)
        {
          return 0;
        }

        throw new DivideByZeroException("Integer multiples of zero are not allowed.");
      }

      return x / y * y;
    }
    /// <summary>
    /// Snaps to the nearest multiple of y. Multiple(7, 3) gives 2.33 → 2 → 6, and Multiple(8, 3)
    /// gives 2.67 → 3 → 9.
    /// </summary>
    [Function(Binary.Multiple)]
    public static double Multiple(double x, double y)
    {
      // A zero step returns 0 for x = 0, otherwise an infinity carrying x's sign, instead of
      // throwing like the integer overloads.
      if (y.Equals(0.0))
      {
        if (x.Equals(0.0))
        {
          return 0.0;
        }

        if (x < 0.0)
        {
          return double.NegativeInfinity;
        }

        return double.PositiveInfinity;
      }

      // Math.Round defaults to round-half-to-even, so Multiple(5, 2) gives 2.5 → 2 → 4 while
      // Multiple(7, 2) gives 3.5 → 4 → 8.
      return Math.Round(x / y) * y;
    }
    [Function(Binary.Multiple)]
    public static Angle Multiple(Angle x, Angle y)
    {
      // The zero test runs on radians, so a zero step in any unit is caught here; the infinities
      // keep x's kind.
      if (y.Radians.Equals(0.0))
      {
        if (x.Radians.Equals(0.0))
        {
          return new Angle(0.0, x.Kind);
        }

        if (x.Radians < 0.0)
        {
          return new Angle(double.NegativeInfinity, x.Kind);
        }

        return new Angle(double.PositiveInfinity, x.Kind);
      }

      // The snap is done in x's unit with y converted to it: Multiple(100°, 45°) gives 100/45 =
      // 2.22 → 2 → 90°.
      switch (x.Kind)
      {
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Multiple(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Multiple(x.Turns, y.Turns));
        default:
          return Angle.FromRadians(Multiple(x.Radians, y.Radians));
      }
    }
    [Function(Binary.Multiple)]
    public static Complex Multiple(Complex x, double y) => new Complex(Multiple(x.Real, y), Multiple(x.Imaginary, y));
    /// <summary>
    /// Each component snaps to its own step, real to y.Real and imaginary to y.Imaginary.
    /// </summary>
    [Function(Binary.Multiple)]
    public static Complex Multiple(Complex x, Complex y) => new Complex(Multiple(x.Real, y.Real), Multiple(x.Imaginary, y.Imaginary));
    [Function(Binary.Multiple)]
    public static Interval Multiple(Interval x, double y) => new Interval(Multiple(x.T0, y), Multiple(x.T1, y));
    /// <summary>
    /// Uses y's length as the step. Rhino's Interval.Length is T1 − T0, so [1.2, 4.7] with [0, 2]
    /// snaps to [2, 4].
    /// </summary>
    [Function(Binary.Multiple)]
    public static Interval Multiple(Interval x, Interval y) => Multiple(x, y.Length);
    [Function(Binary.Multiple)]
    public static Point3d Multiple(Point3d x, Point3d y) => new Point3d(Multiple(x.X, y.X), Multiple(x.Y, y.Y), Multiple(x.Z, y.Z));
    /// <summary>
    /// The vector is turned into a point so the componentwise point overload supplies a step per
    /// axis.
    /// </summary>
    [Function(Binary.Multiple)]
    public static Point3d Multiple(Point3d x, Vector3d y) => Multiple(x, new Point3d(y));
    [Function(Binary.Multiple)]
    public static Vector3d Multiple(Vector3d x, Vector3d y) => new Vector3d(Multiple(x.X, y.X), Multiple(x.Y, y.Y), Multiple(x.Z, y.Z));
    [Function(Binary.Multiple)]
    public static Vector3d Multiple(Vector3d x, Point3d y) => Multiple(x, new Vector3d(y));

    #endregion


    #endregion
  }
}
