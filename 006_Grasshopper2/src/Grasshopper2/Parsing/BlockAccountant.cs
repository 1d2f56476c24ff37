/*
 * Tracks bracket nesting and open string literals while a Parser is stepped through its text. The
 * caller can then ask whether the current position is inside brackets or quotes, and where the
 * earliest unclosed one began. Update reads the character at parser.Position and changes shared
 * state: two parallel stacks of opening bracket positions and symbols, a list of stray closing
 * brackets, and the start index of any open quote. Inside a quote, brackets are ignored. Positions
 * must be fed in order for the stacks to reflect nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Parsing
{
    internal class BlockAccountant
    {
        /// <summary>
        /// Parallel with _bracketSymbol: every push or pop touches both, so their tops always
        /// describe the same innermost open bracket.
        /// </summary>
        readonly Stack<int> _bracketIndex;
        readonly Stack<char> _bracketSymbol;
        /// <summary>
        /// Positions of closing brackets that did not match the innermost open bracket; this class
        /// only adds to it.
        /// </summary>
        readonly List<int> _unmatchedBrackets;

        public BlockAccountant()
        {
            SingleQuoteStart = -1;
            DoubleQuoteStart = -1;

            _bracketIndex = new Stack<int>();
            _bracketSymbol = new Stack<char>();
            _unmatchedBrackets = new List<int>();
        }

        /// <summary>
        /// Is '\0' when nothing is open, so a closing bracket on an empty stack counts as
        /// unmatched.
        /// </summary>
        char OpenBracket => _bracketSymbol.Count == 0 ? '\0' : _bracketSymbol.Peek();

        public int UnmatchedBracketIndex
        {
            get
            {
                // Takes the minimum over open and stray brackets, e.g. an open '(' at 4 and a
                // stray ')' at 2 give 2. The result is -1 when both are empty.
                int result = int.MaxValue;
                foreach (int index in _bracketIndex)
                    result = Math.Min(result, index);
                foreach (int index in _unmatchedBrackets)
                    result = Math.Min(result, index);

                if (result == int.MaxValue) return -1;
                return result;
            }
        }

        public int UnmatchedLiteralQuoteIndex
        {
            get
            {
                // Update only opens a quote outside literals, so at most one start is set; the
                // result is that start, or -1.
                int result = int.MaxValue;
                if (this.SingleQuoteStart >= 0)
                    result = Math.Min(result, this.SingleQuoteStart);
                if (this.DoubleQuoteStart >= 0)
                    result = Math.Min(result, this.DoubleQuoteStart);

                if (result == int.MaxValue) return -1;
                return result;
            }
        }

        public int BracketDepth
        {
            get => _bracketSymbol.Count;
        }

        public bool InSingleQuote
        {
            get => SingleQuoteStart >= 0;
        }

        public bool InDoubleQuote
        {
            get => DoubleQuoteStart >= 0;
        }

        public int SingleQuoteStart { get; private set; }
        public int DoubleQuoteStart { get; private set; }

        /// <summary>
        /// Returns true when the character was consumed as structure (bracket, quote or escape),
        /// and false for ordinary characters and mismatched closers.
        /// </summary>
        public bool Update(Parser parser)
        {
            int i = parser.Position;
            char c = parser[i];

            if (InSingleQuote)
            {
                if (c == '\'')
                {
                    SingleQuoteStart = -1;
                    return true;
                }
                else if (c == '\\' && (parser[parser.Position + 1] == '\'' || parser[parser.Position + 1] == '\\'))
                {
                    // A backslash before the closing quote or another backslash skips that next
                    // character, so the escaped quote in 'a\'b' does not end the literal.
                    parser.Advance();
                    return true;
                }
                return false;
            }

            if (InDoubleQuote)
            {
                if (c == '\"')
                {
                    DoubleQuoteStart = -1;
                    return true;
                }
                else if (c == '\\' && (parser[parser.Position + 1] == '"' || parser[parser.Position + 1] == '\\'))
                {
                    parser.Advance();
                    return true;
                }
                return false;
            }

            // Outside literals, an opening bracket pushes its position and symbol.
            switch (c)
            {
                case '(':
                case '[':
                case '{':
                    _bracketIndex.Push(i);
                    _bracketSymbol.Push(c);
                    return true;
            }

            switch (c)
            {
                case ')':
                    if (OpenBracket == '(')
                    {
                        _bracketIndex.Pop();
                        _bracketSymbol.Pop();
                        return true;
                    }
                    else
                    {
                        // A mismatched closer leaves the stack untouched, so in "(]" the '(' stays
                        // open and the ']' is recorded.
                        _unmatchedBrackets.Add(i);
                        return false;
                    }
                case ']':
                    if (OpenBracket == '[')
                    {
                        _bracketIndex.Pop();
                        _bracketSymbol.Pop();
                        return true;
                    }
                    else
                    {
                        _unmatchedBrackets.Add(i);
                        return false;
                    }
                case '}':
                    if (OpenBracket == '{')
                    {
                        _bracketIndex.Pop();
                        _bracketSymbol.Pop();
                        return true;
                    }
                    else
                    {
                        _unmatchedBrackets.Add(i);
                        return false;
                    }

                case '\'':
                    // A quote opens a literal; the next unescaped quote of the same kind clears
                    // it.
                    this.SingleQuoteStart = i;
                    return true;

                case '\"':
                    this.DoubleQuoteStart = i;
                    return true;
            }

            return false;
        }

        public bool InBrackets => BracketDepth > 0;
        public bool InLiteral => InSingleQuote || InDoubleQuote;
        /// <summary>
        /// True while any bracket or quote is still open.
        /// </summary>
        public bool InAny => InLiteral || InBrackets;
    }
}
