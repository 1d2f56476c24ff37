/*
 * Supplies the power, rounding and trigonometric operators for every value kind the arithmetic
 * layer handles: int, BigInteger, double, Angle, Complex, Interval, Point3d, Vector3d, Function
 * and Field. Each overload carries a Function attribute naming its Unary or Binary operator.
 * Scalar overloads compute at once through System.Math, System.Numerics or MathNet.Numerics.Trig.
 * Composite types apply the double overload to each component or endpoint. Function and Field
 * overloads compute nothing; they return a wrapper node that stores the operand and the operator
 * tag.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using System.Numerics;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2
{
  public static partial class Arithmetic
	{
		#region Function
		/// <summary>
		/// An int exponent is widened to double and sent to the double overload, which raises each
		/// of X, Y and Z separately.
		/// </summary>
		[Function(Binary.Pow)]
		public static Vector3d Pow(Vector3d x, int exponent) => Pow(x, (double)exponent);
		/// <summary>
		/// The int exponent is widened to double, and that overload then converts it to a Function
		/// operand for an ExponentiationFunction node.
		/// </summary>
		[Function(Binary.Pow)]

		public static Function Pow(Function x, int exponent) => Pow(x, (double)exponent);
		/// <summary>
		/// Same widening as the Function case, ending in an ExponentiationField whose exponent
		/// comes from Field's explicit conversion from double.
		/// </summary>
		[Function(Binary.Pow)]

		public static Field Pow(Field x, int exponent) => Pow(x, (double)exponent);
		#endregion

		// Exponentiation only works two directions for integers: If the exponent is positive, we get an integer
		// out. If the exponent is negative, we get a floating point out.
		#region int
		[Function(Binary.Pow)]
		public static object Pow(int x, int exponent) => exponent >= 0
		? System.Numerics.BigInteger.Pow(x, exponent).Simplify()
		: System.Math.Pow(x, exponent);
		/// <summary>
		/// When exponent.IsInteger32() holds, the exponent is cast to int and handled by the int
		/// overload above. That overload gives a simplified BigInteger result for non-negative
		/// exponents and a double for negative ones. Any other exponent goes straight to Math.Pow,
		/// so Pow(2, 3.5) returns about 11.3137 as a double. The object return type lets the result
		/// be either a number type or a floating value.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(int x, double exponent) => exponent.IsInteger32() ? Pow(x, (int)exponent) : System.Math.Pow(x, exponent);
		#endregion

		// Exponentiation only works two directions for BigIntegers: If the exponent is positive, we get a BigInteger
		// out. If the exponent is negative, we get a floating point out.
		#region System.Numerics.BigInteger
		[Function(Binary.Pow)]
		public static object Pow(System.Numerics.BigInteger x, int exponent) => exponent >= 0
		? System.Numerics.BigInteger.Pow(x, exponent).Simplify()
		: System.Math.Pow((double)x, exponent);
		/// <summary>
		/// The integer path is used only when the exponent lies in 0..int.MaxValue, because the int
		/// overload needs an int and casting outside that range would not hold the value. Negative
		/// exponents and exponents above int.MaxValue go through doubles instead. For example,
		/// Pow(2, -2) gives Math.Pow(2.0, -2.0) = 0.25, while Pow(2, 3000000000) overflows Math.Pow
		/// to positive infinity.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(System.Numerics.BigInteger x, System.Numerics.BigInteger exponent) => exponent >= 0 && exponent <= int.MaxValue ?
		Pow(x, (int)exponent) : System.Math.Pow((double)x, (double)exponent);
		/// <summary>
		/// Mirrors the int/double overload: an exponent accepted by IsInteger32 is rerouted to the
		/// exact BigInteger path, and anything else is evaluated in double precision after
		/// converting x.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(System.Numerics.BigInteger x, double exponent) => exponent.IsInteger32() ? Pow(x, (int)exponent) : System.Math.Pow((double)x, exponent);
		#endregion

		#region double
		/// <summary>
		/// This is the scalar base case that the Angle, Interval, Point and Vector overloads below
		/// fall back on.
		/// </summary>
		[Function(Binary.Pow)]
		public static double Pow(double x, double exponent) => System.Math.Pow(x, exponent);
		#endregion

		#region Angle
		/// <summary>
		/// The power is taken in the unit matching the angle's Kind, so the result depends on that
		/// unit. 90° squared is 8100°, but the same angle as π/2 radians squared is about 2.467
		/// rad, or about 141.4°. Spread shares the radian branch, and any kind not listed falls to
		/// degrees.
		/// </summary>
		[Function(Binary.Pow)]
		public static Angle Pow(Angle x, double exponent) => x.Kind switch
		{
			AngleKind.Radian or AngleKind.Spread => Angle.FromRadians(Pow(x.Radians, exponent)),
			AngleKind.Turn => Angle.FromTurns(Pow(x.Turns, exponent)),
			_ => Angle.FromDegrees(Pow(x.Degrees, exponent)),
		};
		#endregion

		#region Complex
		/// <summary>
		/// Delegates to System.Numerics Complex.Pow, which works on the principal branch, so
		/// fractional powers of negative or complex bases return a complex value rather than NaN.
		/// </summary>
		[Function(Binary.Pow)]
		public static Complex Pow(Complex x, double exponent) => Complex.Pow(x, exponent);
		[Function(Binary.Pow)]

		public static Complex Pow(Complex x, Complex exponent) => Complex.Pow(x, exponent);
		#endregion

		#region Interval
		/// <summary>
		/// Each endpoint is raised independently, with no reordering or search for interior
		/// extremes. [-2, 1] squared therefore becomes the interval from 4 to 1.
		/// </summary>
		[Function(Binary.Pow)]
		public static Interval Pow(Interval x, double exponent) => new Interval(Pow(x.T0, exponent), Pow(x.T1, exponent));
		#endregion

		#region Point
		/// <summary>
		/// Component-wise power: (2, 3, 4) squared becomes (4, 9, 16). Each coordinate passes
		/// through Math.Pow on its own.
		/// </summary>
		[Function(Binary.Pow)]
		public static Point3d Pow(Point3d x, double exponent) => new Point3d(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		#endregion

		#region Vector
		[Function(Binary.Pow)]
		public static Vector3d Pow(Vector3d x, double exponent) => new Vector3d(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		#endregion

		#region Function
		/// <summary>
		/// Builds an expression node instead of evaluating. The double exponent becomes a Function
		/// through the explicit conversion so that both operands share one type.
		/// </summary>
		[Function(Binary.Pow)]
		public static Function Pow(Function x, double exponent) => new ExponentiationFunction(x, (Function)exponent);
		[Function(Binary.Pow)]

		public static Function Pow(Function x, Function exponent) => new ExponentiationFunction(x, exponent);
		#endregion

		#region Field
		/// <summary>
		/// As with Function, this returns a deferred ExponentiationField node, and the scalar
		/// exponent is first converted to a Field.
		/// </summary>
		[Function(Binary.Pow)]
		public static Field Pow(Field x, double exponent) => new ExponentiationField(x, (Field)exponent);
		[Function(Binary.Pow)]

		public static Field Pow(Field x, Field exponent) => new ExponentiationField(x, exponent);
		#endregion
		#region int
		/// <summary>
		/// Integers are already whole, so Floor, Ceiling and Truncate return int and BigInteger
		/// inputs unchanged.
		/// </summary>
		[Function(Unary.Floor)]
		public static int Floor(int x) => x;
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Floor)]
		public static System.Numerics.BigInteger Floor(System.Numerics.BigInteger x) => x;
		#endregion

		#region double
		/// <summary>
		/// Math.Floor rounds toward negative infinity: -2.5 becomes -3 and 2.5 becomes 2.
		/// </summary>
		[Function(Unary.Floor)]
		public static double Floor(double x) => System.Math.Floor(x);
		#endregion

		#region Angle
		/// <summary>
		/// Rounding happens in the angle's own unit, picked by Kind as in Pow. 1.5 turns floors to
		/// 1 turn and 100.7° floors to 100°. For radians, 3.5 becomes 3 rad, which is not a whole
		/// number of degrees.
		/// </summary>
		[Function(Unary.Floor)]
		public static Angle Floor(Angle x) => x.Kind switch
		{
			AngleKind.Radian or AngleKind.Spread => Angle.FromRadians(Floor(x.Radians)),
			AngleKind.Turn => Angle.FromTurns(Floor(x.Turns)),
			_ => Angle.FromDegrees(Floor(x.Degrees)),
		};
		#endregion

		#region Complex
		/// <summary>
		/// The real and imaginary parts are floored separately, so 2.7 - 1.2i becomes 2 - 2i.
		/// </summary>
		[Function(Unary.Floor)]
		public static Complex Floor(Complex x) => new Complex(Floor(x.Real), Floor(x.Imaginary));
		#endregion

		#region Interval
		/// <summary>
		/// Both endpoints are floored independently, so [0.5, 2.5] becomes [0, 2].
		/// </summary>
		[Function(Unary.Floor)]
		public static Interval Floor(Interval x) => new Interval(Floor(x.T0), Floor(x.T1));
		#endregion

		#region Point
		/// <summary>
		/// Each coordinate is floored on its own, which snaps the point down to the integer grid
		/// corner at or below it on each axis.
		/// </summary>
		[Function(Unary.Floor)]
		public static Point3d Floor(Point3d x) => new Point3d(Floor(x.X), Floor(x.Y), Floor(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Floor)]
		public static Vector3d Floor(Vector3d x) => new Vector3d(Floor(x.X), Floor(x.Y), Floor(x.Z));
		#endregion

		#region Function
		/// <summary>
		/// Returns a deferred node tagged Unary.Floor. The same node type and pattern serve every
		/// unary operator below.
		/// </summary>
		[Function(Unary.Floor)]
		public static Function Floor(Function x) => new UnaryArithmeticFunction(x, Unary.Floor);
		#endregion

		#region Field
		[Function(Unary.Floor)]
		public static Field Floor(Field x) => new UnaryArithmeticField(x, Unary.Floor);
		#endregion
		#region int
		[Function(Unary.Ceiling)]
		public static int Ceiling(int x) => x;
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Ceiling)]
		public static System.Numerics.BigInteger Ceiling(System.Numerics.BigInteger x) => x;
		#endregion

		#region double
		/// <summary>
		/// Math.Ceiling rounds toward positive infinity: -2.5 becomes -2 and 2.1 becomes 3.
		/// </summary>
		[Function(Unary.Ceiling)]
		public static double Ceiling(double x) => System.Math.Ceiling(x);
		#endregion

		#region Angle
		/// <summary>
		/// Uses the same unit selection as Floor. 100.2° becomes 101°, and 0.25 turns becomes 1
		/// turn.
		/// </summary>
		[Function(Unary.Ceiling)]
		public static Angle Ceiling(Angle x) => x.Kind switch
		{
			AngleKind.Radian or AngleKind.Spread => Angle.FromRadians(Ceiling(x.Radians)),
			AngleKind.Turn => Angle.FromTurns(Ceiling(x.Turns)),
			_ => Angle.FromDegrees(Ceiling(x.Degrees)),
		};
		#endregion

		#region Complex
		/// <summary>
		/// Each part is rounded up separately: 2.1 - 1.5i becomes 3 - 1i.
		/// </summary>
		[Function(Unary.Ceiling)]
		public static Complex Ceiling(Complex x) => new Complex(Ceiling(x.Real), Ceiling(x.Imaginary));
		#endregion

		#region Interval
		/// <summary>
		/// Endpoints are rounded up separately, so [0.2, 1.0] becomes [1, 1].
		/// </summary>
		[Function(Unary.Ceiling)]
		public static Interval Ceiling(Interval x) => new Interval(Ceiling(x.T0), Ceiling(x.T1));
		#endregion

		#region Point
		[Function(Unary.Ceiling)]
		public static Point3d Ceiling(Point3d x) => new Point3d(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Ceiling)]
		public static Vector3d Ceiling(Vector3d x) => new Vector3d(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));
		#endregion

		#region Function
		[Function(Unary.Ceiling)]
		public static Function Ceiling(Function x) => new UnaryArithmeticFunction(x, Unary.Ceiling);
		#endregion

		#region Field
		[Function(Unary.Ceiling)]
		public static Field Ceiling(Field x) => new UnaryArithmeticField(x, Unary.Ceiling);
		#endregion
		#region int
		[Function(Unary.Truncate)]
		public static int Truncate(int x) => x;
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Truncate)]
		public static System.Numerics.BigInteger Truncate(System.Numerics.BigInteger x) => x;
		#endregion

		#region double
		/// <summary>
		/// Math.Truncate drops the fraction toward zero, so it matches Floor for positive values
		/// and Ceiling for negative ones: -2.7 becomes -2 and 2.7 becomes 2.
		/// </summary>
		[Function(Unary.Truncate)]
		public static double Truncate(double x) => System.Math.Truncate(x);
		#endregion

		#region Angle
		/// <summary>
		/// Truncates in the Kind-selected unit. -1.5 turns becomes -1 turn and 45.9° becomes 45°.
		/// </summary>
		[Function(Unary.Truncate)]
		public static Angle Truncate(Angle x) => x.Kind switch
		{
			AngleKind.Radian or AngleKind.Spread => Angle.FromRadians(Truncate(x.Radians)),
			AngleKind.Turn => Angle.FromTurns(Truncate(x.Turns)),
			_ => Angle.FromDegrees(Truncate(x.Degrees)),
		};
		#endregion

		#region Complex
		/// <summary>
		/// Each part is truncated toward zero separately: -1.8 + 2.6i becomes -1 + 2i.
		/// </summary>
		[Function(Unary.Truncate)]
		public static Complex Truncate(Complex x) => new Complex(Truncate(x.Real), Truncate(x.Imaginary));
		#endregion

		#region Interval
		[Function(Unary.Truncate)]
		public static Interval Truncate(Interval x) => new Interval(Truncate(x.T0), Truncate(x.T1));
		#endregion

		#region Point
		[Function(Unary.Truncate)]
		public static Point3d Truncate(Point3d x) => new Point3d(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Truncate)]
		public static Vector3d Truncate(Vector3d x) => new Vector3d(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));
		#endregion

		#region Function
		[Function(Unary.Truncate)]
		public static Function Truncate(Function x) => new UnaryArithmeticFunction(x, Unary.Truncate);
		#endregion

		#region Field
		[Function(Unary.Truncate)]
		public static Field Truncate(Field x) => new UnaryArithmeticField(x, Unary.Truncate);
		#endregion
		#region int
		/// <summary>
		/// The int is widened to double and taken as radians.
		/// </summary>
		[Function(Unary.Tan)]
		public static double Tan(int x) => System.Math.Tan(x);
		#endregion

		#region System.Numerics.BigInteger
		/// <summary>
		/// The BigInteger is converted to double first, so precision is lost once its magnitude
		/// exceeds what a double holds exactly.
		/// </summary>
		[Function(Unary.Tan)]
		public static double Tan(System.Numerics.BigInteger x) => System.Math.Tan((double)x);
		#endregion

		#region double
		[Function(Unary.Tan)]
		public static double Tan(double x) => System.Math.Tan(x);
		#endregion

		#region Angle
		/// <summary>
		/// Angles always go through their radian value, whatever their Kind, so 45° and 0.125 turns
		/// both give tan(π/4) = 1.
		/// </summary>
		[Function(Unary.Tan)]
		public static double Tan(Angle x) => Tan(x.Radians);
		#endregion

		#region Complex
		/// <summary>
		/// Delegates to System.Numerics Complex.Tan.
		/// </summary>
		[Function(Unary.Tan)]
		public static Complex Tan(Complex x) => Complex.Tan(x);
		#endregion

		#region Interval
		/// <summary>
		/// Maps the endpoints only. [1, 2] becomes about [1.557, -2.185], because tan passes its
		/// pole at π/2 inside that range.
		/// </summary>
		[Function(Unary.Tan)]
		public static Interval Tan(Interval x) => new Interval(Tan(x.T0), Tan(x.T1));
		#endregion

		#region Function
		[Function(Unary.Tan)]
		public static Function Tan(Function x) => new UnaryArithmeticFunction(x, Unary.Tan);
		#endregion

		#region Field
		[Function(Unary.Tan)]
		public static Field Tan(Field x) => new UnaryArithmeticField(x, Unary.Tan);
		#endregion
		#region int
		[Function(Unary.Sin)]
		public static double Sin(int x) => System.Math.Sin(x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Sin)]
		public static double Sin(System.Numerics.BigInteger x) => System.Math.Sin((double)x);
		#endregion

		#region double
		[Function(Unary.Sin)]
		public static double Sin(double x) => System.Math.Sin(x);
		#endregion

		#region Angle
		/// <summary>
		/// As with Tan, the angle is read in radians, so a 90° angle and a 0.25 turn angle both
		/// give 1.
		/// </summary>
		[Function(Unary.Sin)]
		public static double Sin(Angle x) => Sin(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Sin)]
		public static Complex Sin(Complex x) => Complex.Sin(x);
		#endregion

		#region Interval
		/// <summary>
		/// Endpoints are mapped on their own. Values reached between them, such as sin(π/2) = 1
		/// inside [0, π], are not reflected in the result, which is [0, ~0].
		/// </summary>
		[Function(Unary.Sin)]
		public static Interval Sin(Interval x) => new Interval(Sin(x.T0), Sin(x.T1));
		#endregion

		#region Function
		[Function(Unary.Sin)]
		public static Function Sin(Function x) => new UnaryArithmeticFunction(x, Unary.Sin);
		#endregion

		#region Field
		[Function(Unary.Sin)]
		public static Field Sin(Field x) => new UnaryArithmeticField(x, Unary.Sin);
		#endregion
		#region int
		[Function(Unary.Cos)]
		public static double Cos(int x) => System.Math.Cos(x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Cos)]
		public static double Cos(System.Numerics.BigInteger x) => System.Math.Cos((double)x);
		#endregion

		#region double
		[Function(Unary.Cos)]
		public static double Cos(double x) => System.Math.Cos(x);
		#endregion

		#region Angle
		/// <summary>
		/// Reads the radian value of the angle whatever its Kind.
		/// </summary>
		[Function(Unary.Cos)]
		public static double Cos(Angle x) => Cos(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Cos)]
		public static Complex Cos(Complex x) => Complex.Cos(x);
		#endregion

		#region Interval
		/// <summary>
		/// Endpoint-only mapping again: [0, π] becomes [1, -1].
		/// </summary>
		[Function(Unary.Cos)]
		public static Interval Cos(Interval x) => new Interval(Cos(x.T0), Cos(x.T1));
		#endregion

		#region Function
		[Function(Unary.Cos)]
		public static Function Cos(Function x) => new UnaryArithmeticFunction(x, Unary.Cos);
		#endregion

		#region Field
		[Function(Unary.Cos)]
		public static Field Cos(Field x) => new UnaryArithmeticField(x, Unary.Cos);
		#endregion
		#region int
		/// <summary>
		/// The reciprocal trig functions come from MathNet.Numerics.Trig, since System.Math has no
		/// cotangent, secant or cosecant. Integer and BigInteger inputs are converted to double
		/// radians first.
		/// </summary>
		[Function(Unary.Cot)]
		public static double Cot(int x) => MathNet.Numerics.Trig.Cot((double)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Cot)]
		public static double Cot(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Cot((double)x);
		#endregion

		#region double
		[Function(Unary.Cot)]
		public static double Cot(double x) => MathNet.Numerics.Trig.Cot(x);
		#endregion

		#region Angle
		/// <summary>
		/// Reads the radian value of the angle as for Tan.
		/// </summary>
		[Function(Unary.Cot)]
		public static double Cot(Angle x) => Cot(x.Radians);
		#endregion

		#region Complex
		/// <summary>
		/// MathNet's Trig class also supplies the complex overload used here.
		/// </summary>
		[Function(Unary.Cot)]
		public static Complex Cot(Complex x) => MathNet.Numerics.Trig.Cot(x);
		#endregion

		#region Interval
		[Function(Unary.Cot)]
		public static Interval Cot(Interval x) => new Interval(Cot(x.T0), Cot(x.T1));
		#endregion

		#region Function
		[Function(Unary.Cot)]
		public static Function Cot(Function x) => new UnaryArithmeticFunction(x, Unary.Cot);
		#endregion

		#region Field
		[Function(Unary.Cot)]
		public static Field Cot(Field x) => new UnaryArithmeticField(x, Unary.Cot);
		#endregion
		#region int
		/// <summary>
		/// Secant is the reciprocal of cosine, and it grows without bound near odd multiples of
		/// π/2.
		/// </summary>
		[Function(Unary.Sec)]
		public static double Sec(int x) => MathNet.Numerics.Trig.Sec((double)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Sec)]
		public static double Sec(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Sec((double)x);
		#endregion

		#region double
		[Function(Unary.Sec)]
		public static double Sec(double x) => MathNet.Numerics.Trig.Sec(x);
		#endregion

		#region Angle
		[Function(Unary.Sec)]
		public static double Sec(Angle x) => Sec(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Sec)]
		public static Complex Sec(Complex x) => MathNet.Numerics.Trig.Sec(x);
		#endregion

		#region Interval
		[Function(Unary.Sec)]
		public static Interval Sec(Interval x) => new Interval(Sec(x.T0), Sec(x.T1));
		#endregion

		#region Function
		[Function(Unary.Sec)]
		public static Function Sec(Function x) => new UnaryArithmeticFunction(x, Unary.Sec);
		#endregion

		#region Field
		[Function(Unary.Sec)]
		public static Field Sec(Field x) => new UnaryArithmeticField(x, Unary.Sec);
		#endregion
		#region int
		/// <summary>
		/// Cosecant is the reciprocal of sine. Integer input 0 sits at its pole.
		/// </summary>
		[Function(Unary.Csc)]
		public static double Csc(int x) => MathNet.Numerics.Trig.Csc((double)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Csc)]
		public static double Csc(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Csc((double)x);
		#endregion

		#region double
		[Function(Unary.Csc)]
		public static double Csc(double x) => MathNet.Numerics.Trig.Csc(x);
		#endregion

		#region Angle
		[Function(Unary.Csc)]
		public static double Csc(Angle x) => Csc(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Csc)]
		public static Complex Csc(Complex x) => MathNet.Numerics.Trig.Csc(x);
		#endregion

		#region Interval
		[Function(Unary.Csc)]
		public static Interval Csc(Interval x) => new Interval(Csc(x.T0), Csc(x.T1));
		#endregion

		#region Function
		[Function(Unary.Csc)]
		public static Function Csc(Function x) => new UnaryArithmeticFunction(x, Unary.Csc);
		#endregion

		#region Field
		[Function(Unary.Csc)]
		public static Field Csc(Field x) => new UnaryArithmeticField(x, Unary.Csc);
		#endregion
		#region int
		/// <summary>
		/// Inverse functions return an Angle built from Math's radian result, so Atan(1) is an
		/// angle of π/4 radians, or 45°.
		/// </summary>
		[Function(Unary.Atan)]
		public static Angle Atan(int x) => Angle.FromRadians(System.Math.Atan(x));
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Atan)]
		public static Angle Atan(System.Numerics.BigInteger x) => Angle.FromRadians(System.Math.Atan((double)x));
		#endregion

		#region double
		[Function(Unary.Atan)]
		public static Angle Atan(double x) => Angle.FromRadians(System.Math.Atan(x));
		#endregion

		#region Angle
		/// <summary>
		/// The angle's radian value is used as the plain ratio argument, so an input of π/4 rad
		/// returns atan(0.785…) ≈ 0.666 rad, not π/4.
		/// </summary>
		[Function(Unary.Atan)]
		public static Angle Atan(Angle x) => Atan(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Atan)]
		public static Complex Atan(Complex x) => MathNet.Numerics.Trig.Atan(x);
		#endregion

		#region Interval
		/// <summary>
		/// Unlike the scalar overloads, this one returns the raw radian doubles as interval
		/// endpoints rather than Angle values.
		/// </summary>
		[Function(Unary.Atan)]
		public static Interval Atan(Interval x) => new Interval(System.Math.Atan(x.T0), System.Math.Atan(x.T1));
		#endregion

		#region Function
		[Function(Unary.Atan)]
		public static Function Atan(Function x) => new UnaryArithmeticFunction(x, Unary.Atan);
		#endregion

		#region Field
		[Function(Unary.Atan)]
		public static Field Atan(Field x) => new UnaryArithmeticField(x, Unary.Atan);
		#endregion
		#region int
		/// <summary>
		/// Math.Asin is defined only on [-1, 1], so for an int input only -1, 0 and 1 give a
		/// number. Any other value yields NaN wrapped in the Angle.
		/// </summary>
		[Function(Unary.Asin)]
		public static Angle Asin(int x) => Angle.FromRadians(System.Math.Asin(x));
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Asin)]
		public static Angle Asin(System.Numerics.BigInteger x) => Angle.FromRadians(System.Math.Asin((double)x));
		#endregion

		#region double
		[Function(Unary.Asin)]
		public static Angle Asin(double x) => Angle.FromRadians(System.Math.Asin(x));
		#endregion

		#region Angle
		/// <summary>
		/// Takes the angle's radian number as the sine ratio, and the same [-1, 1] domain applies.
		/// </summary>
		[Function(Unary.Asin)]
		public static Angle Asin(Angle x) => Asin(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Asin)]
		public static Complex Asin(Complex x) => MathNet.Numerics.Trig.Asin(x);
		#endregion

		#region Interval
		/// <summary>
		/// Each endpoint goes through Math.Asin separately, so an endpoint outside [-1, 1] becomes
		/// NaN in the result.
		/// </summary>
		[Function(Unary.Asin)]
		public static Interval Asin(Interval x) => new Interval(System.Math.Asin(x.T0), System.Math.Asin(x.T1));
		#endregion

		#region Function
		[Function(Unary.Asin)]
		public static Function Asin(Function x) => new UnaryArithmeticFunction(x, Unary.Asin);
		#endregion

		#region Field
		[Function(Unary.Asin)]
		public static Field Asin(Field x) => new UnaryArithmeticField(x, Unary.Asin);
		#endregion
		#region int
		/// <summary>
		/// As with Asin, Math.Acos accepts only [-1, 1]. Acos(1) is 0 rad and Acos(-1) is π rad,
		/// while Acos(2) yields NaN.
		/// </summary>
		[Function(Unary.Acos)]
		public static Angle Acos(int x) => Angle.FromRadians(System.Math.Acos(x));
		#endregion
	}
}
