#nullable disable

using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Flex;
using System;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.UI.Canvas
{
    public sealed class CanvasTextField
    {
        #region Static properties

        /// <summary>
        /// The balloon names the platform's command modifier, Command on macOS and Control
        /// elsewhere, which is the key that ScrubModifierDown tests.
        /// </summary>
        private static readonly IIcon ScrubKeyIcon = AbstractIcon.FromName(
            Rhino.Runtime.HostUtils.RunningOnOSX ? "CommandKeyBalloon" : "ControlKeyBalloon"
        );

        /// <summary>
        /// The syntax role of one printable grapheme, as seen by a grapheme-per-grapheme tinting.
        /// </summary>
        public enum Syntax
        {
            Plain,
            Number,
            Operator,
            Separator,
            /// <summary>
            /// The grapheme is inside a double-quoted or single-quoted string literal.
            /// </summary>
            Text
        }

        /// <summary>
        /// The tinting a field resolves for its current text, together with the state the resolution depends on.
        /// Create it once per domain and install it with <see cref="TintFromKind"/>,
        /// <see cref="TintFromExpression"/>, <see cref="TintFromTreeSyntax"/> or
        /// <see cref="TintFromMappingSyntax"/> — several fields of one domain may share one instance.
        /// </summary>
        public sealed class CharTints
        {
            private readonly Func<string, Color, Color?[]> _resolve;
            private readonly Func<int, string, Color?> _tinting;
            private string _text;
            private Color _colour;
            private bool _resolved;
            private Color?[] _colours = Array.Empty<Color?>();

            public CharTints(Func<string, Color, Color?[]> resolve)
            {
                _resolve = resolve ?? throw new ArgumentNullException(nameof(resolve));
                // This delegate reads the _colours field on each call rather than capturing an
                // array. Prepare therefore hands out the same delegate every time, and it sees
                // each new resolution without being rebuilt.
                _tinting = (index, grapheme) =>
                    index >= 0 && index < _colours.Length ? (Color?)_colours[index] : null;
            }

            /// <summary>
            /// Resolves the tinting for the given text and colour if either changed, and returns the function a
            /// draw pass consults. Cheap when nothing changed.
            /// </summary>
            public Func<int, string, Color?> Prepare(string text, Color colour)
            {
                text = text ?? String.Empty;
                // _resolved forces the first call to resolve, even for empty text in the default
                // colour, which would otherwise match the unset _text and _colour fields. After
                // that, an ordinal text change or any colour change re-runs the resolver.
                if (!_resolved || _colour != colour || !String.Equals(_text, text, StringComparison.Ordinal))
                {
                    _text = text;
                    _colour = colour;
                    // A resolver returning null is treated as "no tints", so the delegate answers
                    // null for every index.
                    _colours = _resolve(text, colour) ?? Array.Empty<Color?>();
                    _resolved = true;
                }

                return _tinting;
            }
        }

        /// <summary>
        /// Builds a tinting from an existing kind classifier — one mapping each printable grapheme to a
        /// <see cref="Syntax"/>. The classifier is consulted per single-grapheme (surrogate-free) cluster, so a
        /// classification is total; a multi-grapheme cluster keeps the default colour.
        /// </summary>
        public static CharTints TintFromKind(Func<char, Syntax> classify)
        {
            if (classify == null) throw new ArgumentNullException(nameof(classify));

            return new CharTints((text, colour) =>
            {
                string[] graphemes = text.ToStringArray();
                Syntax[] roles = new Syntax[graphemes.Length];
                for (int g = 0; g < graphemes.Length; g++)
                {
                    // Only one-char clusters are classified. A surrogate pair or combining
                    // sequence keeps role Plain, so the array stays indexed by grapheme rather
                    // than by char.
                    if (graphemes[g].Length == 1)
                        roles[g] = classify(graphemes[g][0]);
                }

                return Paint(roles, colour);
            });
        }

        /// <summary>
        /// The text paint shared by the kind overload and the dedicated-grammar resolvers: each
        /// <see cref="Syntax"/> role to its OpenColor tint, with the luminance-keyed choice of shade
        /// (8 on dark, 2 on light).
        /// </summary>
        private static Color?[] Paint(Syntax[] roles, Color colour)
        {
            // The luminance of the default colour picks the shade. Text darker than 0.3 gets the 8
            // shades, lighter text gets the 2 shades.
            bool dark = colour.GetLuminance() < 0.3f;
            Color?[] colours = new Color?[roles.Length];
            for (int index = 0; index < roles.Length; index++)
            {
                switch (roles[index])
                {
                    case Syntax.Number:
                        colours[index] = dark ? OpenColor.Blue8 : OpenColor.Blue2;
                        break;
                    case Syntax.Operator:
                        colours[index] = dark ? OpenColor.Pink8 : OpenColor.Pink2;
                        break;
                    case Syntax.Separator:
                        colours[index] = dark ? OpenColor.Cyan8 : OpenColor.Cyan2;
                        break;
                    case Syntax.Text:
                        colours[index] = dark ? OpenColor.Green8 : OpenColor.Green2;
                        break;
                    // Plain keeps the field's default colour.
                }
            }
            return colours;
        }

        /// <summary>
        /// The tinting of an arithmetic expression: number literals in one colour with a preceding sign, string
        /// literals in another, unary and binary operators in a third. An operand name, a decimal point and a
        /// numeric exponent keep the default colour.
        /// </summary>
        public static CharTints TintFromExpression()
        {
            return new CharTints(ResolveExpression);
        }

        private static Color?[] ResolveExpression(string text, Color colour)
        {
            string[] graphemes = text.ToStringArray();
            if (graphemes.Length == 0)
                return Array.Empty<Color?>();

            Syntax[] roles = new Syntax[graphemes.Length];

            // Classified per single-grapheme cluster; any other cluster keeps the field's default colour.
            char[] chars = new char[graphemes.Length];
            for (int g = 0; g < graphemes.Length; g++)
                chars[g] = graphemes[g].Length == 1 ? graphemes[g][0] : '\0';

            int i = 0;
            while (i < chars.Length)
            {
                char c = chars[i];
                // A string literal is checked first, so digits or operators inside quotes never
                // become Number or Operator.
                if (c == '"' || c == '\'')
                {
                    // A string literal — the lexer reads \ as an escape and otherwise runs to the matching quote.
                    roles[i++] = Syntax.Text;
                    while (i < chars.Length)
                    {
                        // A backslash and the grapheme after it are both consumed, so \" does not
                        // close the literal. A trailing lone backslash is tinted as ordinary
                        // literal text. An unterminated literal runs to the end of the text.
                        if (chars[i] == '\\' && i + 1 < chars.Length)
                        {
                            roles[i++] = Syntax.Text;
                            roles[i++] = Syntax.Text;
                            continue;
                        }
                        bool closing = chars[i] == c;
                        roles[i++] = Syntax.Text;
                        if (closing)
                            break;
                    }
                    continue;
                }

                int start = i;
                // A digit straight after a name character is part of that name, so in "x2" the 2
                // stays Plain. For "3-2" the '-' follows '3', so it is an Operator, not a sign.
                bool afterOperand = start > 0 && IsNameCharacter(chars[start - 1]);

                // A leading sign attaches to the literal that follows it.
                if (!afterOperand && (c == '+' || c == '-') && StartsNumber(chars, i + 1) && IsSignPosition(chars, i))
                    i++;

                if (!afterOperand && StartsNumber(chars, i))
                {
                    i = ScanNumber(chars, i);
                    for (int g = start; g < i; g++)
                        roles[g] = Syntax.Number;
                    continue;
                }

                // Rewinding undoes a sign that was tentatively skipped but not followed by a
                // number, so the sign is classified on its own.
                i = start;
                // '\0' stands for a multi-char cluster and stays Plain.
                roles[i] = c == '\0' ? Syntax.Plain : ClassifyExpression(c);
                i++;
            }

            return Paint(roles, colour);
        }

        private static bool IsNameCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// Whether a decimal literal begins at the given index: a digit, or a decimal point followed by one.
        /// </summary>
        private static bool StartsNumber(char[] chars, int index)
        {
            if (index < 0 || index >= chars.Length)
                return false;

            if (char.IsDigit(chars[index]))
                return true;

            // ".5" starts a number, but a lone '.' or ".x" does not, so member access stays a
            // Separator.
            return chars[index] == '.' && index + 1 < chars.Length && char.IsDigit(chars[index + 1]);
        }

        /// <summary>
        /// Whether a sign at the given index is a unary sign rather than a binary operator — the first
        /// non-whitespace character before it opens an expression (an operator, an open bracket or a comma)
        /// rather than closing an operand.
        /// </summary>
        private static bool IsSignPosition(char[] chars, int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                char c = chars[i];
                if (!char.IsWhiteSpace(c))
                    return !char.IsLetterOrDigit(c) && c != '_' && c != ')' && c != ']';
            }
            // Only whitespace or the start precedes the sign, so it is unary: "-3" at the start is
            // a Number.
            return true;
        }

        /// <summary>
        /// Scans a decimal literal starting at the given index — digits with at most one embedded decimal point, then
        /// an optional exponent. Returns the index one past its last grapheme.
        /// </summary>
        private static int ScanNumber(char[] chars, int index)
        {
            bool seenFraction = false;

            while (index < chars.Length)
            {
                char c = chars[index];

                if (char.IsDigit(c))
                {
                    index++;
                    continue;
                }

                // A second point ends the literal. "1.2.3" gives Number "1.2" followed by a
                // Separator '.'. A trailing "1." leaves the point outside the literal.
                if (c == '.' && !seenFraction && index + 1 < chars.Length && char.IsDigit(chars[index + 1]))
                {
                    seenFraction = true;
                    index++;
                    continue;
                }

                if (c == 'e' || c == 'E')
                {
                    int exponent = index + 1;
                    if (exponent < chars.Length && (chars[exponent] == '+' || chars[exponent] == '-'))
                        exponent++;

                    // An 'e' with no digit after the optional sign is not an exponent. "2e" and
                    // "2e+" stop before the 'e', while "2e-3" is one literal.
                    if (exponent >= chars.Length || !char.IsDigit(chars[exponent]))
                        break;

                    index = exponent;
                    continue;
                }

                break;
            }

            return index;
        }

        /// <summary>
        /// The tinting of a tree-access sketch expression: number literals in one colour, the markers <c>!</c>
        /// <c>&amp;</c> <c>*</c> <c>?</c> <c>|</c> in a second, and the separators and navigators <c>,</c> <c>.</c>
        /// <c>;</c> <c>&lt;</c> <c>&gt;</c> <c>~</c> <c>…</c> <c>≤</c> <c>≥</c> in a third. Every other
        /// character — brackets, braces, quotes, whitespace — keeps the field's default colour.
        /// </summary>
        public static CharTints TintFromTreeSyntax()
        {
            return TintFromKind(ClassifyNotation);
        }

        /// <summary>
        /// The tinting of a tree mapping source: inside braces the braces and <c>;</c> take one shade, and names,
        /// numbers and whole-element <c>*</c> and <c>?</c> each take their own; inside a <c>[...]</c> branch list
        /// the same roles take a second set of shades. A text starting with a <c>#</c> comment keeps the default
        /// colour throughout.
        /// </summary>
        public static CharTints TintFromMappingSyntax()
        {
            return new CharTints(ResolveMappingNotation);
        }

        private static Color?[] ResolveMappingNotation(string text, Color colour)
        {
            string[] graphemes = text.ToStringArray();
            if (graphemes.Length == 0)
                return Array.Empty<Color?>();

            Color?[] colours = new Color?[graphemes.Length];

            // Classified per single-grapheme cluster; any other cluster keeps the field's default colour.
            char[] chars = new char[graphemes.Length];
            for (int g = 0; g < graphemes.Length; g++)
                chars[g] = graphemes[g].Length == 1 ? graphemes[g][0] : '\0';

            // A text whose first non-whitespace grapheme is # is a comment and stays untinted.
            for (int g = 0; g < chars.Length; g++)
            {
                if (Char.IsWhiteSpace(chars[g]))
                    continue;
                if (chars[g] == '#')
                    return colours;
                break;
            }

            bool dark = colour.GetLuminance() < 0.3f;
            Color preserved = dark ? OpenColor.Gray9 : OpenColor.Gray2;
            Color path = dark ? OpenColor.Pink9 : OpenColor.Pink2;
            Color number = dark ? OpenColor.Blue9 : OpenColor.Blue2;
            Color name = dark ? OpenColor.Violet9 : OpenColor.Violet2;
            Color marker = dark ? OpenColor.Gray9 : OpenColor.Gray2;
            Color branch = dark ? OpenColor.Green9 : OpenColor.Green2;
            Color reach = dark ? OpenColor.Lime9 : OpenColor.Lime2;
            Color named = dark ? OpenColor.Teal9 : OpenColor.Teal2;

            // Outside (0), within braces (1) or within a branch list (2).
            int region = 0;
            int i = 0;
            while (i < chars.Length)
            {
                char c = chars[i];

                // Brackets are tinted in every region, including 0. Everything else outside
                // brackets is skipped just below.
                if (c == '{') { region = 1; colours[i++] = preserved; continue; }
                if (c == '}') { colours[i++] = preserved; region = 0; continue; }
                if (c == '[') { region = 2; colours[i++] = marker; continue; }
                if (c == ']') { colours[i++] = marker; region = 0; continue; }

                // Region 0, whitespace and multi-char clusters keep the default colour.
                if (region == 0 || Char.IsWhiteSpace(c) || c == '\0') { i++; continue; }

                bool inBraces = region == 1;

                // A lone ; separates alternatives.
                if (c == ';')
                {
                    colours[i++] = inBraces ? preserved : marker;
                    continue;
                }

                // ? and * are coloured as an element only as a whole element — between the path's []{};
                // separators — so a * or ? inside a field name takes the name shade.
                if (c == '?' || c == '*')
                {
                    // A '*' or '?' that is not a whole element falls through to the rules below
                    // and takes the name shade.
                    if (IsWholeElement(chars, i))
                    {
                        colours[i++] = inBraces ? path : branch;
                        continue;
                    }
                }

                if (Char.IsLetter(c) || c == '_')
                {
                    // A name runs over letters, digits and '_', so "a1" is one name, while a
                    // leading digit goes to the number rule instead.
                    while (i < chars.Length && IsNameCharacter(chars[i]))
                        colours[i++] = inBraces ? name : named;
                    continue;
                }

                if (Char.IsDigit(c))
                {
                    while (i < chars.Length && Char.IsDigit(chars[i]))
                        colours[i++] = inBraces ? number : reach;
                    continue;
                }

                // Anything else takes the name shade.
                colours[i++] = inBraces ? name : named;
            }

            return colours;
        }

        /// <summary>
        /// Whether the grapheme at the index is guarded by the path element separators around it — the start, an
        /// opening bracket or <c>;</c> on the left, and a closing bracket, <c>;</c> or the end on the right, with
        /// whitespace skipped — so it stands as one whole element rather than a fragment of a field name.
        /// </summary>
        private static bool IsWholeElement(char[] chars, int index)
        {
            int left = index - 1;
            while (left >= 0 && Char.IsWhiteSpace(chars[left]))
                left--;
            // The start of the text counts as a separator on the left, just as the end does on the
            // right. A lone "*" is a whole element.
            if (left >= 0 && chars[left] != '{' && chars[left] != '[' && chars[left] != ';')
                return false;

            int right = index + 1;
            while (right < chars.Length && Char.IsWhiteSpace(chars[right]))
                right++;
            if (right < chars.Length && chars[right] != '}' && chars[right] != ']' && chars[right] != ';')
                return false;

            return true;
        }

        /// <summary>
        /// The classification of one character of an arithmetic expression: the infix separator and parentheses,
        /// commas and their kin, and the arithmetic sign glyphs.
        /// </summary>
        private static Syntax ClassifyExpression(char c)
        {
            switch (c)
            {
                case '.':
                    return Syntax.Separator;

                case '!':
                case '%':
                case '*':
                case '+':
                case '-':
                case '/':
                case '<':
                case '=':
                case '>':
                case '^':
                case '·':
                case '×':
                    return Syntax.Operator;

                case '(':
                case ')':
                case '[':
                case ']':
                case ',':
                    return Syntax.Separator;

                default:
                    return Syntax.Plain;
            }
        }

        /// <summary>
        /// The classification of one printable grapheme of a tree-access sketch expression.
        /// </summary>
        private static Syntax ClassifyNotation(char c)
        {
            if (Char.IsDigit(c))
                return Syntax.Number;

            switch (c)
            {
                case '!':
                case '&':
                case '*':
                case '?':
                case '|':
                    return Syntax.Operator;

                case ',':
                case '.':
                case ';':
                case '<':
                case '>':
                case '~':
                case '…':
                case '≤':
                case '≥':
                    return Syntax.Separator;

                default:
                    return Syntax.Plain;
            }
        }

        #endregion

        /// <summary>
        /// Creates a text field holding the given text.
        /// </summary>
        public CanvasTextField(string initial = null)
        {
            // A null text becomes empty, with the caret as TextWithCaret places it.
            _text = new TextWithCaret(initial ?? String.Empty);
        }

        /// <summary>
        /// Creates a text field holding the given text and caret.
        /// </summary>
        public CanvasTextField(TextWithCaret initial = null)
        {
            _text = initial ?? new TextWithCaret(String.Empty);
        }

        /// <summary>
        /// Whether the field's current text fails validation, painting the error squiggle beneath it. Always
        /// false unless <see cref="ErrorMessage"/> is set.
        /// </summary>
        public bool Invalid
        {
            // Whitespace-only messages count as no error, just as null and empty do.
            get { return !String.IsNullOrWhiteSpace(ErrorMessage); }
        }

        /// <summary>
        /// The validation message for the field's current text, or null or empty when the text is acceptable.
        /// </summary>
        public string ErrorMessage { get; set; }

        private static bool ScrubModifierDown
        {
            get { return Keyboard.Modifiers.HasCommand(); }
        }

        #region Properties

        /// <summary>
        /// Whether the field currently has keyboard focus.
        /// </summary>
        public bool HasFocus { get; private set; }

        /// <summary>
        /// Whether there is currently a value worth scrubbing under the pointer — the hint balloon is showing.
        /// </summary>
        public bool HasScrubTarget
        {
            get { return _yanker != null; }
        }

        /// <summary>
        /// Gives the field keyboard focus.
        /// </summary>
        /// <param name="selectAll">Whether to select all of the existing text.</param>
        public void Focus(bool selectAll)
        {
            // GotFocus fires only on the transition to focused. Re-focusing an already focused
            // field can still select all but raises nothing.
            bool gained = !HasFocus;

            HasFocus = true;
            if (selectAll)
                _text = _text.SelectAll(true);
            if (gained)
                GotFocus?.Invoke();
        }

        /// <summary>
        /// Takes keyboard focus away from the field, discarding any selection.
        /// </summary>
        public void Defocus()
        {
            if (!HasFocus)
                return;

            HasFocus = false;
            // Dropping _selecting stops a drag that is still in progress from extending a
            // selection after focus is lost.
            _selecting = false;
            // A block length of 0 means no selection.
            _text = _text.WithBlock(0);
        }

        /// <summary>
        /// The horizontal position of the caret within the text field - given in canvas coordinates.
        /// </summary>
        public float CaretX
        {
            get { return RangeX(_text.Caret); }
        }

        /// <summary>
        /// Focuses the field with the caret at the grapheme that lies nearest to the given horizontal position.
        /// </summary>
        public void FocusAtX(float x)
        {
            Focus(false);
            // Focus comes first because it may select all. The caret is then set and the block
            // cleared, so the selection never survives.
            _text = _text.WithCaret(Index(x)).WithBlock(0);
        }

        /// <summary>
        /// Focuses the field with the caret placed at the very beginning of the text.
        /// </summary>
        public void FocusAtStart()
        {
            Focus(false);
            _text = _text.WithCaretAtStart().WithBlock(0);
        }

        /// <summary>
        /// Focuses the field with the caret placed at the very end of the text.
        /// </summary>
        public void FocusAtEnd()
        {
            Focus(false);
            _text = _text.WithCaretAtEnd().WithBlock(0);
        }

        /// <summary>
        /// Whether the caret is at the very beginning of the text, and nothing is selected.
        /// </summary>
        public bool CaretAtStart
        {
            // A caret at or below 0 counts as the start, so out-of-range values still read as
            // being at an edge.
            get { return _text.Block == 0 && _text.Caret <= 0; }
        }

        /// <summary>
        /// Whether the caret is at the very end of the text, and nothing is selected.
        /// </summary>
        public bool CaretAtEnd
        {
            get { return _text.Block == 0 && _text.Caret >= _text.Length; }
        }

        /// <summary>
        /// The text of the field.
        /// </summary>
        public string Text
        {
            get { return _text.Text; }
        }

        /// <summary>
        /// Sets the text of the field, positioning the caret at the very end of the text. Has no effect if the
        /// field has focus to avoid disrupting the user.
        /// </summary>
        public void SetText(string text)
        {
            // Null is compared as empty, so clearing an already empty field does nothing. An
            // actual change resets the caret and selection and does not raise TextChanged.
            if (!HasFocus && !String.Equals(_text.Text, text ?? String.Empty, StringComparison.Ordinal))
                _text = new TextWithCaret(text ?? String.Empty);
        }

        /// <summary>
        /// The font that is used to draw the text in the field.
        /// </summary>
        public Font Font { get; set; } = StandardFonts.Mono();

        /// <summary>
        /// The text alignment used to draw the text in the field.
        /// </summary>
        public TextAlignment Alignment { get; set; } = TextAlignment.Center;

        /// <summary>
        /// The padding of the area of the field that text is able to be drawn in - given in canvas coordinates.
        /// </summary>
        public int Inset { get; set; }

        /// <summary>
        /// The bounds of the field - given in canvas coordinates.
        /// </summary>
        public RectangleF Bounds { get; set; }

        /// <summary>
        /// The background colour of the field - used to blend out a bit of the area that the text is drawn
        /// vertically over. Typically this is set match the background colour of the thing that the text field
        /// sits on top of.
        /// </summary>
        public Color Background { get; set; } = Colors.Transparent;

        /// <summary>
        /// The placeholder text to show when the text field has no text and it does not have focus.
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// The per-grapheme tinting the field draws its text with. Each printable grapheme is tinted as the function
        /// directs, given its index and grapheme — return <see langword="null"/> for the default colour.
        /// <see cref="TintFromKind"/> builds one from a kind classifier — one mapping each printable grapheme to a
        /// <see cref="Syntax"/>.
        /// </summary>
        public Func<int, string, Color?> Tinting { get; set; }

        #endregion
        #region Delegates

        /// <summary>
        /// Event handler delegate raised when the text in the field is changed. 
        /// </summary>
        public event EventHandler<string> TextChanged;
        private void OnTextChanged()
        {
            // Raised only by user edits and scrubbing; SetText does not raise it.
            TextChanged?.Invoke(this, _text.Text);
        }

        /// <summary>
        /// The delegate to call when the user presses the Enter/Return key. 
        /// </summary>
        public Action EnterPressed { get; set; }

        /// <summary>
        /// The delegate to call when the user presses the Escape key.
        /// </summary>
        public Action EscapePressed { get; set; }

        /// <summary>
        /// A delegate to consult when a key press moves the caret past the text's edge. On true,
        /// the press is taken as handled.
        /// </summary>
        public Func<CaretDeparture, bool> CaretDeparting { get; set; }

        /// <summary>
        /// The action to perform when the field first gets keyboard focus.
        /// </summary>
        public Action GotFocus { get; set; }

        #endregion
        #region Event handling

        public Response MouseDown(ResponseMouseArgs e)
        {
            // Only a primary click inside the bounds is taken, so other buttons pass to whatever
            // lies beneath.
            if (e.Buttons != MouseButtons.Primary || !Bounds.Contains(e.ContentLocation))
                return Response.Ignored;

            // While the scrub modifier is down, a click over a value starts scrubbing it rather than
            // placing the caret.
            if (ScrubModifierDown)
            {
                UpdateYanker(e.ContentLocation);
                if (_yanker != null)
                {
                    _yanker.Begin(e.ContentLocation);
                    _yanking = true;
                    return Response.Capture;
                }
            }

            Focus(false);
            // The anchor is placed here. MouseDrag then grows the block from this caret.
            _text = _text.WithCaret(Index(e.ContentLocation.X)).WithBlock(0);
            _selecting = true;

            return Response.Capture;
        }

        public Response MouseDrag(ResponseMouseArgs e)
        {
            if (_yanking)
            {
                // Scrubbing replaces the whole text, and the new TextWithCaret resets caret and
                // selection. TextChanged fires only when the scrubbed text differs ordinally.
                string text = _yanker.Continue(e.ContentLocation);
                if (!String.Equals(text, _text.Text, StringComparison.Ordinal))
                {
                    _text = new TextWithCaret(text);
                    OnTextChanged();
                }
                return Response.Capture;
            }

            if (!_selecting)
                return Response.Ignored;

            int index = Index(e.ContentLocation.X);
            // The block is a signed length measured from the caret. Dragging left of the anchor
            // gives a negative block.
            _text = _text.WithBlock(index - _text.Caret);

            return Response.Capture; 
        }

        public Response MouseUp(ResponseMouseArgs e)
        {
            // Only a scrub took capture that needs releasing. A plain selection ends as Handled.
            if (_yanking)
            {
                _yanking = false;
                return Response.Release;
            }

            _selecting = false;
            return Response.Handled;
        }

        /// <summary>
        /// Refreshes the scrub target under the mouse, reporting whether it changed.
        /// </summary>
        public bool MouseOver(ResponseMouseArgs e)
        {
            return UpdateYanker(e.ContentLocation);
        }

        /// <summary>
        /// Drops the scrub target unless a scrub is in progress, reporting whether it was dropped.
        /// </summary>
        public bool ClearYanker()
        {
            // The target is kept during a scrub so the drag keeps acting on the same value.
            if (_yanking || _yanker == null)
                return false;

            _yanker = null;
            return true;
        }

        public Response MouseDoubleClick(ResponseMouseArgs e)
        {
            if (!Bounds.Contains(e.ContentLocation))
                return Response.Ignored;

            Focus(false);
            // A double click selects all, whatever word lies under the pointer.
            _text = _text.SelectAll(false);

            return Response.Capture;
        }

        public Response KeyDown(KeyEventArgs e)
        {
            if (!HasFocus)
                return Response.Ignored;

            switch (e.Key)
            {
                case Keys.Enter:
                    e.Handled = true;
                    EnterPressed?.Invoke();
                    return Response.Handled;

                case Keys.Escape:
                    e.Handled = true; 
                    EscapePressed?.Invoke();
                    return Response.Handled;

                default:
                    string oldText = _text.Text;
                    _text = _text.HandleKeyDown(e, out CaretDeparture departure);

                    // TextChanged is raised before CaretDeparting, so a handler that moves focus
                    // elsewhere sees the edited text.
                    if (!String.Equals(oldText, _text.Text, StringComparison.Ordinal))
                        OnTextChanged();
                    // The departure callback can only mark the press handled, never unhandle it.
                    // With no callback, a departure leaves e.Handled as the key handling set it.
                    if (departure != CaretDeparture.None && CaretDeparting?.Invoke(departure) == true)
                        e.Handled = true;
                    return e.Handled ? Response.Handled : Response.Ignored;
            }
        }

        /// <summary>
        /// Inserts the text that the platform resolved from the current keystroke. Used for input that arrives as
        /// a completed text event rather than as raw keys - notably a character produced through a dead key.
        /// </summary>
        public Response TextInput(TextInputEventArgs e)
        {
            if (!HasFocus)
                return Response.Ignored;

            string text = e.Text;
            if (String.IsNullOrEmpty(text))
                return Response.Ignored;

            // Cancelling stops the platform from inserting the same text a second time.
            e.Cancel = true;

            // TextInput always raises TextChanged, without comparing old and new text.
            _text = _text.Insert(text, true, false);
            OnTextChanged();

            return Response.Handled;
        }

        /// <summary>
        /// Deletes the grapheme immediately before the caret, exactly as a backwards delete key press would.
        /// Used to remove the raw key that an inserted character may have leaked through as.
        /// </summary>
        public void DeleteBackwards()
        {
            string oldText = _text.Text;
            _text = _text.DeleteBefore();

            // At the start of the text nothing is deleted, and no event is raised.
            if (!String.Equals(oldText, _text.Text, StringComparison.Ordinal))
                OnTextChanged();
        }

        #endregion
        #region Private methods - Data

        /// <summary>
        /// This returns a caret index, 0 to grapheme count, for the grapheme midpoint nearest x. A
        /// point left of that midpoint gives the caret before the grapheme, otherwise the caret
        /// after it. With midpoints 10 and 20, x = 17 is nearest 20 and left of it, so the caret is
        /// 1.
        /// </summary>
        private int Index(float x)
        {
            // The ranges come from the last Typeset, so before the first Draw every position maps
            // to 0.
            if (_ranges.IsNullOrEmpty())
                return 0;

            float delta = float.MaxValue;
            int index = 0;

            for (int i = 0; i < _ranges.Length; i++)
            {
                float boundary = _ranges[i].MiddleX;
                float difference = Math.Abs(boundary - x);

                if (difference < delta)
                {
                    delta = difference;
                    index = x < boundary ? i : i + 1;
                }
            }

            return index;
        }

        /// <summary>
        /// This maps a caret index to canvas x. Index 0 or less is the left of the first grapheme,
        /// and an index past the end is the right of the last. With no text, it follows the
        /// alignment inside the inset.
        /// </summary>
        private float RangeX(int index)
        {
            if (_ranges.IsNullOrEmpty())
            {
                switch (Alignment)
                {
                    case TextAlignment.Left:
                        return Bounds.Left + Inset;
                    case TextAlignment.Right:
                        return Bounds.Right - Inset;
                    default:
                        return Bounds.MiddleX;
                }
            }

            if (index <= 0)
                return _ranges[0].Left;

            if (index < _ranges.Length)
                return _ranges[index].Left;

            return _ranges.Last().Right;
        }

        /// <summary>
        /// The index of the grapheme whose range contains the horizontal position, or -1 when there is none.
        /// </summary>
        private int GraphemeUnder(float x)
        {
            for (int i = 0; i < _ranges.Length; i++)
            {
                // Edges are inclusive and the scan goes left to right, so a shared edge belongs to
                // the left grapheme.
                if (x >= _ranges[i].Left && x <= _ranges[i].Right)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Refreshes the scrub target under the given point — the value at the grapheme the point lies over —
        /// together with the bounds of its hint. Never changes while scrubbing. Reports whether the target changed.
        /// </summary>
        private bool UpdateYanker(PointF point)
        {
            // The target is frozen during a scrub so the value being dragged cannot change under
            // the pointer.
            if (_yanking)
                return false;

            Yanker previous = _yanker;
            if (!_ranges.IsNullOrEmpty() && Bounds.Contains(point))
            {
                int index = GraphemeUnder(point.X);
                string text = _text.Text;
                // Yanker.Find is given the code-unit offset of the grapheme, not the grapheme
                // index.
                _yanker = index < 0 ? null : Yanker.Find(text, text.GraphemeToCodeUnit(index));
                // The hint is measured only when a target exists. With no target, _yankerHint
                // keeps its old value but is not drawn, because Draw requires _yanker.
                if (_yanker != null)
                    _yankerHint = InfixBounds(_yanker);
            }
            else
            {
                _yanker = null;
            }

            // The report compares targets with Yanker.StaticEquals rather than by reference, so a
            // fresh but equal target is no change.
            return !Yanker.StaticEquals(previous, _yanker);
        }

        /// <summary>
        /// The canvas bounds of a scrubbed number's digits, the phrase the yanker hints around.
        /// </summary>
        private RectangleF InfixBounds(Yanker yanker)
        {
            // This works in grapheme indices into _ranges. An empty infix is widened to one
            // grapheme, and both ends are clamped so at least one range is always covered. Prefix
            // 3 and infix 0 give start 3 and end 4.
            int start = yanker.Prefix.GraphemeCount();
            int end = start + Math.Max(1, yanker.Infix.GraphemeCount());
            start = Math.Max(0, Math.Min(start, _ranges.Length - 1));
            end = Math.Max(start + 1, Math.Min(end, _ranges.Length));

            // The hint spans the digits horizontally and sits 2 units inside the field top and
            // bottom.
            return RectangleF.FromSides(_ranges[start].Left, Bounds.Top + 2, _ranges[end - 1].Right, Bounds.Bottom - 2);
        }

        #endregion
        #region Private methods - Drawing

        public void Draw(Context context, Color colour, string prefix = null, string suffix = null)
        {
            Graphics graphics = context.Graphics;

            // Typeset must run first, because every later step reads _ranges and _graphemes.
            Typeset();
            // The selection is filled first so the text draws over it. The prefix and suffix are
            // half transparent.
            DrawBlock(graphics);
            DrawCaret(graphics);
            DrawPrefix(graphics, prefix, colour.WithA(0.5f));
            DrawSuffix(graphics, suffix, colour.WithA(0.5f));
            DrawText(graphics, colour);
            if (Invalid)
                DrawErrorSquiggle(graphics);

            if (_yanker != null) 
                DrawYankBalloon(context, colour);
        }

        private TextWithCaret _text;
        private string[] _graphemes = Array.Empty<string>();
        private RectangleF[] _ranges = Array.Empty<RectangleF>();
        private RectangleF _yankerHint;
        private bool _selecting;
        private Yanker _yanker;
        private bool _yanking;

        private void DrawYankBalloon(Context context, Color colour)
        {
            RectangleF hint = _yankerHint;
            if (hint.IsEmpty)
                return;

            Graphics graphics = context.Graphics;

            // A bracket over the scrubbed number.
            using (Pen pen = new(colour.WithA(0.7f), 1.0f))
            {
                // A small bracket 2 units tall, extending one unit beyond each side of the digits.
                graphics.DrawLines(pen,
                    new PointF(hint.Left - 1, hint.Top + 1),
                    new PointF(hint.Left - 1, hint.Top - 1),
                    new PointF(hint.Right + 1, hint.Top - 1),
                    new PointF(hint.Right + 1, hint.Top + 1));
            }

            // The 18 by 18 balloon is centred over the hint, with its bottom one unit above the
            // hint's top.
            int x = (int)Math.Round(hint.MiddleX) - 9;
            int y = (int)Math.Round(hint.Top) - 18 - 1;
            RectangleF balloon = new(new PointF(x, y), new SizeF(18, 18));

            ScrubKeyIcon.Draw(new IconContext(context, balloon, Background));
        }

        private void DrawErrorSquiggle(Graphics graphics)
        {
            float left;
            float right;

            if (_ranges.IsNullOrEmpty())
            {
                left = Bounds.Left + 2;
                right = Bounds.Right - 2;
            }
            else
            {
                // The squiggle covers the visible part of the text, clamped to the field.
                left = Math.Max(Bounds.Left, _ranges[0].Left);
                right = Math.Min(Bounds.Right, _ranges.Last().Right);
            }

            // An empty field still gets a visible squiggle so the message is not silent.
            right = Math.Max(right, left + 8);

            float middle = Bounds.Bottom - 3;
            float offset = middle + 2;

            var points = new List<PointF>();
            // This makes a zigzag with a 4-unit period and 2-unit amplitude. An 8-unit span gives
            // three teeth.
            for (float x = left; x <= right; x += 4)
            {
                points.Add(new PointF(x + 0, middle));
                points.Add(new PointF(x + 2, offset));
            }

            // Clipping keeps the squiggle from extending past the bounds, since it may overshoot
            // right by up to one period.
            graphics.SetClip(Bounds);
            using (Pen pen = new(OpenColor.Red7, 1.0f))
            {
                graphics.DrawLines(pen, points);
            }
            graphics.ResetClip();
        }

        /// <summary>
        /// Typesets the text that makes up the field - determining the range of positions that each grapheme can
        /// be drawn in (using the font and alignment settings). 
        /// </summary>
        private void Typeset()
        {
            string text = _text.Text;
            if (String.IsNullOrEmpty(text))
            {
                _graphemes = Array.Empty<string>();
                _ranges = Array.Empty<RectangleF>();

                return;
            }

            _graphemes = text.ToStringArray();

            var ranges = new RectangleF[_graphemes.Length];

            // First pass to position the graphemes relative to one another and to determine the overall bounds.

            float x = 0f;
            float height = 0;

            for (int i = 0; i < _graphemes.Length; i++)
            {
                // Each grapheme is measured alone. Kerning between graphemes is therefore not
                // applied, and the widths add up exactly.
                var size = Font.MeasureString(_graphemes[i]);

                ranges[i] = new RectangleF(new PointF(x, 0), size);
                x += size.Width;
                height = Math.Max(height, size.Height);
            }

            float width = x;

            // Second pass to position the overall text relative to the bounds of the field using the alignment settings.

            var clip = Bounds.AdjustSides(-Inset, 0, -Inset, 0);

            float offsetX;

            switch (Alignment)
            {
                case TextAlignment.Left:
                    offsetX = 0;
                    break;
                case TextAlignment.Right:
                    offsetX = clip.Width - width;
                    break;
                default:
                    offsetX = clip.Width / 2f - width / 2f;
                    break;
            }

            float offsetY = clip.Height / 2f - height / 2f;

            // When text is wider than the bounds, centre it on the caret rather than the middle of the text field.

            if (width > clip.Width)
            {
                // A caret past the last grapheme sits at the text's right end.
                float caretX = _text.Caret >= ranges.Length ? width : ranges[_text.Caret].Left;

                // The caret is centred first, then clamped so that no gap opens at either edge.
                // With a clip width of 100 and a text width of 300, a caret at 20 gives an offset
                // of 30, clamped to 0. A caret at 280 gives -230, which leaves a 30-unit gap on
                // the right, so the offset becomes -200.
                offsetX = clip.Width / 2f - caretX;

                float left = offsetX;
                float right = clip.Width - (width + offsetX);

                if (left > 0)
                    offsetX -= left;
                else if (right > 0)
                    offsetX += right; 
            }

            // Adjust the positions of each grapheme.

            offsetX += clip.X;
            offsetY += clip.Y; 

            for (int i = 0; i < ranges.Length; i++)
                ranges[i] = ranges[i].Move(offsetX, offsetY);

            // The field is replaced only after all offsets are applied, so no half-placed ranges
            // are ever visible.
            _ranges = ranges;
        }

        /// <summary>
        /// Draws the caret that forms beneath the text.
        /// </summary>
        private void DrawCaret(Graphics graphics)
        {
            if (!HasFocus)
                return;

            // The caret is always drawn in Blue 7, whatever colour the text is drawn in.
            float x = RangeX(_text.Caret);

            // The caret is an I-beam 3 units inside the field, with 2-unit serifs on each side at
            // top and bottom.
            float topY = Bounds.Top + 3;
            float bottomY = Bounds.Bottom - 3;

            graphics.DrawLine(OpenColor.Blue7, 1.0f, new LineF(x, topY + 1, x, bottomY - 1));

            graphics.DrawLine(OpenColor.Blue7, 1.0f, new LineF(x - 1, topY, x - 2, topY));
            graphics.DrawLine(OpenColor.Blue7, 1.0f, new LineF(x + 1, topY, x + 2, topY));

            graphics.DrawLine(OpenColor.Blue7, 1.0f, new LineF(x - 1, bottomY, x - 2, bottomY));
            graphics.DrawLine(OpenColor.Blue7, 1.0f, new LineF(x + 1, bottomY, x + 2, bottomY));
        }

        /// <summary>
        /// Draws the background colour of the block of text that has been selected.
        /// </summary>
        private void DrawBlock(Graphics graphics)
        {
            if (_ranges.IsNullOrEmpty() || _text.Block == 0)
                return;

            // The block ends come from caret indices, so a negative block works, and RangeX clamps
            // out-of-range ends.
            float start = RangeX(_text.BlockStart);
            float end = RangeX(_text.BlockEnd);
            if (start == end)
                return;

            // Blue marks a selection in the focused field, grey one that remains while unfocused.
            Color colour = HasFocus ? OpenColor.Blue3 : OpenColor.Gray4;

            graphics.FillRectangle(colour.WithA(0.5f), RectangleF.FromSides(start, Bounds.Top + 1, end, Bounds.Bottom - 1));
        }

        /// <summary>
        /// The horizontal position of the text where it actually starts (not the left side of the whole field).
        /// </summary>
        private float TextLeft
        {
            get
            {
                if (!_ranges.IsNullOrEmpty())
                    return _ranges[0].Left;

                // With no text, the prefix and suffix meet at the empty caret position set by the
                // alignment.
                return RangeX(_text.Caret);
            }
        }

        /// <summary>
        /// The horizontal position of the text where it ends (not the right side of the whole field).
        /// </summary>
        private float TextRight
        {
            get
            {
                if (!_ranges.IsNullOrEmpty())
                    return _ranges.Last().Right;

                return RangeX(_text.Caret);
            }
        }

        /// <summary>
        /// Draws the text fixed text that appears before the whole editable text in the field.
        /// </summary>
        /// <param name="colour">The colour to draw the text in.</param>
        private void DrawPrefix(Graphics graphics, string prefix, Color colour)
        {
            if (String.IsNullOrWhiteSpace(prefix))
                return;

            SizeF size = Font.MeasureString(prefix);
            // The prefix is right-aligned against the text's start, so it scrolls with the text
            // and is clipped to the field.
            PointF location = new PointF(TextLeft - size.Width, Bounds.MiddleY - 0.5f * size.Height);

            graphics.SetClip(Bounds);
            using (SolidBrush brush = new SolidBrush(colour))
            {
                graphics.DrawText(Font, brush, location, prefix);
            }
            graphics.ResetClip();
        }

        /// <summary>
        /// Draws the text fixed text that appears after the whole editable text in the field.
        /// </summary>
        /// <param name="colour">The colour to draw the text in.</param>
        private void DrawSuffix(Graphics graphics, string suffix, Color colour)
        {
            if (String.IsNullOrWhiteSpace(suffix))
                return;

            SizeF size = Font.MeasureString(suffix);
            PointF location = new PointF(TextRight, Bounds.MiddleY - 0.5f * size.Height);

            graphics.SetClip(Bounds);
            using (SolidBrush brush = new SolidBrush(colour))
            {
                graphics.DrawText(Font, brush, location, suffix);
            }
            graphics.ResetClip();
        }

        /// <summary>
        /// Draws the editable text of the field in a particullar colour.
        /// </summary>
        private void DrawText(Graphics graphics, Color colour)
        {
            // Grapheme-per-grapheme painting, because the tinting colours individual graphemes.

            if (String.IsNullOrEmpty(_text.Text))
            {
                if (!HasFocus && !String.IsNullOrWhiteSpace(Placeholder))
                {
                    using SolidBrush brush = new SolidBrush(colour.WithA(0.3f));
                    // The placeholder is shown only while the field is empty and unfocused, at 30
                    // percent opacity.
                    graphics.DrawTextInFrame(Font, brush, Placeholder, Bounds.AdjustSides(-2, 0), Alignment);
                }
                return;
            }

            // Both arrays come from the same Typeset, and the minimum is kept as a guard.
            int count = Math.Min(_graphemes.Length, _ranges.Length);
            var tinting = Tinting;

            for (int i = 0; i < count; i++)
            {
                var range = _ranges[i];
                // Ranges increase left to right, so graphemes before the field are skipped and the
                // loop stops at the first one past it.
                if (range.Right < Bounds.Left)
                    continue;
                if (range.Left > Bounds.Right)
                    break;

                // Only graphemes that straddle an edge are clipped, which avoids a clip change for
                // every grapheme.
                bool clip = range.Left < Bounds.Left || range.Right > Bounds.Right;
                if (clip)
                    graphics.SetClip(Bounds);

                // The tinting is given grapheme indices, which match the indices a CharTints
                // resolver produces.
                Color? fixedColour = tinting?.Invoke(i, _graphemes[i]);

                using (SolidBrush brush = new SolidBrush(fixedColour ?? colour))
                {
                    graphics.DrawText(Font, brush, range.Location, _graphemes[i]);
                }

                if (clip)
                    graphics.ResetClip();
            }
        }

        #endregion
    }
}
