using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using System;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Represents a filtering rule for items in the preview.
    /// </summary>
    public abstract class RuleFilter : IEquatable<RuleFilter>
    {
        #region FILTER TYPES

        /// <summary>
        /// Represents a filter that matches anything. (Useless in practice, but necessary for the parser.)
        /// </summary>
        private sealed class AllFilter : RuleFilter
        {
            public override bool Equals(RuleFilter other) => other is AllFilter;
            public override bool Applies(MetaData meta) => true;
            public override string IsolateMetaName => null;
            /// <summary>Gives the filter notation for this rule.</summary>
            public override string ToString() => "*";
        }
        /// <summary>
        /// Represents a filter targeted towards a specific item of meta-data and how to proceed with it.
        /// </summary>
        private sealed class MetaFilter : RuleFilter
        {
            /// <summary>Creates a meta-filter that filters out objects without a given meta name (no operator required).</summary>
            /// <param name="name">The name to check for.</param>
            /// <returns>A new meta-filter instance.</returns>
            public static MetaFilter NameExists(string name) => new MetaFilter(name, Operator.None, string.Empty, MetaValue.Null);
            /// <summary>Creates a meta-filter that filters out objects with a given meta name (no operator required).</summary>
            /// <param name="name">The name to check for.</param>
            /// <returns>A new meta-filter instance.</returns>
            public static MetaFilter NameDoesntExists(string name) => new MetaFilter(name, Operator.NotEquals, string.Empty, MetaValue.Null);
            /// <summary>Creates a meta-filter that filters out objects with a given meta name or value without a specific value or range.</summary>
            /// <param name="name">The name to check for.</param>
            /// <param name="op">The comparison to make.</param>
            /// <param name="text">The value text against which to compare.</param>
            /// <returns>A new meta-filter instance.</returns>
            public static MetaFilter NameCompares(string name, Operator op, string text)
            {
                // Interval notation is tried first, so text that reads as a number range compares
                // against ValueInterval and leaves Value as MetaValue.Null; any other text falls
                // back to a plain meta-value.
                if (ValueObject.Interpret(text, Parser.Intervals, out object value) == Parser.Intervals)
                    return new MetaFilter(name, op, text, (Rhino.Geometry.Interval)value);

                // A text that fails to parse yields default(MetaValue) instead of an error, so a
                // malformed value still builds a filter.
                MetaValue mv = MetaValue.Parse(text, default(MetaValue));
                return new MetaFilter(name, op, text, mv);
            }
            /// <summary>Creates a new meta-filter instance.</summary>
            /// <param name="name">The name to filter on.</param>
            /// <param name="op">The operator used for the filter.</param>
            /// <param name="text">The text value of the filter.</param>
            /// <param name="value">The meta-value to compare names with.</param>
            private MetaFilter(string name, Operator op, string text, MetaValue value)
            {
                // Only the name is required; text may be null or empty, as NameExists and
                // NameDoesntExists pass string.Empty.
                Name = name ?? throw new ArgumentNullException(nameof(name));
                Operator = op;
                Text = text;
                Value = value;
                // Unset marks this filter as a value comparison, so Applies never takes the
                // interval branch for it.
                ValueInterval = Rhino.Geometry.Interval.Unset;
            }
            /// <summary>Creates a new meta-filter instance.</summary>
            /// <param name="name">The name to filter on.</param>
            /// <param name="op">The operator used for the filter.</param>
            /// <param name="text">The text value of the filter.</param>
            /// <param name="value">The number-range to compare values with.</param>
            private MetaFilter(string name, Operator op, string text, Rhino.Geometry.Interval value)
            {
                Name = name ?? throw new ArgumentNullException(nameof(name));
                Operator = op;
                Text = text;
                // Value stays MetaValue.Null here so that Applies can tell an interval filter by a
                // None type together with a valid interval.
                Value = MetaValue.Null;
                ValueInterval = value;
            }

            /// <summary>The name of the meta-data item that this filter is a rule for.</summary>
            public string Name { get; }
            /// <summary>The text value for the comparison.</summary>
            public string Text { get; }
            /// <summary>The meta-value to compare to the named meta-data using the operator.</summary>
            public MetaValue Value { get; }
            /// <summary>The number range to compare to the named meta-data using the operator.</summary>
            public Rhino.Geometry.Interval ValueInterval { get; }
            /// <summary>The operator to test the meta-data value against the meta-value for.</summary>
            public Operator Operator { get; }

            /// <summary>Returns the filter notation for this meta-filter.</summary>
            public override string ToString() => Operator == Operator.None ? Name : $"{Name} {Operator} {Text}";
            /// <summary>Tests if this filter is equal to another filter.</summary>
            /// <param name="other">The filter to test against.</param>
            /// <returns>If the filters are equal.</returns>
            public override bool Equals(RuleFilter other)
            {
                // Equality looks only at operator, name and text, never at the parsed Value or
                // ValueInterval; two filters with equal text therefore always compare equal.
                if (other is MetaFilter metaFilter)
                {
                    if (Operator != metaFilter.Operator) return false;
                    if (!string.Equals(Name, metaFilter.Name, StringComparison.Ordinal)) return false;
                    if (!string.Equals(Text, metaFilter.Text, StringComparison.Ordinal)) return false;
                    return true;
                }
                return false;
            }
            /// <summary>Tests if a filter applies to a specific collection of meta-data.</summary>
            /// <param name="meta">The meta-data to test the filter against.</param>
            public override bool Applies(MetaData meta)
            {
                // Simple existence tests.
                if (Operator == Operator.None)
                    return meta.PerformCompare(Name);
                // "name = *" and "name != *" given as text reduce to plain existence tests,
                // matching what the parser builds for the same notation.
                if (Operator == Operator.Equals && Text == "*")
                    return meta.PerformCompare(Name);
                if (Operator == Operator.NotEquals && Text == "*")
                    return !meta.PerformCompare(Name);

                // More elaborate comparisons.
                if (Value.Type == MetaType.None && ValueInterval.IsValid)
                    return meta.PerformCompare(Name, Operator, ValueInterval);

                // Unparsed or default values also end up here, so the comparison rules of MetaData
                // decide how they behave.
                return meta.PerformCompare(Name, Operator, Value);
            }
            /// <summary>Gets the name of the meta-data item that the filter is targeted to, if any.</summary>
            public override string IsolateMetaName => Operator == Operator.None ? Name : null;
        }
        /// <summary>
        /// Represents a logical combination of multiple filters.
        /// </summary>
        private sealed class BooleanFilter : RuleFilter
        {
            /// <summary>A boolean operator.</summary>
            public enum BOP
            {
                /// <summary>Conjunction.</summary>
                AND,
                /// <summary>Inclusive disjunction.</summary>
                OR,
                /// <summary>Exclusive disjunction.</summary>
                XOR,
            }
            /// <summary>Creates a new boolean filter consisting of two sub-filters.</summary>
            /// <param name="a">The left-hand operand.</param>
            /// <param name="b">The right-hand operand.</param>
            /// <param name="op">The boolean operator.</param>
            public BooleanFilter(RuleFilter a, RuleFilter b, BOP op)
            {
                // Both operands are required; the parser only builds boolean filters from non-null
                // terminal filters.
                A = a ?? throw new ArgumentNullException(nameof(a));
                B = b ?? throw new ArgumentNullException(nameof(b));
                Operator = op;
            }

            /// <summary>The operator joining both filters.</summary>
            public BOP Operator { get; }
            /// <summary>The left-hand operand.</summary>
            public RuleFilter A { get; }
            /// <summary>The right-hand operand.</summary>
            public RuleFilter B { get; }

            /// <summary>Gives the filter notation for this boolean filter.</summary>
            public override string ToString() => $"({A} {Operator} {B})";
            /// <summary>Tests if this filter is equal to another filter.</summary>
            /// <param name="other">The filter to test against.</param>
            /// <returns>If the filters are equal.</returns>
            public override bool Equals(RuleFilter other)
            {
                if (other is BooleanFilter booleanFilter)
                {
                    if (Operator != booleanFilter.Operator) return false;
                    // Operand order counts, so "a AND b" and "b AND a" are unequal even though
                    // they select the same items.
                    if (!A.Equals(booleanFilter.A)) return false;
                    if (!B.Equals(booleanFilter.B)) return false;
                    return true;
                }
                return false;
            }
            /// <summary>Tests if a filter applies to a specific collection of meta-data.</summary>
            /// <param name="meta">The meta-data to test the filter against.</param>
            public override bool Applies(MetaData meta)
            {
                // AND and OR short-circuit and may skip evaluating B, while XOR always evaluates
                // both operands.
                switch (Operator)
                {
                    case BOP.AND: return A.Applies(meta) && B.Applies(meta);
                    case BOP.OR: return A.Applies(meta) || B.Applies(meta);
                    case BOP.XOR: return A.Applies(meta) ^ B.Applies(meta);
                    default:
                        // Only reachable when a value outside the three declared members has been
                        // cast into BOP.
                        throw new InvalidOperationException("Unrecognised boolean operator: " + this.Operator.ToString());
                }
            }
            /// <summary>Gets the name of the meta-data item that the filter is targeted to, if any.</summary>
            public override string IsolateMetaName => null;
        }

        #endregion

        #region PARSING

        /// <summary>Parses a set of tokens and scraps into a rule filter notation.</summary>
        /// <param name="tokens">The notation's tokens.</param>
        /// <param name="scraps">The additional texts of the notation.</param>
        /// <param name="error">Receives any error.</param>
        /// <returns>The parsed filter notation, or null on failure.</returns>
        internal static RuleFilter Parse(RuleToken[] tokens, string[] scraps, out string error)
        {
            // Single statements are easy cases.
            if (tokens.Length == 0) { error = "At least one statement is required in a rule filter notation."; return null; }
            // A single token is either the wildcard or a bare name; any operator or bracket on its
            // own is rejected.
            if (tokens.Length == 1)
            {
                if (tokens[0] == RuleToken.Any) { error = null; return new AllFilter(); }
                if (tokens[0] == RuleToken.Literal) { error = null; return MetaFilter.NameExists(scraps[0]); }
                error = "A filter with only a single statement must either be a '*' wildcard or a meta value name.";
                return null;
            }

            // Simple statements are also completable.
            if (tokens.Length == 3 && tokens[0] == RuleToken.Literal && tokens[1].IsComparisonOperator() && tokens[2] == RuleToken.Literal)
            {
                error = null;
                // A lone "name op value" is handled without the reduction passes below; scraps[1]
                // holds the operator text and is skipped.
                return MetaFilter.NameCompares(scraps[0], tokens[1].ToMetaOperator(), scraps[2]);
            }

            // For more elaborate queries, we first need to establish the terminal filters for literal base filters.
            RuleFilter[] filters = new RuleFilter[tokens.Length];
            // This pass turns every name, plus any comparison that follows it, into one terminal
            // filter slot whose token becomes None. Brackets and conditionals stay in place for
            // the second Parse overload.
            for (int i = 0; i < tokens.Length; i++)
            {
                RuleToken token = tokens[i];
                if (token.IsConditionalOperator() || token.IsBracket())
                    continue;

                // Within a larger notation, "*" is only accepted right after a comparison, where
                // the literal branch below consumes it.
                if (token == RuleToken.Any)
                {
                    error = "The '*' wildcard filter may only occur on its own.";
                    return null;
                }

                if (token == RuleToken.Literal)
                {
                    RuleToken after = RuleToken.None;
                    RuleToken after2 = RuleToken.None;
                    // The guards keep after and after2 at None when the name is among the last two
                    // tokens.
                    if (i < tokens.Length - 1)
                        after = tokens[i + 1];
                    if (i < tokens.Length - 2)
                        after2 = tokens[i + 2];

                    // We have no comparisons or unary negation: simple existence test.
                    if (after == RuleToken.None && after2 == RuleToken.None)
                    {
                        // A bare name followed by nothing is an existence test; the removal of two
                        // tokens below is not needed here.
                        tokens[i] = RuleToken.None;
                        filters[i] = MetaFilter.NameExists(scraps[i]);
                        continue;
                    }

                    // Any wildcard after a comparison results in an existence test.
                    if (after.IsComparisonOperator() && after2 == RuleToken.Any)
                    {
                        if (after == RuleToken.Equal)
                        {
                            tokens[i] = RuleToken.None;
                            filters[i] = MetaFilter.NameExists(scraps[i]);
                            // Remove comparison and any character.
                            tokens = tokens.RemoveRange(i + 1, 2);
                            scraps = scraps.RemoveRange(i + 1, 2);
                            filters = filters.RemoveRange(i + 1, 2);
                        }
                        else if (after == RuleToken.Unequal)
                        {
                            tokens[i] = RuleToken.None;
                            filters[i] = MetaFilter.NameDoesntExists(scraps[i]);
                            // Remove comparison and any character.
                            tokens = tokens.RemoveRange(i + 1, 2);
                            scraps = scraps.RemoveRange(i + 1, 2);
                            filters = filters.RemoveRange(i + 1, 2);
                        }
                        else
                        {
                            // Ordering comparisons such as "<" are meaningless against the
                            // wildcard.
                            error = $"An '{after}' operator may not be followed by a '*' wildcard.";
                            return null;
                        }
                        continue;
                    }

                    // A comparison is followed by a name.
                    if (after.IsComparisonOperator() && after2 == RuleToken.Literal)
                    {
                        tokens[i] = RuleToken.None;
                        // The value text comes from scraps[i + 2], which must be read before the
                        // range removal shifts the arrays.
                        filters[i] = MetaFilter.NameCompares(scraps[i], after.ToMetaOperator(), scraps[i + 2]);
                        // Remove the whole comparison statement.
                        tokens = tokens.RemoveRange(i + 1, 2);
                        scraps = scraps.RemoveRange(i + 1, 2);
                        filters = filters.RemoveRange(i + 1, 2);
                        continue;
                    }

                    // Single name followed by something else in the statement.
                    tokens[i] = RuleToken.None;
                    // A name followed by a conditional operator or a closing bracket stands for an
                    // existence test.
                    filters[i] = MetaFilter.NameExists(scraps[i]);
                    continue;
                }

                // We somehow ended up encountering an unknown boolean token.
                error = "Unexpected element in notation: '" + scraps[i] + "'";
                // Remaining tokens such as comparison operators without a preceding name land
                // here.
                return null;
            }

            // We may now have reduced the filters to just the terminal filter elements.
            return Parse(tokens, filters, out error);
        }
        /// <summary>Parses set of tokens and filters into a final rule filter notation.</summary>
        /// <param name="tokens">The notation tokens.</param>
        /// <param name="filters">The filters used in the notation.</param>
        /// <param name="error">Receives any error.</param>
        /// <returns>The parsed filter notation, or null on failure.</returns>
        private static RuleFilter Parse(RuleToken[] tokens, RuleFilter[] filters, out string error)
        {
            // Trivial filters.
            if (filters.Length == 0)
            {
                // An empty filter set returns null with no error, so callers need to check the
                // result as well as the error.
                error = null;
                return null;
            }
            if (filters.Length == 1)
            {
                if (filters[0] == null)
                {
                    // A single slot holding no filter means the last token left is an operator or
                    // a bracket.
                    error = $"Rule filter parsing unit may not start with a '{tokens[0]}' statement.";
                    return null;
                }
                error = null;
                return filters[0];
            }
            if (filters.Length == 2)
            {
                // Two slots can never form "statement operator statement", so the notation is
                // rejected before any bracket handling.
                error = $"Rule filter parsing unit may not consist of a pair of '({tokens[0]}, {tokens[1]})' statements.";
                return null;
            }

            // Process brackets.
            while (FindDeepestPrecedenceBlock(tokens) is (int open, int close) && close > open)
            {
                // Slice takes the contents strictly between the brackets, so for "( a AND b )" at
                // open 0 and close 4 it passes indices 1 to 3.
                RuleToken[] queryTokens = tokens.Slice(open + 1, close);
                RuleFilter[] queryFilters = filters.Slice(open + 1, close);
                RuleFilter filter = ParseWithoutPrecedence(queryTokens, queryFilters, out error);
                if(!string.IsNullOrEmpty(error))
                {
                    return null;
                }
                // Removes close - open + 1 slots, both brackets included, then inserts one slot at
                // open, keeping the arrays aligned.
                tokens = tokens.RemoveRange(open, 1 + close - open);
                filters = filters.RemoveRange(open, 1 + close - open);
                tokens = tokens.Insert(open, RuleToken.None);
                filters = filters.Insert(open, filter);
            }

            // The final pass runs once all brackets are gone and combines the remaining statements
            // left to right.
            RuleFilter results = ParseWithoutPrecedence(tokens, filters, out error);
            if (!string.IsNullOrEmpty(error))
                return null;
            return results;
        }
        /// <summary>Finds the deepest nested bracket pair.</summary>
        /// <param name="tokens">The tokens in the notation.</param>
        /// <returns>The start and end indices of the deepest-nested bracket pair.</returns>
        private static (int open, int close) FindDeepestPrecedenceBlock(RuleToken[] tokens)
        {
            // Both indices stay -1 when there are no brackets, which fails the close > open check
            // in the calling loop.
            int fromIndex = -1;
            int toIndex = -1;
            int maxDepth = 0;
            int currentDepth = 0;
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i] == RuleToken.Open)
                {
                    currentDepth += 1;
                    // Using >= means the last opening bracket at the greatest depth wins, so of
                    // two equally deep pairs the right-hand one is folded first.
                    if (currentDepth >= maxDepth)
                    {
                        maxDepth = currentDepth;
                        fromIndex = i;
                        toIndex = i;
                    }
                    continue;
                }
                if (tokens[i] == RuleToken.Close)
                {
                    // Only the bracket closing the currently chosen deepest pair updates toIndex.
                    // For "( ( a ) )" the result is (1, 3).
                    if (currentDepth == maxDepth)
                    {
                        toIndex = i;
                    }
                    // Depth goes negative on an unmatched close; the brackets then remain and
                    // later produce a parse error.
                    currentDepth -= 1;
                    continue;
                }
            }
            return (fromIndex, toIndex);
        }
        /// <summary>Parses a notation that doesn't contain brackets.</summary>
        /// <param name="tokens">The notation tokens.</param>
        /// <param name="filters">The filters used by the notation.</param>
        /// <param name="error">Receives any error.</param>
        /// <returns>The parsed filter notation, or null on failure.</returns>
        private static RuleFilter ParseWithoutPrecedence(RuleToken[] tokens, RuleFilter[] filters, out string error)
        {
            // A single non-null slot is the fully reduced result, for example the contents of a
            // bracket that held one statement.
            if (filters.Length == 1 && filters[0] != null)
            {
                error = null;
                return filters[0];
            }

            // An even count cannot alternate statement and operator, so it is rejected here.
            if (filters.Length % 2 == 0)
            {
                error = "A filter notation unit must contain an odd number of statements.";
                return null;
            }

            // Every round needs filters[0], an operator at index 1 and filters[2]. There is no
            // operator precedence, so "a OR b AND c" is read as "(a OR b) AND c".
            if (filters[0] == null || filters[2] == null || !tokens[1].IsConditionalOperator())
            {
                error = "A filter notation unit must start with a 'statement+operator+statement' notation.";
                return null;
            }

            RuleFilter filter;
            switch (tokens[1])
            {
                case RuleToken.And:
                    filter = new BooleanFilter(filters[0], filters[2], BooleanFilter.BOP.AND); break;
                case RuleToken.Or:
                    filter = new BooleanFilter(filters[0], filters[2], BooleanFilter.BOP.OR); break;
                case RuleToken.Xor:
                    filter = new BooleanFilter(filters[0], filters[2], BooleanFilter.BOP.XOR); break;

                default:
                    error = $"Unrecognised conditional operator '{tokens[1]}' in notation.";
                    return null;
            }

            // If we're finished, we're finished.
            if (filters.Length == 3)
            {
                error = null;
                return filter;
            }

            // Prepare for the next round by injecting the new filter into it.
            tokens = tokens.RemoveRange(0, 3);
            filters = filters.RemoveRange(0, 3);
            tokens = tokens.Insert(0, RuleToken.None);
            filters = filters.Insert(0, filter);
            // Recursion depth grows with the number of operators, about half the statement count.
            return ParseWithoutPrecedence(tokens, filters, out error);
        }
        #endregion

        /// <summary>Evaluates if the rule filter applies to a collection of meta-data.</summary>
        /// <param name="meta">The meta-data to test against.</param>
        /// <returns>True when the rule filter applies, false otherwise.</returns>
        public abstract bool Applies(MetaData meta);
        /// <summary>Used for short-circuiting the result of this filter in case it simply tests the existence of a named meta-data item.</summary>
        public abstract string IsolateMetaName { get; }
        /// <summary>Tests if this filter is equal to another filter.</summary>
        /// <param name="other">The filter to test against.</param>
        public abstract bool Equals(RuleFilter other);

        /// <summary>
        /// The private constructor allows only the nested filter types to derive from RuleFilter.
        /// </summary>
        private RuleFilter() { }

        /// <summary>
        /// The hash comes from the notation text, which agrees with Equals because equal filters
        /// print the same text.
        /// </summary>
        public override int GetHashCode() => this.ToString().GetHashCode();
        public override bool Equals(object obj) => obj is RuleFilter filter && this.Equals(filter);
    }

    /// <summary>
    /// Contains the methods extending tokens.
    /// </summary>
    internal static class TokenExtensions
    {
        /// <summary>Tests if a token represents a comparison operator.</summary>
        /// <param name="token">The token to test.</param>
        /// <returns>True if the token represents a comparison operator.</returns>
        internal static bool IsComparisonOperator(this RuleToken token)
        {
            switch (token)
            {
                case RuleToken.Equal:
                case RuleToken.Unequal:
                case RuleToken.Smaller:
                case RuleToken.SmallerOrEqual:
                case RuleToken.Larger:
                case RuleToken.LargerOrEqual: return true;
            }
            return false;
        }
        /// <summary>Tests if a token represents a conditional operator.</summary>
        /// <param name="token">The token to test.</param>
        /// <returns>True if the token represents a conditional operator.</returns>
        internal static bool IsConditionalOperator(this RuleToken token)
        {
            switch (token)
            {
                case RuleToken.And:
                case RuleToken.Or:
                case RuleToken.Xor: return true;
            }
            return false;
        }
        /// <summary>Tests if a token represents any kind of operator.</summary>
        /// <param name="token">The token to test.</param>
        /// <returns>True if the token represents an operator.</returns>
        internal static bool IsOperator(this RuleToken token) => token.IsConditionalOperator() || token.IsComparisonOperator();
        /// <summary>Tests if a token represents a bracket.</summary>
        /// <param name="token">The token to test.</param>
        /// <returns>True if the token represents a bracket.</returns>
        internal static bool IsBracket(this RuleToken token)
        {
            switch (token)
            {
                case RuleToken.Open:
                case RuleToken.Close: return true;
            }
            return false;
        }
        /// <summary>Parses a comparison operator token to a meta-data operator.</summary>
        /// <param name="token">The token to translate.</param>
        /// <returns>The meta-data comparison operator.</returns>
        internal static Operator ToMetaOperator(this RuleToken token)
        {
            switch (token)
            {
                case RuleToken.Equal: return Operator.Equals;
                case RuleToken.Unequal: return Operator.NotEquals;
                case RuleToken.Smaller: return Operator.SmallerThan;
                case RuleToken.SmallerOrEqual: return Operator.SmallerThanOrEqual;
                case RuleToken.Larger: return Operator.LargerThan;
                case RuleToken.LargerOrEqual: return Operator.LargerThanOrEqual;
            }
            // Callers are expected to check IsComparisonOperator first; conditional operators and
            // brackets throw here.
            throw new InvalidOperationException($"The '{token}' token is not a kind of operator.");
        }
    }
}
