using System;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Types;

namespace Grasshopper
{
    /// <summary>
    /// A base class for all arithmetic object repositories.
    /// </summary>
    public abstract class ArithmeticRepository
    {
        #region protected hidden constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ArithmeticRepository"/> class. 
        /// </summary>
        protected ArithmeticRepository()
        {
        }

        #endregion

        #region protected exceptions

        /// <summary>
        /// Create an undefined exception for a binary operation that is not implemented 
        /// between two instances of type <paramref name="a"/> and <paramref name="b"/>.
        /// </summary>
        protected static Exception UndefinedException(Arithmetic.Operation op, Type a, Type b)
        {
            // Only the four known members get a readable name; any other value falls through to
            // its enum identifier below.
            switch (op)
            {
                case Arithmetic.Operation.Add:
                    return UndefinedException("Addition", a, b);
                case Arithmetic.Operation.Sub:
                    return UndefinedException("Subtraction", a, b);
                case Arithmetic.Operation.Mul:
                    return UndefinedException("Multiplication", a, b);
                case Arithmetic.Operation.Div:
                    return UndefinedException("Division", a, b);
            }
            return UndefinedException(op.ToString(), a, b);
        }

        /// <summary>
        /// Returns null; no undefined exception is created for unary operations.
        /// </summary>
        protected static Exception UndefinedException(Arithmetic.Unary fn, Type a)
        {
            // Callers receive null rather than an exception for unary functions, so any throw site
            // must handle a null result.
            return null;
        }

        /// <summary>
        /// Returns null; no undefined exception is created for binary functions.
        /// </summary>
        protected static Exception UndefinedException(Arithmetic.Binary fn, Type a, Type b)
        {
            return null;
        }

        /// <summary>
        /// Returns null; no undefined exception is created for ternary functions.
        /// </summary>
        protected static Exception UndefinedException(Arithmetic.Ternary fn, Type a, Type b, Type c)
        {
            return null;
        }

        /// <summary>
        /// Create an undefined exception for a named operation that is not implemented 
        /// for instances of the given <paramref name="types"/>.
        /// </summary>
        protected static Exception UndefinedException(string name, params Type[] types)
        {
            // Handles both a null array and an empty argument list, giving a message with no type
            // list.
            if (types.IsNullOrEmpty())
            {
                return new Exception(name + " is not defined.");
            }
            // A single type reads as "for an argument of type x" instead of a parenthesised list.
            if (types.Length == 1)
            {
                return new Exception(name + " is not defined for an argument of type " +
                                     Grasshopper.Types.Naming.Format(types[0], Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
            }

            // Every type is formatted the same way as the single-type case, lower case, singular,
            // no article, e.g. "(x, y)".
            var grasshopperTypesArray = Array.ConvertAll(types, t => Grasshopper.Types.Naming.Format(t, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
            return new Exception(name + " is not defined for arguments of type (" +
                                 string.Join(", ", grasshopperTypesArray) + ")");
        }
        #endregion
    }
}
