using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using RhinoCommonComplex = System.Numerics.Complex;
using RhinoCommonDouble = System.Double;
using RhinoCommonInteger = System.Int32;
using RhinoCommonInterval2 = Rhino.Geometry.Interval;
using RhinoCommonPoint = Rhino.Geometry.Point3d;
using RhinoCommonVector = Rhino.Geometry.Vector3d;
using UnitAngle = Grasshopper2.Types.Numeric.Angle;
using UnitAngleKind = Grasshopper2.Types.Numeric.AngleKind;

namespace Grasshopper2
{
  public static partial class Arithmetic
	{
		#region Function
		/// <summary>
		/// An int exponent is widened to double and sent to the double overload.
		/// </summary>
		[Function(Binary.Pow)]
		public static RhinoCommonVector Pow(RhinoCommonVector x, RhinoCommonInteger exponent) => Pow(x, (RhinoCommonDouble)exponent);
		[Function(Binary.Pow)]

		public static Function Pow(Function x, RhinoCommonInteger exponent) => Pow(x, (RhinoCommonDouble)exponent);
		[Function(Binary.Pow)]

		public static Field Pow(Field x, RhinoCommonInteger exponent) => Pow(x, (RhinoCommonDouble)exponent);
		#endregion

		// Exponentiation only works two directions for integers: If the exponent is positive, we get an integer
		// out. If the exponent is negative, we get a floating point out.
		#region int
		[Function(Binary.Pow)]
		public static object Pow(RhinoCommonInteger x, RhinoCommonInteger exponent) => exponent >= 0
		? System.Numerics.BigInteger.Pow(x, exponent).Simplify()
		: System.Math.Pow(x, exponent);
		/// <summary>
		/// A double exponent holding a whole value that fits in an int goes the exact integer
		/// route, so 3^2.0 gives the same whole result as 3^2. Any other exponent, such as 2.5,
		/// goes through System.Math.Pow and gives a double.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(RhinoCommonInteger x, RhinoCommonDouble exponent) => exponent.IsInteger32() ? Pow(x, (RhinoCommonInteger)exponent) : System.Math.Pow(x, exponent);
		#endregion

		// Exponentiation only works two directions for BigIntegers: If the exponent is positive, we get a BigInteger
		// out. If the exponent is negative, we get a floating point out.
		#region System.Numerics.BigInteger
		[Function(Binary.Pow)]
		public static object Pow(System.Numerics.BigInteger x, RhinoCommonInteger exponent) => exponent >= 0
		? System.Numerics.BigInteger.Pow(x, exponent).Simplify()
		: System.Math.Pow((RhinoCommonDouble)x, exponent);
		/// <summary>
		/// The exact route is taken only for exponents from 0 to int.MaxValue, since BigInteger.Pow
		/// takes an int exponent. Negative or larger exponents fall back to doubles, and there a
		/// big base may become infinity or lose precision.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(System.Numerics.BigInteger x, System.Numerics.BigInteger exponent) => exponent >= 0 && exponent <= int.MaxValue ?
		Pow(x, (RhinoCommonInteger)exponent) : System.Math.Pow((RhinoCommonDouble)x, (RhinoCommonDouble)exponent);
		/// <summary>
		/// A whole double exponent within int range takes the exact BigInteger route. A fractional
		/// or out-of-range exponent converts the base to double, which can overflow to infinity for
		/// very large bases.
		/// </summary>
		[Function(Binary.Pow)]

		public static object Pow(System.Numerics.BigInteger x, RhinoCommonDouble exponent) => exponent.IsInteger32() ? Pow(x, (RhinoCommonInteger)exponent) : System.Math.Pow((RhinoCommonDouble)x, exponent);
		#endregion

		#region double
		[Function(Binary.Pow)]
		public static RhinoCommonDouble Pow(RhinoCommonDouble x, RhinoCommonDouble exponent) => System.Math.Pow(x, exponent);
		#endregion

		#region Angle
		/// <summary>
		/// The power is taken on the number in the angle's own unit, so the result depends on that
		/// unit. For example, 2 turns squared gives 4 turns, but the same angle in degrees, 720,
		/// squared gives 518400 degrees. Spread angles are worked in radians and come back as
		/// radians. Any kind not listed is worked in degrees.
		/// </summary>
		[Function(Binary.Pow)]
		public static UnitAngle Pow(UnitAngle x, RhinoCommonDouble exponent) => x.Kind switch
		{
			UnitAngleKind.Radian or UnitAngleKind.Spread => UnitAngle.FromRadians(Pow(x.Radians, exponent)),
			UnitAngleKind.Turn => UnitAngle.FromTurns(Pow(x.Turns, exponent)),
			_ => UnitAngle.FromDegrees(Pow(x.Degrees, exponent)),
		};
		#endregion

