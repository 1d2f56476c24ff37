using System;
using System.Numerics;
using Grasshopper;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Fields.Standard;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Numeric;
using Rhino.Geometry;
using GH = Grasshopper;
using Functions = Grasshopper.Types.Functions;
using Math = System.Math;

namespace Grasshopper
{
	/// <summary>
	/// Defines methods related to arithmetic operations.
	/// </summary>
	public static partial class Arithmetic
	{
		#region Unary

		#region Sqrt

		/// <summary>
		/// Computes the square root of a <see cref="Point3d"/> that is considered a normal vector from the origin.
		/// The normal vector of the point is taken, and the point within its unit sphere is computed.
		/// The output point is the point at the square rooted distance on the sphere along the direction of the normal vector.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The square root of the point.</returns>
		[Function(Unary.Sqrt)]
		public static Point3d Sqrt(Point3d x)
		{
			// The point is treated as the vector from the origin and moved back afterwards. (3, 4,
			// 0) becomes (1.342, 1.789, 0).
			return Point3d.Origin + Sqrt(new Vector3d(x));
		}

		/// <summary>
		/// Computes the square root of a <see cref="Vector3d"/>.
		/// The normal vector of the vector is taken, and the point within its unit sphere is computed.
		/// The output point is the point at the square rooted distance on the sphere along the direction of the normal vector.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The square root of the vector.</returns>
		[Function(Unary.Sqrt)]
		public static Vector3d Sqrt(Vector3d x)
		{
			// The length must be read before Unitize, which rescales x to length 1. For (3, 4, 0)
			// the length is 5, so the result is (0.6, 0.8, 0) * 2.236 = (1.342, 1.789, 0).
			double magnitude = x.Length;

			// A zero vector has no direction to scale, so it comes back unchanged and Unitize is
			// never reached with it.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			// Vector3d is a value type, so Unitize alters only this local copy. The caller's
			// vector is left as it was.
			x.Unitize();
			return x * Sqrt(magnitude);
		}

		/// <summary>
		/// Gets the square root of a <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>Square root applied function.</returns>
		[Function(Unary.Sqrt)]
		public static Functions.Function Sqrt(Functions.Function x)
		{
			// No value is computed here. x is wrapped together with Unary.Sqrt.
			return new UnaryArithmeticFunction(x, Unary.Sqrt);
		}

		/// <summary>
		/// Determines the square root of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>Square root applied field.</returns>
		[Function(Unary.Sqrt)]
		public static Field Sqrt(Field x)
		{
			// No value is computed here. The field is wrapped together with Unary.Sqrt.
			return new UnaryArithmeticField(x, Unary.Sqrt);
		}

		#endregion

		#region Cbrt

		/// <summary>
		/// Gets the cube root of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the number.</returns>
		[Function(Unary.Cbrt)]
		public static double Cbrt(int x)
		{
			// Every int converts to double exactly, so no precision is lost before the root is
			// taken.
			return Cbrt((double)x);
		}

		/// <summary>
		/// Gets the cube root of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the number.</returns>
		[Function(Unary.Cbrt)]
		public static double Cbrt(BigInteger x)
		{
			// BigInteger to double conversion rounds, and becomes infinity beyond the double
			// range. 10 to the 400 therefore has an infinite cube root.
			return Cbrt((double)x);
		}

		/// <summary>
		/// Gets the cube root of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the number.</returns>
		[Function(Unary.Cbrt)]
		public static double Cbrt(double x)
		{
			// 1/3 is not exact as a double, so exact cubes can land slightly off. The cube root of
			// 64 comes out as 3.9999999999999996 rather than 4.
			return x < 0d ? -Math.Pow(-x, 1d / 3d) : Math.Pow(x, 1d / 3d);
		}

