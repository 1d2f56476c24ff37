/*
 * Supplies Ceiling, Truncate, the six trigonometric functions and their six inverses, plus a
 * binary Min, for each numeric and geometric type the arithmetic layer handles; every method
 * carries a Function attribute naming its unary or binary operator. Scalar overloads call
 * System.Math, System.Numerics.Complex or the MathNet.Numerics Trig class. Rounding of Complex,
 * Interval, Point3d and Vector3d applies the double overload to each part, and trigonometry of an
 * Interval maps its two endpoints. Angle inputs are reduced to a number in one unit first, and
 * inverse results come back as radian-based Angle values. Function and Field inputs are wrapped
 * with the operator tag rather than evaluated.
 */
using System.Linq;
using System.Numerics;

using Grasshopper.Types.Fields;
using Grasshopper.Types.Fields.Standard;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Numeric;

using MathNet.Numerics;

using Rhino.Geometry;

using Function = Grasshopper.Types.Functions.Function;
using Field = Grasshopper.Types.Fields.Field;
using Angle = Grasshopper.Types.Numeric.Angle;
using Point3d = Rhino.Geometry.Point3d;
using Interval = Rhino.Geometry.Interval;
using Vector3d = Rhino.Geometry.Vector3d;
// ReSharper disable UseDeconstruction

namespace Grasshopper
{
  public static partial class Arithmetic
  {
    /// <summary>
    /// Integers are already whole numbers, so the ceiling is the input itself, with no detour
    /// through double.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static int Ceiling(int x) => x;

    /// <summary>
    /// Returning the BigInteger unchanged keeps every digit; a round trip through double could not
    /// hold a large value exactly.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static BigInteger Ceiling(BigInteger x) => x;

    /// <summary>
    /// Rounds toward positive infinity: 2.1 gives 3 and -2.9 gives -2.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static double Ceiling(double x) => System.Math.Ceiling(x);

    /// <summary>
    /// Rounds in the unit chosen by the angle's kind, so the result depends on kind: 1.5 radians of
    /// kind Radian becomes 2 radians, while the same angle taken by the default branch reads about
    /// 85.94 degrees and becomes 86 degrees.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Angle Ceiling(Angle x)
    {
      switch (x.Kind)
      {
        // Spread shares the radian branch, so a Spread angle is rounded on its radian value and
        // rebuilt from radians.
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Ceiling(x.Radians));
        // A Turn angle is rounded in whole turns, so 0.3 turns becomes 1 turn.
        case AngleKind.Turn: return Angle.FromTurns(Ceiling(x.Turns));
        // Every kind not listed above is rounded in degrees.
        default: return Angle.FromDegrees(Ceiling(x.Degrees));
      }
    }

    /// <summary>
    /// Real and imaginary parts are rounded independently through the double overload, so 1.2 -
    /// 3.7i becomes 2 - 3i.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Complex Ceiling(Complex x) => new Complex(Ceiling(x.Real), Ceiling(x.Imaginary));

    /// <summary>
    /// Each endpoint is rounded on its own; ceiling never lowers a value, so [0.2, 4.5] becomes [1,
    /// 5] and endpoint order is kept.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Interval Ceiling(Interval x) => new Interval(Ceiling(x.T0), Ceiling(x.T1));

    /// <summary>
    /// Each coordinate is rounded up separately, moving the point to the nearest integer lattice
    /// point at or above it on every axis.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Point3d Ceiling(Point3d x) => new Point3d(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));

    /// <summary>
    /// Same per-component rounding as the point overload, so length and direction can change: (0.1,
    /// 0.1, 0) becomes (1, 1, 0).
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Vector3d Ceiling(Vector3d x) => new Vector3d(Ceiling(x.X), Ceiling(x.Y), Ceiling(x.Z));

    /// <summary>
    /// Nothing is computed here; the input is paired with the Ceiling tag in a new
    /// UnaryArithmeticFunction.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Function Ceiling(Function x) => new UnaryArithmeticFunction(x, Unary.Ceiling);

    /// <summary>
    /// Returns a wrapper pairing the field with the Ceiling tag instead of sampling the field.
    /// </summary>
    [Function(Unary.Ceiling)] ///////////////////////////////////
    