		#region Complex
		[Function(Binary.Pow)]
		public static RhinoCommonComplex Pow(RhinoCommonComplex x, RhinoCommonDouble exponent) => RhinoCommonComplex.Pow(x, exponent);
		[Function(Binary.Pow)]

		public static RhinoCommonComplex Pow(RhinoCommonComplex x, RhinoCommonComplex exponent) => RhinoCommonComplex.Pow(x, exponent);
		#endregion

		#region Interval
		[Function(Binary.Pow)]
		public static RhinoCommonInterval2 Pow(RhinoCommonInterval2 x, RhinoCommonDouble exponent) => new RhinoCommonInterval2(Pow(x.T0, exponent), Pow(x.T1, exponent));
		#endregion

		#region Point
		[Function(Binary.Pow)]
		public static RhinoCommonPoint Pow(RhinoCommonPoint x, RhinoCommonDouble exponent) => new RhinoCommonPoint(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		#endregion

		#region Vector
		[Function(Binary.Pow)]
		public static RhinoCommonVector Pow(RhinoCommonVector x, RhinoCommonDouble exponent) => new RhinoCommonVector(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		#endregion

		#region Function
		/// <summary>
		/// The double exponent is converted to a Function, so the result stays a deferred
		/// expression and is not computed here.
		/// </summary>
		[Function(Binary.Pow)]
		public static Function Pow(Function x, RhinoCommonDouble exponent) => new ExponentiationFunction(x, (Function)exponent);
		[Function(Binary.Pow)]

		public static Function Pow(Function x, Function exponent) => new ExponentiationFunction(x, exponent);
		#endregion

		#region Field
		/// <summary>
		/// The exponent is converted to a Field, so the power is worked out later when the field is
		/// evaluated.
		/// </summary>
		[Function(Binary.Pow)]
		public static Field Pow(Field x, RhinoCommonDouble exponent) => new ExponentiationField(x, (Field)exponent);
		[Function(Binary.Pow)]

		public static Field Pow(Field x, Field exponent) => new ExponentiationField(x, exponent);
		#endregion
		#region int
		/// <summary>
		/// Integers are already whole, so floor, ceiling and truncate give them back unchanged.
		/// </summary>
		[Function(Unary.Floor)]
		public static int Floor(int x) => x;
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Floor)]
		public static System.Numerics.BigInteger Floor(System.Numerics.BigInteger x) => x;
		#endregion

		#region double
		[Function(Unary.Floor)]
		public static double Floor(double x) => System.Math.Floor(x);
		#endregion

		#region Angle
		/// <summary>
		/// Like Pow, floor is applied to the number in the angle's own unit and not to a common
		/// base. For example, 1.5 turns floors to 1 turn, while 540 degrees is already whole and
		/// stays 540. Spread is worked in radians, and any kind not listed in degrees.
		/// </summary>
		[Function(Unary.Floor)]
		public static UnitAngle Floor(UnitAngle x) => x.Kind switch
		{
			UnitAngleKind.Radian or UnitAngleKind.Spread => UnitAngle.FromRadians(Floor(x.Radians)),
			UnitAngleKind.Turn => UnitAngle.FromTurns(Floor(x.Turns)),
			_ => UnitAngle.FromDegrees(Floor(x.Degrees)),
		};
		#endregion

		#region Complex
		/// <summary>
		/// The real and imaginary parts are floored separately. For example, (1.5, -0.5) gives (1,
		/// -1).
		/// </summary>
		[Function(Unary.Floor)]
		public static RhinoCommonComplex Floor(RhinoCommonComplex x) => new RhinoCommonComplex(Floor(x.Real), Floor(x.Imaginary));
		#endregion

		#region Interval
		/// <summary>
		/// Each end is floored on its own. A reversed interval, with T0 greater than T1, keeps its
		/// direction.
		/// </summary>
		[Function(Unary.Floor)]
		public static RhinoCommonInterval2 Floor(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Floor(x.T0), Floor(x.T1));
		#endregion

