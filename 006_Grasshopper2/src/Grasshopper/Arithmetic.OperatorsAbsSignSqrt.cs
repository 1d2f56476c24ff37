/*
 * Implements part of the static Arithmetic class: pairwise subtraction, multiplication and
 * division over data trees, format strings for operations and functions, and typed overloads for
 * operators and for the abs, sign and sqrt functions. The three tree methods test the runtime
 * element types of both trees. Known pairs get a typed lambda passed to Garden.PairWiseOp. Every
 * other pair falls back to Arithmetic.Apply with the matching Operation. The overloads are tagged
 * with Operator or Function attributes naming what they implement, and they cover int, BigInteger,
 * double, Interval, TimeSpan, Angle, Complex, points, vectors, functions and fields.
 */
using System;
using System.Numerics;
using Rhino.Geometry;

using Grasshopper.Data;

using Grasshopper.Types;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Fields;

using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Fields.Standard;

using Grasshopper.Types.Numeric;
using Num = Grasshopper.Types.Numeric;

namespace Grasshopper
{
    public static partial class Arithmetic
    {

        #region Binary Python Operators

        /// <summary>
        /// Each inner switch only returns on a matched pair, and a break drops to the generic call
        /// at the end. Int minus Vector3d and vector minus point, for example, reach
        /// Arithmetic.Apply instead of a typed lambda.
        /// </summary>
        static ITree SubTrees(ITree a, ITree b)
        {
            switch (a)
            {
                case Tree<int> ai:

                    switch (b)
                    {
                        // The lambda receives two ints, so this is C# int subtraction and not the
                        // BigInteger-returning Sub(int, int) overload further down.
                        case Tree<int> bi: return Garden.PairWiseOp(ai, bi, (x, y) => x - y);
                        case Tree<double> bd: return Garden.PairWiseOp(ai, bd, (x, y) => x - y);
                    }
                    break;
                case Tree<double> ad:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ad, bi, (x, y) => x - y);
                        case Tree<double> bd: return Garden.PairWiseOp(ad, bd, (x, y) => x - y);
                    }
                    break;
                case Tree<Vector3d> av:

                    switch (b)
                    {
                        case Tree<Vector3d> bv: return Garden.PairWiseOp(av, bv, (x, y) => x - y);
                    }
                    break;
                case Tree<Point3d> ap:

                    switch (b)
                    {
                        // In RhinoCommon a point minus a point gives a Vector3d, while a point
                        // minus a vector gives a Point3d, so the two cases build trees of
                        // different element types.
                        case Tree<Point3d> bp: return Garden.PairWiseOp(ap, bp, (x, y) => x - y);
                        case Tree<Vector3d> bv: return Garden.PairWiseOp(ap, bv, (x, y) => x - y);
                    }
                    break;
            }

