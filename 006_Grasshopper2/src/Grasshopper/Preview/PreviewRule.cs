using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Prose;

using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Expresses a single rule for handling visibility and colour information in the Grasshopper Viewport.
    /// </summary>
    public sealed class PreviewRule : IEquatable<PreviewRule>
    {
        #region [Static Functionality]

        /// <summary>Splits a preview rule notation into a series of instruction tokens and associated text fragments.
        /// <paramref name="notation" /> The notation to tokenise.
        /// <paramref name="tokens" /> The output tokens.
        /// <paramref name="scraps" /> The individual text fragments that were consumed in performing the tokenisation.</summary>
        /// <exception cref="System.InvalidOperationException">In the very rare (read: unpredictable) circumstance
        /// that a tokenisation error case has been encountered.</exception>
        static void Tokenise(string notation, out RuleToken[] tokens, out string[] scraps)
        {
            // No input; therefore spit out no tokens.
            if (String.IsNullOrWhiteSpace(notation))
            {
                // Blank or null notation yields empty arrays, which ParseInternal reports as
                // having no meaningful instructions.
                tokens = new RuleToken[0];
                scraps = new string[0];
                return;
            }
            else
                notation = notation.Trim();

            // A comment.
            if (notation.StartsWith("//"))
            {
                // A whole line starting with "//" becomes a single Comment token; ParseInternal
                // returns null with no error for it, so comments are skipped silently.
                tokens = new[] { RuleToken.Comment };
                scraps = new[] { notation };
                return;
            }

            // The state is the kind of fragment being accumulated in scrap; None means no fragment
            // is open and the next character starts a new one.
            RuleToken state = RuleToken.None;
            // True only while inside a double-quoted literal, which must end at a closing quote
            // instead of at whitespace or an operator.
            bool lit = false;
            var scrap = new StringBuilder();
            var n = new CharIndexer(notation);
            var ts = new List<RuleToken>();
            var cs = new List<string>();

            // The loop runs one past the last character so the indexer yields char.MinValue, which
            // flushes any fragment still open.
            for (int i = 0; i <= notation.Length; i++)
            {
                char c = n[i];

                // End of source; push any remaining letters and stop.
                if (c == char.MinValue)
                {
                    // If the previous sub-notation was of a literal type, this end marks its termination
                    // IF the literal was not terminated using quotation marks.
                    if (state == RuleToken.Literal && !lit)
                        state = tk(c, ref i, ref scrap, ref n, ref ts, ref cs);

                    // A None state after the unquoted-literal flush means scrap has been pushed
                    // already; pushing again would add an empty fragment.
                    if (state == RuleToken.None)
                        break;

                    // An unterminated quoted literal or a trailing rule word or whitespace is
                    // pushed here as it stands.
                    tkEoS(state, ref scrap, ref ts, ref cs);
                    break;
                }

                // Within a sub-notation; update its state.
                switch (state)
                {
                    case RuleToken.Rule:
                        // Each helper either extends the current fragment or pushes it and steps i
                        // back one, so the terminating character is read again in the None state.
                        state = tkr(c, ref i, ref scrap, ref n, ref ts, ref cs);
                        continue;
                    case RuleToken.Whitespace:
                        state = tkws(c, ref i, ref scrap, ref n, ref ts, ref cs);
                        continue;
                    case RuleToken.Literal:
                        if (lit)
                        {
                            state = tkl(c, ref i, ref scrap, ref n, ref ts, ref cs);
                            continue;
                        }

                        // Unquoted literals end at whitespace, brackets or comparison operators;
                        // '&', '|' and '^' do not end them, so "a&b" stays a single literal.
                        state = tk(c, ref i, ref scrap, ref n, ref ts, ref cs);
                        continue;
                }

                // A mechanism against the rare (read: undetermined) situation
                // whereby the state mechanism here fails.
                if (state != RuleToken.None)
                    throw new InvalidOperationException("Invalid token state: " + state.ToString());

                // Technically impossible, so also a guard.
                if (scrap.Length > 0)
                    throw new InvalidOperationException("Invalid fragment length: " + scrap.Length.ToString());

                // Else, we have to work out where this character fits in the vast
                // realm of display rule primitives.
                // Whitespace.
                if (char.IsWhiteSpace(c))
                {
                    // A new whitespace run starts here; tkws extends it until the next
                    // non-whitespace character.
                    scrap.Append(c);
                    state = RuleToken.Whitespace;
                    continue;
                }

                // Various symbolic operators are tokenised as just that.
                // Firstly, the arrow.
                if (c == '-' && n[i + 1] == '>')
                {
                    // Everything after "->" is taken whole as the argument, so the loop stops
                    // afterwards and no later character is tokenised.
                    ts.Add(RuleToken.Arrow);
                    cs.Add("->");
                    i += 2;

                    // If anything follows the arrow, push it.
                    int j;

                    // Scanning stops at the first non-whitespace character; the terminator
                    // char.MinValue is not whitespace, so j never passes notation.Length.
                    for (j = i; j <= notation.Length; j++)
                    {
                        // Check the next glyph.
                        c = n[j];

                        if (!char.IsWhiteSpace(c))
                            break;
                    }

                    if (j > i)
                    {
                        // We found whitespace; push it.
                        ts.Add(RuleToken.Whitespace);
                        // Whitespace is kept as a token so positions stay aligned; ParseInternal
                        // culls it before checking the arrow position.
                        cs.Add(notation.Substring(i, j - i));
                    }

                    // We are at the end of the notation; stop now.
                    if (j >= notation.Length)
                        break;

                    // The remainder must be a colour specifier.
                    ts.Add(RuleToken.Literal);
                    // For "tint x -> red" the tokens end with Arrow then Literal "red", so
                    // ParseInternal finds the arrow second from last.
                    cs.Add(notation.Substring(j).Trim());
                    break;
                }

                if (c == '=')
                {
                    // Advance over alternate equality (==) operator.
                    if (n[i + 1] == '=') i++;

                    // Both "=" and "==" produce the same Equal token and the scrap "=".
                    ts.Add(RuleToken.Equal);
                    cs.Add("=");
                }
                else if (c == '!' && n[i + 1] == '=')
                {
                    // Advance over inequality (!=) operator.
                    i++;

                    ts.Add(RuleToken.Unequal);
                    cs.Add("!=");
                }
                else if (c == '<')
                {
                    // < may be part of <>, <=, <.

                    // Advance over inequality (<>) operator.
                    if (n[i + 1] == '>')
                    {
                        i++;

                        ts.Add(RuleToken.Unequal);
                        // "<>" is stored as "!=" so downstream filters see one spelling of
                        // inequality.
                        cs.Add("!=");
                    }
                    // Advance over less-than-or-equal (<=) operator.
                    else if (n[i + 1] == '=')
                    {
                        i++;

                        ts.Add(RuleToken.SmallerOrEqual);
                        cs.Add("<=");
                    }
                    else
                    {
                        ts.Add(RuleToken.Smaller);
                        cs.Add("<");
                    }
                }
                else if (c == '>')
                {
                    // Advance over larger-than-or-equal (>=) operator.
                    if (n[i + 1] == '=')
                    {
                        i++;

                        ts.Add(RuleToken.LargerOrEqual);
                        cs.Add(">=");
                    }
                    else
                    {
                        ts.Add(RuleToken.Larger);
                        cs.Add(">");
                    }
                }
                else if (c == '&')
                {
                    // Advance over potential conjunction (&&) operator.
                    if (n[i + 1] == '&') i++;

                    // Both "&" and "&&" give the scrap "&"; the keyword "and" is turned into the
                    // same in tk.
                    ts.Add(RuleToken.And);
                    cs.Add("&");
                }
                else if (c == '|')
                {
                    // Advance over potential disjunction (||) operator.
                    if (n[i + 1] == '|') i++;

                    ts.Add(RuleToken.Or);
                    cs.Add("|");
                }
                else if (c == '^')
                {
                    ts.Add(RuleToken.Xor);
                    cs.Add("^");
                }
                else if (c == '(')
                {
                    ts.Add(RuleToken.Open);
                    cs.Add("(");
                }
                else if (c == ')')
                {
                    ts.Add(RuleToken.Close);
                    cs.Add(")");
                }

                // Otherwise, evaluate what kind of sub-notation this is.
                else
                {
                    // Is this starting a quoted literal?
                    if (c == '"')
                    {
                        // The opening quote stays in scrap, so the quoted literal's scrap includes
                        // both quote marks.
                        lit = true;
                        state = RuleToken.Literal;
                        scrap.Append(c);
                        continue;
                    }

                    // Else, examine what is currently going down.
                    // Because the first sub-notation will always be an instruction,
                    // this implicitly  determines if we are parsing an instruction (rule).
                    var currentState = RuleToken.Rule;

                    // If de facto the parser has defined a sub-notation before,
                    // this must be a argument literal.
                    foreach (var token in ts)
                    {
                        if (token == RuleToken.Rule)
                        {
                            currentState = RuleToken.Literal;
                            break;
                        }
                    }

                    lit = false;
                    state = currentState;
                    scrap.Append(c);
                }
            }

            // Return the tokens and scraps.
            tokens = ts.ToArray();
            scraps = cs.ToArray();
        }

        public static PreviewRule Parse(string notation, out string error)
        {
            try
            {
                // Any exception from tokenising or parsing, including the state guards, becomes an
                // error message and a null rule.
                return ParseInternal(notation, out error);
            }
            catch (Exception x)
            {
                error = x.Message;
                return null;
            }
        }

        static PreviewRule ParseInternal(string notation, out string error)
        {
            // Disassemble text into tokens and scraps.
            RuleToken[] tokens;
            string[] scraps;

            // Perform the tokenisation.
            Tokenise(notation, out tokens, out scraps);

            // Cull all of the whitespace.
            var cullWhite = tokens.Convert(t => t == RuleToken.Whitespace);

            // The same mask is applied to tokens and scraps so index i still pairs a token with
            // its text.
            tokens = tokens.Cull(cullWhite);
            scraps = scraps.Cull(cullWhite);

            // If there remains "nothing" - the rule has no meaning.
            if (tokens.Length == 0)
            {
                error = "Rule notation contains no meaningful instructions.";
                return null;
            }

            // If the rule is a comment, it has no meaning either.
            if (tokens[0] == RuleToken.Comment)
            {
                // A comment returns null with a null error, so callers can tell it apart from a
                // failed parse.
                error = null;
                return null;
            }

            // Similarly, if the rule does not consist/start with an instruction
            // and is longer than 1 token, it is an illegal rule.
            if (tokens[0] != RuleToken.Rule || tokens.Length == 1)
            {
                error = "Rule notation must consist of an instruction followed by a value filter.";
                return null;
            }

            // Locate any -> operator.
            int arrow = -1;

            // The arrow can only be last or second from last, as the tokeniser stops right after
            // the argument literal.
            if (tokens[tokens.Length - 1] == RuleToken.Arrow)
            {
                error = "A rule may not end with a '->' operator.";
                return null;
            }

            // If the arrow is anywhere else the value stays -1 and the whole tail is treated as
            // filter.
            if (tokens[tokens.Length - 2] == RuleToken.Arrow)
                arrow = tokens.Length - 2;

            // Ensure the tokens obey the simple open (+1) / close (-1) parity requirement.
            int parity = 0;

            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i] == RuleToken.Open) parity++;
                else if (tokens[i] == RuleToken.Close) parity--;

                if (parity < 0)
                {
                    error = "Too many closing brackets.";
                    return null;
                }

                // If we are within another pattern, by definition
                // we are not performing alteration.
                if (i == arrow && parity > 0)
                {
                    // An arrow inside brackets would split the filter in two, so it is rejected.
                    error = "The '->' operator must occur outside of any '(...)' blocks.";
                    return null;
                }
            }

            if (parity != 0)
            {
                error = "Too many opening brackets.";
                return null;
            }

            // 1. Check the instruction.
            var rule = ParseInstruction(scraps[0], out error);

            if (!String.IsNullOrWhiteSpace(error))
                return null;

            // 2. Check the filter notation (what lies before the optional arrow, this).
            int tLen = arrow < 0 ? tokens.Length : arrow;

            // The filter is every token between the instruction and the arrow; for "hide a = 1 ->
            // x" the filter is indices 1 to 3.
            var filter = ParseFilter(tokens.Slice(1, tLen), scraps.Slice(1, tLen), out error);

            if (!String.IsNullOrWhiteSpace(error))
                return null;

            // 3. If applicable, check the argument.
            var argument = new RuleArgument();

            // Without an arrow the argument stays default with Kind None, which the constructor
            // requires for hide, show and cite.
            if (arrow >= 0)
                argument = ParseArgument(scraps.Last(), out error);

            if (!String.IsNullOrWhiteSpace(error))
                return null;

            error = null;

            return new PreviewRule(rule, filter, argument);
        }

        /// <summary>Parses an instruction notation, to obtain an instruction.
        /// <paramref name="text" /> The notation to parse.
        /// <paramref name="error" /> Any error that occurred.
        /// Returns a rule instruction.</summary>
        static RuleInstruction ParseInstruction(string text, out string error)
        {
            error = null;

            // Matching is case-insensitive, and several synonyms map to each instruction.
            switch (text.ToLowerInvariant())
            {
                case "hide":
                    return RuleInstruction.Hide;
                case "show":
                    return RuleInstruction.Show;

                case "tint":
                case "color":
                case "paint":
                case "colour":
                    return RuleInstruction.Tint;

                case "wash":
                case "wipe":
                case "untint":
                    return RuleInstruction.Wipe;

                case "fade":
                case "alpha":
                case "opacity":
                case "transparency":
                case "transparent":
                    return RuleInstruction.Fade;

                case "pull":
                case "cite":
                case "quote":
                case "import":
                case "insert":
                case "borrow":
                case "include":
                case "use":
                    return RuleInstruction.Cite;
            }

            error = "'" + text + "' is not a recognised display rule instruction.";
            // Hide is only a placeholder; the error tells callers to throw this value away.
            return RuleInstruction.Hide;
        }

        /// <summary>Parses a filter notation, to obtain a filter.
        /// <paramref name="tokens" /> The filter tokens.
        /// <paramref name="scraps" /> The filter scraps.
        /// <paramref name="error" /> Any error that occurred.
        /// Returns a rule filter.</summary>
        static RuleFilter ParseFilter(RuleToken[] tokens, string[] scraps, out string error)
        {
            return RuleFilter.Parse(tokens, scraps, out error);
        }

        /// <summary>Parses an argument notation, to obtain an argument.
        /// <paramref name="scrap" /> The argument scrap.
        /// <paramref name="error" /> Any error that occurred.
        /// Returns a rule argument.</summary>
        static RuleArgument ParseArgument(string scrap, out string error)
        {
            return RuleArgument.Parse(scrap, out error);
        }

        #region [Tokenisation Helpers]

        static void tkEoS(RuleToken state, ref StringBuilder scrap, ref List<RuleToken> tokens, ref List<string> scraps)
        {
            tokens.Add(state);
            scraps.Add(scrap.ToString());
            scrap.Clear();
        }

        static RuleToken tkr(char c, ref int i, ref StringBuilder scrap, ref CharIndexer n, ref List<RuleToken> tokens, ref List<string> scraps)
        {
            if (char.IsWhiteSpace(c))
            {
                // Step back so the whitespace character is read again and starts a whitespace
                // fragment.
                i--;

                tkEoS(RuleToken.Rule, ref scrap, ref tokens, ref scraps);

                return RuleToken.Whitespace;
            }

            scrap.Append(c);
            return RuleToken.Rule;
        }

        static RuleToken tkws(char c, ref int i, ref StringBuilder scrap, ref CharIndexer n, ref List<RuleToken> tokens, ref List<string> scraps)
        {
            if (char.IsWhiteSpace(c))
            {
                scrap.Append(c);
                return RuleToken.Whitespace;
            }

            i--;

            tkEoS(RuleToken.Whitespace, ref scrap, ref tokens, ref scraps);

            return RuleToken.None;
        }

        static RuleToken tkl(char c, ref int i, ref StringBuilder scrap, ref CharIndexer n, ref List<RuleToken> tokens, ref List<string> scraps)
        {
            if (c == '"')
            {
                // Check if this a literal quote escape.
                if (n[i - 1] == '\\')
                {
                    // An escape: so, rather than pushing char '\', remove it.
                    scrap[scrap.Length - 1] = c;
                }

                // Alternatively it is an accented value override.
                else if (n[i + 1] == '"')
                {
                    // A doubled quote skips the second one and, falling through, appends a single
                    // quote, keeping the literal open.
                    i++;
                }

                // If this was a literal quote, push it and end the literal
                // fragment.
                else
                {
                    scrap.Append(c);

                    tkEoS(RuleToken.Literal, ref scrap, ref tokens, ref scraps);

                    return RuleToken.None;
                }
            }

            scrap.Append(c);
            return RuleToken.Literal;
        }

        static RuleToken tk(char c, ref int i, ref StringBuilder scrap, ref CharIndexer n, ref List<RuleToken> tokens, ref List<string> scraps)
        {
            // If this character terminates the fragment collected thus far.
            if (char.IsWhiteSpace(c) || c == char.MinValue || c == '(' || c == ')' || c == '=' ||
                c == '<' || c == '>' || (c == '!' && n[i + 1] == '='))
            {
                // By default the fragment is pushed as a literal.
                var token = RuleToken.Literal;

                // Evaluate if this is a logical keyword instead & clean it up if so.
                switch (scrap.ToString().ToLowerInvariant())
                {
                    // Logical keywords are told apart from literals only once the whole word is
                    // complete, and their scraps are turned into symbols.
                    case "and":
                        scrap.Clear();
                        scrap.Append("&");

                        token = RuleToken.And;
                        break;
                    case "or":
                        scrap.Clear();
                        scrap.Append("|");

                        token = RuleToken.Or;
                        break;
                    case "xor":
                        scrap.Clear();
                        scrap.Append("^");

                        token = RuleToken.Xor;
                        break;
                    case "*":
                    case "all":
                    case "everything":

                        scrap.Clear();
                        scrap.Append("*");

                        token = RuleToken.Any;
                        break;
                }

                // Push the fragment.
                tkEoS(token, ref scrap, ref tokens, ref scraps);

                // Step back so the terminating character is tokenised on its own in the None
                // state.
                i--;
                return RuleToken.None;
            }

            // Otherwise, here is the character.
            scrap.Append(c);
            return RuleToken.Literal;
        }

        #endregion

        /// <summary>Initialises a new instance of the PreviewRule class.
        /// <paramref name="rule" />The rule instruction.
        /// <paramref name="filter" />The value filter.
        /// <paramref name="argument" />An (optional) argument associated with the rule instruction.</summary>
        PreviewRule(RuleInstruction rule, RuleFilter filter, RuleArgument argument)
        {
            // Properties are set before validation, but a thrown exception means the instance is
            // never returned.
            this.Rule = rule;
            this.Filter = filter;
            this.Argument = argument;

            // Ensure hide/show/cite instructions have no argument.
            if (rule == RuleInstruction.Hide || rule == RuleInstruction.Show || rule == RuleInstruction.Cite)
            if (argument.Kind != ArgumentKind.None)
                throw new ArgumentException(string.Format(
                    "If the rule instruction is '{0}', no argument may be specified.", rule));
        }

        #endregion

        #region [Properties]

        /// <summary>Gets the rule instruction.</summary>
        public RuleInstruction Rule { get; }

        /// <summary>Gets the rule filter.</summary>
        public RuleFilter Filter { get; }

        /// <summary>Gets the rule argument (if applicable).</summary>
        public RuleArgument Argument { get; }

        #endregion

        #region [Functionality]

        public override int GetHashCode()
        {
            // The hash relies on the parts' ToString forms, so the parts need consistent text for
            // equal values.
            return string.Format("{0} {1} {2}", this.Rule, this.Filter, this.Argument).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var rule = obj as PreviewRule;
            return rule != null && this.Equals(rule);
        }

        public bool Equals(PreviewRule other)
        {
            // Instruction type.
            if (this.Rule != other.Rule) return false;

            // Instruction argument.
            if (!this.Argument.Equals(other.Argument)) return false;

            // Value filter.
            return this.Filter.Equals(other.Filter);
        }

        #endregion
    }
}