		#region Point
		[Function(Unary.Floor)]
		public static RhinoCommonPoint Floor(RhinoCommonPoint x) => new RhinoCommonPoint(Floor(x.X), Floor(x.Y), Floor(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Floor)]
		public static RhinoCommonVector Floor(RhinoCommonVector x) => new RhinoCommonVector(Floor(x.X), Floor(x.Y), Floor(x.Z));
		#endregion

		#region Function
		/// <summary>
		/// This builds a deferred node. Floor is applied only when the function is evaluated.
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
		[Function(Unary.Ceiling)]
		public static double Ceiling(double x) => System.Math.Ceiling(x);
		#endregion

		#region Angle
		/// <summary>
		/// Ceiling rounds up in the angle's own unit, so 0.2 turns becomes 1 turn and 72.5 degrees
		/// becomes 73 degrees. Spread is worked in radians, and any kind not listed in degrees.
		/// </summary>
		[Function(Unary.Ceiling)]
		public static UnitAngle Ceiling(UnitAngle x) => x.Kind switch
		{
			UnitAngleKind.Radian or UnitAngleKind.Spread => UnitAngle.FromRadians(Ceiling(x.Radians)),
			UnitAngleKind.Turn => UnitAngle.FromTurns(Ceiling(x.Turns)),
			_ => UnitAngle.FromDegrees(Ceiling(x.Degrees)),
		};
		#endregion

		#region Complex
		[Function(Unary.Ceiling)]
		public static RhinoCommonComplex Ceiling(RhinoCommonComplex x) => new RhinoCommonComplex(Ceiling(x.Real), Ceiling(x.Imaginary));
		#endregion

		#region Interval
		[Function(Unary.Ceiling)]
		public static RhinoCommonInterval2 Ceiling(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Ceiling(x.T0), Ceiling(x.T1));
		#endregion

