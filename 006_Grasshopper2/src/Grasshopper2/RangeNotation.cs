using System;
using System.Collections.Generic;
using System.Numerics;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Data.Garden;

namespace Grasshopper2
{
    // Why don't we simply return Grasshopper2.Data.ITrees from the notation method calls? Because
    // that would make calling these methods from scripting languages quite tedious.

    /// <summary>
    /// Provides features for parsing numeric range notation, and for creating numeric ranges directly
    /// in code.
    /// </summary>
    public static class RangeNotation
    {
        /// <summary>
        /// Converts <see cref="NumericRange"/>s into an <see cref="ITree"/>.
        /// </summary>
        /// <param name="ranges">Ranges.</param>
        /// <returns>Tree.</returns>
        public static ITree ToTree(this NumericRange[] ranges)
        {
            // An empty or null input yields an empty int tree.
            if (ranges.IsNullOrEmpty()) return TreeEmpty<int>();

            // Each flag records whether any range holds that element type. The tree takes the
            // widest type present: int only, BigInteger if any integer mix, double as soon as any
            // range is double.
            bool isDouble = false;
            bool isInteger = false;
            bool isBigInteger = false;
            foreach (var r in ranges)
            {
                isDouble |= r.IsDouble;
                isInteger |= r.IsInteger;
                isBigInteger |= r.IsBigInteger;
            }

            if (isInteger && !isBigInteger && !isDouble) return TreeFromArrays<int>(ranges.Convert(r => (int[])r.Array));
            if (isBigInteger && !isInteger && !isDouble) return TreeFromArrays<BigInteger>(ranges.Convert(r => (BigInteger[])r.Array));
            if (isDouble && !isInteger && !isBigInteger) return TreeFromArrays<double>(ranges.Convert(r => (double[])r.Array));
            // This branch covers a mix of int and BigInteger ranges, which all widen to
            // BigInteger.
            if (!isDouble) return TreeFromArrays<BigInteger>(ranges.Convert(r =>
            {
                if (r.IsInteger) return ((int[])r.Array).Convert(i => (BigInteger)i);
                else return (BigInteger[])r.Array;
            }));
            // Any double range forces every range to double, at the cost of precision for very
            // large BigIntegers.
            return TreeFromArrays<double>(ranges.Convert(r =>
            {
                if (r.IsInteger) return ((int[])r.Array).Convert(i => (double)i);
                else if (r.IsBigInteger) return ((BigInteger[])r.Array).Convert(i => (double)i);
                else return (double[])r.Array;
            }));
        }

        /// <summary>
        /// Converts a short hand range expression into a sequence of number ranges that resemble the
        /// expression.
        /// </summary>
        /// <param name="notation">Range expression.</param>
        /// <returns>Sequence of numeric range that approximate the expression.</returns>
        /// <exception cref="ArgumentException">Notation is null or empty.</exception>
        /// <exception cref="FormatException">Numeric values cannot be parsed.</exception>
        public static NumericRange[] ParseRangeExpression(string notation)
        {
            // Whitespace-only input is rejected here as well, since it would tokenise to
            // EndOfNotation alone.
            if (string.IsNullOrWhiteSpace(notation)) throw new ArgumentException("The notation may not be empty.");

            // Collapse any run of three or more dots to "..", so "1...5" and "1..5" read the same.
            notation = notation.ReplaceRepeatedly("...", "..");
            // Turn the range operator into one character. A lone '.' then stays part of a number
            // such as ".2", and "1..5" becomes "1…5", so the number scan stops at '…'.
            notation = notation.Replace("..", "…");
            // Round and square brackets are interchangeable; only '[' and ']' are tokenised from
            // here on.
            notation = notation.Replace("(", "[");
            notation = notation.Replace(")", "]");

            // Example: "0..10..#5" tokenises to Literal 0, DotDot, Literal 10, DotDot, Count 5,
            // EndOfNotation.
            return ParseTokens(TokeniseRangeExpression(notation));
        }

