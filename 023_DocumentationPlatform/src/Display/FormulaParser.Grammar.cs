using System.Collections.Generic;

namespace DocumentationPlatform.Display
{
    internal sealed partial class FormulaParser
    {
        #region Grammar

        private enum Stop
        {
            End,
            Group,
            Fence
        }

        private FormulaNode ParseRow(Stop stop)
        {
            var items = new List<FormulaNode>();

            while (true)
            {
                var token = Peek();
                if (token.Kind == TokenKind.End)
                    break;

                // A closing brace with no group open becomes an error and does not end the
                // top-level row.
                if (token.Kind == TokenKind.GroupClose)
                {
                    if (stop == Stop.Group)
                        break;
                    Read();
                    items.Add(FormulaNode.Error("}"));
                    continue;
                }

                if (PeekMacro("right"))
                {
                    // \right is owned by \left, a stray one is consumed and written back as error.
                    if (stop == Stop.Fence)
                        break;
                    Read();
                    items.Add(FormulaNode.Error("\\right"));
                    continue;
                }

                if (PeekMacro("displaystyle") || PeekMacro("textstyle"))
                {
                    // A style switch applies to everything that follows it in its own group.
                    bool display = PeekMacro("displaystyle");
                    Read();
                    // The rest of the row, up to the same stop, becomes the body of the style
                    // switch, so the outer loop ends here.
                    items.Add(FormulaNode.Style(ParseRow(stop), display));
                    break;
                }

                // Scripts bind to the atom just parsed, so "x^2" attaches to x only.
                items.Add(ParseScripts(ParseAtom()));
            }

            return FormulaNode.Row(items);
        }

        private FormulaNode ParseAtom()
        {
            var token = Read();

            switch (token.Kind)
            {
                case TokenKind.GroupOpen:
                    return ParseGroupBody();

                case TokenKind.Number:
                    return FormulaNode.Leaf(FormulaKind.Number, token.Text);

                case TokenKind.Character:
                    return ParseCharacter(token.Text);

                case TokenKind.Macro:
                    return ParseMacro(token.Text);

                case TokenKind.Verbatim:
                    return ParseVerbatim(token);

                // Covers stray "_", "^" and "}" tokens reached through arguments, and the End
                // token.
                default:
                    // A script character with nothing to attach to.
                    return FormulaNode.Error(token.Text);
            }
        }

        private FormulaNode ParseGroupBody()
        {
            var body = ParseRow(Stop.Group);
            // A missing closing brace is marked as an error inside the group instead of failing
            // the parse.
            if (Peek().Kind == TokenKind.GroupClose)
                Read();
            else
                body.Items.Add(FormulaNode.Error("{"));
            return body;
        }

        /// <summary>
        /// A required argument is either a braced row or a single atom.
        /// </summary>
        private FormulaNode ParseArgument()
        {
            // "\frac{a}" at the end of input yields an error in place of the denominator.
            if (Peek().Kind == TokenKind.End)
                return FormulaNode.Error("{}");
            if (Peek().Kind == TokenKind.GroupOpen)
            {
                Read();
                return ParseGroupBody();
            }
            // A single unbraced atom is the argument, so "\frac12" takes "1" and "2" only if they
            // scan as separate tokens; here they scan as the single number "12".
            return ParseAtom();
        }

        /// <summary>
        /// An optional argument in square brackets, meaning root index.
        /// Square brackets are literal elsewhere, "[x]" without a macro is just text.
        /// </summary>
        private FormulaNode ParseOption()
        {
            if (!PeekCharacter("["))
                return null;

            Read();
            var items = new List<FormulaNode>();
            while (true)
            {
                // An unclosed bracket simply ends the option at the end of input.
                if (Peek().Kind == TokenKind.End)
                    break;
                if (PeekCharacter("]"))
                {
                    Read();
                    break;
                }

                items.Add(ParseScripts(ParseAtom()));
            }

            return FormulaNode.Row(items);
        }

        private FormulaNode ParseScripts(FormulaNode nucleus)
        {
            FormulaNode sub = null;
            FormulaNode sup = null;
            int primes = 0;
            // The starting default comes from the nucleus, such as "\sum" having limits; it can be
            // overridden by "\limits" or "\nolimits".
            bool limits = nucleus.Limits;

            // Scripts may arrive in either order, but only one of each.
            // A second subscript is malformed and simply ends the loop.
            while (true)
            {
                var token = Peek();

                if (token.Kind == TokenKind.Prime)
                {
                    Read();
                    primes++;
                    continue;
                }

                // A second subscript ends the loop, and the next ParseAtom turns the stray "_"
                // into an error.
                if (token.Kind == TokenKind.Subscript && sub == null)
                {
                    Read();
                    sub = ParseArgument();
                    continue;
                }

                if (token.Kind == TokenKind.Superscript && sup == null)
                {
                    Read();
                    sup = ParseArgument();
                    continue;
                }

                // \limits and \nolimits decide how the scripts of an operator are placed.
                if (PeekMacro("limits"))
                {
                    Read();
                    limits = true;
                    continue;
                }

                if (PeekMacro("nolimits"))
                {
                    Read();
                    limits = false;
                    continue;
                }

                break;
            }

            // Primes belong to the superscript and stack with it.
            if (primes > 0)
            {
                var mark = FormulaNode.Leaf(FormulaKind.Operator, new string('′', primes));
                // For example, "f'^2" gives a superscript row of "′" followed by "2".
                sup = sup == null ? mark : FormulaNode.Row(new List<FormulaNode> { mark, sup });
            }

            if (sub == null && sup == null)
                return nucleus;

            return FormulaNode.Scripts(nucleus, sub, sup, limits);
        }

