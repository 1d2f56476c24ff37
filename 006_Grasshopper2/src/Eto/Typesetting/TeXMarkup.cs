using System;
using System.Text;

namespace Eto.Typesetting
{
    /// <summary>
    /// Expands inline TeX markup into the verbatim macro syntax the typesetter understands.
    /// </summary>
    /// <remarks>
    /// This is a pure text-to-text transform: it performs no layout work and allocates only when the
    /// input actually contains markup. Inline markup covers the intuitive forms - `backticks` for
    /// code, dollar-signs for maths, ^ / ~ for scripts and * for bold - together with the explicit
    /// long-form macros (\emph, \bold, \code and friends), which are passed through verbatim.
    /// An escaped \* or \` is emitted literally.
    /// </remarks>
    public static class TeXMarkup
    {
        /// <summary>
        /// The fast path uses this list. A character that MacroForDelimiter or ExpandMathsScript
        /// treats as markup must be listed here, or messages containing only that character will
        /// skip expansion.
        /// </summary>
        private static readonly Char[] Delimiters = new Char[] { '`', '$', '*', '^', '~', '_' };

        private enum MarkupContext
        {
            Prose,
            Maths,
            Literal,
        }

        #region Methods

        /// <summary>
        /// Expands inline markup in <paramref name="message"/>, returning the macro-form string the typesetter parses.
        /// </summary>
        public static String ExpandInlineMarkup(String message)
        {
            // Null and empty input are returned as they are, so a null message comes back as null.
            if (String.IsNullOrEmpty(message))
            {
                return message;
            }
            // Fast path: nothing markup-like in the message, pass it through untouched.
            if ((message.IndexOfAny(Delimiters) < 0) && (message.IndexOf('\\') < 0))
            {
                return message;
            }

            // The extra 16 characters leave room for a few macro wrappers like "\bold{}" without
            // the buffer regrowing at once.
            StringBuilder buf = new StringBuilder(message.Length + 16);
            Expand(buf, message, 0, message.Length, MarkupContext.Prose);
            return buf.ToString();
        }

        /// <summary>
        /// This walks text[start, start+length) and appends into sb. Nested delimiters recurse with
        /// the context of the enclosing delimiter, so maths rules hold only inside $...$.
        /// </summary>
        private static void Expand(StringBuilder sb, String text, Int32 start, Int32 length, MarkupContext context)
        {
            Int32 end = start + length;
            for (Int32 i = start; i < end; i++)
            {
                Char c = text[i];

                // A backslash before anything markup-ish is an escape: emit the character verbatim,
                // escaping reserved characters so the parser reads it as a literal.
                if ((c == '\\') && (i + 1 < end) && IsEscapable(text[i + 1]))
                {
                    // The escaped character is emitted with escape on, so "\{" stays "\{" and the
                    // parser does not open a group. The loop index skips the pair.
                    AppendChar(sb, text[i + 1], escape: true);
                    i++;
                    continue;
                }

                // Scripts get their own handling inside maths only. In prose, ^ and ~ are paired
                // delimiters handled by MacroForDelimiter.
                if (context == MarkupContext.Maths)
                {
                    if ((c == '^') || (c == '_'))
                    {
                        i = ExpandMathsScript(sb, text, i, end);
                        continue;
                    }
                }

                String macro = MacroForDelimiter(c, context);
                if (macro == null)
                {
                    // Outside prose, backslashes and braces are escaped so that code or maths
                    // content cannot open macros of its own. Prose keeps them so that explicit
                    // long-form macros pass straight through.
                    AppendChar(sb, c, escape: context != MarkupContext.Prose);
                    continue;
                }

                // A doubled delimiter is an escaped literal of that delimiter.
                if ((i + 1 < end) && (text[i + 1] == c))
                {
                    // For example, "**" becomes "*" and "$$" becomes "$". The doubled check comes
                    // before FindClose, so "**" is never read as an empty bold group.
                    AppendChar(sb, c, escape: true);
                    i++;
                    continue;
                }

                // The closing delimiter is the first one that is not backslash-escaped. Nesting of
                // the same delimiter is not supported, so "*a*b*" bolds only "a".
                Int32 close = FindClose(text, c, i + 1, end);
                if (close < 0)
                {
                    // No closing delimiter: keep the raw text rather than dropping it.
                    AppendLiteral(sb, text, i, end - i, escape: context != MarkupContext.Prose);
                    // Return, not continue: the whole remaining tail has been copied verbatim, so
                    // nothing later in this span is expanded.
                    return;
                }

                sb.Append('\\').Append(macro).Append('{');
                // The span between the delimiters, exclusive, is expanded in the inner context.
                // For "*ab*" at i=0 with close=3, that is start 1, length 2.
                Expand(sb, text, i + 1, close - i - 1, ContextInside(c));
                sb.Append('}');
                // The loop's i++ then steps past the closing delimiter.
                i = close;
            }
        }