        /// <summary>
        /// Produces a flat token list where every number and every group start is preceded by
        /// exactly one attribute element (Literal, Count or Rough). The list always ends with
        /// EndOfNotation.
        /// </summary>
        private static RangeElement[] TokeniseRangeExpression(string notation)
        {
            var elements = new List<RangeElement>(notation.Length);

            // The attribute applies to the next number or group only, and is reset to Literal once
            // it has been emitted.
            var attribute = RangeToken.Literal;
            for (int i = 0; i < notation.Length; i++)
            {
                if (CharToToken(notation[i], out var token))
                {
                    switch (token)
                    {
                        case RangeToken.Count:
                            // Two attributes in a row would leave one of them with no number to
                            // apply to.
                            if (attribute != RangeToken.Literal) throw new MessageException("Invalid Range Notation", "A '#' token cannot follow another '#' or '~' token.");
                            attribute = RangeToken.Count;
                            continue;

                        case RangeToken.Rough:
                            if (attribute != RangeToken.Literal) throw new MessageException("Invalid Range Notation", "A '~' token cannot follow another '#' or '~' token.");
                            attribute = RangeToken.Rough;
                            continue;

                        case RangeToken.BeginGroup:
                            // The attribute is written before the '[' so the group as a whole
                            // carries it, as a number would.
                            elements.Add(new RangeElement(attribute));
                            elements.Add(new RangeElement(token));
                            attribute = RangeToken.Literal;
                            continue;

                        case RangeToken.EndGroup:
                            if (attribute != RangeToken.Literal) throw new MessageException("Invalid Range Notation", "The ']' operator cannot follow a'#' or '~' token.");
                            elements.Add(new RangeElement(token));
                            continue;

                        case RangeToken.DotDot:
                            if (attribute != RangeToken.Literal) throw new MessageException("Invalid Range Notation", "The '..' operator cannot follow a'#' or '~' token.");
                            elements.Add(new RangeElement(token));
                            continue;
                    }
                }

                // Any non-token, non-whitespace character starts a number. Its text runs until the
                // next token or attribute character.
                if (!char.IsWhiteSpace(notation[i]))
                {
                    // Number - we need to find all subsequent characters that construct this number.
                    // Examples include "-5", ".2", "-2.3"

                    int c = i + 1;
                    string n = notation[i].ToString();
                    while (c < notation.Length)
                    {
                        bool isToken = CharToToken(notation[c], out _);
                        bool isAttribute = notation[c] == '~' || notation[c] == '#';

                        // '#' and '~' are already tokens in CharToToken. Checking them here as
                        // well keeps "5#" from being read as part of the number.
                        if (isToken || isAttribute) break;
                        
                        n += notation[c].ToString();
                        c++;
                    }
                    // Move the outer loop to the last character consumed; the loop increment then
                    // lands on the terminating token.
                    i = c - 1;

                    var number = RangeNumber.Parse(n);

                    // Emit the pending attribute first, so the "attribute, number" pair invariant
                    // holds.
                    elements.Add(new RangeElement(attribute));
                    elements.Add(new RangeElement(number));
                    attribute = RangeToken.Literal;
                }
            }

            elements.Add(new RangeElement(RangeToken.EndOfNotation));

            var tokenArray = elements.ToArray();
            ValidateRangeTokens(tokenArray);

            return tokenArray;
        }

        /// <summary>
        /// A single forward pass over the token list. The stack holds one '..' counter per open
        /// unit: depth 1 for the top level and depth 2 inside a group. This is why nesting deeper
        /// than one group is rejected.
        /// </summary>
        private static void ValidateRangeTokens(RangeElement[] elements)
        {
            if (elements.Length == 0) throw new MessageException("Empty Range Notation", "Range expression may not be empty.");
            if (elements.Last().Token != RangeToken.EndOfNotation) throw new MessageException("Invalid Range Notation", "Range expression syntax must end with an 'End-of-Notation' token.");
            // The tokeniser always emits an attribute first. Count and Rough are also attributes,
            // but the first part of a range must be a plain start value.
            if (elements[0].Token != RangeToken.Literal) throw new MessageException("Invalid Range Notation", "Range expression syntax must start with the 'Literal' token.");

            // Swift one pass syntax validation to ensure that the expression grammar is valid.
            var pendingDotDots = new Stack<int>();
            bool IsAttribute(int index)
            {
                if (elements[index].Token == RangeToken.Literal) return true;
                if (elements[index].Token == RangeToken.Count) return true;
                if (elements[index].Token == RangeToken.Rough) return true;
                return false;
            }

            // Counter for the top-level unit. The loop skips the first element (checked above) and
            // the last (EndOfNotation).
            pendingDotDots.Push(0);
            for (int i = 1; i < elements.Length - 1; i++)
            {
                var e = elements[i];
                switch (e.Token)
                {
                    case RangeToken.Literal:
                        break;

                    case RangeToken.Count:
                        break;

                    case RangeToken.Rough:
                        break;

                    case RangeToken.Number:
                        if (!IsAttribute(i - 1)) throw new MessageException("Invalid Range Notation", "Every numeric token in a range expression syntax must be preceded by an attribute.");
                        break;

                    case RangeToken.DotDot:
                        // A ']' counts as a value here, because a whole group may stand in for a
                        // start, end or step.
                        if (elements[i - 1].Token != RangeToken.Number && elements[i - 1].Token != RangeToken.EndGroup) throw new MessageException("Invalid Range Notation", "Range operators '..' must be preceded by a numeric token.");
                        int count = pendingDotDots.Pop();
                        pendingDotDots.Push(count + 1);
                        // A unit holds at most three parts (start, end, and step/count/rough), so
                        // the third '..' is rejected. The counter is already incremented before
                        // this check throws.
                        if (count == 2) throw new MessageException("Invalid Range Notation", "No more than two '..' operators are allowed per range unit.");
                        break;

                    case RangeToken.BeginGroup:
                        // Only one open group is allowed at a time.
                        if (pendingDotDots.Count != 1) throw new MessageException("Invalid Range Notation", "Nested groups are not supported in range expressions.");
                        if (!IsAttribute(i - 1)) throw new MessageException("Invalid Range Notation", "Every group start token in a range expression syntax must be preceded by an attribute.");
                        pendingDotDots.Push(0);
                        break;

                    case RangeToken.EndGroup:
                        if (pendingDotDots.Count != 2) throw new MessageException("Invalid Range Notation", "Group end braces do not line up with group start braces.");
                        if (elements[i - 1].Token != RangeToken.Number) throw new MessageException("Invalid Range Notation", "Group end braces must be preceded by a numeric token.");
                        // A group must itself be a range such as "[1..3]"; a bare "[5]" is
                        // rejected.
                        if (pendingDotDots.Pop() == 0) throw new MessageException("Invalid Range Notation", "A range expression unit must have at least a single '..' operator.");
                        break;

                    case RangeToken.EndOfNotation:
                        throw new MessageException("Invalid Range Notation", "An 'End-of-Notation' token may not appear in the middle of a range expression syntax.");

                    default:
                        throw new MessageException("Invalid Range Notation", $"Unrecognised token in range expression syntax: {e.Token}.");
                }
            }

            // Any group still open at the end leaves the stack deeper than one.
            if (pendingDotDots.Count != 1) throw new MessageException("Invalid Range Notation", "Group start braces do not line up with group end braces.");
        }

