/*
 * Declares the arithmetic operators and the unary, binary and ternary functions, and the
 * attributes that tag methods as implementations of them. It also holds a Details class that
 * counts implementations and looks up their delegates by argument types, and a base repository
 * that builds "not defined" errors. Details reads lookup tables indexed by each enum's integer
 * value. Its Find overloads for operators, unary and binary functions remember only the last
 * query. The repository helpers turn an enum value into a readable name, then into a message
 * listing the argument types.
 */
using Eto;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;

// ReSharper disable SuggestBaseTypeForParameter
// ReSharper disable StaticMemberInGenericType
#pragma warning disable CA1000
#pragma warning disable CA1710

namespace Grasshopper2;

#region Arithmetic and compile-time defined constants

/// <summary>
/// Basic ariothmetic operations and compile time definitions.
/// </summary>
public static partial class Arithmetic
{
    /// <summary>
    /// Arithmetic operators.
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Details uses each member's integer value as an index into its operator table, so
        /// inserting or reordering members changes which table entry a name reaches.
        /// </summary>
        Add,
        Sub,
        Mul,
        Div,
    }

    /// <summary>
    /// Functions with a single argument.
    /// </summary>
    public enum Unary
    {
        /// <summary>
        /// As with Operation, the integer value indexes the unary function table in Details, so
        /// member order must stay in step with that table.
        /// </summary>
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
        Acot,
    }

    /// <summary>
    /// Functions with two arguments.
    /// </summary>
    public enum Binary
    {
        /// <summary>
        /// The integer value indexes the binary function table in Details.
        /// </summary>
        Pow,
        Log,
        Min,
        Max,
        Round,
        Multiple,
        Mod,
    }

    /// <summary>
    /// Functions with three arguments.
    /// </summary>
    public enum Ternary
    {
        /// <summary>
        /// The integer value indexes the ternary function table in Details.
        /// </summary>
        Clip,
        Wrap,
        Ping,
    }

    /// <summary>
    /// Psuedo-private class for testing and information access.
    /// </summary>
    public static partial class Details
    {
        /// <summary>
        /// Counts all defined operators and functions.
        /// </summary>
        /// <returns>The overall number of defined operators and functions.</returns>
        public static int Count(bool includeOperators, bool includeUnary, bool includeBinary, bool includeTernary)
        {
            // Sums the per-entry counts of each selected group. With every flag false the result
            // is 0, and with all flags true it is the grand total across operators and functions.
            var result = 0;
            if (includeOperators)
            {
                foreach (var op in _op2)
                    result += op.Count;
            }
            if (includeUnary)
            {
                foreach (var fn in _fn1)
                    result += fn.Count;
            }
            if (includeBinary)
            {
                foreach (var fn in _fn2)
                    result += fn.Count;
            }
            if (includeTernary)
            {
                foreach (var fn in _fn3)
                    result += fn.Count;
            }
            return result;
        }
        /// <summary>
        /// Counts all defined operators of this type.
        /// </summary>
        /// <param name="op">The operator to investigate.</param>
        public static int Count(Arithmetic.Operation op) => _op2[(int)op].Count;

        /// <summary>
        /// Counts all defined functions of this type.
        /// </summary>
        /// <param name="fn">The function to investigate.</param>
        public static int Count(Arithmetic.Unary fn) => _fn1[(int)fn].Count;
        /// <summary>
        /// Counts all defined functions of this type.
        /// </summary>
        /// <param name="fn">The function to investigate.</param>
        public static int Count(Arithmetic.Binary fn) => _fn2[(int)fn].Count;
        /// <summary>
        /// Counts all defined functions of this type.
        /// </summary>
        /// <param name="fn">The function to investigate.</param>
        public static int Count(Arithmetic.Ternary fn) => _fn3[(int)fn].Count;

        /// <summary>
        /// Produce operator signatures for the specified operator.
        /// </summary>
        public static IEnumerable<string> OperatorSignatures(Operation op)
        {
            // Each signature supplies a left and a right type as Item1 and Item2. Both are named
            // in singular, lower case and without an article, then inserted into the operator's
            // format template as arguments 0 and 1.
            foreach (var signature in Op(op).All)
            {
                var left = signature.Item1;
                var right = signature.Item2;
                yield return string.Format(Format(op), Naming.Format(left, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower), Naming.Format(right, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower));
            }
        }

        /// <summary>
        /// Find operator delegate for these arguments. Note that the return value includes boxings (unwrapping) and/or casts where necessary.
        /// </summary>
        public static Delegate? Find(Operation op, Type? a, Type? b)
        {
            // The cached tuple is read once into a local, so the comparison and the returned
            // delegate come from the same copy. A hit needs only a matching operator and both
            // types. A stored null also counts as a hit, so repeated queries for an undefined pair
            // skip TryGet too.
            var cache = _cacheOp;
            if (cache.Oper == op && cache.A == a && cache.B == b)
                return cache.Op2;

            if (_op2[(int)op].TryGet(a, b, out var fn))
            {
                // Only the most recent query is remembered, so alternating between two type pairs
                // overwrites the memo on every call.
                _cacheOp = (op, a, b, fn);
                return fn;
            }

            // A failed lookup is remembered as well, with a null delegate.
            _cacheOp = (op, a, b, null);
            return null;
        }

        /// <summary>
        /// Find function delegate for these arguments. Note that the return value includes boxings (unwrapping) and/or casts where necessary.
        /// </summary>
        public static Delegate? Find(Unary fn, Type? a)
        {
            // Uses the same single-entry memo as the operator overload, keyed on the function and
            // one type.
            var cache = _cacheUnary;
            if (cache.Func == fn && cache.A == a)
                return cache.Fn1;

            if (_fn1[(int)fn].TryGet(a, out var fn1))
            {
                _cacheUnary = (fn, a, fn1);
                return fn1;
            }

            _cacheUnary = (fn, a, null);
            return null;
        }
        /// <summary>
        /// Find function delegate for these arguments. Note that the return value includes boxings (unwrapping) and/or casts where necessary.
        /// </summary>
        public static Delegate? Find(Binary fn, Type? a, Type? b)
        {
            // Keyed on the function and both argument types, and a cached null is returned as a
            // hit.
            var cache = _cacheBinary;
            if (cache.Func == fn && cache.A == a && cache.B == b)
                return cache.Fn2;

            if (_fn2[(int)fn].TryGet(a, b, out var fn2))
            {
                _cacheBinary = (fn, a, b, fn2);
                return fn2;
            }
            _cacheBinary = (fn, a, b, null);
            return null;
        }
        /// <summary>
        /// Find function delegate for these arguments. Note that the return value includes boxings (unwrapping) and/or casts where necessary.
        /// </summary>
        public static Delegate? Find(Ternary fn, Type? a, Type? b, Type? c)
        {
            // Ternary lookups keep no memo and query the table on every call.
            return _fn3[(int)fn].TryGet(a, b, c, out var fn3) ? fn3 : null;
        }
    }


    /// <summary>
    /// AllowMultiple lets one method be registered under several operators.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class OperatorAttribute(Operation op) : Attribute
    {
        public Operation Operator { get; } = op;
    }
    /// <summary>
    /// AllowMultiple lets one method serve several functions, and each attribute instance records
    /// exactly one function with its arity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class FunctionAttribute : Attribute
    {
        public FunctionAttribute(Unary fn)
        {
            // Arity records which of the three enum properties was set. The other two keep their
            // default value, which is the first member of their enum (Abs, Pow or Clip), so
            // readers must check Arity before using Unary, Binary or Ternary.
            Arity = 1;
            Unary = fn;
        }
        public FunctionAttribute(Binary fn)
        {
            Arity = 2;
            Binary = fn;
        }
        public FunctionAttribute(Ternary fn)
        {
            Arity = 3;
            Ternary = fn;
        }
        public Unary Unary { get; }
        public Binary Binary { get; }
        public Ternary Ternary { get; }
        public int Arity { get; }
    }
}
#endregion

