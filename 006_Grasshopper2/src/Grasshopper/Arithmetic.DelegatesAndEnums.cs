/*
 * Declares the delegate shapes for one-, two- and three-argument functions and the enums that name
 * arithmetic operations and functions by argument count, all nested in the static partial
 * Arithmetic class.
 */
namespace Grasshopper
{
    public static partial class Arithmetic
    {
        public delegate TResult UnaryFunction<TA, TResult>(TA a);
        public delegate TResult BinaryFunction<TA, TB, TResult>(TA a, TB b);
        public delegate TResult TernaryFunction<TA, TB, TC, TResult>(TA a, TB b, TC c);

        /// <summary>
        /// Has the same signature as BinaryFunction but is a separate delegate type, so an instance
        /// of one can't be assigned to the other without wrapping.
        /// </summary>
        public delegate TResult BinaryOperator<TA, TB, TResult>(TA a, TB b);

        /// <summary>
        /// ArithmeticRepository.UndefinedException turns each of these four members into a word
        /// such as Addition for its error message.
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// Perform addition of two objects
            /// </summary>
            Add,
            /// <summary>
            /// Perform subtraction of two objects
            /// </summary>
            Sub,
            /// <summary>
            /// Perform multiplication of two objects
            /// </summary>
            Mul,
            /// <summary>
            /// Perform division of two objects
            /// </summary>
            Div
        }

        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting a member shifts
        /// the value of every later one.
        /// </summary>
        public enum Unary
        {
            Abs,
            Sign,
            Truncate,
            Remainder,
            Floor,
            Ceiling,

            Exp,
            Log,
            Log2,
            Log10,
            Sqrt,
            Cbrt,

            Sin,
            Cos,
            Tan,
            Sec,
            Csc,
            Cot,

            Asin,
            Acos,
            Atan,
            Asec,
            Acsc,
            Acot
        }

        public enum Binary
        {
            Pow,
            Log,
            Min,
            Max,
            Round,
            Multiple,
            Mod
        }

        public enum Ternary
        {
            Clip,
            Wrap,
            Ping
        }
    }
}