            // Each element pair is handed over untyped, and Arithmetic.Apply picks an
            // implementation for Operation.Sub at runtime.
            return Garden.PairWiseOp(a, b, (x, y) => Arithmetic.Apply(Operation.Sub, x, y));
        }

        /// <summary>
        /// Scalars may multiply points and vectors in either order. A point can only be scaled by
        /// an int or a double; multiplying a point by a vector or another point takes the generic
        /// path.
        /// </summary>
        static ITree MulTrees(ITree a, ITree b)
        {
            switch (a)
            {
                case Tree<int> ai:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ai, bi, (x, y) => x * y);
                        case Tree<double> bd: return Garden.PairWiseOp(ai, bd, (x, y) => x * y);
                        case Tree<Point3d> bp: return Garden.PairWiseOp(ai, bp, (x, y) => x * y);
                        case Tree<Vector3d> bv: return Garden.PairWiseOp(ai, bv, (x, y) => x * y);
                    }
                    break;
                case Tree<double> ad:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ad, bi, (x, y) => x * y);
                        case Tree<double> bd: return Garden.PairWiseOp(ad, bd, (x, y) => x * y);
                        case Tree<Point3d> bp: return Garden.PairWiseOp(ad, bp, (x, y) => x * y);
                        case Tree<Vector3d> bv: return Garden.PairWiseOp(ad, bv, (x, y) => x * y);
                    }
                    break;
                case Tree<Vector3d> av:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(av, bi, (x, y) => x * y);
                        case Tree<double> bd: return Garden.PairWiseOp(av, bd, (x, y) => x * y);
                        // RhinoCommon's Vector3d times Vector3d is the dot product, so each pair
                        // yields a double: (1,2,3) and (4,5,6) give 32.
                        case Tree<Vector3d> bv: return Garden.PairWiseOp(av, bv, (x, y) => x * y);
                    }
                    break;
                case Tree<Point3d> ap:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ap, bi, (x, y) => x * y);
                        case Tree<double> bd: return Garden.PairWiseOp(ap, bd, (x, y) => x * y);
                    }
                    break;
            }

            // The fallback for multiplication covers the pairs not matched above, such as Interval
            // or TimeSpan trees.
            return Garden.PairWiseOp(a, b, (x, y) => Arithmetic.Apply(Operation.Mul, x, y));
        }

        /// <summary>
        /// Vectors and points are only divided by scalars here. A scalar divided by a vector or
        /// point goes to the generic path.
        /// </summary>
        static ITree DivTrees(ITree a, ITree b)
        {
            switch (a)
            {
                case Tree<int> ai:

                    switch (b)
                    {
                        // Both operands are int here, so x is converted to double first: 7 / 2
                        // gives 3.5, matching Div(int, int) below.
                        case Tree<int> bi: return Garden.PairWiseOp(ai, bi, (x, y) => (double)x / y);
                        // The int is promoted to double, so 7 divided by 2.0 gives 3.5.
                        case Tree<double> bd: return Garden.PairWiseOp(ai, bd, (x, y) => x / y);
                    }
                    break;
                case Tree<double> ad:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ad, bi, (x, y) => x / y);
                        case Tree<double> bd: return Garden.PairWiseOp(ad, bd, (x, y) => x / y);
                    }
                    break;
                case Tree<Vector3d> av:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(av, bi, (x, y) => x / y);
                        case Tree<double> bd: return Garden.PairWiseOp(av, bd, (x, y) => x / y);
                    }
                    break;
                case Tree<Point3d> ap:

                    switch (b)
                    {
                        case Tree<int> bi: return Garden.PairWiseOp(ap, bi, (x, y) => x / y);
                        case Tree<double> bd: return Garden.PairWiseOp(ap, bd, (x, y) => x / y);
                    }
                    break;
            }

            return Garden.PairWiseOp(a, b, (x, y) => Arithmetic.Apply(Operation.Div, x, y));
        }

        #endregion

        #region Operation and function names

        /// <summary>
        /// The strings are composite format templates where {0} and {1} take the operand text: Add
        /// with "a" and "b" formats to "a + b". Any operation not listed yields the "??" template.
        /// </summary>
        public static string Format(Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return "{0} + {1}";

                case Operation.Sub:
                    return "{0} - {1}";

                case Operation.Mul:
                    return "{0} * {1}";

                case Operation.Div:
                    return "{0} / {1}";

                default:
                    return "{0} ?? {1}";
            }
        }

        /// <summary>
        /// The enum member name is used as the function name, so Unary.Abs gives "Abs({0})".
        /// </summary>
        public static string Format(Unary fn)
        {
            return fn.ToString() + "({0})";
        }

        public static string Format(Binary fn)
        {
            return fn.ToString() + "({0}, {1})";
        }

        public static string Format(Ternary fn)
        {
            return fn.ToString() + "({0}, {1}, {2})";
        }

        #endregion

        #region Operators

        /// <summary>
        /// Widening to BigInteger before adding keeps the sum exact past the int range:
        /// int.MaxValue plus 1 gives 2147483648 rather than wrapping.
        /// </summary>
        [Operator(Operation.Add)]
        public static BigInteger Add(int a, int b)
        {
            return new BigInteger(a) + b;
        }

        [Operator(Operation.Sub)]
        public static BigInteger Sub(int a, int b)
        {
            return new BigInteger(a) - b;
        }

        /// <summary>
        /// When a BigInteger is mixed with a double, it is converted to double first, so very large
        /// values lose precision, and values beyond double range become infinity.
        /// </summary>
        [Operator(Operation.Add)]
        public static double Add(double a, BigInteger b)
        {
            return a + (double)b;
        }

        [Operator(Operation.Add)]
        public static double Add(BigInteger a, double b)
        {
            return (double)a + b;
        }

        [Operator(Operation.Sub)]
        public static double Sub(double a, BigInteger b)
        {
            return a - (double)b;
        }

        [Operator(Operation.Sub)]
        public static double Sub(BigInteger a, double b)
        {
            return (double)a - b;
        }

        /// <summary>
        /// The endpoints are combined one by one without reordering: [1,2] plus [10,20] gives
        /// [11,22].
        /// </summary>
        [Operator(Operation.Add)]
        public static Interval Add(Interval a, Interval b)
        {
            return new Interval(a.T0 + b.T0, a.T1 + b.T1);
        }

        /// <summary>
        /// Endpoint-wise subtraction can leave T0 above T1: [0,1] minus [0,5] gives [0,-4].
        /// </summary>
        [Operator(Operation.Sub)]
        public static Interval Sub(Interval a, Interval b)
        {
            return new Interval(a.T0 - b.T0, a.T1 - b.T1);
        }

        [Operator(Operation.Mul)]
        public static BigInteger Mul(int a, int b)
        {
            return new BigInteger(a) * b;
        }

        /// <summary>
        /// Dividing as doubles means a zero divisor gives infinity or NaN (1/0 is +Infinity, 0/0 is
        /// NaN) instead of throwing.
        /// </summary>
        [Operator(Operation.Div)]
        public static double Div(int a, int b)
        {
            return (double)a / b;
        }

        [Operator(Operation.Mul)]
        public static double Mul(double a, BigInteger b)
        {
            return a * (double)b;
        }

        [Operator(Operation.Div)]
        public static double Div(double a, BigInteger b)
        {
            return a / (double)b;
        }

        [Operator(Operation.Div)]
        public static double Div(BigInteger a, double b)
        {
            return (double)a / b;
        }

        [Operator(Operation.Mul)]
        public static Interval Mul(Interval a, int b)
        {
            return new Interval(a.T0 * b, a.T1 * b);
        }

        /// <summary>
        /// The reversed operand order delegates to the Interval-first overload, so both orders
        /// share one body.
        /// </summary>
        [Operator(Operation.Mul)]
        public static Interval Mul(int a, Interval b)
        {
            return Mul(b, a);
        }

        [Operator(Operation.Mul)]
        public static Interval Mul(Interval a, double b)
        {
            return new Interval(a.T0 * b, a.T1 * b);
        }

        [Operator(Operation.Mul)]
        public static Interval Mul(double a, Interval b)
        {
            return Mul(b, a);
        }

        /// <summary>
        /// Endpoints are multiplied pairwise: [1,2] times [3,4] gives [3,8].
        /// </summary>
        [Operator(Operation.Mul)]
        public static Interval Mul(Interval a, Interval b)
        {
            return new Interval(a.T0 * b.T0, a.T1 * b.T1);
        }

        [Operator(Operation.Div)]
        public static Interval Div(Interval a, Interval b)
        {
            return new Interval(a.T0 / b.T0, a.T1 / b.T1);
        }

        /// <summary>
        /// T0 and T1 are doubles, so this is floating division, and a zero divisor gives infinite
        /// endpoints.
        /// </summary>
        [Operator(Operation.Div)]
        public static Interval Div(Interval a, int b)
        {
            return new Interval(a.T0 / b, a.T1 / b);
        }

        /// <summary>
        /// The int is divided by each endpoint in turn, so the order can flip: 6 divided by [2,3]
        /// gives [3,2].
        /// </summary>
        [Operator(Operation.Div)]
        public static Interval Div(int a, Interval b)
        {
            return new Interval(a / b.T0, a / b.T1);
        }

        [Operator(Operation.Div)]
        public static Interval Div(Interval a, double b)
        {
            return new Interval(a.T0 / b, a.T1 / b);
        }

        [Operator(Operation.Div)]
        public static Interval Div(double a, Interval b)
        {
            return new Interval(a / b.T0, a / b.T1);
        }

        /// <summary>
        /// The scaling works on the tick count: two hours times 3 gives six hours.
        /// </summary>
        [Operator(Operation.Mul)]
        public static TimeSpan Multiplication(TimeSpan a, int b)
        {
            return new TimeSpan(a.Ticks * b);
        }

        [Operator(Operation.Mul)]
        public static TimeSpan Multiplication(int a, TimeSpan b)
        {
            return new TimeSpan(a * b.Ticks);
        }

        /// <summary>
        /// The product is a double, and the cast to long truncates any fractional tick toward zero.
        /// </summary>
        [Operator(Operation.Mul)]
        public static TimeSpan Multiplication(TimeSpan a, double b)
        {
            return new TimeSpan((long)(a.Ticks * b));
        }

        [Operator(Operation.Mul)]
        public static TimeSpan Multiplication(double a, TimeSpan b)
        {
            return new TimeSpan((long)(a * b.Ticks));
        }

        /// <summary>
        /// This is integer division of ticks, so the remainder is dropped, and a zero divisor
        /// throws DivideByZeroException.
        /// </summary>
        [Operator(Operation.Div)]
        public static TimeSpan Division(TimeSpan a, int b)
        {
            return new TimeSpan(a.Ticks / b);
        }

        /// <summary>
        /// The quotient is truncated toward zero by the cast to long ticks.
        /// </summary>
        [Operator(Operation.Div)]
        public static TimeSpan Division(TimeSpan a, double b)
        {
            return new TimeSpan((long)(a.Ticks / b));
        }

        #endregion

        #region Functions

        #region abs

        /// <summary>
        /// Math.Abs(int.MinValue) throws OverflowException because the positive value does not fit
        /// in an int.
        /// </summary>
        [Function(Unary.Abs)]
        public static int Abs(int x)
        {
            return Math.Abs(x);
        }

        [Function(Unary.Abs)]
        public static BigInteger Abs(BigInteger x)
        {
            return BigInteger.Abs(x);
        }

        [Function(Unary.Abs)]
        public static double Abs(double x)
        {
            return Math.Abs(x);
        }

        /// <summary>
        /// The result is rebuilt through a constructor that matches the input's kind. Degree and
        /// grade share FromDegrees, radian and spread share FromRadians, and any unlisted kind
        /// falls back to degrees.
        /// </summary>
        [Function(Unary.Abs)]
        public static Angle Abs(Angle x)
        {
            switch (x.Kind)
            {
                case Num.AngleKind.Degree:
                case Num.AngleKind.Grade:
                    return Angle.FromDegrees(Math.Abs(x.Degrees));

                case Num.AngleKind.Seximal:
                    return Angle.FromSeximal(Math.Abs(x.Degrees));

                case Num.AngleKind.Radian:
                case Num.AngleKind.Spread:
                    return Angle.FromRadians(Math.Abs(x.Radians));

                case Num.AngleKind.Turn:
                    return Angle.FromTurns(Math.Abs(x.Turns));
            }

            return Angle.FromDegrees(Math.Abs(x.Degrees));
        }

        /// <summary>
        /// This returns the magnitude as a double, not a Complex: 3+4i gives 5.
        /// </summary>
        [Function(Unary.Abs)]
        public static double Abs(Complex x)
        {
            return Complex.Abs(x);
        }

        /// <summary>
        /// Each endpoint is made absolute on its own: [-3,2] gives [3,2].
        /// </summary>
        [Function(Unary.Abs)]
        public static Interval Abs(Interval x)
        {
            return new Interval(Math.Abs(x.T0), Math.Abs(x.T1));
        }

        [Function(Unary.Abs)]
        public static Point3d Abs(Point3d x)
        {
            return new Point3d(Math.Abs(x.X), Math.Abs(x.Y), Math.Abs(x.Z));
        }

        [Function(Unary.Abs)]
        public static Vector3d Abs(Vector3d x)
        {
            return new Vector3d(Math.Abs(x.X), Math.Abs(x.Y), Math.Abs(x.Z));
        }

        /// <summary>
        /// Constant inputs are simplified. A ScalarFunction is sampled at 0, and a LinearFunction
        /// with A equal to 0 is treated as the constant B. A non-negative constant is returned
        /// unchanged; a negative one is returned as a double, which needs an implicit conversion to
        /// Function. All other functions are wrapped in an AbsoluteFunction.
        /// </summary>
        [Function(Unary.Abs)]
        public static Function Abs(Function x)
        {
            if (x is ScalarFunction f)
            {
                double y = f.Y(0.0);
                if (y >= 0.0) return f;
                return Math.Abs(y);
            }

            if (x is LinearFunction lf)
            {
                if (lf.A.Equals(0.0))
                {
                    if (lf.B >= 0.0) return lf;
                    return Math.Abs(lf.B);
                }
            }

            return new AbsoluteFunction(x, 0.0);
        }

        /// <summary>
        /// Constant scalar and vector fields are simplified in the same way as constant functions.
        /// Only other fields are wrapped in an AbsoluteField.
        /// </summary>
        [Function(Unary.Abs)]
        public static Field Abs(Field x)
        {
            if (x is ConstantScalarField cf)
            {
                if (cf.Constant >= 0.0) return cf;
                return Math.Abs(cf.Constant);
            }

            if (x is ConstantVectorField vf)
            {
                // The unbraced nested ifs act as one conjunction: the field comes back unchanged
                // only when X, Y and Z are all non-negative. Otherwise the component-wise Abs of
                // the vector is returned.
                if (vf.Constant.X >= 0.0)
                if (vf.Constant.Y >= 0.0)
                if (vf.Constant.Z >= 0.0) return vf;

                return Abs(vf.Constant);
            }

            return new AbsoluteField(x);
        }

        #endregion

        #region sign

        [Function(Unary.Sign)]
        public static int Sign(int x)
        {
            return Math.Sign(x);
        }

        /// <summary>
        /// The result is -1, 0 or 1, matching what Math.Sign gives for the other numeric types.
        /// </summary>
        [Function(Unary.Sign)]
        public static int Sign(BigInteger x)
        {
            if (x == BigInteger.Zero) return 0;
            if (x > 0) return 1;
            return -1;
        }

        /// <summary>
        /// Math.Sign throws ArithmeticException for NaN.
        /// </summary>
        [Function(Unary.Sign)]
        public static int Sign(double x)
        {
            return Math.Sign(x);
        }

        [Function(Unary.Sign)]
        public static int Sign(Angle x)
        {
            return Math.Sign(x.Degrees);
        }

        /// <summary>
        /// Interval.Length is T1 minus T0, so [2,5] gives 1, [5,2] gives -1 and [3,3] gives 0.
        /// </summary>
        [Function(Unary.Sign)]
        public static int Sign(Interval x)
        {
            return Math.Sign(x.Length);
        }

        /// <summary>
        /// Only the real part is used: -2+5i gives -1.
        /// </summary>
        [Function(Unary.Sign)]
        public static int Sign(Complex x)
        {
            return Math.Sign(x.Real);
        }

        /// <summary>
        /// Only the Z coordinate decides the result, here and for vectors below.
        /// </summary>
        [Function(Unary.Sign)]
        public static int Sign(Point3d x)
        {
            return Math.Sign(x.Z);
        }

        [Function(Unary.Sign)]
        public static int Sign(Vector3d x)
        {
            return Math.Sign(x.Z);
        }

        /// <summary>
        /// Unlike Abs, constant functions and fields are not simplified; the input is always
        /// wrapped.
        /// </summary>
        [Function(Unary.Sign)]
        public static Function Sign(Function x)
        {
            return new SignFunction(x);
        }

        [Function(Unary.Sign)]
        public static Field Sign(Field x)
        {
            return new SignField(x);
        }

        #endregion

        #region sqrt

        /// <summary>
        /// A negative input gives NaN, not an exception.
        /// </summary>
        [Function(Unary.Sqrt)]
        public static double Sqrt(int x)
        {
            return Math.Sqrt(x);
        }

        /// <summary>
        /// Goes through the double overload, so values beyond double range give infinity.
        /// </summary>
        [Function(Unary.Sqrt)]
        public static double Sqrt(BigInteger x)
        {
            return Sqrt((double)x);
        }

        [Function(Unary.Sqrt)]
        public static double Sqrt(double x)
        {
            return Math.Sqrt(x);
        }

        /// <summary>
        /// The root is taken of the number in the angle's own unit, so the result depends on the
        /// unit: 100 degrees gives 10 degrees, and 4 radians gives 2 radians. Any kind other than
        /// radian, spread and turn is computed in degrees.
        /// </summary>
        [Function(Unary.Sqrt)]
        public static Angle Sqrt(Angle x)
        {
            switch (x.Kind)
            {
                case Num.AngleKind.Radian:
                case Num.AngleKind.Spread:
                    return Angle.FromRadians(Sqrt(x.Radians));

                case Num.AngleKind.Turn:
                    return Angle.FromTurns(Sqrt(x.Turns));
            }

            return Angle.FromDegrees(Sqrt(x.Degrees));
        }

        /// <summary>
        /// Endpoints are rooted one at a time, so a negative endpoint becomes NaN.
        /// </summary>
        [Function(Unary.Sqrt)]
        public static Interval Sqrt(Interval x)
        {
            return new Interval(Sqrt(x.T0), Sqrt(x.T1));
        }

        /// <summary>
        /// Complex.Sqrt returns the principal root, so -4 gives 2i.
        /// </summary>
        [Function(Unary.Sqrt)]
        public static Complex Sqrt(Complex x)
        {
            return Complex.Sqrt(x);
        }

        #endregion

        #endregion
    }
}