        /// <summary>
        /// Cuts the next part (attribute plus number, or attribute plus whole group through ']')
        /// off the front of the list, together with the '..' that follows it. The list is passed by
        /// ref and shrinks with each call.
        /// </summary>
        private static RangeElement[] HarvestNextElement(ref RangeElement[] elements)
        {
            int i = FindEndOfElement(elements, 0);
            if (i < 0)
            {
                // Once only EndOfNotation is left, the list becomes empty and an empty part is
                // returned. A missing third part therefore shows up as an empty array.
                elements = Array.Empty<RangeElement>();
                return elements;
            }

            var slice = ArrayEx.Slice(elements, 0, i + 1);
            // The part ends at i, so i + 1 is either '..' (drop it too) or the token after the
            // last part.
            if (elements[i + 1].Token == RangeToken.DotDot)
            {
                elements = ArrayEx.RemoveRange(elements, 0, i + 2);
                return slice;
            }
            else
            {
                elements = ArrayEx.RemoveRange(elements, 0, i + 1);
                return slice;
            }
        }

        /// <summary>
        /// Returns the index of the last element of the part that starts at index: the number, or
        /// the matching ']'. Returns -1 at EndOfNotation. The first ']' found is the match because
        /// groups never nest.
        /// </summary>
        private static int FindEndOfElement(RangeElement[] elements, int index)
        {
            var token = elements[index].Token;
            switch (token)
            {
                case RangeToken.Literal:
                case RangeToken.Count:
                case RangeToken.Rough:
                    if (elements[index + 1].Token == RangeToken.Number)
                        return index + 1;

                    if (elements[index + 1].Token == RangeToken.BeginGroup)
                    {
                        for (int i = index + 2; i < elements.Length; i++)
                        {
                            if (elements[i].Token == RangeToken.EndGroup)
                                return i;
                        }
                    }

                    throw new InvalidOperationException("No valid number or group in the range expression.");

                case RangeToken.EndOfNotation:
                    return -1;
            }

            throw new Exception("Invalid range expression.");
        }

        /// <summary>
        /// Returns null for an absent part, a scalar (BigInteger or double) for "attribute,
        /// number", or an array for a group.
        /// </summary>
        private static object TokensToNumbers(RangeElement[] tokens)
        {
            // Length 0 is an absent part. Length 1 cannot carry a value.
            if (tokens == null || tokens.Length <= 1) return null;
            if (tokens.Length == 2)
            {
                if (tokens[1].Number.IsInteger) return tokens[1].Number.Integer;
                else return tokens[1].Number.Decimal;
            }

            // Drop the attribute and '[', and replace the closing ']' with EndOfNotation. The
            // group's contents then form a complete expression of their own, which is parsed
            // recursively.
            tokens = tokens.Slice(2, tokens.Length);
            tokens[tokens.Length - 1] = new RangeElement(RangeToken.EndOfNotation);
            var a = ParseTokens(tokens);
            if (a.IsNullOrEmpty()) throw new Exception("Invalid range expression.");

            // Integer groups are widened to BigInteger so they match the scalar integers produced
            // above.
            if (a[0].Array is int[] b) return b.Convert(i => (BigInteger)i);

            return a[0].Array;
        }

        /// <summary>
        /// A unit is split into up to three parts. The attributes on parts two and three choose the
        /// kind, then the values are brought to one numeric type before dispatch.
        /// </summary>
        private static NumericRange[] ParseTokens(RangeElement[] tokens)
        {
            var a = HarvestNextElement(ref tokens);
            var b = HarvestNextElement(ref tokens);
            var c = HarvestNextElement(ref tokens);

            var kind = DetermineKind(a, b, c);
            if (kind == RangeKind.None) throw new Exception("Unknown range kind.");

            var start = TokensToNumbers(a);
            var end = TokensToNumbers(b);
            var step = TokensToNumbers(c);
            // Coercion has to happen before dispatch, because each Parse method matches only one
            // exact type combination and returns null otherwise.
            RectifyArguments(start, end, step, kind, out start, out end, out step);

            switch (kind)
            {
                case RangeKind.StartEnd: return ParseStartEnd(start, end);
                case RangeKind.StartCount: return ParseStartCount(start, end);
                case RangeKind.StartEndStep: return ParseStartEndStep(start, end, step);
                case RangeKind.StartEndCount: return ParseStartEndCount(start, end, step);
                case RangeKind.StartEndRough: return ParseStartEndRough(start, end, step);
                case RangeKind.StartCountStep: return ParseStartCountStep(start, end, step);
                default: throw new Exception($"Unrecognised range expression type: {kind}");
            }
        }