        /// <summary>
        /// This returns the index of the last character consumed, and the caller's loop increments
        /// past it. Returning index therefore means only the script character itself was consumed.
        /// </summary>
        private static Int32 ExpandMathsScript(StringBuilder sb, String text, Int32 index, Int32 end)
        {
            Char c = text[index];
            String macro = (c == '^') ? "super" : "sub";
            Int32 opener = index + 1;

            if ((opener < end) && (text[opener] == '{'))
            {
                // An unbalanced brace leaves the ^ or _ as literal text. The brace group is then
                // scanned again as ordinary maths text.
                Int32 close = FindMatchingBrace(text, opener, end);
                if (close < 0)
                {
                    AppendChar(sb, c, escape: true);
                    return index;
                }

                sb.Append('\\').Append(macro).Append('{');
                // Braced operands are expanded recursively, so "^{a_b}" nests a sub inside a
                // super.
                Expand(sb, text, opener + 1, close - opener - 1, MarkupContext.Maths);
                sb.Append('}');
                return close;
            }

            // A run of word characters, with an optional sign for the first one,
            // e.g. ^2, ^-1, ^+2, _n, ^ab.
            Int32 run = opener;
            if ((run < end) && ((text[run] == '-') || (text[run] == '+')))
            {
                run++;
            }
            while ((run < end) && Char.IsLetterOrDigit(text[run]))
            {
                run++;
            }

            // A lone sign such as "^-" or "^+x" gives run == opener+1 with a non-alphanumeric
            // first character, so the script is rejected.
            if (run == opener || (run == opener + 1 && !Char.IsLetterOrDigit(text[opener])))
            {
                // No operand at all, or a sign with nothing after it:
                // emit the delimiter as typographic text.
                AppendChar(sb, c, escape: true);
                return index;
            }

            sb.Append('\\').Append(macro).Append('{');
            // For example, "x^-1": opener points at '-', run stops after '1', giving "\super{-1}".
            // The return value run-1 points at '1'.
            AppendLiteral(sb, text, opener, run - opener, escape: true);
            sb.Append('}');
            return run - 1;
        }

        private static Int32 FindMatchingBrace(String text, Int32 open, Int32 end)
        {
            // Depth counts from the opening brace itself, so the first '{' makes it 1. A backslash
            // skips the next character, so escaped braces do not count.
            Int32 depth = 0;
            for (Int32 j = open; j < end; j++)
            {
                Char c = text[j];
                if (c == '\\')
                {
                    j++;
                    continue;
                }
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return j;
                    }
                }
            }
            return -1;
        }

        private static void AppendLiteral(StringBuilder sb, String text, Int32 start, Int32 length, Boolean escape)
        {
            for (Int32 j = start; j < start + length; j++)
            {
                AppendChar(sb, text[j], escape);
            }
        }

        private static void AppendChar(StringBuilder sb, Char c, Boolean escape)
        {
            // Tildes are always escaped so they appear literally.
            if (c == '~')
            {
                // A tilde is always written as "\~", even in prose, because a bare ~ would be read
                // as a subscript delimiter.
                sb.Append('\\');
            }
            else if (escape && ((c == '\\') || (c == '{') || (c == '}')))
            {
                sb.Append('\\');
            }
            sb.Append(c);
        }

        private static Boolean IsEscapable(Char c)
        {
            // A hyphen is excluded so that "\-" is left for the parser. It is not swallowed here
            // as an escaped literal.
            if (c == '-')
            {
                return false;
            }
            // Only printable ASCII punctuation counts as escapable. A backslash before a letter
            // starts a long-form macro such as \emph and is left alone.
            return (c > ' ') && (c < 127) && !Char.IsLetterOrDigit(c);
        }

        private static Int32 FindClose(String text, Char delimiter, Int32 start, Int32 end)
        {
            for (Int32 j = start; j < end; j++)
            {
                Char c = text[j];
                if (c == '\\')
                {
                    j++;
                    continue;
                }
                if (c == delimiter)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Every macro delimiter is active only in prose. Inside code or maths they are copied as
        /// literal text, with '_' handled by ExpandMathsScript in maths.
        /// </summary>
        private static String MacroForDelimiter(Char c, MarkupContext context)
        {
            switch (c)
            {
                case '^':
                    return (context == MarkupContext.Prose) ? "super" : null;
                case '~':
                    return (context == MarkupContext.Prose) ? "sub" : null;
                case '`':
                    return (context == MarkupContext.Prose) ? "code" : null;
                case '$':
                    return (context == MarkupContext.Prose) ? "math" : null;
                case '*':
                    return (context == MarkupContext.Prose) ? "bold" : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only $ content is read as maths. Backtick, bold and script contents are Literal, so
        /// markup inside them is not expanded.
        /// </summary>
        private static MarkupContext ContextInside(Char delimiter)
        {
            switch (delimiter)
            {
                case '$':
                    return MarkupContext.Maths;
                default:
                    return MarkupContext.Literal;
            }
        }

        #endregion
    }
}
