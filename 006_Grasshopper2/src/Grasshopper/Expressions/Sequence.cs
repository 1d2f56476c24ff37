using System;
using System.Linq;
using System.Numerics;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Builds numeric sequences from an expression that may read earlier terms through the
    /// variables S (indexed lookup) and Q (membership test), with n as the one-based index of the
    /// term being computed.
    /// </summary>
    public sealed class Sequence
    {

        #region Construction

        /// <summary>
        /// Creates a sequence using a standard sequence notation.
        /// </summary>
        /// <param name="notation">The algebraic sequence notation to use.</param>
        /// <param name="failure">If non-null, creation failed for the specified reason.</param>
        public static Sequence TryCreate (string notation, out string failure)
        {
            // A null expression means parsing failed and failure already holds the reason, so it
            // is passed straight back to the caller.
            var expression = Expression.TryCreate(notation, out failure);
            if (expression == null)
                return null;

            return new Sequence(expression);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The backing expression of the sequence.
        /// </summary>
        public Expression Expression { get; }
        /// <summary>
        /// True if this sequence is self-referential, meaning it depends on the
        /// previous items in the sequence.
        /// </summary>
        public bool IsSelfReferential
        {
            get
            {
                if (Expression == null)
                    return false;

                // Only the names S and Q count, compared case-sensitively, because those are the
                // two names Construct binds to the earlier terms.
                foreach (var name in Expression.Undeclareds)
                {
                    if (string.Equals(name, "S", StringComparison.Ordinal))
                        return true;
                    if (string.Equals(name, "Q", StringComparison.Ordinal))
                        return true;
                }

                return false;
            }
        }

        #endregion

        #region Internal classes

        /// <summary>
        /// Sequence Access Class. Designed to expose the previous elements
        /// of a sequence as a family of values, which can then be accessed via bracket
        /// notation. Note that while the overloaded property is called 'Item', it cannot
        /// be accessed using the explicit 'Item' name. Instead, it requires bracket notation.
        /// </summary>
        public sealed class Sq
        {

            /// <summary>
            /// This array is shared with Construct and with Qq, so it is filled in as terms are
            /// computed. Only the entries below CurrentN are final.
            /// </summary>
            private readonly object[] _sequence;
            internal Sq(object[] sequence)
            {
                _sequence = sequence;
            }

            /// <summary>
            /// The current index of the sequence. This is not provided to
            /// the user, but is simply there in order to automatically provide
            /// the values up till the 'current point' and disallow more recent
            /// values from being returned.
            /// </summary>
            public int CurrentN { get; set; }

            /// <summary>
            /// Access a member of the sequence by index.
            /// Indices of zero or less yield zero.
            /// Indices equal to or greater than the current index throw an exception.
            /// </summary>
            public object this [BigInteger index] =>
                index <= 0L ?
                    (object)0 :
                    (index == CurrentN ?
                        throw new IndexOutOfRangeException("The head of a sequence may not be self-referential.") :
                        (index > CurrentN ?
                            throw new IndexOutOfRangeException("The head of a sequence may not reference upcoming elements.") :
                            _sequence[(int)index - 1]));

            /// <summary>
            /// Access a member of the sequence by index.
            /// Indices of zero or less yield zero.
            /// Indices equal to or greater than the current index throw an exception.
            /// </summary>
            public object this [int index] =>
                index <= 0 ?
                    (object)0 :
                    (index == CurrentN ?
                        throw new IndexOutOfRangeException("The head of a sequence may not be self-referential.") :
                        (index > CurrentN ?
                            throw new IndexOutOfRangeException("The head of a sequence may not reference upcoming elements.") :
                            _sequence[index - 1]));

        }

        /// <summary>
        /// Sequence Query Class. Designed to test whether any element
        /// in a sequence is equal to a certain value.
        /// </summary>
        public sealed class Qq
        {

            private readonly object[] _sequence;
            internal Qq(object[] sequence)
            {
                _sequence = sequence;
            }

            /// <summary>
            /// The current index of the sequence. This is not provided to
            /// the user, but is simply there in order to automatically provide
            /// the filtered information about the 'current point'.
            /// Henceforth, the Qq[x] statement is only true if x is a value equal
            /// to one that appeared in the sequence before the current N value.
            /// </summary>
            public int CurrentN { get; set; }

            /// <summary>
            /// True if the value equals any element of the sequence
            /// preceding the current index.
            /// </summary>
            public bool this [object value]
            {
                get
                {
                    // Scans from the most recent term back to the first. Entries at CurrentN-1 and
                    // beyond are never read, so terms that are not computed yet cannot match.
                    for (int i = CurrentN - 1; i >= 0; i--)
                    {
                        if (SmartEquals(value, _sequence[i]))
                            return true;
                    }

                    return false;
                }
            }
            private static bool SmartEquals(object a, object b)
            {
                // Ints are promoted to BigInteger first so a single branch covers integer
                // comparison, which is how Construct stores integral terms.
                if (a is int)
                    a = (BigInteger)(int)a;
                if (b is int)
                    b = (BigInteger)(int)b;

                if (a is BigInteger aInt)
                {
                    if (b is BigInteger bInt)
                    {
                        return aInt == bInt;
                    }
                    else if (b is double bDbl)
                    {
                        // An integer matches a double only when the double lies within 16
                        // representable doubles of a whole number. For example, 3.0000000000000004
                        // still equals 3, but 3.1 never does.
                        var bDblRounded = Math.Round(bDbl);
                        if (bDblRounded.NumbersBetween(bDbl) >= 16ul)
                            return false;
                        return aInt == new BigInteger(bDblRounded);
                    }
                    else return false;
                }
                else if (a is double aDbl)
                {
                    if (b is BigInteger bInt)
                    {
                        var aDblRounded = Math.Round(aDbl);
                        if (aDblRounded.NumbersBetween(aDbl) >= 16ul)
                            return false;
                        return bInt == new BigInteger(aDblRounded);
                    }
                    else if (b is double bDbl)
                    {
                        // Two doubles are equal when fewer than 16 representable values separate
                        // them. This absorbs rounding noise from the formula.
                        return aDbl.NumbersBetween(bDbl) < 16ul;
                    }
                    else return false;
                }

                // Anything other than an integer or a double, such as Complex or Angle, never
                // matches.
                return false;
            }

        }

        #endregion

        #region Constructor

        private Sequence(Expression expression)
        {
            Expression = expression;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the appropriate sequence of terms, given the preceding initial terms.
        /// </summary>
        /// <param name="initial">The array of zeroth-order terms, or null.</param>
        /// <param name="count">How many total terms to yield.</param>
        public Array Construct(Array initial, int count)
        {
            // The result holds exactly count terms, including the initial ones. If there are more
            // initial terms than count, the write at offset++ throws before any term is computed.
            var result = new object[count];
            int offset = 0;
            // The initial terms fill the first slots. Integers are stored as BigInteger and
            // decimals as double, so that Sq and Qq only ever see those two types.
            if (!initial.IsNullOrEmpty())
            {
                foreach (var value in initial)
                {
                    var type = NumberLikeData.CastOrConvert(value, out int intValue, out double dblValue, out Angle angValue, out Complex cplValue, out BigInteger xntValue);
                    switch (type)
                    {
                        case NumberLikeType.Integer:
                            result[offset++] = (BigInteger)intValue;
                            break;

                        case NumberLikeType.IntegerX:
                            result[offset++] = xntValue;
                            break;

                        case NumberLikeType.Decimal:
                            result[offset++] = dblValue;
                            break;

                        default:
                            throw new ArgumentException("The initial sequence may only contain decimal or integer numbers.");
                    }
                }
            }

            // Turns the number of seeded terms into the one-based n of the first generated term.
            // For example, with 2 initial terms, n starts at 3 and writes to result[2].
            offset++;

            var sq = new Sq(result);
            var qq = new Qq(result);

            var resolver = Resolver.Empty.
                Append("S", sq).
                Append("Q", qq);

            // n runs up to and including count, because slot n-1 receives term n.
            while (offset <= count)
            {
                // Setting CurrentN to n means S[n] and any later index throws, and Q only looks at
                // the terms before n.
                sq.CurrentN = offset;
                qq.CurrentN = offset;

                object next;
                try
                {
                    next = Expression.Evaluate(resolver.Append("n", offset));
                }
                catch (Exception e)
                {
                    // When the error message names both double and BigInteger, it is treated as a
                    // mixed-type arithmetic failure. Every BigInteger term is then converted to
                    // double and the evaluation is retried once. Any other error is rethrown.
                    if (e.Message.Contains("double") && e.Message.Contains("BigInteger"))
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            var obj = result[i];
                            if (obj is BigInteger bInt)
                            {
                                // This conversion is permanent, so earlier terms that were
                                // integers come back from S as doubles from this point on.
                                result[i] = (double)bInt;
                            }
                        }
                        next = Expression.Evaluate(resolver.Append("n", offset));
                    }
                    else throw;
                }


                if (next is int iVal) result[offset -1 ] = (BigInteger)iVal; else
                if (next is BigInteger bVal) result[offset -1 ] = bVal; else
                if (next is double dVal) 
                {
                    // A double with an integral value is stored as BigInteger, so 4.0 becomes the
                    // integer 4. This keeps the integer path in SmartEquals and in later
                    // arithmetic available.
                    if (dVal.IsInteger64())
                        result[offset -1 ] = (BigInteger)dVal;
                    else
                        result[offset -1 ] = dVal;
                } 
                else
                    throw new ArgumentException("Sequence must always generate numeric values.");

                offset++;
            }

            return result;
        }
        #endregion

    }

}