        private static RangeKind DetermineKind(RangeElement[] list0, RangeElement[] list1, RangeElement[] list2)
        {
            var t0 = list0[0].Token;
            var t1 = list1[0].Token;

            if (t0 != RangeToken.Literal) return RangeKind.None;
            if (list2.IsNullOrEmpty())
            {
                if (t1 == RangeToken.Literal) return RangeKind.StartEnd;
                if (t1 == RangeToken.Count) return RangeKind.StartCount;
            }
            else
            {
                var t2 = list2[0].Token;
                if (t1 == RangeToken.Literal && t2 == RangeToken.Literal) return RangeKind.StartEndStep;
                if (t1 == RangeToken.Literal && t2 == RangeToken.Count) return RangeKind.StartEndCount;
                if (t1 == RangeToken.Literal && t2 == RangeToken.Rough) return RangeKind.StartEndRough;
                if (t1 == RangeToken.Count && t2 == RangeToken.Literal) return RangeKind.StartCountStep;
            }
            
            return RangeKind.None;
        }

        /// <summary>
        /// Brings start, end and step/count to a common shape and type. If any part is a group, all
        /// parts become arrays, so a scalar broadcasts as a one-element array. Any decimal promotes
        /// the numeric parts to double; otherwise they become BigInteger. Count parts always become
        /// int.
        /// </summary>
        private static void RectifyArguments(object a, object b, object c, RangeKind kind, out object aʹ, out object bʹ, out object cʹ)
        {
            if (a is Array || b is Array || c is Array)
            {
                a = ToArray(a);
                b = ToArray(b);
                c = ToArray(c);
            }

            switch (kind)
            {
                case RangeKind.StartEnd:
                    if (IsDecimal(a) || IsDecimal(b))
                    {
                        aʹ = ToDouble(a);
                        bʹ = ToDouble(b);
                        cʹ = null;
                        return;
                    }
                    else
                    {
                        aʹ = ToInteger(a);
                        bʹ = ToInteger(b);
                        cʹ = null;
                        return;
                    }

                case RangeKind.StartEndStep:
                    if (IsDecimal(a) || IsDecimal(b) || IsDecimal(c))
                    {
                        aʹ = ToDouble(a);
                        bʹ = ToDouble(b);
                        cʹ = ToDouble(c);
                        return;
                    }
                    else
                    {
                        aʹ = ToInteger(a);
                        bʹ = ToInteger(b);
                        cʹ = ToInteger(c);
                        return;
                    }

                case RangeKind.StartCount:
                    // The start is kept as is, since ParseStartCount accepts both BigInteger and
                    // double.
                    aʹ = a;
                    bʹ = ToCount(b);
                    cʹ = null;
                    return;

                case RangeKind.StartEndCount:
                    // Integer output is kept only when every span divides evenly by its count, so
                    // each interpolated value is whole.
                    if (IsDecimal(a) || IsDecimal(b) || !Divisible(a, b, c))
                    {
                        aʹ = ToDouble(a);
                        bʹ = ToDouble(b);
                        cʹ = ToCount(c);
                        return;
                    }
                    else
                    {
                        aʹ = ToInteger(a);
                        bʹ = ToInteger(b);
                        cʹ = ToCount(c);
                        return;
                    }

                case RangeKind.StartCountStep:
                    if (IsDecimal(a) || IsDecimal(c))
                    {
                        aʹ = ToDouble(a);
                        bʹ = ToCount(b);
                        cʹ = ToDouble(c);
                        return;
                    }
                    else
                    {
                        aʹ = ToInteger(a);
                        bʹ = ToCount(b);
                        cʹ = ToInteger(c);
                        return;
                    }

                case RangeKind.StartEndRough:
                    // An approximate step always produces doubles, even when all inputs are
                    // integers.
                    aʹ = ToDouble(a);
                    bʹ = ToDouble(b);
                    cʹ = ToDouble(c);
                    return;

                default: throw new ArgumentException("Unrecognised range notation.");
            }
        }

        private static NumericRange[] ParseStartEnd(object start, object end)
        {
            if (start is BigInteger a && end is BigInteger b) return new NumericRange[] { CreateRange(a, b) };
            if (start is double c && end is double d) return new NumericRange[] { CreateRange(c, d) };
            if (start is BigInteger[] e && end is BigInteger[] f) return CreateRanges(e, f);
            if (start is double[] g && end is double[] h) return CreateRanges(g, h);

            return null;
        }

        private static NumericRange[] ParseStartEndStep(object start, object end, object step)
        {
            if (start is BigInteger a && end is BigInteger b && step is BigInteger c) return new NumericRange[] { CreateRangeWithStepSize(a, b, c) };
            if (start is double d && end is double e && step is double f) return new NumericRange[] { CreateRangeWithStepSize(d, e, f) };
            if (start is BigInteger[] g && end is BigInteger[] h && step is BigInteger[] i) return CreateRangesWithStepSize(g, h, i);
            if (start is double[] j && end is double[] k && step is double[] l) return CreateRangesWithStepSize(j, k, l);

            return null;
        }