		/// <summary>
		/// Computes the cube root of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the angle.</returns>
		[Function(Unary.Cbrt)]
		public static Angle Cbrt(Angle x)
		{
			// The root is taken of the number in the angle's own unit. 8 turns gives 2 turns, but
			// the same angle held as 2880 degrees gives about 14.23 degrees. Spread angles share
			// the radian path, and the default branch covers every other kind.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Cbrt(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Cbrt(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Cbrt(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Gets the cube root of a <see cref="Complex"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the complex number.</returns>
		[Function(Unary.Cbrt)]
		public static Complex Cbrt(Complex x)
		{
			// Complex.Pow returns the principal root. The cube root of -8 comes out as 1 + 1.732i
			// and not -2.
			return Complex.Pow(x, 1d / 3d);
		}

		/// <summary>
		/// Gets the cube root of an <see cref="Interval"/>, which is made by computing the cube root of the endpoints.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the interval.</returns>
		[Function(Unary.Cbrt)]
		public static Interval Cbrt(Interval x)
		{
			// Each endpoint gets its own root. (8, 27) becomes about (2, 3).
			return new Interval(Cbrt(x.T0), Cbrt(x.T1));
		}

		/// <summary>
		/// Computes the cube root of a <see cref="Point3d"/> that is considered a normal vector from the origin.
		/// The normal vector of the point is taken, and the point within its unit sphere is computed.
		/// The output point is the point at the cube rooted distance on the sphere along the direction of the normal vector.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the point.</returns>
		[Function(Unary.Cbrt)]
		public static Point3d Cbrt(Point3d x)
		{
			// The point is treated as the vector from the origin. (0, 0, 27) becomes (0, 0, 3).
			return Point3d.Origin + Cbrt(new Vector3d(x));
		}

		/// <summary>
		/// Computes the cube root of a <see cref="Vector3d"/>.
		/// The normal vector of the vector is taken, and the point within its unit sphere is computed.
		/// The output point is the point at the cube rooted distance on the sphere along the direction of the normal vector.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the vector.</returns>
		[Function(Unary.Cbrt)]
		public static Vector3d Cbrt(Vector3d x)
		{
			// The length is taken before Unitize sets it to 1. For example, (0, 0, 8) becomes (0,
			// 0, 2).
			double magnitude = x.Length;

			// A zero vector is returned as is, because it has no direction to carry the
			// cube-rooted length.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Cbrt(magnitude);
		}

		/// <summary>
		/// Computes the cube root of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the function.</returns>
		[Function(Unary.Cbrt)]
		public static Functions.Function Cbrt(Functions.Function x)
		{
			// No value is computed here. x is wrapped together with Unary.Cbrt.
			return new UnaryArithmeticFunction(x, Unary.Cbrt);
		}

		/// <summary>
		/// Computes the cube root of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The radicand.</param>
		/// <returns>The cube root of the field.</returns>
		[Function(Unary.Cbrt)]
		public static Field Cbrt(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Cbrt);
		}

		#endregion

