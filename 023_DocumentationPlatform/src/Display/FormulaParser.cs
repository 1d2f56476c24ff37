/*
 * Turns TeX source into a token list and then into a FormulaNode tree. Parse creates one parser
 * per call, and its constructor runs Scan over the whole text. The grammar methods then consume
 * the tokens through the shared cursor with Peek and Read. The list always ends in exactly one End
 * token, and Read never moves past it. So every grammar loop that stops on End terminates, even on
 * unbalanced input.
 */
using System;
using System.Collections.Generic;

namespace DocumentationPlatform.Display
{
    internal sealed partial class FormulaParser
    {
        private readonly List<Token> _tokens;
        /// <summary>
        /// Index of the next unread token. It moves only through Read.
        /// </summary>
        private int _cursor;

        #region Lexer

        private enum TokenKind
        {
            Character,
            Number,
            Macro,
            Verbatim,
            GroupOpen,
            GroupClose,
            Subscript,
            Superscript,
            Prime,
            End
        }

        /// <summary>
        /// Name is set only on Verbatim tokens, where it holds the macro name while Text holds the
        /// braced content.
        /// </summary>
        private struct Token
        {
            public readonly TokenKind Kind;
            public readonly string Text;
            public readonly string Name;

            public Token(TokenKind kind, string text, string name = null)
            {
                Kind = kind;
                Text = text;
                Name = name;
            }

            public override string ToString() => Kind + " '" + Text + "'";
        }

        /// <summary>
        /// Splits a TeX fragment into tokens. This level only classifies characters,
        /// meaning and symbol lookup belong to the parser above it.
        /// Whitespace is dropped.
        /// </summary>
        private static List<Token> Scan(string tex)
        {
            var tokens = new List<Token>();

            for (int i = 0; i < tex.Length; i++)
            {
                char c = tex[i];

                if (char.IsWhiteSpace(c))
                    continue;

                switch (c)
                {
                    case '{': tokens.Add(new Token(TokenKind.GroupOpen, "{")); continue;
                    case '}': tokens.Add(new Token(TokenKind.GroupClose, "}")); continue;
                    case '_': tokens.Add(new Token(TokenKind.Subscript, "_")); continue;
                    case '^': tokens.Add(new Token(TokenKind.Superscript, "^")); continue;
                    case '\'': tokens.Add(new Token(TokenKind.Prime, "'")); continue;
                }

                // Example: "3.14" is one Number token. In "5." the dot is not followed by a digit,
                // so it becomes a separate Character token.
                if (char.IsDigit(c))
                {
                    // Number keeps one decimal separator. The scientific form
                    // "1e-3" is left as separate tokens, number, identifier, operator.
                    int end = i;
                    while (end < tex.Length)
                    {
                        if (char.IsDigit(tex[end]))
                        {
                            end++;
                            continue;
                        }
                        if (tex[end] == '.' && end + 1 < tex.Length && char.IsDigit(tex[end + 1]))
                        {
                            end += 2;
                            continue;
                        }
                        break;
                    }
                    tokens.Add(new Token(TokenKind.Number, tex.Substring(i, end - i)));
                    // The for loop's own increment moves i to end, the first character after the
                    // number.
                    i = end - 1;
                    continue;
                }

                if (c != '\\')
                {
                    tokens.Add(new Token(TokenKind.Character, c.ToString()));
                    continue;
                }

                // A backslash at the very end is kept as a Macro token, so it still reaches the
                // parser.
                if (i + 1 >= tex.Length)
                {
                    tokens.Add(new Token(TokenKind.Macro, "\\"));
                    break;
                }

                string name;
                // A letter starts a control word that takes all following letters, so "\alpha2"
                // gives the macro "alpha" and then the Number "2". Any other character forms a
                // one-character name, as in "\," or "\{".
                if (char.IsLetter(tex[i + 1]))
                {
                    int end = i + 1;
                    while (end < tex.Length && char.IsLetter(tex[end]))
                        end++;
                    name = tex.Substring(i + 1, end - i - 1);
                    i = end - 1;
                }
                else
                {
                    name = tex.Substring(i + 1, 1);
                    i++;
                }

                string text;
                int last;
                // The content of a verbatim macro is taken raw, so "\text{a b}" keeps its inner
                // space. Without a following brace group, or with an unbalanced one, it falls back
                // to a plain Macro token, and the braces are scanned as ordinary tokens.
                if (FormulaSymbols.IsVerbatimMacro(name) && TryScanBracedText(tex, i + 1, out text, out last))
                {
                    tokens.Add(new Token(TokenKind.Verbatim, text, name));
                    i = last;
                }
                else
                {
                    tokens.Add(new Token(TokenKind.Macro, name));
                }
            }

            tokens.Add(new Token(TokenKind.End, string.Empty));
            return tokens;
        }

        /// <summary>
        /// Returns the characters inside a balanced brace pair, with braces inside left untouched.
        /// </summary>
        private static bool TryScanBracedText(string tex, int from, out string text, out int last)
        {
            // Whitespace before the opening brace is skipped. The brace depth is counted so that
            // "{a{b}c}" yields "a{b}c", with last at the final brace. When the text ends before
            // the depth returns to zero, the result is false.
            text = null;
            last = from;

            while (from < tex.Length && char.IsWhiteSpace(tex[from]))
                from++;

            if (from >= tex.Length || tex[from] != '{')
                return false;

            int depth = 0;
            for (int i = from; i < tex.Length; i++)
            {
                char c = tex[i];
                if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;

                if (depth != 0)
                    continue;

                text = tex.Substring(from + 1, i - from - 1);
                last = i;
                return true;
            }

            return false;
        }
        #endregion

        #region Public api

        /// <summary>
        /// Empty input returns an empty row without scanning.
        /// </summary>
        public static FormulaNode Parse(string tex)
        {
            if (string.IsNullOrEmpty(tex))
                return FormulaNode.Row(new List<FormulaNode>());

            var parser = new FormulaParser(tex);
            return parser.ParseRow(Stop.End);
        }
        #endregion
        private FormulaParser(string tex)
        {
            _tokens = Scan(tex);
        }

        /// <summary>
        /// The End sentinel and the capped cursor keep this index in range, as long as Scan has
        /// run.
        /// </summary>
        private Token Peek() => _tokens[_cursor];

        private Token Read()
        {
            var token = _tokens[_cursor];
            // Reading at End returns End again without advancing, so repeated Peek calls at the
            // end keep seeing End.
            if (_cursor < _tokens.Count - 1)
                _cursor++;
            return token;
        }

        /// <summary>
        /// The name is compared ordinally, so matching is case-sensitive and "Right" does not match
        /// "right".
        /// </summary>
        private bool PeekMacro(string name)
        {
            var token = Peek();
            return token.Kind == TokenKind.Macro && string.Equals(token.Text, name, StringComparison.Ordinal);
        }

        private bool PeekCharacter(string c)
        {
            var token = Peek();
            return token.Kind == TokenKind.Character && string.Equals(token.Text, c, StringComparison.Ordinal);
        }
    }
}