        private static NumericRange[] ParseStartEndCount(object start, object end, object count)
        {
            if (start is BigInteger a && end is BigInteger b) return new NumericRange[] { CreateRangeWithStepCount(a, b, (int)count) };
            if (start is double c && end is double d) return new NumericRange[] { CreateRangeWithStepCount(c, d, (int)count) };
            if (start is BigInteger[] e && end is BigInteger[] f) return CreateRangesWithStepCount(e, f, (int[])count);
            if (start is double[] g && end is double[] h) return CreateRangesWithStepCount(g, h, (int[])count);

            return null;
        }

        private static NumericRange[] ParseStartEndRough(object start, object end, object approximateStepSize)
        {
            // The end and step were already made doubles (or arrays of doubles) by
            // RectifyArguments; only the start is tested.
            if (start is BigInteger a) return new NumericRange[] { CreateRangeWithApproximateStepSize((double)a, (double)end, (double)approximateStepSize) };
            if (start is double c) return new NumericRange[] { CreateRangeWithApproximateStepSize(c, (double)end, (double)approximateStepSize) };
            // For group input the arrays are converted element by element to double.
            if (start is BigInteger[] e) return CreateRangesWithApproximateStepSize(e.Convert(x => (double)x), ((BigInteger[])end).Convert(x => (double)x), ((BigInteger[])approximateStepSize).Convert(x => (double)x));
            if (start is double[] g) return CreateRangesWithApproximateStepSize(g, (double[])end, (double[])approximateStepSize);

            return null;
        }

        private static NumericRange[] ParseStartCount(object start, object count)
        {
            if (start is BigInteger a) return new NumericRange[] { CreateRangeWithStepCount(a, (int)count) };
            if (start is double b) return new NumericRange[] { CreateRangeWithStepCount(b, (int)count) };
            if (start is BigInteger[] c) return CreateRangesWithStepCount(c, (int[])count);
            if (start is double[] d) return CreateRangesWithStepCount(d, (int[])count);

            return null;
        }

        private static NumericRange[] ParseStartCountStep(object start, object count, object step)
        {
            if (start is BigInteger a) return new NumericRange[] { CreateRangeWithStepCountAndStepSize(a, (int)count, (BigInteger)step) };
            if (start is double b) return new NumericRange[] { CreateRangeWithStepCountAndStepSize(b, (int)count, (double)step) };
            if (start is BigInteger[] c) return CreateRangesWithStepCountAndStepSize(c, (int[])count, (BigInteger[])step);
            if (start is double[] d) return CreateRangesWithStepCountAndStepSize(d, (int[])count, (double[])step);

            return null;
        }

