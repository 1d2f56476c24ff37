/*
 * Applies math functions to every item of a data tree, and defines the scalar operator and
 * function overloads of the Arithmetic class. Each tree helper checks the runtime element type of
 * the tree. For the types it knows, it calls the typed Convert with the caller's cancellation
 * token. Any other tree goes through ConvertItems, which calls Apply with a Unary value for each
 * item. The Format methods build composite format strings that show an operation or a function
 * call. The overloads tagged with Operator or Function attributes widen integer sums, differences
 * and products to BigInteger, and convert BigInteger to double when it is mixed with doubles.
 * Interval values are combined end by end, and TimeSpan values through their tick counts.
 */
using System;
using System.Numerics;
using System.Text;
using System.Threading;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Rhino.Geometry;

namespace Grasshopper2
{
    public static partial class Arithmetic
    {
        #region infrastructure

        /// <summary>
        /// Tries double, Complex and int trees in that order, because each has a typed Convert that
        /// runs with the caller's token. The int path goes through a lambda, so the result tree
        /// takes the lambda's return type, not int.
        /// </summary>
        private static ITree AcscTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Acsc, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Acsc, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Acsc(x), token);

            // Every other element type is handled item by item through Apply. This path runs with
            // CancellationToken.None, so token does not reach it.
            return a.ConvertItems(x => Apply(Unary.Acsc, x), null, CancellationToken.None);
        }
        private static ITree AsecTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Asec, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Asec, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Asec(x), token);

            return a.ConvertItems(x => Apply(Unary.Asec, x), null, CancellationToken.None);
        }
        private static ITree AsinTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Asin, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Asin, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Asin(x), token);

            return a.ConvertItems(x => Apply(Unary.Asin, x), null, CancellationToken.None);
        }
        private static ITree AtanTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Atan, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Atan, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Atan(x), token);

            return a.ConvertItems(x => Apply(Unary.Atan, x), null, CancellationToken.None);
        }
        /// <summary>
        /// The trigonometric helpers from here to CscTree use the same three typed cases and
        /// fallback as AcscTree, each with its matching Maths function.
        /// </summary>
        private static ITree SinTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Sin, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Sin, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Sin(x), token);

            return a.ConvertItems(x => Apply(Unary.Sin, x), null, CancellationToken.None);
        }
        private static ITree CosTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Cos, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Cos, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Cos(x), token);

            return a.ConvertItems(x => Apply(Unary.Cos, x), null, CancellationToken.None);
        }
        private static ITree TanTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Tan, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Tan, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Tan(x), token);

            return a.ConvertItems(x => Apply(Unary.Tan, x), null, CancellationToken.None);
        }
        private static ITree SecTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Sec, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Sec, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Sec(x), token);

            return a.ConvertItems(x => Apply(Unary.Sec, x), null, CancellationToken.None);
        }
        private static ITree CotTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Cot, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Cot, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Cot(x), token);

            return a.ConvertItems(x => Apply(Unary.Cot, x), null, CancellationToken.None);
        }
        private static ITree CscTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Csc, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Csc, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Maths.Csc(x), token);
           
            return a.ConvertItems(x => Apply(Unary.Csc, x), null, CancellationToken.None);
        }
        /// <summary>
        /// Here the int tree is checked first and Maths.Sqrt is passed as a method group. Overload
        /// resolution for an int argument therefore decides the element type of the result.
        /// </summary>
        private static ITree SqrtTree(ITree a, CancellationToken token)
        {
            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(Maths.Sqrt, token); ;

            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Sqrt, token); ;

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Sqrt, token);

            return a.ConvertItems(x => Apply(Unary.Sqrt, x), null, CancellationToken.None);

        }
        private static ITree CbrtTree(ITree a, CancellationToken token)
        {
            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(Maths.Cbrt, token);

            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Maths.Cbrt, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Maths.Cbrt, token);

            return a.ConvertItems(x => Apply(Unary.Cbrt, x), null, CancellationToken.None);
        }
        /// <summary>
        /// Calls System.Math and Complex directly instead of Maths. In the int case each item is
        /// converted to double for Math.Exp, so 2 gives about 7.389.
        /// </summary>
        private static ITree ExpTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Math.Exp, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Complex.Exp, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Math.Exp(x), token);

            return a.ConvertItems(x => Apply(Unary.Exp, x), null, CancellationToken.None);
        }
        private static ITree LogTree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Math.Log, token);
 
            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Complex.Log, token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Math.Log(x), token);

            return a.ConvertItems(x => Apply(Unary.Log, x), null, CancellationToken.None);
        }
        private static ITree Log10Tree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(Math.Log10, token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(Complex.Log10, token);
 
            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Math.Log10(x), token);

            return a.ConvertItems(x => Apply(Unary.Log10, x), null, CancellationToken.None);

        }
        /// <summary>
        /// The two-argument Math.Log takes base 2, so 8 gives 3 within floating rounding, and
        /// Complex.Log(x, 2) does the same for complex items. The int case is checked before
        /// Complex here.
        /// </summary>
        private static ITree Log2Tree(ITree a, CancellationToken token)
        {
            var ad = a as Tree<double>;
            if (ad != null) return ad.Convert(x => Math.Log(x, 2), token);

            var ai = a as Tree<int>;
            if (ai != null) return ai.Convert(x => Math.Log(x, 2), token);

            var ac = a as Tree<Complex>;
            if (ac != null) return ac.Convert(x => Complex.Log(x, 2), token);

            return a.ConvertItems(x => Apply(Unary.Log2, x), null, CancellationToken.None);
        }
        /// <summary>
        /// Int and BigInteger trees are returned as the same instance, since their items are
        /// already whole. Point3d and Vector3d trees use the Maths.Floor overloads for those types.
        /// </summary>
        private static ITree FloorTree(ITree a, CancellationToken token)
        {
            if (a is Tree<int>) return a;
            if (a is Tree<BigInteger>) return a;

            var d = a as Tree<double>;
            if (d != null) return d.Convert(Maths.Floor, token);
           
            var p = a as Tree<Point3d>;
            if (p != null) return p.Convert(Maths.Floor, token);

            var v = a as Tree<Vector3d>;
            if (v != null) return v.Convert(Maths.Floor, token);

            return a.ConvertItems(x => Apply(Unary.Floor, x), null, CancellationToken.None);
        }
        private static ITree CeilingTree(ITree a, CancellationToken token)
        {
            if (a is Tree<int>) return a;
            if (a is Tree<BigInteger>) return a;

            var d = a as Tree<double>;
            // The double case calls Math.Ceiling directly, while points and vectors go through
            // Maths.Ceiling.
            if (d != null) return d.Convert(Math.Ceiling, token);

            var p = a as Tree<Point3d>;
            if (p != null) return p.Convert(Maths.Ceiling, token);

            var v = a as Tree<Vector3d>;
            if (v != null) return v.Convert(Maths.Ceiling, token);

            return a.ConvertItems(x => Apply(Unary.Ceiling, x), null, CancellationToken.None);
        }
        private static ITree RemainderTree(ITree a, CancellationToken token)
        {
            if (a is Tree<int>) return a;
            if (a is Tree<BigInteger>) return a;

            var d = a as Tree<double>;
            // Only double trees get a typed conversion here, through the FractionalPart extension;
            // other non-integer trees go through Apply.
            if (d != null) return d.Convert(x => x.FractionalPart(), token);

            return a.ConvertItems(x => Apply(Unary.Remainder, x), null, CancellationToken.None);
        }
        private static ITree TruncateTree(ITree a, CancellationToken token)
        {
            // There is no typed path, so every tree, integer trees included, goes item by item
            // through Apply with Unary.Truncate.
            return a.ConvertItems(x => Apply(Unary.Truncate, x), null, CancellationToken.None);
        }

        /// <summary>
        /// Returns a composite format string with {0} for the left operand and {1} for the right.
        /// For example, string.Format(Format(Operation.Add), 2, 3) gives "2 + 3". An operation not
        /// listed gets a question mark as its symbol.
        /// </summary>
        public static string Format(Operation op)
        {
          switch (op)
          {
            case Operation.Add: // +
              return "{0} + {1}";
            case Operation.Sub: // -
              return "{0} - {1}";
            case Operation.Mul: // *
              return "{0} * {1}";
            case Operation.Div: // /
              return "{0} / {1}";
          }
          return "{0} ? {1}"; // ?
        }
        /// <summary>
        /// The enum value's name becomes the function name, so Unary.Sin gives "Sin({0})".
        /// </summary>
        public static string Format(Unary fn)
        {
          return fn + "({0})";
        }
        public static string Format(Binary fn)
        {
          return fn + "({0}, {1})";
        }
        /// <summary>
        /// One placeholder per argument, in order, for the three inputs of a ternary function.
        /// </summary>
        public static string Format(Ternary fn)
        {
          return fn + "({0}, {1}, {2})";
        }
        #endregion

        #region operators

        /// <summary>
        /// The sum is built in BigInteger, so it cannot overflow: int.MaxValue + 1 yields
        /// 2147483648 instead of wrapping to int.MinValue.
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
        /// The BigInteger is converted to double first. Values above 2^53 lose low bits, and values
        /// beyond the range of double become infinity.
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
        /// Addition pairs T0 with T0 and T1 with T1, so [1, 2] + [10, 20] gives [11, 22].
        /// </summary>
        [Operator(Operation.Add)]
        public static Interval Add(Interval a, Interval b)
        {
            return new Interval(a.T0 + b.T0, a.T1 + b.T1);
        }
        [Operator(Operation.Sub)]
        public static Interval Sub(Interval a, Interval b)
        {
            // Each end is subtracted from its own counterpart, so [5, 9] - [1, 2] gives [4, 7].
            return new Interval(a.T0 - b.T0, a.T1 - b.T1);
        }
        /// <summary>
        /// As with Add, the product is built in BigInteger, so int.MaxValue * 2 is exact.
        /// </summary>
        [Operator(Operation.Mul)]
        public static BigInteger Mul(int a, int b)
        {
            return new BigInteger(a) * b;
        }
        /// <summary>
        /// Both operands become double before dividing, so 1 / 2 gives 0.5 rather than 0. A zero
        /// divisor yields infinity or NaN instead of throwing.
        /// </summary>
        [Operator(Operation.Div)]
        public static double Div(int a, int b)
        {
          return (double)a / (double)b;
        }
        /// <summary>
        /// b is converted to double, so large values lose precision just as in the mixed Add
        /// overloads.
        /// </summary>
        [Operator(Operation.Mul)]
        public static double Mul(double a, BigInteger b)
        {
          return a * (double)b;
        }

        /// <summary>
        /// Multiplies b by the exact binary value of d and rounds the product to the nearest
        /// integer, with ties going away from zero. It stays exact for any size of b, which
        /// converting b to double would not. A non-finite d throws ArgumentException, and a zero on
        /// either side returns zero before any bits are read.
        /// </summary>
        public static BigInteger MulFloatInteger(double d, BigInteger b)
        {
          if (double.IsInfinity(d) || double.IsNaN(d))
          {
            throw new ArgumentException("Value must be finite.", nameof(d));
          }
          if (d == 0 || b.IsZero)
          {
            return BigInteger.Zero;
          }

          // We decompose the IEEE 754 floating-point bit-pattern of d into its components.
          // We then use the obtained sign, exponent and mantissa to determine which of the
          // two potential dividend-shifting operations to execute.

          long lval = BitConverter.DoubleToInt64Bits(d);
          // In an IEEE 754 double, bit 63 is the sign, so a negative long means a negative d.
          // Negative zero never gets here because d == 0 returned above.
          int sign = lval < 0 ? -1 : 1;
          // The 11 exponent bits sit above the 52 stored mantissa bits (0x34 is 52), and the mask
          // keeps the low 52 bits.
          int ex = (int)((lval >> 0x34) & 0x7FF);
          long mantissa = lval & 0xFFFFFFFFFFFFF;

          long bitCount;
          int shift;
          // Exponent 0 marks a subnormal, which has no implicit leading bit and a fixed scale of
          // 2^-1074. Otherwise the implicit bit 2^52 is ORed in, and the scale is 2^(ex - 1075),
          // where 1075 is the bias 1023 plus 52.
          if (ex == 0)
          {
            bitCount = mantissa;
            shift = -0x432;
          }
          else
          {
            bitCount = (mantissa | 0x10000000000000);
            shift = ex - 0x433;
          }


          // d equals sign * bitCount * 2^shift exactly, so scaling this product by 2^shift gives
          // the exact answer. A non-negative shift is a plain left shift with nothing to round.
          var result = b * bitCount * sign;
          if (shift >= 0)
          {
            return result << shift;
          }
          int rshift = -shift;

          // We determine whether exact tie rounding should be performed and fix the result accordingly.

          BigInteger twoPowRShift = BigInteger.One << rshift;
          // DivRem truncates toward zero, and rem takes the sign of result. Example: d = 0.5 and b
          // = 3 give exponent 1022, bitCount 2^52 and shift -53. result is then 3 * 2^52, quot is
          // 1 and rem is 2^52.
          BigInteger quot = BigInteger.DivRem(result, twoPowRShift, out BigInteger rem);
          // When twice |rem| reaches the divisor, the dropped part is at least one half, so the
          // quotient moves one step away from zero. In the example, twice rem equals 2^53, so 1.5
          // becomes 2.
          if ((BigInteger.Abs(rem) << 1).CompareTo(twoPowRShift) >= 0)
          {
            quot += result.Sign < 0 ? BigInteger.MinusOne : BigInteger.One;
          }
          return quot;
        }

        /// <summary>
        /// b is converted to double first, so a zero b gives infinity or NaN.
        /// </summary>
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


        [Operator(Operation.Div)]
        public static double Div(BigInteger a, BigInteger b)
        {
          return a.DivideAsDecimal(b);
        }

        /// <summary>
        /// Each end is scaled on its own and the ends are not reordered, so [1, 2] * -2 gives T0 =
        /// -2 and T1 = -4.
        /// </summary>
        [Operator(Operation.Mul)]
        public static Interval Mul(Interval a, int b)
        {
            return new Interval(a.T0 * b, a.T1 * b);
        }
        /// <summary>
        /// Calls the Interval-first overload, so both argument orders give the same result.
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
        /// Ends are multiplied pairwise, so [1, 2] * [3, 4] gives [3, 8].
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
        [Operator(Operation.Div)]
        public static Interval Div(Interval a, int b)
        {
            return new Interval(a.T0 / b, a.T1 / b);
        }
        /// <summary>
        /// The int is divided by each double end, so 1 / [2, 4] gives T0 = 0.5 and T1 = 0.25.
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
        /// Scales the tick count, so 1.5 seconds * 2 is 3 seconds.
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
        /// The double product is cast to long, which drops any fraction of a tick toward zero.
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
        /// Integer division of the tick count truncates toward zero, and a zero b throws
        /// DivideByZeroException.
        /// </summary>
        [Operator(Operation.Div)]
        public static TimeSpan Division(TimeSpan a, int b)
        {
          return new TimeSpan(a.Ticks / b);
        }
        [Operator(Operation.Div)]
        public static TimeSpan Division(TimeSpan a, double b)
        {
          return new TimeSpan((long)(a.Ticks / b));
        }

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, whose magnitude has no int
        /// representation; the BigInteger overload below has no such limit.
        /// </summary>
        [Function(Unary.Abs)]
        public static int Abs(int x) => Math.Abs(x);

        [Function(Unary.Abs)]
        public static BigInteger Abs(BigInteger x) => BigInteger.Abs(x);

        [Function(Unary.Abs)]
        public static double Abs(double x) => Math.Abs(x);

        #endregion
    }
}