        private FormulaNode ParseCharacter(string text)
        {
            char c = text[0];

            if (char.IsLetter(c))
                return FormulaNode.Leaf(FormulaKind.Identifier, text);

            string glyph;
            // Bracket characters like "(" are delimiters and never take a prefix sign.
            if (FormulaSymbols.TryGetDelimiter(text, false, out glyph))
                return FormulaNode.Leaf(FormulaKind.Delimiter, glyph);

            // A hyphen is rendered as the minus sign.
            if (c == '-')
                return FormulaNode.Leaf(FormulaKind.Operator, "−");

            // Everything else is an operator, prefix sign detection happens in the writer.
            return FormulaNode.Leaf(FormulaKind.Operator, text);
        }

        private FormulaNode ParseVerbatim(Token token)
        {
            switch (token.Name)
            {
                case "text":
                case "textrm":
                case "textit":
                case "textbf":
                    return FormulaNode.Leaf(FormulaKind.Text, token.Text);
                case "mathbb":
                    return FormulaNode.Leaf(FormulaKind.Upright, FormulaSymbols.ToDoubleStruck(token.Text));
                default:
                    // Remaining verbatim macros are upright.
                    return FormulaNode.Leaf(FormulaKind.Upright, token.Text);
            }
        }

        private FormulaNode ParseMacro(string name)
        {
            switch (name)
            {
                case "frac":
                case "dfrac":
                case "tfrac":
                case "cfrac":
                    // All fraction variants are written like \frac.
                    var numeratorArg = ParseArgument();
                    var denominatorArg = ParseArgument();
                    return FormulaNode.Fraction(numeratorArg, denominatorArg, true);

                case "binom":
                case "choose":
                    // Written as a fraction without a bar, in parentheses.
                    var upper = ParseArgument();
                    var lower = ParseArgument();
                    // A binomial is a fenced fraction with no bar; "\choose" is read as prefix
                    // with two arguments here, not infix.
                    return FormulaNode.Fence("(", FormulaNode.Fraction(upper, lower, false), ")");

                case "sqrt":
                    // The optional index must come before the radicand, as in "\sqrt[3]{x}".
                    var index = ParseOption();
                    return FormulaNode.Root(ParseArgument(), index);

                case "left":
                    return ParseFence();

                case "right":
                    // A "\right" reached as an argument, outside any fence, becomes an error.
                    return FormulaNode.Error("\\right");
            }

            string width;
            if (FormulaSymbols.TryGetSpace(name, out width))
                return FormulaNode.Space(width);

            FormulaSymbols.Accent accent;
            if (FormulaSymbols.TryGetAccent(name, out accent))
            {
                // Accents take exactly one argument, for example "\hat x" or "\overline{ab}".
                var operand = ParseArgument();
                return FormulaNode.Accent(operand, accent.Glyph, accent.Stretchy, accent.Tucked, accent.Below,
                    accent.Rule);
            }

            string delimiter;
            if (FormulaSymbols.TryGetDelimiter(name, true, out delimiter))
                return FormulaNode.Leaf(FormulaKind.Delimiter, delimiter);

            FormulaSymbols.Symbol symbol;
            if (FormulaSymbols.TryGetSymbol(name, out symbol))
                return FormulaNode.Leaf(symbol.Kind, symbol.Glyph, symbol.Limits);

            // Unknown macro. The name is written back as an error so the formula still
            // shows something recognisable.
            return FormulaNode.Error("\\" + name);
        }

        private FormulaNode ParseFence()
        {
            string open;
            // "\left" with no valid delimiter after it is an error, and the following tokens are
            // parsed normally.
            if (!TryReadDelimiter(out open))
                return FormulaNode.Error("\\left");

            var body = ParseRow(Stop.Fence);

            if (!PeekMacro("right"))
                // A missing \right leaves the fence open on the right.
                return FormulaNode.Fence(open, body, string.Empty);

            Read();
            string close;
            // A "\right" with no valid delimiter after it still closes the fence, with an empty
            // closing glyph.
            if (!TryReadDelimiter(out close))
                close = string.Empty;

            return FormulaNode.Fence(open, body, close);
        }

        private bool TryReadDelimiter(out string glyph)
        {
            glyph = null;
            var token = Peek();

            // Delimiters arrive as a character, but tolerate a few other forms.
            if (token.Kind == TokenKind.Character && FormulaSymbols.TryGetDelimiter(token.Text, false, out glyph))
            {
                Read();
                return true;
            }
            if (token.Kind == TokenKind.Macro && FormulaSymbols.TryGetDelimiter(token.Text, true, out glyph))
            {
                Read();
                return true;
            }
            // Bare braces are accepted as their own glyph.
            if (token.Kind == TokenKind.GroupOpen || token.Kind == TokenKind.GroupClose)
            {
                Read();
                // The raw brace text is kept as the glyph, and the brace token is consumed, so no
                // group opens.
                glyph = token.Text;
                return true;
            }
            return false;
        }

        #endregion
    }
}