#region Arithmetic Repository
/// <summary>
/// Provides information about mathematical operations.
/// </summary>
public abstract class ArithmeticRepository
{
    /// <summary>
    /// Maps each operator to a display name and passes it to the string overload. An unlisted value
    /// falls back to its enum name.
    /// </summary>
    protected static Exception UndefinedException(Arithmetic.Operation op, Type? a, Type? b)
    {
        return op switch
        {
            Arithmetic.Operation.Add => UndefinedException("Addition", a, b),
            Arithmetic.Operation.Sub => UndefinedException("Subtraction", a, b),
            Arithmetic.Operation.Mul => UndefinedException("Multiplication", a, b),
            Arithmetic.Operation.Div => UndefinedException("Division", a, b),
            _ => UndefinedException(op.ToString(), a, b),
        };
    }
    /// <summary>
    /// Every declared Unary member has a spelled-out name here, so the discard arm only covers
    /// values outside the declared members, such as a cast integer.
    /// </summary>
    protected static Exception UndefinedException(Arithmetic.Unary fn, Type? a)
    {
        return fn switch
        {
            Arithmetic.Unary.Sign => UndefinedException("Sign", a),
            Arithmetic.Unary.Abs => UndefinedException("Absolute", a),

            Arithmetic.Unary.Acos => UndefinedException("Arccosine", a),
            Arithmetic.Unary.Acot => UndefinedException("Arccotangent", a),
            Arithmetic.Unary.Acsc => UndefinedException("Arccosecant", a),
            Arithmetic.Unary.Asec => UndefinedException("Arcsecant", a),
            Arithmetic.Unary.Asin => UndefinedException("Arcsine", a),
            Arithmetic.Unary.Atan => UndefinedException("Arctangent", a),
            Arithmetic.Unary.Sin => UndefinedException("Sine", a),
            Arithmetic.Unary.Cos => UndefinedException("Cosine", a),
            Arithmetic.Unary.Tan => UndefinedException("Tangent", a),
            Arithmetic.Unary.Sec => UndefinedException("Secant", a),
            Arithmetic.Unary.Cot => UndefinedException("Cotangent", a),
            Arithmetic.Unary.Csc => UndefinedException("Cosecant", a),
            Arithmetic.Unary.Sqrt => UndefinedException("Squareroot", a),
            Arithmetic.Unary.Cbrt => UndefinedException("Cuberoot", a),
            Arithmetic.Unary.Exp => UndefinedException("Exponent", a),

            Arithmetic.Unary.Log => UndefinedException("Natural Logarithm", a),
            Arithmetic.Unary.Log10 => UndefinedException("Base-10 Logarithm", a),
            Arithmetic.Unary.Log2 => UndefinedException("Base-2 Logarithm", a),

            Arithmetic.Unary.Floor => UndefinedException("Floor", a),
            Arithmetic.Unary.Ceiling => UndefinedException("Ceiling", a),
            Arithmetic.Unary.Remainder => UndefinedException("Remainder", a),
            Arithmetic.Unary.Truncate => UndefinedException("Truncate", a),

            _ => UndefinedException(fn.ToString(), a),
        };
    }
    /// <summary>
    /// As in the unary overload, each Binary member is named, and the default arm handles only
    /// undeclared values.
    /// </summary>
    protected static Exception UndefinedException(Arithmetic.Binary fn, Type? a, Type? b)
    {
        switch (fn)
        {
            case Arithmetic.Binary.Min: return UndefinedException("Minimum", a, b);
            case Arithmetic.Binary.Max: return UndefinedException("Maximum", a, b);

            case Arithmetic.Binary.Pow: return UndefinedException("Power", a, b);
            case Arithmetic.Binary.Log: return UndefinedException("Logarithm", a, b);
            case Arithmetic.Binary.Mod: return UndefinedException("Modulo", a, b);

            case Arithmetic.Binary.Round: return UndefinedException("Round", a, b);
            case Arithmetic.Binary.Multiple: return UndefinedException("Multiple", a, b);

            default: return UndefinedException(fn.ToString(), a, b);
        }
    }
    /// <summary>
    /// All three Ternary members are named, and the default arm uses the enum text.
    /// </summary>
    protected static Exception UndefinedException(Arithmetic.Ternary fn, Type? a, Type? b, Type? c)
    {
        switch (fn)
        {
            case Arithmetic.Ternary.Clip: return UndefinedException("Clip", a, b, c);
            case Arithmetic.Ternary.Ping: return UndefinedException("Ping", a, b, c);
            case Arithmetic.Ternary.Wrap: return UndefinedException("Wrap", a, b, c);

            default: return UndefinedException(fn.ToString(), a, b, c);
        }
    }
    /// <summary>
    /// The argument types arrive as a params array, so null types still count toward its length.
    /// Only an empty or null array gives the bare "is not defined." message.
    /// </summary>
    protected static Exception UndefinedException(string name, params Type?[] types)
    {
        if (types.IsNullOrEmpty())
            return new Doc.MessageException("Arithmetic Failure", $"{name} is not defined.", null);

        // For example, "Sine" with one type yields "Sine is not defined for an argument of type
        // x".
        if (types.Length == 1)
            return new Doc.MessageException("Arithmetic Failure", $"{name} is not defined for an argument of type {Naming.Format(types[0], GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}", null);
        // Two or more types are listed comma-separated in parentheses, for example "Division is
        // not defined for arguments of type (a, b)".
        var args = types.Convert(t => Naming.Format(t, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower));
        return new Doc.MessageException("Arithmetic Failure", $"{name} is not defined for arguments of type ({string.Join(", ", args)})", null);
    }
}
#endregion
