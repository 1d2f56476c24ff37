/*
 * Turns TeX source into a MathML string. Convert hands the text to FormulaParser.Parse, picks the
 * outer math element from the style, and Write then walks the returned node tree recursively,
 * appending one element per node to a single StringBuilder. Inside a row, Write looks at each item
 * together with the one before it. From that pair it adds the invisible function-application
 * operator after function names, a thin space before a function name that follows an ordinary
 * atom, and the prefix form for unary signs. Every text, glyph or width a node carries goes
 * through Escape before it is appended.
 */
using System;
using System.Text;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// Converts a <see cref="FormulaNode"/> tree to Presentation MathML.
    ///
    /// <para>
    /// Best results require a browser with MathML Core support. The browser does the actual layout.
    /// </para>
    ///
    /// <para>
    /// <see cref="FormulaStyle.Block"/> writes a block math element, <see cref="FormulaStyle.Display"/>
    /// wraps the content in <c>&lt;mstyle displaystyle="true"&gt;</c>, and any other style writes
    /// a plain inline math element.
    /// </para>
    /// </summary>
    internal static class FormulaMarkup
    {
        /// <summary>Signs that may be written as a prefix operator.</summary>
        private const string _signs = "+−-±∓";

        /// <summary>Closing delimiters, after which a sign is not a prefix sign.</summary>
        private const string _closing = ")]}⟩⌉⌋‖|";

        /// <summary>
        /// Replaces leading and trailing spaces of text so they are not collapsed by MathML renderers.
        /// </summary>
        private const char NoBreak = '\u00A0';


        #region Public API

        /// <summary>
        /// The builder starts at eight characters of markup per source character and grows as
        /// needed. An empty tex parses to an empty row, so "$$" yields
        /// "&lt;math&gt;&lt;mrow&gt;&lt;/mrow&gt;&lt;/math&gt;".
        /// </summary>
        public static string Convert(string tex, FormulaStyle style)
        {
            var node = FormulaParser.Parse(tex);
            var markup = new StringBuilder(tex.Length * 8);

            // Display keeps an inline math element but forces display style through mstyle. Block
            // uses the display="block" attribute. Inline and any other value fall to the plain
            // element.
            switch (style)
            {
                case FormulaStyle.Display:
                    markup.Append("<math><mstyle displaystyle=\"true\">");
                    Write(node, markup);
                    markup.Append("</mstyle></math>");
                    break;
                case FormulaStyle.Block:
                    markup.Append("<math display=\"block\">");
                    Write(node, markup);
                    markup.Append("</math>");
                    break;
                default:
                    markup.Append("<math>");
                    Write(node, markup);
                    markup.Append("</math>");
                    break;
            }

            return markup.ToString();
        }
        #endregion

        #region Writer

        /// <summary>
        /// The Row case sets prefix for the item it writes, and only Operator nodes read it. Nested
        /// calls from other cases pass the default false, so a sign's form is decided solely by its
        /// neighbour in the same row.
        /// </summary>
        private static void Write(FormulaNode node, StringBuilder markup, bool prefix = false)
        {
            // A null child becomes an empty mrow, so a parent element still gets a child in that
            // position.
            if (node == null)
            {
                markup.Append("<mrow></mrow>");
                return;
            }

            switch (node.Kind)
            {
                case FormulaKind.Row:
                    markup.Append("<mrow>");
                    // Previous is null at the start of every row, including each nested group, so
                    // the first item of any row counts as the start of an expression for sign
                    // handling.
                    FormulaNode previous = null;
                    foreach (var item in node.Items)
                    {

                        // After a function name, or after scripts whose nucleus is one (as in
                        // \sin^2), the U+2061 function-application character marks the next item
                        // as its argument.
                        if (previous != null && IsFunction(previous))
                            markup.Append("<mo>&#x2061;</mo>");
                        // Example for "2\sin x": previous is the Number 2, which is ordinary, and
                        // next is the Function sin, so a 0.167em space goes before sin.
                        if (WantsThinSpace(previous, item))
                            markup.Append("<mspace width=\"0.167em\"></mspace>");
                        Write(item, markup, IsPrefixSign(previous, item));
                        previous = item;
                    }
                    markup.Append("</mrow>");
                    break;
                case FormulaKind.Identifier:
                    markup.Append("<mi>").Append(Escape(node.Text)).Append("</mi>");
                    break;
                case FormulaKind.Upright:
                    markup.Append("<mi mathvariant=\"normal\">").Append(Escape(node.Text)).Append("</mi>");
                    break;
                case FormulaKind.Number:
                    markup.Append("<mn>").Append(Escape(node.Text)).Append("</mn>");
                    break;
                case FormulaKind.Operator:
                    // A unary sign gets zero spacing on both sides so it sits flush against its
                    // operand. For "-x", the parser's "−" is the first row item, previous is null,
                    // and the prefix form is chosen.
                    if (prefix)
                    {
                        markup.Append("<mo form=\"prefix\" lspace=\"0em\" rspace=\"0em\">")
                              .Append(Escape(node.Text)).Append("</mo>");
                    }
                    else
                    {
                        // Limits comes from the symbol table for operators. With movablelimits,
                        // under and over scripts of the operator may be drawn as sub- and
                        // superscripts outside display style.
                        markup.Append(node.Limits ? "<mo movablelimits=\"true\">" : "<mo>");
                        markup.Append(Escape(node.Text)).Append("</mo>");
                    }
                    break;
                case FormulaKind.Delimiter:
                    // A standalone delimiter keeps its natural size. Only the fence glyphs written
                    // by WriteFence stretch.
                    markup.Append("<mo stretchy=\"false\">").Append(Escape(node.Text)).Append("</mo>");
                    break;
                case FormulaKind.Function:
                    markup.Append("<mi>").Append(Escape(node.Text)).Append("</mi>");
                    break;
                case FormulaKind.Text:
                    markup.Append("<mtext>").Append(Escape(Protect(node.Text))).Append("</mtext>");
                    break;
                case FormulaKind.Space:
                    // The width lands inside an attribute value, which is where Escape's quote
                    // replacement matters.
                    markup.Append("<mspace width=\"").Append(Escape(node.Width)).Append("\"></mspace>");
                    break;

                case FormulaKind.Fraction:
                    // Rule is false for \binom and \choose, so linethickness 0 hides the bar. The
                    // parser supplies the surrounding parentheses as a Fence node.
                    markup.Append(node.Rule ? "<mfrac>" : "<mfrac linethickness=\"0\">");
                    Write(node.Numerator, markup);
                    Write(node.Denominator, markup);
                    markup.Append("</mfrac>");
                    break;
                case FormulaKind.Root:
                    if (node.Index == null)
                    {
                        markup.Append("<msqrt>");
                        Write(node.Radicand, markup);
                        markup.Append("</msqrt>");
                    }
                    else
                    {
                        // The mroot children are base first and index second, the reverse of the
                        // source order in \sqrt[n]{x}.
                        markup.Append("<mroot>");
                        Write(node.Radicand, markup);
                        Write(node.Index, markup);
                        markup.Append("</mroot>");
                    }
                    break;
                case FormulaKind.Scripts:
                    WriteScripts(node, markup);
                    break;
                // An empty open or close glyph, from \left. or from a missing \right, writes no mo
                // at all. The body still sits in the same mrow.
                case FormulaKind.Fence:
                    markup.Append("<mrow>");
                    WriteFence(node.Open, markup);
                    Write(node.Body, markup);
                    WriteFence(node.Close, markup);
                    markup.Append("</mrow>");
                    break;
                case FormulaKind.Accent:
                    {
                        // For a rule accent, the mark in node.Text is not written. Only the class
                        // name on the mrow marks the line under or over the nucleus.
                        if (node.IsRule)
                        {
                            markup.Append(node.Below ? "<mrow class=\"formula-under\">" : "<mrow class=\"formula-over\">");
                            Write(node.Nucleus, markup);
                            markup.Append("</mrow>");
                        }
                        else
                        {
                            // Tucked sets accent or accentunder to true. Either way the mark
                            // follows the nucleus as the second child, as mover and munder expect.
                            var element = node.Below ? "munder" : "mover";
                            var attribute = node.Below ? "accentunder" : "accent";
                            markup.Append('<').Append(element).Append(' ').Append(attribute)
                                  .Append(node.Tucked ? "=\"true\">" : "=\"false\">");
                            Write(node.Nucleus, markup);
                            markup.Append(node.Stretchy ? "<mo stretchy=\"true\">" : "<mo stretchy=\"false\">");
                            markup.Append(Escape(node.Text)).Append("</mo>");
                            markup.Append("</").Append(element).Append('>');
                        }
                        break;
                    }
                case FormulaKind.Error:
                    // The source text stays visible, so an unknown macro \foo appears literally as
                    // "\foo", with a class to style it apart.
                    markup.Append("<mtext class=\"formula-error\">").Append(Escape(node.Text)).Append("</mtext>");
                    break;
                case FormulaKind.Style:
                    // The body is everything after \displaystyle or \textstyle to the end of its
                    // group.
                    markup.Append(node.Display ? "<mstyle displaystyle=\"true\">" : "<mstyle displaystyle=\"false\">");
                    Write(node.Body, markup);
                    markup.Append("</mstyle>");
                    break;
                // An unhandled kind writes nothing.
                default:
                    break;
            }

        }
        #endregion

        #region Helpers

        /// <summary>
        /// Decides whether a small space belongs before <paramref name="next"/>.
        /// MathML has no inter-atom spacing, so this restores the thin space
        /// between an ordinary atom and a following function name.
        /// </summary>
        private static bool WantsThinSpace(FormulaNode previous, FormulaNode next)
        {
            // With no previous item, at the start of a row, no thin space is added.
            if (previous == null || next == null)
                return false;

            return IsFunction(next) && IsOrdinary(previous);
        }

        /// <summary>
        /// A sign directly after another operator or an opening delimiter,
        /// or at the start of an expression, is unary and takes the prefix
        /// form, see the unary minus sample:
        /// https://developer.mozilla.org/en-US/docs/Web/MathML/Element/mo#:~:text=Unary%20minus
        /// </summary>
        private static bool IsPrefixSign(FormulaNode previous, FormulaNode next)
        {
            // Only a single character from the sign set qualifies, so a multi-character operator
            // such as a prime run never takes the prefix form. Example: in "(-x", previous is the
            // opening delimiter "(", giving prefix. In "a-b", previous is an identifier, giving
            // infix. In "x)-1", ")" is closing, giving infix.
            if (next.Kind != FormulaKind.Operator)
                return false;

            string text = next.Text;
            if (string.IsNullOrEmpty(text) || text.Length > 1 || _signs.IndexOf(text[0]) < 0)
                return false;

            if (previous == null)
                return true;

            switch (previous.Kind)
            {
                case FormulaKind.Operator:
                    return true;
                case FormulaKind.Delimiter:
                    return !IsClosing(previous.Text);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Recursing through the nucleus lets a scripted function name like \log_2 count as a
        /// function.
        /// </summary>
        private static bool IsFunction(FormulaNode node)
        {
            if (node.Kind == FormulaKind.Function)
                return true;

            return node.Kind == FormulaKind.Scripts
                && node.Nucleus != null
                && IsFunction(node.Nucleus);
        }

        /// <summary>
        /// Closing delimiters count as ordinary, so in "(x)\sin y" the ")" before \sin gets a thin
        /// space after it. Operators, opening delimiters, functions, spaces, errors and style
        /// switches do not count.
        /// </summary>
        private static bool IsOrdinary(FormulaNode node)
        {
            switch (node.Kind)
            {
                case FormulaKind.Row:
                case FormulaKind.Identifier:
                case FormulaKind.Number:
                case FormulaKind.Text:
                case FormulaKind.Upright:
                case FormulaKind.Fraction:
                case FormulaKind.Root:
                case FormulaKind.Scripts:
                case FormulaKind.Fence:
                case FormulaKind.Accent:
                    return true;
                case FormulaKind.Delimiter:
                    return IsClosing(node.Text);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the first character is compared against the closing set.
        /// </summary>
        private static bool IsClosing(string glyph)
        {
            if (string.IsNullOrEmpty(glyph))
                return false;

            return _closing.IndexOf(glyph[0]) >= 0;
        }

        /// <summary>
        /// Example: x_1^2 gives msubsup(x, 1, 2), and \sum_i^n with limits gives munderover(∑, i,
        /// n). Sub is written before Sup, which matches the child order of both element pairs.
        /// ParseScripts only builds a Scripts node when at least one of the two is set.
        /// </summary>
        private static void WriteScripts(FormulaNode node, StringBuilder markup)
        {
            bool both = node.Sub != null && node.Sup != null;
            string element;
            if (node.Limits)
                element = both ? "munderover" : node.Sub != null ? "munder" : "mover";
            else
                element = both ? "msubsup" : node.Sub != null ? "msub" : "msup";

            markup.Append('<').Append(element).Append('>');
            Write(node.Nucleus, markup);
            if (node.Sub != null) Write(node.Sub, markup);
            if (node.Sup != null) Write(node.Sup, markup);
            markup.Append("</").Append(element).Append('>');
        }

        /// <summary>
        /// A null or empty glyph writes nothing, so a fence with a blank side has no mo on that
        /// side.
        /// </summary>
        private static void WriteFence(string glyph, StringBuilder markup)
        {
            if (string.IsNullOrEmpty(glyph))
                return;
            markup.Append("<mo stretchy=\"true\">").Append(Escape(glyph)).Append("</mo>");
        }

        /// <summary>
        /// Replaces surrounding plain spaces with non-breaking ones, which MathML
        /// treats as part of the token (XML whitespace collapse). Only the edges
        /// are touched, interior spacing of the text is already intact.
        /// </summary>
        private static string Protect(string text)
        {
            // Text without surrounding whitespace is returned unchanged. Example: "  and " has 2
            // leading and 1 trailing spaces, so it becomes two non-breaking spaces, "and", and one
            // non-breaking space.
            if (string.IsNullOrEmpty(text) || text.Trim().Length == text.Length)
                return text;

            var trimmed = text.Trim(' ');
            int leading = text.Length - text.TrimStart(' ').Length;
            int trailing = text.Length - text.TrimEnd(' ').Length;
            return new string(NoBreak, leading) + trimmed + new string(NoBreak, trailing);
        }

        /// <summary>
        /// The builder is created only at the first character that needs replacing. It is seeded
        /// with the characters before it, and when nothing is replaced the input string itself is
        /// returned. Example: "a&lt;b" creates the builder at index 1 with "a", then appends
        /// "&amp;lt;" and "b". Null or empty input gives an empty string.
        /// </summary>
        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            StringBuilder builder = null;
            for (int i = 0; i < text.Length; i++)
            {
                string replacement = null;
                switch (text[i])
                {
                    case '&': replacement = "&amp;"; break;
                    case '<': replacement = "&lt;"; break;
                    case '>': replacement = "&gt;"; break;
                    case '"': replacement = "&quot;"; break;
                }

                if (replacement == null)
                {
                    builder?.Append(text[i]);
                    continue;
                }

                if (builder == null)
                {
                    builder = new StringBuilder(text.Length + 16);
                    builder.Append(text, 0, i);
                }
                builder.Append(replacement);
            }

            return builder?.ToString() ?? text;
        }
        #endregion
    }
}