    public static Field Ceiling(Field x) => new UnaryArithmeticField(x, Unary.Ceiling);
    
    /// <summary>
    /// Truncating an integer is the identity, as with Ceiling.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static int Truncate(int x) => x;

    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static BigInteger Truncate(BigInteger x) => x;

    /// <summary>
    /// Drops the fractional part, rounding toward zero: 2.7 gives 2 and -2.7 gives -2, where
    /// Ceiling gives 3 and -2.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static double Truncate(double x) => System.Math.Truncate(x);

    /// <summary>
    /// Uses the same kind-based unit choice as the Ceiling overload but rounds toward zero: 1.5
    /// radians of kind Radian becomes 1 radian, and -0.3 turns of kind Turn becomes 0 turns.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Angle Truncate(Angle x)
    {
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Truncate(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Truncate(x.Turns));
        default: return Angle.FromDegrees(Truncate(x.Degrees));
      }
    }

    /// <summary>
    /// Both parts are truncated toward zero separately, so -1.8 + 2.9i becomes -1 + 2i.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Complex Truncate(Complex x) => new Complex(Truncate(x.Real), Truncate(x.Imaginary));

    /// <summary>
    /// Each endpoint is truncated separately; an interval spanning zero such as [-0.5, 0.5]
    /// collapses to [0, 0].
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Interval Truncate(Interval x) => new Interval(Truncate(x.T0), Truncate(x.T1));

    /// <summary>
    /// Truncating every coordinate pulls the point toward the origin on each axis.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Point3d Truncate(Point3d x) => new Point3d(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));

    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Vector3d Truncate(Vector3d x) => new Vector3d(Truncate(x.X), Truncate(x.Y), Truncate(x.Z));

    /// <summary>
    /// Wraps the function with the Truncate tag; no values are computed here.
    /// </summary>
    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Function Truncate(Function x) => new UnaryArithmeticFunction(x, Unary.Truncate);

    [Function(Unary.Truncate)] ///////////////////////////////////
    
    public static Field Truncate(Field x) => new UnaryArithmeticField(x, Unary.Truncate);
    
    /// <summary>
    /// The int is widened to double and read as radians; Tan(1) is about 1.557.
    /// </summary>
    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static double Tan(int x) => System.Math.Tan(x);

    /// <summary>
    /// The explicit cast to double rounds large values, and values beyond the double range become
    /// infinity, for which System.Math.Tan gives NaN.
    /// </summary>
    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static double Tan(BigInteger x) => System.Math.Tan((double)x);

    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static double Tan(double x) => System.Math.Tan(x);

    /// <summary>
    /// Angle overloads read the radian value whatever the angle's kind, so callers need no unit
    /// conversion.
    /// </summary>
    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static double Tan(Angle x) => Tan(x.Radians);

    /// <summary>
    /// Goes through System.Numerics Complex because complex tangent mixes real and imaginary parts
    /// and cannot be done per part.
    /// </summary>
    [Function(Unary.Tan)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Tan(Complex x) => Complex.Tan(x);

    /// <summary>
    /// Built from the two endpoint images alone: Tan of [0, 1] gives [0, about 1.557].
    /// </summary>
    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static Interval Tan(Interval x) => new Interval(Tan(x.T0), Tan(x.T1));

    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static Function Tan(Function x) => new UnaryArithmeticFunction(x, Unary.Tan);

    [Function(Unary.Tan)] ///////////////////////////////////
    
    public static Field Tan(Field x) => new UnaryArithmeticField(x, Unary.Tan);

    /// <summary>
    /// Integer input is read as radians; Sin(1) is about 0.841.
    /// </summary>
    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static double Sin(int x) => System.Math.Sin(x);

    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static double Sin(BigInteger x) => System.Math.Sin((double)x);

    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static double Sin(double x) => System.Math.Sin(x);

    /// <summary>
    /// Uses the radian value regardless of kind, as the Tan overload does.
    /// </summary>
    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static double Sin(Angle x) => Sin(x.Radians);

    [Function(Unary.Sin)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Sin(Complex x) => Complex.Sin(x);

    /// <summary>
    /// Built from the two endpoint images alone, so Sin of [0, π] gives approximately [0, 0].
    /// </summary>
    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static Interval Sin(Interval x) => new Interval(Sin(x.T0), Sin(x.T1));

    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static Function Sin(Function x) => new UnaryArithmeticFunction(x, Unary.Sin);

    [Function(Unary.Sin)] ///////////////////////////////////
    
    public static Field Sin(Field x) => new UnaryArithmeticField(x, Unary.Sin);

    /// <summary>
    /// Integer input is read as radians; Cos(0) is 1.
    /// </summary>
    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static double Cos(int x) => System.Math.Cos(x);

    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static double Cos(BigInteger x) => System.Math.Cos((double)x);

    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static double Cos(double x) => System.Math.Cos(x);

    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static double Cos(Angle x) => Cos(x.Radians);

    [Function(Unary.Cos)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Cos(Complex x) => Complex.Cos(x);

    /// <summary>
    /// Endpoints are mapped in input order, so Cos of [0, π] gives [1, -1], a decreasing interval.
    /// </summary>
    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static Interval Cos(Interval x) => new Interval(Cos(x.T0), Cos(x.T1));

    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static Function Cos(Function x) => new UnaryArithmeticFunction(x, Unary.Cos);

    [Function(Unary.Cos)] ///////////////////////////////////
    
    public static Field Cos(Field x) => new UnaryArithmeticField(x, Unary.Cos);

    /// <summary>
    /// Cotangent, the reciprocal of tangent, from MathNet.Numerics Trig; Cot(1) is about 0.642.
    /// </summary>
    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static double Cot(int x) => Trig.Cot(x);

    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static double Cot(BigInteger x) => Trig.Cot((double)x);

    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static double Cot(double x) => Trig.Cot(x);

    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static double Cot(Angle x) => Cot(x.Radians);

    /// <summary>
    /// System.Numerics Complex has no cotangent, so the Trig implementation is used.
    /// </summary>
    [Function(Unary.Cot)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Cot(Complex x) => Trig.Cot(x);

    /// <summary>
    /// Endpoint images only, through the double overload.
    /// </summary>
    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static Interval Cot(Interval x) => new Interval(Cot(x.T0), Cot(x.T1));

    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static Function Cot(Function x) => new UnaryArithmeticFunction(x, Unary.Cot);

    [Function(Unary.Cot)] ///////////////////////////////////
    
    public static Field Cot(Field x) => new UnaryArithmeticField(x, Unary.Cot);

    /// <summary>
    /// Secant, the reciprocal of cosine, from Trig; Sec(0) is 1.
    /// </summary>
    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static double Sec(int x) => Trig.Sec(x);

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static double Sec(BigInteger x) => Trig.Sec((double)x);

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static double Sec(double x) => Trig.Sec(x);

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static double Sec(Angle x) => Sec(x.Radians);

    /// <summary>
    /// System.Numerics Complex has no secant, so Trig supplies it.
    /// </summary>
    [Function(Unary.Sec)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Sec(Complex x) => Trig.Sec(x);

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static Interval Sec(Interval x) => new Interval(Sec(x.T0), Sec(x.T1));

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static Function Sec(Function x) => new UnaryArithmeticFunction(x, Unary.Sec);

    [Function(Unary.Sec)] ///////////////////////////////////
    
    public static Field Sec(Field x) => new UnaryArithmeticField(x, Unary.Sec);

    /// <summary>
    /// Cosecant, the reciprocal of sine, from Trig; Csc(1) is about 1.188.
    /// </summary>
    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static double Csc(int x) => Trig.Csc(x);

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static double Csc(BigInteger x) => Trig.Csc((double)x);

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static double Csc(double x) => Trig.Csc(x);

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static double Csc(Angle x) => Csc(x.Radians);

    /// <summary>
    /// System.Numerics Complex has no cosecant, so Trig supplies it.
    /// </summary>
    [Function(Unary.Csc)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Csc(Complex x) => Trig.Csc(x);

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static Interval Csc(Interval x) => new Interval(Csc(x.T0), Csc(x.T1));

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static Function Csc(Function x) => new UnaryArithmeticFunction(x, Unary.Csc);

    [Function(Unary.Csc)] ///////////////////////////////////
    
    public static Field Csc(Field x) => new UnaryArithmeticField(x, Unary.Csc);

    /// <summary>
    /// Inverse functions return an Angle built from radians: Atan(1) gives π/4, about 0.785
    /// radians.
    /// </summary>
    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Angle Atan(int x) => Angle.FromRadians(System.Math.Atan(x));

    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Angle Atan(BigInteger x) => Angle.FromRadians(System.Math.Atan((double)x));

    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Angle Atan(double x) => Angle.FromRadians(System.Math.Atan(x));

    /// <summary>
    /// The angle's radian value is treated as a plain number and its arctangent returned as a new
    /// angle, so an angle of 1 radian gives π/4 radians.
    /// </summary>
    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Angle Atan(Angle x) => Atan(x.Radians);

    [Function(Unary.Atan)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Atan(Complex x) => Trig.Atan(x);

    /// <summary>
    /// Unlike the scalar overloads, interval endpoints stay plain doubles in radians rather than
    /// Angle values; arctangent is increasing, so endpoint order is kept.
    /// </summary>
    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Interval Atan(Interval x) => new Interval(System.Math.Atan(x.T0), System.Math.Atan(x.T1));

    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Function Atan(Function x) => new UnaryArithmeticFunction(x, Unary.Atan);

    [Function(Unary.Atan)] ///////////////////////////////////
    
    public static Field Atan(Field x) => new UnaryArithmeticField(x, Unary.Atan);
    
    /// <summary>
    /// System.Math.Asin returns NaN outside [-1, 1], so for int input only -1, 0 and 1 give real
    /// angles; Asin(1) is π/2.
    /// </summary>
    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Angle Asin(int x) => Angle.FromRadians(System.Math.Asin(x));

    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Angle Asin(BigInteger x) => Angle.FromRadians(System.Math.Asin((double)x));

    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Angle Asin(double x) => Angle.FromRadians(System.Math.Asin(x));

    /// <summary>
    /// The radian value is used as the sine value, so only angles within [-1, 1] radians give a
    /// number.
    /// </summary>
    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Angle Asin(Angle x) => Asin(x.Radians);

    [Function(Unary.Asin)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Asin(Complex x) => Trig.Asin(x);

    /// <summary>
    /// Endpoints map to plain radian doubles; an endpoint outside [-1, 1] becomes NaN.
    /// </summary>
    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Interval Asin(Interval x) => new Interval(System.Math.Asin(x.T0), System.Math.Asin(x.T1));

    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Function Asin(Function x) => new UnaryArithmeticFunction(x, Unary.Asin);

    [Function(Unary.Asin)] ///////////////////////////////////
    
    public static Field Asin(Field x) => new UnaryArithmeticField(x, Unary.Asin);

    /// <summary>
    /// Acos(0) is π/2 and Acos(-1) is π; inputs outside [-1, 1] give NaN.
    /// </summary>
    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Angle Acos(int x) => Angle.FromRadians(System.Math.Acos(x));

    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Angle Acos(BigInteger x) => Angle.FromRadians(System.Math.Acos((double)x));

    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Angle Acos(double x) => Angle.FromRadians(System.Math.Acos(x));

    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Angle Acos(Angle x) => Acos(x.Radians);

    [Function(Unary.Acos)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Acos(Complex x) => Trig.Acos(x);

    /// <summary>
    /// Arccosine is decreasing, so [0, 1] maps to [π/2, 0], a decreasing interval.
    /// </summary>
    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Interval Acos(Interval x) => new Interval(System.Math.Acos(x.T0), System.Math.Acos(x.T1));

    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Function Acos(Function x) => new UnaryArithmeticFunction(x, Unary.Acos);

    [Function(Unary.Acos)] ///////////////////////////////////
    
    public static Field Acos(Field x) => new UnaryArithmeticField(x, Unary.Acos);
    
    /// <summary>
    /// Arccotangent from Trig, wrapped as a radian angle.
    /// </summary>
    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Angle Acot(int x) => Angle.FromRadians(Trig.Acot(x));

    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Angle Acot(BigInteger x) => Angle.FromRadians(Trig.Acot((double)x));

    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Angle Acot(double x) => Angle.FromRadians(Trig.Acot(x));

    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Angle Acot(Angle x) => Acot(x.Radians);

    [Function(Unary.Acot)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Acot(Complex x) => Trig.Acot(x);

    /// <summary>
    /// Calls Trig directly on each endpoint, leaving plain radian doubles.
    /// </summary>
    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Interval Acot(Interval x) => new Interval(Trig.Acot(x.T0), Trig.Acot(x.T1));

    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Function Acot(Function x) => new UnaryArithmeticFunction(x, Unary.Acot);

    [Function(Unary.Acot)] ///////////////////////////////////
    
    public static Field Acot(Field x) => new UnaryArithmeticField(x, Unary.Acot);

    /// <summary>
    /// Arcsecant from Trig; Asec(1) is 0, since the secant of 0 is 1.
    /// </summary>
    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Angle Asec(int x) => Angle.FromRadians(Trig.Asec(x));

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Angle Asec(BigInteger x) => Angle.FromRadians(Trig.Asec((double)x));

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Angle Asec(double x) => Angle.FromRadians(Trig.Asec(x));

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Angle Asec(Angle x) => Asec(x.Radians);

    [Function(Unary.Asec)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Asec(Complex x) => Trig.Asec(x);

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Interval Asec(Interval x) => new Interval(Trig.Asec(x.T0), Trig.Asec(x.T1));

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Function Asec(Function x) => new UnaryArithmeticFunction(x, Unary.Asec);

    [Function(Unary.Asec)] ///////////////////////////////////
    
    public static Field Asec(Field x) => new UnaryArithmeticField(x, Unary.Asec);
    
    /// <summary>
    /// Arccosecant from Trig; Acsc(1) is π/2.
    /// </summary>
    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Angle Acsc(int x) => Angle.FromRadians(Trig.Acsc(x));

    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Angle Acsc(BigInteger x) => Angle.FromRadians(Trig.Acsc((double)x));

    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Angle Acsc(double x) => Angle.FromRadians(Trig.Acsc(x));

    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Angle Acsc(Angle x) => Acsc(x.Radians);

    [Function(Unary.Acsc)] ///////////////////////////////////
    
    // ReSharper disable once InconsistentNaming
    public static Complex Acsc(Complex x) => Trig.Acsc(x);

    /// <summary>
    /// Endpoints pass straight to Trig and stay plain radian doubles.
    /// </summary>
    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Interval Acsc(Interval x) => new Interval(Trig.Acsc(x.T0), Trig.Acsc(x.T1));

    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Function Acsc(Function x) => new UnaryArithmeticFunction(x, Unary.Acsc);

    /// <summary>
    /// Wraps the field with the Acsc tag without sampling it.
    /// </summary>
    [Function(Unary.Acsc)] ///////////////////////////////////
    
    public static Field Acsc(Field x) => new UnaryArithmeticField(x, Unary.Acsc);

// ReSharper disable TooManyDeclarations

    [Function(Binary.Min)] ///////////////////////////////////
    
    public static int Min(int x, int y) => System.Math.Min(x, y);

    /// <summary>
    /// BigInteger.Min compares exactly, with none of the rounding a double comparison would bring.
    /// </summary>
    [Function(Binary.Min)] ///////////////////////////////////
    
    public static BigInteger Min(BigInteger x, BigInteger y) => BigInteger.Min(x, y);

    /// <summary>
    /// System.Math.Min returns NaN when either argument is NaN.
    /// </summary>
    [Function(Binary.Min)] ///////////////////////////////////
    
    public static double Min(double x, double y) => System.Math.Min(x, y);

    /// <summary>
    /// The BigInteger is converted to double before comparing, so the result is a double; a value
    /// beyond the double range becomes infinity first, so a huge negative BigInteger yields
    /// negative infinity.
    /// </summary>
    [Function(Binary.Min)] ///////////////////////////////////
    
    public static double Min(double x, BigInteger y) => System.Math.Min(x, (double)y);

    /// <summary>
    /// Mirror of the previous overload with the argument order swapped; the BigInteger side is
    /// converted to double the same way.
    /// </summary>
    [Function(Binary.Min)] ///////////////////////////////////
    
    public static double Min(BigInteger x, double y) => System.Math.Min((double)x, y);
// ReSharper restore TooManyDeclarations
  }
}