        /// <summary>
        /// Create a one unit numeric range, from a number to another.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Second number.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRange(int from, int to)
        {
            return CreateRangeWithStepSize(from, to, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepSize(int from, int to, int stepSize)
        {
            return CreateRangeWithStepSize((BigInteger)from, (BigInteger)to, (BigInteger)stepSize);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(int from, int stepCount)
        {
            return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(int from, int to, int stepCount)
        {
            // The integer overload goes through doubles, so its result can hold fractional values.
            return ((double)from).ArrayTo((double)to, stepCount);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCountAndStepSize(int from, int stepCount, int stepSize)
        {
            return CreateRangeWithStepCountAndStepSize((BigInteger)from, stepCount, (BigInteger)stepSize);
        }

        /// <summary>
        /// Create multiple numeric range from two sets of numbers.
        /// </summary>
        /// <param name="from">Collection of First numbers.</param>
        /// <param name="to">Collection of Last numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRanges(int[] from, int[] to)
        {
            return CreateRangesWithStepSize(from, to, new int[] { 1 });
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Second numbers.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepSize(int[] from, int[] to, int[] stepSize)
        {
            return CreateRangesWithStepSize(from.Convert(i => (BigInteger)i), to.Convert(i => (BigInteger)i), stepSize.Convert(i => (BigInteger)i));
        }

        /// <summary>
        /// Create a multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(int[] from, int[] stepCount)
        {
            return CreateRangesWithStepCountAndStepSize(from, stepCount, new int[] { 1 });
        }

        /// <summary>
        /// Create a multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Last numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(int[] from, int[] to, int[] stepCount)
        {
            return CreateRangesWithStepCount(from.Convert(i => (BigInteger)i), to.Convert(i => (BigInteger)i), stepCount);
        }

        /// <summary>
        /// Create a multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="count">Range of step counts.</param>
        /// <param name="stepSize">Range of Numbers indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCountAndStepSize(int[] from, int[] count, int[] stepSize)
        {
            return CreateRangesWithStepCountAndStepSize(from.Convert(i => (BigInteger)i), count, stepSize.Convert(i => (BigInteger)i));
        }

        /// <summary>
        /// Create a one unit numeric range, from a number to another.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Second number.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRange(BigInteger from, BigInteger to)
        {
            return CreateRangeWithStepSize(from, to, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepSize(BigInteger from, BigInteger to, BigInteger stepSize)
        {
            // The step's sign is set by direction, so "10..0" counts down whatever sign the step
            // was given. Equal bounds take the descending branch.
            if (from < to)
            {
                stepSize = BigInteger.Abs(stepSize);
                // The end is pushed one unit outward so that to itself lies within the bounds
                // passed to ArrayTo.
                to++;
            }
            else
            {
                stepSize = -BigInteger.Abs(stepSize);
                to--;
            }
            return from.ArrayTo(to, stepSize);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(BigInteger from, int stepCount)
        {
            return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(BigInteger from, BigInteger to, int stepCount)
        {
            if (stepCount < 1) throw new ArgumentException("The step count needs to be at least 1.");
            // One step means only the two endpoints.
            if (stepCount == 1) return new BigInteger[] { from, to };

            // stepCount steps give stepCount + 1 values. The endpoints are stored exactly and only
            // interior values are interpolated, by the fraction i / stepCount. Example: stepCount
            // 4 uses 0.25, 0.5 and 0.75.
            var array = new BigInteger[stepCount + 1];
            array[0] = from;
            array[stepCount] = to;
            for (int i = 1; i < stepCount; i++)
            {
                var d = (double)i / (double)stepCount;
                array[i] = from.Interpolate(to, d);
            }

            return array;
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCountAndStepSize(BigInteger from, int stepCount, BigInteger stepSize)
        {
            // Also produces stepCount + 1 values. A stepCount of 0 yields only from. A negative
            // step size simply counts down.
            var array = new BigInteger[stepCount + 1];
            array[0] = from;
            for (int i = 1; i <= stepCount; i++)
                array[i] = from + i * stepSize;

            return array;
        }

        /// <summary>
        /// Create multiple numeric range from two sets of numbers.
        /// </summary>
        /// <param name="from">Collection of First numbers.</param>
        /// <param name="to">Collection of Last numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRanges(BigInteger[] from, BigInteger[] to)
        {
            return CreateRangesWithStepSize(from, to, new BigInteger[] { 1 });
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Second numbers.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepSize(BigInteger[] from, BigInteger[] to, BigInteger[] stepSize)
        {
            // Each input array broadcasts against the others: a shorter array repeats its last
            // element. Every array must hold at least one element.
            int max = Maths.Max(from.Length, to.Length, stepSize.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int toIdx = Math.Min(i, to.Length - 1);
                int stepSizeIdx = Math.Min(i, stepSize.Length - 1);
                list.Add(CreateRangeWithStepSize(from[fromIdx], to[toIdx], stepSize[stepSizeIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Create a multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(BigInteger[] from, int[] stepCount)
        {
            return CreateRangesWithStepCountAndStepSize(from, stepCount, new BigInteger[] { 1 });
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Last numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(BigInteger[] from, BigInteger[] to, int[] stepCount)
        {
            int max = Maths.Max(from.Length, to.Length, stepCount.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int toIdx = Math.Min(i, to.Length - 1);
                int stepCountIdx = Math.Min(i, stepCount.Length - 1);
                list.Add(CreateRangeWithStepCount(from[fromIdx], to[toIdx], stepCount[stepCountIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get Numeric Ranges from Numeric inputs. Each index indicates a range element.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="count">Range of step counts.</param>
        /// <param name="stepSize">Range of Numbers indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCountAndStepSize(BigInteger[] from, int[] count, BigInteger[] stepSize)
        {
            int max = Maths.Max(from.Length, count.Length, stepSize.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int countIdx = Math.Min(i, count.Length - 1);
                int stepSizeIdx = Math.Min(i, stepSize.Length - 1);
                list.Add(CreateRangeWithStepCountAndStepSize(from[fromIdx], count[countIdx], stepSize[stepSizeIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Create a one unit numeric range, from a number to another.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Second number.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRange(double from, double to)
        {
            return CreateRangeWithStepSize(from, to, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepSize(double from, double to, double stepSize)
        {
            if (from < to)
            {
                stepSize = Math.Abs(stepSize);
                // Next/Prev nudge the end outward so that to itself lies within the bounds passed
                // to ArrayTo, mirroring the ++/-- in the BigInteger overload.
                to = to.Next();
            }
            else
            {
                stepSize = -Math.Abs(stepSize);
                to = to.Prev();
            }

            return from.ArrayTo(to, stepSize);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(double from, int stepCount)
        {
            return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCount(double from, double to, int stepCount)
        {
            return from.ArrayTo(to, stepCount);
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="stepCount">Number of steps.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithStepCountAndStepSize(double from, int stepCount, double stepSize)
        {
            var array = new double[stepCount + 1];
            array[0] = from;
            for (int i = 1; i <= stepCount; i++)
                array[i] = from + i * stepSize;

            return array;
        }

        /// <summary>
        /// Create a numeric range from an interval of numbers.
        /// </summary>
        /// <param name="from">First number.</param>
        /// <param name="to">Last number.</param>
        /// <param name="approximateStepSize">Approximate number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange CreateRangeWithApproximateStepSize(double from, double to, double approximateStepSize)
        {
            if (approximateStepSize == 0) throw new ArgumentException("approximateStepSize may not be zero.");

            // A zero-length span has no steps, so the result is a single value.
            if (from == to) return new double[] { from };

            double length = Math.Abs(to - from);

            // Truncation gives the step count whose step is at least the requested size; count1
            // gives the next count, whose step is smaller.
            int count0 = (int)(length / Math.Abs(approximateStepSize));
            int count1 = count0 + 1;

            // A span shorter than the step would truncate to 0 steps; clamping to 1 avoids
            // dividing by zero.
            if (count0 == 0) count0 = 1;

            var stepSize0 = length / count0;
            var stepSize1 = length / count1;

            double approx = Math.Abs(approximateStepSize);

            // Whichever count's actual step lies closer to the request wins. Ties go to count1.
            if (Math.Abs(approx - stepSize0) < Math.Abs(approx - stepSize1)) return CreateRangeWithStepCount(from, to, count0);
            return CreateRangeWithStepCount(from, to, count1);
        }

        /// <summary>
        /// Create multiple numeric range from two sets of numbers.
        /// </summary>
        /// <param name="from">Collection of First numbers.</param>
        /// <param name="to">Collection of Last numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRanges(double[] from, double[] to)
        {
            return CreateRangesWithStepSize(from, to, new double[] { 1 });
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Second numbers.</param>
        /// <param name="stepSize">Number indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepSize(double[] from, double[] to, double[] stepSize)
        {
            int max = Maths.Max(from.Length, to.Length, stepSize.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int toIdx = Math.Min(i, to.Length - 1);
                int stepSizeIdx = Math.Min(i, stepSize.Length - 1);
                list.Add(CreateRangeWithStepSize(from[fromIdx], to[toIdx], stepSize[stepSizeIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(double[] from, int[] stepCount)
        {
            return CreateRangesWithStepCountAndStepSize(from, stepCount, new double[] { 1 });
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Last numbers.</param>
        /// <param name="stepCount">Range of step counts.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCount(double[] from, double[] to, int[] stepCount)
        {
            int max = Maths.Max(from.Length, to.Length, stepCount.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int toIdx = Math.Min(i, to.Length - 1);
                int stepCountIdx = Math.Min(i, stepCount.Length - 1);
                list.Add(CreateRangeWithStepCount(from[fromIdx], to[toIdx], stepCount[stepCountIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get Numeric Ranges from Numeric inputs. Each index indicates a range element.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="count">Range of step counts.</param>
        /// <param name="stepSize">Range of Numbers indicating the distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithStepCountAndStepSize(double[] from, int[] count, double[] stepSize)
        {
            int max = Maths.Max(from.Length, count.Length, stepSize.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int countIdx = Math.Min(i, count.Length - 1);
                int stepSizeIdx = Math.Min(i, stepSize.Length - 1);
                list.Add(CreateRangeWithStepCountAndStepSize(from[fromIdx], count[countIdx], stepSize[stepSizeIdx]));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Create multiple numeric ranges from intervals of numbers.
        /// </summary>
        /// <param name="from">Range of First numbers.</param>
        /// <param name="to">Range of Second numbers.</param>
        /// <param name="approximateStepSize">Range of Numbers indicating the approximate distance between numbers.</param>
        /// <returns>Numeric range.</returns>
        public static NumericRange[] CreateRangesWithApproximateStepSize(double[] from, double[] to, double[] approximateStepSize)
        {
            int max = Maths.Max(from.Length, to.Length, approximateStepSize.Length);
            var list = new List<NumericRange>(max);
            for (int i = 0; i < max; i++)
            {
                int fromIdx = Math.Min(i, from.Length - 1);
                int toIdx = Math.Min(i, to.Length - 1);
                int approximateStepSizeIdx = Math.Min(i, approximateStepSize.Length - 1);
                list.Add(CreateRangeWithApproximateStepSize(from[fromIdx], to[toIdx], approximateStepSize[approximateStepSizeIdx]));
            }

            return list.ToArray();
        }

        #region Internal implementation

        internal enum RangeToken
        {
            Number = 0,
            DotDot,
            Literal,
            Count,
            Rough,
            BeginGroup,
            EndGroup,
            EndOfNotation
        }

        internal enum RangeKind
        {
            None = 0,
            StartEnd,
            StartCount,
            StartEndStep,
            StartEndCount,
            StartEndRough,
            StartCountStep
        }
        
        /// <summary>
        /// Holds one parsed number as either a BigInteger or a double. IsInteger says which field
        /// is meaningful; the other is zero.
        /// </summary>
        internal readonly struct RangeNumber
        {
            public RangeNumber(double value)
            {
                if (double.IsNaN(value)) throw new ArgumentException("Value may not be NaN.");
                if (double.IsInfinity(value)) throw new ArgumentException("Value may not be infinite.");

                Decimal = value;
                Integer = 0;
                IsInteger = false;
            }

            public RangeNumber(BigInteger value)
            {
                Decimal = 0;
                Integer = value;
                IsInteger = true;
            }

            public static RangeNumber Parse(string expression)
            {
                // Only text without a '.' can be an integer, so "2.0" is treated as a decimal and
                // promotes its whole unit to doubles.
                if (expression.IndexOf('.') < 0 && Maths.Parse(expression, out BigInteger b))
                    return new RangeNumber(b);

                if (Maths.Parse(expression, out double d))
                    return new RangeNumber(d);

                throw new ArgumentException("Could not parse '" + expression + "' as a numeric value.");
            }

            public double Decimal { get; }
            public BigInteger Integer { get; }
            public bool IsDecimal => !IsInteger;
            public bool IsInteger { get; }

            public override string ToString()
            {
                if (IsInteger) return Integer.ToString();
                return Decimal.ToString();
            }
        }

        /// <summary>
        /// One element of the token stream. Number is meaningful only when Token is Number.
        /// </summary>
        internal readonly struct RangeElement
        {
            private readonly RangeToken _token;
            private readonly RangeNumber _number;

            public RangeElement(RangeToken symbol)
            {
                _token = symbol;
                _number = default;
            }

            public RangeElement(RangeNumber number)
            {
                _token = RangeToken.Number;
                _number = number;
            }

            public RangeToken Token => _token;
            public RangeNumber Number => _number;

            public override string ToString()
            {
                switch (Token)
                {
                    case RangeToken.DotDot: return "..";
                    case RangeToken.BeginGroup: return "[";
                    case RangeToken.EndGroup: return "]";
                    // A Literal attribute has no character in the notation, so a placeholder
                    // symbol is used when displaying it.
                    case RangeToken.Literal: return "†";
                    case RangeToken.Count: return "#";
                    case RangeToken.Rough: return "~";
                    case RangeToken.Number: return Number.ToString();
                    case RangeToken.EndOfNotation: return "⸫";
                    default: return "??";
                }
            }
        }

        /// <summary>
        /// Presents a character to token conversion.
        /// </summary>
        /// <param name="c">Input character.</param>
        /// <param name="token">Output token</param>
        /// <returns><c>true</c> if the character represents a range notation token, <c>false</c> otherwise.</returns>
        internal static bool CharToToken(char c, out RangeToken token)
        {
            switch (c)
            {
                // Only the single '…' character is recognised here, which is why
                // ParseRangeExpression rewrites ".." first.
                case '…': token = RangeToken.DotDot; return true;
                case '[': token = RangeToken.BeginGroup; return true;
                case ']': token = RangeToken.EndGroup; return true;
                case '#': token = RangeToken.Count; return true;
                case '~': token = RangeToken.Rough; return true;

                default:
                    {
                        token = RangeToken.EndOfNotation;
                        return false;
                    }
            }
        }

        internal static object ToArray(object x)
        {
            if (x == null) return null;
            if (x is Array) return x;
            if (x is int a) return new int[] { a };
            if (x is BigInteger b) return new BigInteger[] { b };
            if (x is double c) return new double[] { c };
            throw new InvalidOperationException();
        }

        internal static bool IsBigInteger(object x)
        {
            if (x is BigInteger) return true;
            // Arrays here always have a single element type, so checking element 0 is enough. An
            // empty array would throw here.
            if (x is Array a) return IsBigInteger(a.GetValue(0));

            return false;
        }

        internal static bool IsDecimal(object x)
        {
            if (x is double) return true;
            if (x is Array a) return IsDecimal(a.GetValue(0));

            return false;
        }

        internal static object ToCount(object x)
        {
            if (x is int a) return a;
            // The explicit BigInteger-to-int cast throws OverflowException for counts outside the
            // int range.
            if (x is BigInteger b) return (int)b;
            // Math.Round rounds halves to even by default, so a count of 2.5 becomes 2 and 3.5
            // becomes 4.
            if (x is double c) return (int)Math.Round(c);
            if (x is int[] d) return d;
            if (x is BigInteger[] e) return e.Convert(y => (int)y);
            if (x is double[] f) return f.Convert(y => (int)Math.Round(y));

            return null;
        }

        /// <summary>
        /// Returns null for null input, which is how an absent part passes through.
        /// </summary>
        internal static object ToInteger(object x)
        {
            if (x is BigInteger a) return a;
            if (x is int b) return (BigInteger)b;
            if (x is double) throw new InvalidOperationException("Doubles may not be converted into big integers.");

            if (x is BigInteger[] c) return c;
            if (x is int[] d) return d.Convert(y => (BigInteger)y);
            if (x is double[]) throw new InvalidOperationException("Doubles may not be converted into big integers.");

            return null;
        }

        internal static object ToDouble(object x)
        {
            if (x is double a) return a;
            if (x is int b) return (double)b;
            if (x is BigInteger c) return (double)c;

            if (x is double[] d) return d;
            if (x is int[] e) return e.Convert(y => (double)y);
            if (x is BigInteger[] f) return f.Convert(y => (double)y);

            return null;
        }

        /// <summary>
        /// Reports whether the span to - from splits into count equal integer steps. Example: 0 to
        /// 10 with count 4 leaves remainder 2, so it is not divisible.
        /// </summary>
        internal static bool Divisible(BigInteger from, BigInteger to, int count)
        {
            // Counts below 1 are reported as divisible so that CreateRangeWithStepCount, rather
            // than this check, reports the invalid count.
            if (count < 1) return true;

            var excess = to - from;
            return BigInteger.Remainder(excess, new BigInteger(count)).IsZero;
        }

        internal static bool Divisible(object from, object to, object count)
        {
            var from_i = ToInteger(from);
            var to_i = ToInteger(to);
            var count_i = ToCount(count);

            // RectifyArguments makes all three parts arrays together, so once from is an array, to
            // and count are arrays as well. They broadcast as in the CreateRanges methods.
            if (from_i is BigInteger[] a)
            {
                var b = (BigInteger[])to_i;
                var c = (int[])count_i;
                int max = Maths.Max(a.Length, b.Length, c.Length);
                for (int i = 0; i < max; i++)
                {
                    int fromIdx = Math.Min(i, a.Length - 1);
                    int toIdx = Math.Min(i, b.Length - 1);
                    int countIdx = Math.Min(i, c.Length - 1);
                    if (!Divisible(a[fromIdx], b[toIdx], c[countIdx])) return false;
                }

                return true;
            }
            return Divisible((BigInteger)from_i, (BigInteger)to_i, (int)count_i);
        }
        #endregion
    }
}
