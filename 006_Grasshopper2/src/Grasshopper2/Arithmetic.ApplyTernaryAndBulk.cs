/*
 * Runs arithmetic on dynamic values and on data trees. The ternary Apply looks up a handler from
 * the runtime types of its three operands. If there is none, it asks Fallback for converted
 * operands and retries, and throws when neither works. The ApplyBulk overloads work on whole
 * trees: the Operation overload turns boolean trees into 0/1 trees before dispatching to a
 * per-operation tree routine, the Unary overload dispatches straight to per-function routines, and
 * the Binary overload pairs items and calls the scalar Apply for each pair.
 */
using System;
using System.Numerics;
using System.Text;
using Newtonsoft.Json.Linq;
using Rhino.FileIO;
using Grasshopper2.Data;
using System.Threading;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types;

namespace Grasshopper2
{
    public static partial class Arithmetic
    {

        /*
         *  Public methods for invoking arithmetic operations (add, subtract, multiply, divide, etc.)
         */

        public static dynamic Apply(Ternary fn, dynamic a, dynamic b, dynamic c)
        {
            // A null in any operand makes the result null rather than an exception.
            if (a is null || b is null || c is null)
                return null;

            // The lookup is keyed on the operator and all three runtime types, so the same
            // operator can resolve to different handlers for different type combinations.
            dynamic d = Details.Find(fn, a.GetType(), b.GetType(), c.GetType());
            if (d is not null)
                return d(a, b, c);
            else if (Fallback(a, b, c, out a, out b, out c))
                return Apply(fn, a, b, c);
            else
                throw new ArgumentException(string.Format("There is no defined behaviour for {0}.", string.Format(Format(fn), Naming.Format(a.GetType()), Naming.Format(b.GetType()), Naming.Format(c.GetType()))));
        }

        public static ITree ApplyBulk(Operation op, ITree a, ITree b, CancellationToken token = default)
        {
            // Only this overload converts booleans: true becomes 1 and false becomes 0, on either
            // side, so the operand can enter numeric add, subtract, multiply or divide.
            if (a is Tree<bool> treeA)
            {
                a = treeA.Convert(x => x ? 1 : 0, token);
            }
            if (b is Tree<bool> treeB)
            {
                b = treeB.Convert(x => x ? 1 : 0, token);
            }

            return op switch
            {
                Operation.Add => AddTrees(a, b, token),
                Operation.Sub => SubTrees(a, b, token),
                Operation.Mul => MulTrees(a, b, token),
                Operation.Div => DivTrees(a, b, token),
                _ => throw new LoggedException("Arithmetic.ApplyBulk()", "Unrecognised operator: " + op.ToString())
            };
        }


        /// <summary>
        /// Unlike the Operation overload, this one does no boolean conversion before dispatching.
        /// </summary>
        public static ITree ApplyBulk(Unary fn, ITree a, CancellationToken token = default)
        {
            return fn switch
            {
                Unary.Sign => SignTree(a, token),
                Unary.Abs => AbsTree(a, token),
                Unary.Acos => AcosTree(a, token),
                Unary.Acot => AcotTree(a, token),
                Unary.Acsc => AcscTree(a, token),
                Unary.Asec => AsecTree(a, token),
                Unary.Asin => AsinTree(a, token),
                Unary.Atan => AtanTree(a, token),
                Unary.Sin => SinTree(a, token),
                Unary.Cos => CosTree(a, token),
                Unary.Tan => TanTree(a, token),
                Unary.Sec => SecTree(a, token),
                Unary.Cot => CotTree(a, token),
                Unary.Csc => CscTree(a, token),
                Unary.Sqrt => SqrtTree(a, token),
                Unary.Cbrt => CbrtTree(a, token),
                Unary.Exp => ExpTree(a, token),
                Unary.Log => LogTree(a, token),
                Unary.Log10 => Log10Tree(a, token),
                Unary.Log2 => Log2Tree(a, token),
                Unary.Floor => FloorTree(a, token),
                Unary.Ceiling => CeilingTree(a, token),
                _ => throw new ArgumentException(string.Format("Unknown unary function: {0}", fn))
            };
        }

        public static ITree ApplyBulk(Binary fn, ITree a, ITree b, CancellationToken token = default)
        {
            // Each matched pair goes through the scalar Apply, so handler lookup and fallback
            // happen per item, following the pairing that Garden.PairWiseOp defines.
            return Garden.PairWiseOp(a, b, (dynamic x, dynamic y) => Apply(fn, x, y), token);
        }
    }
}