		#region Point
		[Function(Unary.Ceiling)]
		public static RhinoCommonPoint Ceiling(RhinoCommonPoint x) => new RhinoCommonPoint(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Ceiling)]
		public static RhinoCommonVector Ceiling(RhinoCommonVector x) => new RhinoCommonVector(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));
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
		[Function(Unary.Truncate)]
		public static double Truncate(double x) => System.Math.Truncate(x);
		#endregion

		#region Angle
		/// <summary>
		/// Truncation drops the fraction toward zero in the angle's own unit, so -1.7 turns becomes
		/// -1 turn. Spread is worked in radians, and any kind not listed in degrees.
		/// </summary>
		[Function(Unary.Truncate)]
		public static UnitAngle Truncate(UnitAngle x) => x.Kind switch
		{
			UnitAngleKind.Radian or UnitAngleKind.Spread => UnitAngle.FromRadians(Truncate(x.Radians)),
			UnitAngleKind.Turn => UnitAngle.FromTurns(Truncate(x.Turns)),
			_ => UnitAngle.FromDegrees(Truncate(x.Degrees)),
		};
		#endregion

		#region Complex
		[Function(Unary.Truncate)]
		public static RhinoCommonComplex Truncate(RhinoCommonComplex x) => new RhinoCommonComplex(Truncate(x.Real), Truncate(x.Imaginary));
		#endregion

		#region Interval
		[Function(Unary.Truncate)]
		public static RhinoCommonInterval2 Truncate(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Truncate(x.T0), Truncate(x.T1));
		#endregion

		#region Point
		[Function(Unary.Truncate)]
		public static RhinoCommonPoint Truncate(RhinoCommonPoint x) => new RhinoCommonPoint(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));
		#endregion

		#region Vector
		[Function(Unary.Truncate)]
		public static RhinoCommonVector Truncate(RhinoCommonVector x) => new RhinoCommonVector(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));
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
		[Function(Unary.Tan)]
		public static RhinoCommonDouble Tan(int x) => System.Math.Tan(x);
		#endregion

		#region System.Numerics.BigInteger
		/// <summary>
		/// A BigInteger beyond double range converts to infinity, and tan of infinity is NaN.
		/// </summary>
		[Function(Unary.Tan)]
		public static RhinoCommonDouble Tan(System.Numerics.BigInteger x) => System.Math.Tan((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Tan)]
		public static RhinoCommonDouble Tan(RhinoCommonDouble x) => System.Math.Tan(x);
		#endregion

		#region Angle
		/// <summary>
		/// Every unit is converted to radians first, so 45 degrees and 0.125 turns give the same
		/// tangent.
		/// </summary>
		[Function(Unary.Tan)]
		public static RhinoCommonDouble Tan(UnitAngle x) => Tan(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Tan)]
		public static RhinoCommonComplex Tan(RhinoCommonComplex x) => RhinoCommonComplex.Tan(x);
		#endregion

		#region Interval
		/// <summary>
		/// The ends are mapped one by one, so the result is not the range tan covers over the
		/// interval. For example, if the interval spans pi/2, the ends may jump in sign and the
		/// pole inside is not reflected.
		/// </summary>
		[Function(Unary.Tan)]
		public static RhinoCommonInterval2 Tan(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Tan(x.T0), Tan(x.T1));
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
		public static RhinoCommonDouble Sin(int x) => System.Math.Sin(x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Sin)]
		public static RhinoCommonDouble Sin(System.Numerics.BigInteger x) => System.Math.Sin((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Sin)]
		public static RhinoCommonDouble Sin(RhinoCommonDouble x) => System.Math.Sin(x);
		#endregion

		#region Angle
		[Function(Unary.Sin)]
		public static RhinoCommonDouble Sin(UnitAngle x) => Sin(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Sin)]
		public static RhinoCommonComplex Sin(RhinoCommonComplex x) => RhinoCommonComplex.Sin(x);
		#endregion

		#region Interval
		/// <summary>
		/// Only the two ends are mapped, so a peak inside is lost. For example, [0, pi] gives about
		/// [0, 0], although sin reaches 1 between them.
		/// </summary>
		[Function(Unary.Sin)]
		public static RhinoCommonInterval2 Sin(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Sin(x.T0), Sin(x.T1));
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
		public static RhinoCommonDouble Cos(int x) => System.Math.Cos(x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Cos)]
		public static RhinoCommonDouble Cos(System.Numerics.BigInteger x) => System.Math.Cos((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Cos)]
		public static RhinoCommonDouble Cos(RhinoCommonDouble x) => System.Math.Cos(x);
		#endregion

		#region Angle
		[Function(Unary.Cos)]
		public static RhinoCommonDouble Cos(UnitAngle x) => Cos(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Cos)]
		public static RhinoCommonComplex Cos(RhinoCommonComplex x) => RhinoCommonComplex.Cos(x);
		#endregion

		#region Interval
		/// <summary>
		/// Only the two ends are mapped, so an extremum inside the interval does not show in the
		/// result.
		/// </summary>
		[Function(Unary.Cos)]
		public static RhinoCommonInterval2 Cos(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Cos(x.T0), Cos(x.T1));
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
		[Function(Unary.Cot)]
		public static RhinoCommonDouble Cot(int x) => MathNet.Numerics.Trig.Cot((RhinoCommonDouble)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Cot)]
		public static RhinoCommonDouble Cot(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Cot((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Cot)]
		public static RhinoCommonDouble Cot(RhinoCommonDouble x) => MathNet.Numerics.Trig.Cot(x);
		#endregion

		#region Angle
		[Function(Unary.Cot)]
		public static RhinoCommonDouble Cot(UnitAngle x) => Cot(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Cot)]
		public static RhinoCommonComplex Cot(RhinoCommonComplex x) => MathNet.Numerics.Trig.Cot(x);
		#endregion

		#region Interval
		/// <summary>
		/// Ends are mapped separately. At a multiple of pi, cot is undefined, and the end value
		/// follows what MathNet gives there.
		/// </summary>
		[Function(Unary.Cot)]
		public static RhinoCommonInterval2 Cot(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Cot(x.T0), Cot(x.T1));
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
		[Function(Unary.Sec)]
		public static RhinoCommonDouble Sec(int x) => MathNet.Numerics.Trig.Sec((RhinoCommonDouble)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Sec)]
		public static RhinoCommonDouble Sec(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Sec((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Sec)]
		public static RhinoCommonDouble Sec(RhinoCommonDouble x) => MathNet.Numerics.Trig.Sec(x);
		#endregion

		#region Angle
		[Function(Unary.Sec)]
		public static RhinoCommonDouble Sec(UnitAngle x) => Sec(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Sec)]
		public static RhinoCommonComplex Sec(RhinoCommonComplex x) => MathNet.Numerics.Trig.Sec(x);
		#endregion

		#region Interval
		[Function(Unary.Sec)]
		public static RhinoCommonInterval2 Sec(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Sec(x.T0), Sec(x.T1));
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
		[Function(Unary.Csc)]
		public static RhinoCommonDouble Csc(int x) => MathNet.Numerics.Trig.Csc((RhinoCommonDouble)x);
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Csc)]
		public static RhinoCommonDouble Csc(System.Numerics.BigInteger x) => MathNet.Numerics.Trig.Csc((RhinoCommonDouble)x);
		#endregion

		#region double
		[Function(Unary.Csc)]
		public static RhinoCommonDouble Csc(RhinoCommonDouble x) => MathNet.Numerics.Trig.Csc(x);
		#endregion

		#region Angle
		[Function(Unary.Csc)]
		public static RhinoCommonDouble Csc(UnitAngle x) => Csc(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Csc)]
		public static RhinoCommonComplex Csc(RhinoCommonComplex x) => MathNet.Numerics.Trig.Csc(x);
		#endregion

		#region Interval
		[Function(Unary.Csc)]
		public static RhinoCommonInterval2 Csc(RhinoCommonInterval2 x) => new RhinoCommonInterval2(Csc(x.T0), Csc(x.T1));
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
		/// Every real input gives a result, returned in radians as an Angle within (-pi/2, pi/2).
		/// </summary>
		[Function(Unary.Atan)]
		public static UnitAngle Atan(int x) => UnitAngle.FromRadians(System.Math.Atan(x));
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Atan)]
		public static UnitAngle Atan(System.Numerics.BigInteger x) => UnitAngle.FromRadians(System.Math.Atan((RhinoCommonDouble)x));
		#endregion

		#region double
		[Function(Unary.Atan)]
		public static UnitAngle Atan(RhinoCommonDouble x) => UnitAngle.FromRadians(System.Math.Atan(x));
		#endregion

		#region Angle
		/// <summary>
		/// The angle's value in radians is used as a plain number, so its unit does not change the
		/// input.
		/// </summary>
		[Function(Unary.Atan)]
		public static UnitAngle Atan(UnitAngle x) => Atan(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Atan)]
		public static RhinoCommonComplex Atan(RhinoCommonComplex x) => MathNet.Numerics.Trig.Atan(x);
		#endregion

		#region Interval
		/// <summary>
		/// Atan is monotonic, so mapping the ends gives the true range. The ends stay in raw
		/// radians and are not wrapped in an Angle, unlike the scalar overloads.
		/// </summary>
		[Function(Unary.Atan)]
		public static RhinoCommonInterval2 Atan(RhinoCommonInterval2 x) => new RhinoCommonInterval2(System.Math.Atan(x.T0), System.Math.Atan(x.T1));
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
		/// Only -1, 0 and 1 give real results for an int. Any other value gives NaN from
		/// System.Math.Asin.
		/// </summary>
		[Function(Unary.Asin)]
		public static UnitAngle Asin(int x) => UnitAngle.FromRadians(System.Math.Asin(x));
		#endregion

		#region System.Numerics.BigInteger
		[Function(Unary.Asin)]
		public static UnitAngle Asin(System.Numerics.BigInteger x) => UnitAngle.FromRadians(System.Math.Asin((RhinoCommonDouble)x));
		#endregion

		#region double
		[Function(Unary.Asin)]
		public static UnitAngle Asin(RhinoCommonDouble x) => UnitAngle.FromRadians(System.Math.Asin(x));
		#endregion

		#region Angle
		[Function(Unary.Asin)]
		public static UnitAngle Asin(UnitAngle x) => Asin(x.Radians);
		#endregion

		#region Complex
		[Function(Unary.Asin)]
		public static RhinoCommonComplex Asin(RhinoCommonComplex x) => MathNet.Numerics.Trig.Asin(x);
		#endregion

		#region Interval
		/// <summary>
		/// Ends outside [-1, 1] give NaN from System.Math.Asin. The results are raw radians.
		/// </summary>
		[Function(Unary.Asin)]
		public static RhinoCommonInterval2 Asin(RhinoCommonInterval2 x) => new RhinoCommonInterval2(System.Math.Asin(x.T0), System.Math.Asin(x.T1));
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
		/// Only -1, 0 and 1 give real results. Other ints give NaN, which is wrapped as a radian
		/// Angle.
		/// </summary>
		[Function(Unary.Acos)]
		public static UnitAngle Acos(int x) => UnitAngle.FromRadians(System.Math.Acos(x));
		#endregion
	}
}