		#region Exp

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="int"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static double Exp(int x)
		{
			return Exp((double)x);
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static double Exp(BigInteger x)
		{
			// A BigInteger exponent beyond the double range becomes infinity, which makes the
			// result infinite.
			return Exp((double)x);
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="double"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static double Exp(double x)
		{
			// Math.Exp overflows to positive infinity for exponents above about 709.78, and tends
			// to 0 for large negative ones.
			return Math.Exp(x);
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static Angle Exp(Angle x)
		{
			// The exponent is the number in the angle's own unit. 1 radian becomes e radians,
			// while 0 turns becomes 1 turn. Spread shares the radian path, and every other kind
			// goes through degrees.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Exp(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Exp(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Exp(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="Complex"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static Complex Exp(Complex x)
		{
			return Complex.Exp(x);
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="Interval"/>, which
		/// is defined by taking the exponentiation of the endpoints separately.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static Interval Exp(Interval x)
		{
			// Each endpoint is exponentiated separately. (0, 1) becomes (1, 2.718).
			return new Interval(Exp(x.T0), Exp(x.T1));
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="Point3d"/>, where
		/// the point is treated as direction on a unit sphere relative to the origin of the coordinate system.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static Point3d Exp(Point3d x)
		{
			// The point is treated as the vector from the origin. Its distance d becomes e to the
			// d, along the same direction.
			return Point3d.Origin + Exp(new Vector3d(x));
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of a certain <see cref="Vector3d"/>, where
		/// the vector is treated as direction on a unit sphere relative to the origin of the coordinate system.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified value.</returns>
		[Function(Unary.Exp)]
		public static Vector3d Exp(Vector3d x)
		{
			// The length is read before Unitize. A vector of length 1 comes out with length e,
			// about 2.718, in the same direction.
			double magnitude = x.Length;

			// A zero vector has no direction to scale, so it is returned unchanged instead of
			// being multiplied.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Exp(magnitude);
		}

		/// <summary>
		/// Takes the value of Euler's number, <i>e</i>, to the power of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified function.</returns>
		[Function(Unary.Exp)]
		public static Functions.Function Exp(Functions.Function x)
		{
			// No value is computed here. x is wrapped together with Unary.Exp.
			return new UnaryArithmeticFunction(x, Unary.Exp);
		}

		/// <summary>
		/// Applies the exponential function to the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The exponent.</param>
		/// <returns>The Euler number to the power of the specified field.</returns>
		[Function(Unary.Exp)]
		public static Field Exp(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Exp);
		}

		#endregion

		#region Log

		/// <summary>
		/// Computes the natural logarithm of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static double Log(int x)
		{
			return Log((double)x);
		}

		/// <summary>
		/// Computes the natural logarithm of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static double Log(BigInteger x)
		{
			// The value is converted to double first. Anything beyond the double range becomes
			// infinity, and so does its logarithm.
			return Log((double)x);
		}

		/// <summary>
		/// Computes the natural logarithm of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static double Log(double x)
		{
			// Math.Log returns negative infinity for 0 and NaN for negative values.
			return Math.Log(x);
		}

		/// <summary>
		/// Computes the natural logarithm of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Angle Log(Angle x)
		{
			// The logarithm is taken of the number in the angle's own unit. 1 turn becomes 0
			// turns, while the same angle as 360 degrees becomes about 5.886 degrees.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Log(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Log(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Log(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Computes the natural logarithm of a <see cref="Complex"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Complex Log(Complex x)
		{
			// Complex.Log gives the principal value, with the imaginary part in (-π, π]. The
			// logarithm of -1 is πi.
			return Complex.Log(x);
		}

		/// <summary>
		/// Computes the natural logarithm of an <see cref="Interval"/>, which is defined as the logarithm of the endpoints separately.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Interval Log(Interval x)
		{
			// Each endpoint is mapped separately. An endpoint at 0 becomes negative infinity.
			return new Interval(Log(x.T0), Log(x.T1));
		}

		/// <summary>
		/// Computes the vector within the unit circle at a certain angle, and performs the <see cref="Log(Vector3d)"/> function on it,
		/// which is then used as the output of point within the unit sphere at the same angle.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Point3d Log(Point3d x)
		{
			// The point is treated as the vector from the origin. Points closer than 1 to the
			// origin end up on the opposite side.
			return Point3d.Origin + Log(new Vector3d(x));
		}

		/// <summary>
		/// Computes the point within the unit circle at a certain angle, and performs the <see cref="Log(Point3d)"/> function on it,
		/// which is then used as the output of vector within the unit sphere at the same angle, and converted back into a vector.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Vector3d Log(Vector3d x)
		{
			// The length is read before Unitize. Lengths below 1 have a negative logarithm, so the
			// result points the other way. A length of 0.5 gives -0.693 times the unit direction.
			double magnitude = x.Length;

			// Without this check ln 0 would be negative infinity. A zero vector is returned as the
			// zero vector instead.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Log(magnitude);
		}

		/// <summary>
		/// Computes the natural logarithm of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Functions.Function Log(Functions.Function x)
		{
			return new UnaryArithmeticFunction(x, Unary.Log);
		}

		/// <summary>
		/// Computes the natural logarithm of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The natural logarithm of the value.</returns>
		[Function(Unary.Log)]
		public static Field Log(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Log);
		}

		#endregion

		#region Log2

		/// <summary>
		/// Computes the binary logarithm of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static double Log2(int x)
		{
			return Log2((double)x);
		}

		/// <summary>
		/// Computes the binary logarithm of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static double Log2(BigInteger x)
		{
			// The value is converted to double first, so an out-of-range value gives an infinite
			// logarithm.
			return Log2((double)x);
		}

		/// <summary>
		/// Computes the binary logarithm of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static double Log2(double x)
		{
			// The binary logarithm is computed through Math.Log with base 2, so 1024 gives
			// approximately 10.
			return Math.Log(x, 2d);
		}

		/// <summary>
		/// Computes the binary logarithm of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Angle Log2(Angle x)
		{
			// Works like the natural logarithm of an angle: the binary logarithm is taken of the
			// value in the angle's own unit.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Log2(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Log2(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Log2(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Computes the binary logarithm of a <see cref="Complex"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Complex Log2(Complex x)
		{
			// Uses the principal complex logarithm divided by ln 2, so -1 gives about 4.532i.
			return Complex.Log(x, 2d);
		}

		/// <summary>
		/// Computes the binary logarithm of an <see cref="Interval"/>, which is defined as the logarithm of the endpoints separately.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Interval Log2(Interval x)
		{
			return new Interval(Log2(x.T0), Log2(x.T1));
		}

		/// <summary>
		/// Computes the vector within the unit circle at a certain angle, and performs the <see cref="Log2(Vector3d)"/> function on it,
		/// which is then used as the output of point within the unit sphere at the same angle.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Point3d Log2(Point3d x)
		{
			return Point3d.Origin + Log2(new Vector3d(x));
		}

		/// <summary>
		/// Computes the point within the unit circle at a certain angle, and performs the <see cref="Log2(Point3d)"/> function on it,
		/// which is then used as the output of vector within the unit sphere at the same angle, and converted back into a vector.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Vector3d Log2(Vector3d x)
		{
			// The length is read before Unitize. A vector of length 8 comes out with length about
			// 3. Lengths below 1 flip the direction.
			double magnitude = x.Length;

			// A zero vector is returned unchanged instead of being scaled by the logarithm of 0.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Log2(magnitude);
		}

		/// <summary>
		/// Computes the binary logarithm of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Functions.Function Log2(Functions.Function x)
		{
			return new UnaryArithmeticFunction(x, Unary.Log2);
		}

		/// <summary>
		/// Computes the binary logarithm of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The binary logarithm of the value.</returns>
		[Function(Unary.Log2)]
		public static Field Log2(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Log2);
		}

		#endregion

		#region Log10

		/// <summary>
		/// Computes the common logarithm of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static double Log10(int x)
		{
			return Log10((double)x);
		}

		/// <summary>
		/// Computes the common logarithm of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static double Log10(BigInteger x)
		{
			// The value is converted to double first, so an out-of-range value gives an infinite
			// logarithm.
			return Log10((double)x);
		}

		/// <summary>
		/// Computes the common logarithm of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static double Log10(double x)
		{
			// Math.Log10 returns negative infinity for 0 and NaN for negative values.
			return Math.Log10(x);
		}

		/// <summary>
		/// Computes the common logarithm of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Angle Log10(Angle x)
		{
			// Works like the natural logarithm of an angle: the common logarithm is taken of the
			// value in the angle's own unit.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Log10(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Log10(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Log10(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Computes the common logarithm of a <see cref="Complex"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Complex Log10(Complex x)
		{
			return Complex.Log10(x);
		}

		/// <summary>
		/// Computes the common logarithm of an <see cref="Interval"/>, which is defined as the logarithm of the endpoints separately.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Interval Log10(Interval x)
		{
			return new Interval(Log10(x.T0), Log10(x.T1));
		}

		/// <summary>
		/// Computes the vector within the unit circle at a certain angle, and performs the <see cref="Log10(Vector3d)"/> function on it,
		/// which is then used as the output of point within the unit sphere at the same angle.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Point3d Log10(Point3d x)
		{
			return Point3d.Origin + Log10(new Vector3d(x));
		}

		/// <summary>
		/// Computes the point within the unit circle at a certain angle, and performs the <see cref="Log10(Point3d)"/> function on it,
		/// which is then used as the output of vector within the unit sphere at the same angle, and converted back into a vector.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Vector3d Log10(Vector3d x)
		{
			// The length is read before Unitize. A length of 100 becomes 2, and a length of 0.01
			// becomes -2, which reverses the direction.
			double magnitude = x.Length;

			// A zero vector is returned unchanged instead of being scaled by the logarithm of 0.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Log10(magnitude);
		}

		/// <summary>
		/// Computes the common logarithm of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
			public static Functions.Function Log10(Functions.Function x)
		{
			return new UnaryArithmeticFunction(x, Unary.Log10);
		}

		/// <summary>
		/// Computes the common logarithm of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The numerical value to compute the logarithm from.</param>
		/// <returns>The common logarithm of the value.</returns>
		[Function(Unary.Log10)]
		public static Field Log10(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Log10);
		}

		#endregion

		#endregion
		#region Binary

		#region Log

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static double Log(int x, int @base)
		{
			// The int base is converted to double, which routes to the int/double overload and
			// then to Math.Log.
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static double Log(BigInteger x, int @base)
		{
			// The int base is converted to double. The BigInteger argument is converted in the
			// overload this reaches.
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static double Log(double x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Angle Log(Angle x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="Complex"/> number.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Complex Log(Complex x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="Interval"/>, which is defined as the logarithm of the endpoints separately.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Interval Log(Interval x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="Point3d"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Point3d Log(Point3d x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="Vector3d"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Vector3d Log(Vector3d x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of any <see cref="Functions.Function"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Functions.Function Log(Functions.Function x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Field Log(Field x, int @base)
		{
			return Log(x, (double)@base);
		}

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="int"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static double Log(int x, double @base)
		{
			return Log((double)x, @base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="BigInteger"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static double Log(BigInteger x, double @base)
		{
			return Log((double)x, @base);
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static double Log(double x, double @base)
		{
			// Math.Log returns NaN for a base of 1 and for negative arguments. For bases above 1,
			// an argument of 0 gives negative infinity.
			return Math.Log(x, @base);
		}

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="Angle"/>.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Angle Log(Angle x, double @base)
		{
			// The base is applied to the value in the angle's own unit. Spread goes through
			// radians, and any kind not listed goes through degrees.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Log(x.Radians, @base));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Log(x.Turns, @base));
				}
				default:
				{
					return Angle.FromDegrees(Log(x.Degrees, @base));
				}
			}
		}

		/// <summary>
		/// Computes the logarithm of any base of a <see cref="Complex"/> number.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Complex Log(Complex x, double @base)
		{
			// Uses the principal complex logarithm in the given base.
			return Complex.Log(x, @base);
		}

		/// <summary>
		/// Computes the logarithm of any base of an <see cref="Interval"/>, which is defined as the logarithm of the endpoints separately.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
			public static Interval Log(Interval x, double @base)
		{
			// Each endpoint uses the same base. (1, 100) in base 10 becomes (0, 2).
			return new Interval(Log(x.T0, @base), Log(x.T1, @base));
		}

		/// <summary>
		/// Computes the vector within the unit circle at a certain angle, and performs the <see cref="Log(Vector3d, double)"/> function on it,
		/// which is then used as the output of point within the unit sphere at the same angle.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static Point3d Log(Point3d x, double @base)
		{
			// The point is treated as the vector from the origin, and its distance is replaced by
			// that distance's logarithm in the given base.
			return Point3d.Origin + Log(new Vector3d(x), @base);
		}

		/// <summary>
		/// Computes the point within the unit circle at a certain angle, and performs the <see cref="Log(Point3d, double)"/> function on it,
		/// which is then used as the output of vector within the unit sphere at the same angle, and converted back into a vector.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static Vector3d Log(Vector3d x, double @base)
		{
			// The length is read before Unitize. With base 10, a length of 1000 becomes 3. Lengths
			// below 1 reverse the direction.
			double magnitude = x.Length;

			// A zero vector is returned unchanged, whatever the base.
			if (magnitude.Equals(0d))
			{
				return x;
			}

			x.Unitize();
			return x * Log(magnitude, @base);
		}

		/// <summary>
		/// Computes the logarithm of any other <see cref="Functions.Function"/> to any base.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base to the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static Functions.Function Log(Functions.Function x, double @base)
		{
			// Unlike the unary logarithms, an any-base logarithm of a function wraps x in a
			// ChainFunction around a LogarithmFunction built from the base.
			return new ChainFunction(new LogarithmFunction(@base, 0d, 1d), x);
		}

		/// <summary>
		/// Computes the logarithm of any base of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The argument of the logarithm.</param>
		/// <param name="base">The base of the logarithm.</param>
		/// <returns>The logarithm of base and the argument <paramref name="x"/>.</returns>
		[Function(Binary.Log)]
		public static Field Log(Field x, double @base)
		{
			// Unlike the unary field logarithms, an any-base logarithm wraps x in a FunctionField
			// with a LogarithmFunction for the base.
			return new FunctionField(x, new LogarithmFunction(@base, 0d, 1d));
		}

		#endregion

		#region Exponentiation

		/// <summary>
		/// Computes the exponentiation of a <see cref="double"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static double Pow(double x, int exponent)
		{
			// The int exponent is widened to double and routed to the double overload.
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Angle"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Angle Pow(Angle x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Complex"/> number to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Complex Pow(Complex x, int exponent)
		{
			// The int exponent is widened to double, which calls Complex.Pow with a real exponent.
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Interval"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Interval Pow(Interval x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Point3d"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Point3d Pow(Point3d x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Vector3d"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Vector3d Pow(Vector3d x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Functions.Function"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
			[Function(Binary.Pow)]
		public static Functions.Function Pow(Functions.Function x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of the values within a spatial data structure to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Field Pow(Field x, int exponent)
		{
			return Pow(x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation of any base to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static object Pow(int x, int exponent)
		{
			// BigInteger.Pow rejects negative exponents, so only exponent >= 0 takes the exact
			// integer path. For example, 2 to the 100 is far beyond long yet stays exact here,
			// while 2 to the -2 yields the double 0.25. The return type is object because the two
			// branches return different types.
			if (exponent >= 0)
			{
				return BigInteger.Pow(x, exponent).Simplify();
			}
			// A negative exponent gives a fraction, so the result is a double and not a whole
			// number.
			return Math.Pow(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation to a float exponent. If the exponent is integer-valued, <see cref="Pow(int, int)"/> will be called instead.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static object Pow(int x, double exponent)
		{
			// An exponent for which IsInteger32 holds is cast to int and handed to the integer
			// overload, so whole exponents such as 3.0 get that overload's result. Any other
			// exponent goes to Math.Pow, so 4 to the 0.5 returns the double 2.0.
			if (exponent.IsInteger32())
			{
				return Pow(x, (int)exponent);
			}
			return Math.Pow(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of any base to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static object Pow(BigInteger x, int exponent)
		{
			// As with int bases, only non-negative exponents reach BigInteger.Pow, which throws on
			// negative ones.
			if (exponent >= 0)
			{
				return BigInteger.Pow(x, exponent).Simplify();
			}
			// With a negative exponent the BigInteger base is converted to double first. A base
			// beyond the double range becomes infinity before the power is taken.
			return Math.Pow((double)x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of any base to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static object Pow(BigInteger x, BigInteger exponent)
		{
			// Converting a BigInteger to int throws OverflowException outside the int range, so
			// the range check has to come before the cast. Negative exponents, and exponents above
			// int.MaxValue, fall through to Math.Pow on doubles. There a base beyond the double
			// range turns into infinity.
			if (exponent >= 0 && exponent <= int.MaxValue)
			{
				return Pow(x, (int)exponent);
			}
			return Math.Pow((double)x, (double)exponent);
		}

		/// <summary>
		/// Computes the exponentiation to a float exponent. If the exponent is integer-valued, <see cref="Pow(BigInteger, int)"/> will be called instead.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static object Pow(BigInteger x, double exponent)
		{
			// Whole exponents accepted by IsInteger32 are cast to int and reuse the BigInteger/int
			// overload. Everything else is computed on doubles.
			if (exponent.IsInteger32())
			{
				return Pow(x, (int)exponent);
			}
			return Math.Pow((double)x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="double"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static double Pow(double x, double exponent)
		{
			return Math.Pow(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Angle"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Angle Pow(Angle x, double exponent)
		{
			// The power is taken of the value in the angle's own unit. 2 turns squared is 4 turns,
			// while 720 degrees squared is 518400 degrees.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Pow(x.Radians, exponent));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Pow(x.Turns, exponent));
				}
				default:
				{
					return Angle.FromDegrees(Pow(x.Degrees, exponent));
				}
			}
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Complex"/> number to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Complex Pow(Complex x, double exponent)
		{
			// Complex.Pow gives the principal value, so fractional exponents of negative reals
			// return complex results.
			return Complex.Pow(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Complex"/> number to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Complex Pow(Complex x, Complex exponent)
		{
			return Complex.Pow(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of an <see cref="Interval"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Interval Pow(Interval x, double exponent)
		{
			// Only the two endpoints are mapped, and their order is kept as computed. For (-3, 2)
			// squared the result is (9, 4), not the spread of squares across the interval.
			return new Interval(Pow(x.T0, exponent), Pow(x.T1, exponent));
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Point3d"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Point3d Pow(Point3d x, double exponent)
		{
			// Unlike Sqrt, Exp and Log on points, which scale the distance from the origin, Pow
			// works on each coordinate separately. (3, 4, 0) to the 0.5 gives (1.732, 2, 0), while
			// Sqrt gives (1.342, 1.789, 0). Even exponents drop the sign, so (-2, 3, 0) squared is
			// (4, 9, 0).
			return new Point3d(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Vector3d"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Vector3d Pow(Vector3d x, double exponent)
		{
			// Pow is applied per component, not to the length. Pow(v, 0.5) is therefore not the
			// same as Sqrt(v), except along an axis.
			return new Vector3d(Pow(x.X, exponent), Pow(x.Y, exponent), Pow(x.Z, exponent));
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Functions.Function"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Functions.Function Pow(Functions.Function x, double exponent)
		{
			// No value is computed here. x and the exponent are kept in an ExponentiationFunction.
			return new ExponentiationFunction(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of a <see cref="Functions.Function"/> to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Functions.Function Pow(Functions.Function x, Functions.Function exponent)
		{
			// Both base and exponent are functions, kept together in one ExponentiationFunction.
			return new ExponentiationFunction(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of the values within a spatial data structure to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Field Pow(Field x, double exponent)
		{
			// The field values are not raised here. The field and exponent are kept in an
			// ExponentiationField.
			return new ExponentiationField(x, exponent);
		}

		/// <summary>
		/// Computes the exponentiation of the values within a spatial data structure to a certain exponent.
		/// </summary>
		/// <param name="x">The base of the exponentiation.</param>
		/// <param name="exponent">The exponent of the exponentiation.</param>
		/// <returns>The numerical value to the power of the exponent.</returns>
		[Function(Binary.Pow)]
		public static Field Pow(Field x, Field exponent)
		{
			// Both base and exponent are fields, kept together in one ExponentiationField.
			return new ExponentiationField(x, exponent);
		}

		#endregion

		#endregion

		#region Helper

		/// <summary>
		/// Computes the floor of an <see cref="int"/>, which is the number itself.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number, which is the number itself.</returns>
		[Function(Unary.Floor)]
		public static int Floor(int x)
		{
			// Whole-number types have no fractional part, so the value is its own floor.
			return x;
		}

		/// <summary>
		/// Computes the floor of a <see cref="BigInteger"/>, which is the number itself.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number, which is the number itself.</returns>
		[Function(Unary.Floor)]
		public static BigInteger Floor(BigInteger x)
		{
			// A BigInteger has no fractional part, so it is returned unchanged.
			return x;
		}

		/// <summary>
		/// Computes the floor of a <see cref="double"/>.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static double Floor(double x)
		{
			// Math.Floor rounds toward negative infinity, not toward zero, so -1.2 becomes -2.
			return Math.Floor(x);
		}

		/// <summary>
		/// Computes the floor of an <see cref="Angle"/>, which is defined by taking the floor of the value in the unit of the angle's kind.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static Angle Floor(Angle x)
		{
			// The floor is taken of the number in the angle's own unit, so the same angle floors
			// differently by kind. 1.5 turns floors to 1 turn (360 degrees), while 540 degrees
			// stays 540.
			switch (x.Kind)
			{
				case AngleKind.Radian:
				case AngleKind.Spread:
				{
					return Angle.FromRadians(Floor(x.Radians));
				}
				case AngleKind.Turn:
				{
					return Angle.FromTurns(Floor(x.Turns));
				}
				default:
				{
					return Angle.FromDegrees(Floor(x.Degrees));
				}
			}
		}

		/// <summary>
		/// Computes the floor of a <see cref="Complex"/>, which is defined by taking the floor of the real and imaginary values separately.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static Complex Floor(Complex x)
		{
			// The real and imaginary parts are floored separately. 2.7 - 1.2i becomes 2 - 2i.
			return new Complex(Floor(x.Real), Floor(x.Imaginary));
		}

		/// <summary>
		/// Computes the floor of an <see cref="Interval"/>, which is defined by taking the floor of the endpoints separately.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static Interval Floor(Interval x)
		{
			// Each endpoint is floored separately. (1.5, -0.5) becomes (1, -1).
			return new Interval(Floor(x.T0), Floor(x.T1));
		}

		/// <summary>
		/// Computes the floor of a <see cref="Point3d"/>, which is defined by taking the floor of the X, Y, and Z coordinates separately.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static Point3d Floor(Point3d x)
		{
			// Each coordinate is floored separately. (1.9, -0.1, 2) becomes (1, -1, 2).
			return new Point3d(Floor(x.X), Floor(x.Y), Floor(x.Z));
		}

		/// <summary>
		/// Computes the floor of a <see cref="Vector3d"/>, which is defined by taking the floor of the X, Y, and Z coordinates separately.
		/// </summary>
		/// <param name="x">The value to compute the floor from.</param>
		/// <returns>Floor of the number.</returns>
		[Function(Unary.Floor)]
		public static Vector3d Floor(Vector3d x)
		{
			return new Vector3d(Floor(x.X), Floor(x.Y), Floor(x.Z));
		}

		/// <summary>
		/// Computes the floor of the result of a function evaluation.
		/// </summary>
		/// <param name="x">The function to compute the floor of.</param>
		/// <returns>Floor of the function.</returns>
		[Function(Unary.Floor)]
		public static Functions.Function Floor(Functions.Function x)
		{
			// No value is computed here. x is wrapped together with Unary.Floor.
			return new UnaryArithmeticFunction(x, Unary.Floor);
		}

		/// <summary>
		/// Computes the floor of the values within a spatial data structure.
		/// </summary>
		/// <param name="x">The spatial data structure to compute the floor of.</param>
		/// <returns>Floor of the field.</returns>
		[Function(Unary.Floor)]
		public static Field Floor(Field x)
		{
			return new UnaryArithmeticField(x, Unary.Floor);
		}

		#endregion

	}
}
