/*
 * Splits a text into an ordered array of fragments laid end to end, and lets callers carve that
 * array into smaller collections. The factory scans the source once, trying a fixed order of
 * checks at each position. It wraps the result between zero-length Head and Tail terminals, stamps
 * each fragment with its owner and index, then pairs brackets with a stack and records problems as
 * defects instead of throwing. Derived collections (trivia-free, per line, split parts, segments,
 * bracket interiors) are built from clones of a slice, so each collection owns its fragment
 * objects and restores bracket partners by start offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace Grasshopper2.Parsing
{
    /// <summary>
    /// Lossless fragmentation of input text. Every character belongs to exactly one fragment.
    /// </summary>
    public sealed class Fragments : IEnumerable<Fragment>
    {
        /// <summary>
        /// Lazily built trivia-free version; it is this very collection when nothing needs
        /// removing.
        /// </summary>
        private Fragments _reduced;
        /// <summary>
        /// Written together with _outer by Unwrap, which always stores a non-null collection, so
        /// null here means Unwrap has not run yet.
        /// </summary>
        private Fragments _inner;
        /// <summary>
        /// The last bracket peeled off by Unwrap, or null when the body is not enclosed; only
        /// meaningful once _inner is set.
        /// </summary>
        private BracketFragment _outer;
        /// <summary>
        /// Slot 0 always holds the Head terminal and the last slot the Tail terminal; Attach makes
        /// each fragment's _index equal its slot here.
        /// </summary>
        private readonly Fragment[] _fragments;
        /// <summary>
        /// Cached copy of _fragments without the two terminals, built on the first read of Body.
        /// </summary>
        private Fragment[] _body;

        public static Fragments Create(string source, Fragmentation options = Fragmentation.Default)
        {
            // A null source is scanned as empty text, which yields only Head and Tail, both at
            // offset 0.
            return new Fragments(source ?? string.Empty, options);
        }

        private Fragments(string source, Fragmentation options)
        {
            Source = source;
            Options = options;

            var list = new List<Fragment>();
            list.Add(new TerminalFragment(FragmentKind.Head, 0));

            Scan(source, options, list);

            list.Add(new TerminalFragment(FragmentKind.Tail, source.Length));
            _fragments = list.ToArray();

            // Owner and index are stamped before pairing so that members such as Interior, Verify
            // and SignificantDecimals can rely on them afterwards.
            Attach();
            PairBrackets();
        }

        /// <summary>
        /// Builds a derived collection over a slice of another one: body holds the source
        /// collection's fragments, which are cloned so this collection can stamp its own owner and
        /// index without touching the originals. headAt and tailAt place the zero-length terminals,
        /// normally at the offsets bounding the slice.
        /// </summary>
        private Fragments(string source, Fragmentation options, Fragment[] body, int headAt, int tailAt)
        {
            Source = source;
            Options = options;

            _fragments = new Fragment[body.Length + 2];
            _fragments[0] = new TerminalFragment(FragmentKind.Head, headAt);
            for (int i = 0; i < body.Length; i++)
            {
                var f = body[i].Clone();
                // Clone does not carry the defect, so it is copied here to keep Validate reporting
                // the same problems in derived collections.
                f.Defect = body[i].Defect;
                _fragments[i + 1] = f;
            }
            _fragments[_fragments.Length - 1] = new TerminalFragment(FragmentKind.Tail, tailAt);

            Attach();
            // Brackets are not paired afresh. Partners are restored from the originals, so a
            // bracket whose partner lies outside the slice stays unpaired without gaining a new
            // defect.
            RepairBrackets(body);
        }

        public string Source { get; }

        public Fragmentation Options { get; }

        /// <summary>
        /// The original text covered by this collection, endpoints included.
        /// </summary>
        public string Coverage()
        {
            // Head and Tail have zero length, so Tail.Start marks the end of the covered span; for
            // a Segment from a fragment starting at 4 to one ending at 9, this returns the 5
            // characters from offset 4.
            int length = Tail.Start - Head.Start;
            return length > 0 ? Source.Substring(Head.Start, length) : string.Empty;
        }

        /// <summary>
        /// The original text between, and excluding Head and Tail.
        /// </summary>
        public string Content()
        {
            // The span runs from the first to the last fragment left after trivia removal and is
            // cut from Source in one piece, so leading and trailing trivia are dropped while any
            // trivia between those fragments is kept.
            var body = Reduced.Body;
            if (body.Length == 0) return string.Empty;

            var first = body[0];
            var last = body[body.Length - 1];
            return Source.Substring(first.Start, last.After - first.Start);
        }

        /// <summary>
        /// Computed once on first read; with no trivia present the collection itself is returned
        /// rather than a copy.
        /// </summary>
        public Fragments Reduced
        {
            get
            {
                if (_reduced == null)
                    _reduced = HasTrivia() ? Without(FragmentKind.Trivia) : this;
                return _reduced;
            }
        }

        private bool HasTrivia()
        {
            for (int i = 0; i < _fragments.Length; i++)
                if (_fragments[i].IsAny(FragmentKind.Trivia)) return true;
            return false;
        }

        /// <summary>
        /// Strips each bracket pair that encloses the whole body, level after level, and yields
        /// this collection when there is none. It works on Body, not Reduced, so a fragment before
        /// the opening bracket or after the closing one stops the unwrapping.
        /// </summary>
        public Fragments InnerContent
        {
            get
            {
                Unwrap();
                return _inner;
            }
        }

        /// <summary>
        /// The outermost bracket pair, or null when the collection is not enclosed.
        /// </summary>
        public BracketFragment OuterBrackets
        {
            // Shares the cached result of Unwrap with InnerContent. For ((a)) this is the second
            // '(' as it appears in the interior of the first, because each peeled level replaces
            // the one before.
            get
            {
                Unwrap();
                return _outer;
            }
        }

        private void Unwrap()
        {
            if (_inner != null) return;

            var inner = this;
            BracketFragment outer = null;

            for (;;)
            {
                var body = inner.Body;
                // Fewer than two body fragments cannot form an enclosing pair.
                if (body.Length < 2) break;

                var open = body[0] as BracketFragment;
                // The first fragment must be an opener paired with the very last one; for (a)(b)
                // this stops, because the first '(' pairs with the middle ')'.
                if (open == null || !open.IsOpening || open.Partner != body[body.Length - 1])
                    break;

                outer = open;
                // Each level's Interior is a new derived collection, so deeper levels hold clones
                // rather than this collection's fragments.
                inner = open.Interior;
            }

            _outer = outer;
            _inner = inner;
        }

        /// <summary>
        /// Every fragment that satisfies the predicate, outside of any brackets.
        /// </summary>
        public Fragment[] Find(Func<Fragment, bool> predicate)
        {
            // Walks Body with a depth counter. A closing bracket lowers the depth before the test
            // and an opening one raises it after, so top-level brackets are themselves tested at
            // depth 0. For a,(b,c),d with a comma predicate, only the first and last commas are
            // returned, and a stray closing bracket cannot push the depth below zero.
            if (predicate == null) throw new ArgumentNullException("predicate");

            var result = new List<Fragment>();
            var body = Body;

            int depth = 0;
            for (int i = 0; i < body.Length; i++)
            {
                var f = body[i];
                if (f.Kind == FragmentKind.BracketClose) depth = Math.Max(0, depth - 1);
                if (depth == 0 && predicate(f)) result.Add(f);
                if (f.Kind == FragmentKind.BracketOpen) depth++;
            }

            return result.ToArray();
        }

        /// <summary>
        /// This collection with the fragments matching the mask removed, leaving Terminals in place.
        /// </summary>
        public Fragments Without(FragmentKind mask)
        {
            var list = new List<Fragment>(_fragments.Length);
            for (int i = 0; i < _fragments.Length; i++)
            {
                var f = _fragments[i];
                // Terminals are skipped because the constructor called below adds fresh ones at
                // the old Head and Tail offsets, so Coverage is unchanged.
                if (f.IsAny(FragmentKind.Terminal)) continue;
                if ((f.Kind & mask) != 0) continue;
                list.Add(f);
            }

            return new Fragments(Source, Options, list.ToArray(), Head.Start, Tail.Start);
        }

        /// <summary>
        /// Splits at each LineBreak, the break itself included in neither half.
        /// </summary>
        public Fragments[] BreakLines()
        {
            // Each LineBreak closes the current line, and the next line starts just after the
            // break. So n breaks give n + 1 collections, and back-to-back breaks give empty ones;
            // for a\r\nb the first line ends at offset 1 and the second starts at 3.
            var result = new List<Fragments>();
            var buffer = new List<Fragment>();
            int headAt = Head.Start;

            for (int i = 0; i < _fragments.Length; i++)
            {
                var f = _fragments[i];
                if (f.IsAny(FragmentKind.Terminal)) continue;

                if (f.Kind == FragmentKind.LineBreak)
                {
                    result.Add(new Fragments(Source, Options, buffer.ToArray(), headAt, f.Start));
                    buffer.Clear();
                    headAt = f.After;
                }
                else
                {
                    buffer.Add(f);
                }
            }

            result.Add(new Fragments(Source, Options, buffer.ToArray(), headAt, Tail.Start));
            return result.ToArray();
        }

        /// <summary>
        /// from and after index into _fragments, with after exclusive; a reversed range gives an
        /// empty body instead of throwing. The terminals are placed at headAt and tailAt exactly as
        /// given.
        /// </summary>
        internal Fragments Between(int from, int after, int headAt, int tailAt)
        {
            int count = Math.Max(0, after - from);
            var body = new Fragment[count];
            Array.Copy(_fragments, from, body, 0, count);
            return new Fragments(Source, Options, body, headAt, tailAt);
        }

        public IResult Validate()
        {
            // Defects are checked in fragment order, so only the earliest one is reported, with
            // its own span from Start to After.
            for (int i = 0; i < _fragments.Length; i++)
            {
                var f = _fragments[i];
                if (f.Defect != null) return fail(f.Defect, f.Start, f.After);
            }
            // With no defect, success covers Head.Start to Tail.Start.
            return Result<Fragments>.Succeed(this, Source, Head.Start, Tail.Start);

            IResult fail(string message, int start, int after)
            {
                return Result<Fragments>.Fail(message, Source, start, after);
            }
        }

        private void Attach()
        {
            for (int i = 0; i < _fragments.Length; i++)
            {
                _fragments[i]._owner = this;
                _fragments[i]._index = i;
            }
        }

        /// <summary>
        /// Pairs brackets with a stack in one pass. An opener takes the current stack height as its
        /// depth and its closer copies that depth, so in (a[b]) the round pair has depth 0 and the
        /// square pair depth 1. Mismatched shapes are still paired but the closer gets a defect
        /// unless FlexibleBrackets is set; unmatched closers and leftover openers stay without a
        /// partner and get a defect.
        /// </summary>
        private void PairBrackets()
        {
            bool flexible = Options.HasFlag(Fragmentation.FlexibleBrackets);
            var stack = new Stack<BracketFragment>();

            for (int i = 0; i < _fragments.Length; i++)
            {
                var bracket = _fragments[i] as BracketFragment;
                if (bracket == null) continue;

                if (bracket.IsOpening)
                {
                    bracket.SetDepth(stack.Count);
                    stack.Push(bracket);
                }
                else if (stack.Count == 0)
                {
                    bracket.Defect = "There is no opening bracket to match this '" + bracket.Text + "'.";
                }
                else
                {
                    var open = stack.Pop();
                    open.Pair(bracket, open.Depth);
                    bracket.Pair(open, open.Depth);

                    if (!flexible && open.Shape != bracket.Shape)
                        bracket.Defect = string.Format("A '{0}' cannot be closed by a '{1}'.", open.Text, bracket.Text);
                }
            }

            while (stack.Count > 0)
            {
                var dangling = stack.Pop();
                dangling.Defect = "There is no closing bracket to match this '" + dangling.Text + "'.";
            }
        }

        /// <summary>
        /// Restores the pairing of cloned brackets from the pairing of the originals.
        /// </summary>
        private void RepairBrackets(Fragment[] body)
        {
            // Indexes the cloned brackets by start offset; brackets are one character long, so
            // offsets within one collection do not collide.
            var map = new Dictionary<int, BracketFragment>();
            for (int i = 0; i < _fragments.Length; i++)
            {
                var b = _fragments[i] as BracketFragment;
                if (b != null) map[b.Start] = b;
            }

            if (map.Count == 0) return;

            // Each original with a partner links the clone at its offset to the clone at its
            // partner's offset, and visiting both originals of a pair sets both directions. Depth
            // comes from the original, so it stays relative to the whole source rather than to
            // this slice.
            for (int i = 0; i < body.Length; i++)
            {
                var bracket = body[i] as BracketFragment;
                if (bracket == null || bracket.Partner == null) continue;

                BracketFragment open, close;
                if (map.TryGetValue(bracket.Start, out open) && map.TryGetValue(bracket.Partner.Start, out close))
                    open.Pair(close, bracket.Depth);
            }
        }

        /// <summary>
        /// A single linear pass.
        /// </summary>
        private static void Scan(string source, Fragmentation options, List<Fragment> list)
        {
            // Checks run in a fixed order and the first match wins: line break, whitespace,
            // comment, quoted literal, number, bracket, word, then a one-character symbol. So '#'
            // is a comment only when PythonComments is set and otherwise ends up as a symbol. Any
            // character reaching the number check is offered to NumberScanner before the bracket,
            // word and symbol checks.
            int limit = source.Length;
            int index = 0;
            bool hexadecimal = options.HasFlag(Fragmentation.Hexadecimal);

            while (index < limit)
            {
                char c = source[index];

                if (IsLineBreak(c))
                {
                    // \r followed by \n becomes one fragment of length 2; a lone \r or any other
                    // break has length 1.
                    int length = c == '\r' && At(source, index + 1, limit) == '\n' ? 2 : 1;
                    list.Add(new LineBreakFragment(index, length));
                    index += length;
                    continue;
                }

                // char.IsWhiteSpace also accepts line-break characters, so the run stops at the
                // next break to keep breaks in their own fragments.
                if (char.IsWhiteSpace(c))
                {
                    int next = index;
                    while (next < limit && char.IsWhiteSpace(source[next]) && !IsLineBreak(source[next]))
                        next++;
                    list.Add(new WhitespaceFragment(index, next - index));
                    index = next;
                    continue;
                }

                int prefix;
                bool block;
                if (TryComment(source, index, limit, options, out prefix, out block))
                {
                    var comment = ScanComment(source, index, limit, prefix, block);
                    list.Add(comment);
                    index = comment.After;
                    continue;
                }

                if (IsQuote(c, options))
                {
                    var literal = ScanLiteral(source, index, limit, options.HasFlag(Fragmentation.Escapes));
                    list.Add(literal);
                    index = literal.After;
                    continue;
                }

                NumberScan number;
                // On a match the scanner's length decides how far to advance, and its integral,
                // fractional and notation values are stored as given.
                if (NumberScanner.TryScan(source, index, limit, hexadecimal, out number))
                {
                    list.Add(new NumberFragment(index, number.Length, number.IsIntegral, number.Integral, number.Fractional, number.Notation));
                    index += number.Length;
                    continue;
                }

                BracketShape shape;
                bool opening;
                if (TryBracket(c, out shape, out opening))
                {
                    list.Add(new BracketFragment(index, shape, opening));
                    index++;
                    continue;
                }

                if (char.IsLetter(c) || c == '_')
                {
                    int next = index;
                    while (next < limit && (char.IsLetterOrDigit(source[next]) || source[next] == '_'))
                        next++;
                    list.Add(new WordFragment(index, next - index));
                    index = next;
                    continue;
                }

                list.Add(new SymbolFragment(index, c));
                index++;
            }
        }

        /// <summary>
        /// At returns '\0' past the end, so a '/' as the very last character fails both slash tests
        /// without reading out of range. prefix is the marker length to skip before the comment
        /// content.
        /// </summary>
        private static bool TryComment(string source, int index, int limit, Fragmentation options, out int prefix, out bool block)
        {
            char c = source[index];
            char next = At(source, index + 1, limit);

            if (c == '/' && next == '/' && options.HasFlag(Fragmentation.CStyleLineComments))
            { prefix = 2; block = false; return true; }

            if (c == '/' && next == '*' && options.HasFlag(Fragmentation.CStyleBlockComments))
            { prefix = 2; block = true; return true; }

            if (c == '#' && options.HasFlag(Fragmentation.PythonComments))
            { prefix = 1; block = false; return true; }

            if (c == ';' && options.HasFlag(Fragmentation.LispComments))
            { prefix = 1; block = false; return true; }

            prefix = 0; block = false;
            return false;
        }

        private static CommentFragment ScanComment(string source, int start, int limit, int prefix, bool block)
        {
            int content = start + prefix;

            if (!block)
            {
                int end = content;
                while (end < limit && !IsLineBreak(source[end])) end++;
                return new CommentFragment(start, end - start, source.Substring(content, end - content), false, false);
            }

            for (int i = content; i < limit; i++)
            {
                if (source[i] == '*' && At(source, i + 1, limit) == '/')
                {
                    int length = (i + 2) - start;
                    var text = source.Substring(content, length - prefix - 2);
                    return new CommentFragment(start, length, text, true, ContainsLineBreak(text));
                }
            }

            // Unterminated. The remainder of the input is the comment.
            var rest = source.Substring(content, limit - content);
            return new CommentFragment(start, limit - start, rest, true, ContainsLineBreak(rest))
            {
                Defect = "Unterminated block comment - missing closing '*/'."
            };
        }

        private static bool IsQuote(char c, Fragmentation options)
        {
            if (c == '"') return options.HasFlag(Fragmentation.DoubleQuotes);
            if (c == '\'') return options.HasFlag(Fragmentation.SingleQuotes);
            return false;
        }

        /// <summary>
        /// Reads until the matching quote, a line break or the end of input. With escapes on, a
        /// backslash and the next character are consumed together, so an escaped quote does not end
        /// the literal. A backslash as the final character is kept as an ordinary character, and
        /// Content holds the unescaped text without quotes.
        /// </summary>
        private static LiteralFragment ScanLiteral(string source, int start, int limit, bool escapes)
        {
            char quote = source[start];
            var content = new StringBuilder();

            int i = start + 1;
            while (i < limit)
            {
                char c = source[i];
                // A line break ends the literal as unterminated, and the break is not counted in
                // its length.
                if (IsLineBreak(c)) break;

                if (escapes && c == '\\' && i + 1 < limit)
                {
                    content.Append(Unescape(source[i + 1]));
                    i += 2;
                    continue;
                }

                if (c == quote)
                    return new LiteralFragment(start, (i + 1) - start, quote, content.ToString());

                content.Append(c);
                i++;
            }

            // For a literal opened at offset 0 as a quote followed by ab, with a line break at
            // offset 3, the length is 3 and the content is ab.
            return new LiteralFragment(start, i - start, quote, content.ToString())
            {
                Defect = string.Format("Unterminated text literal - missing closing {0}.", quote)
            };
        }

        /// <summary>
        /// Maps n, r, t and 0 to their control characters; any other character, such as a quote or
        /// a backslash, stands for itself.
        /// </summary>
        private static char Unescape(char c)
        {
            switch (c)
            {
            case 'n': return '\n';
            case 'r': return '\r';
            case 't': return '\t';
            case '0': return '\0';
            default: return c;
            }
        }

        /// <summary>
        /// The out values on failure are placeholders only; callers must check the return value
        /// first.
        /// </summary>
        private static bool TryBracket(char c, out BracketShape shape, out bool opening)
        {
            switch (c)
            {
            case '(': shape = BracketShape.Round; opening = true; return true;
            case ')': shape = BracketShape.Round; opening = false; return true;
            case '[': shape = BracketShape.Square; opening = true; return true;
            case ']': shape = BracketShape.Square; opening = false; return true;
            case '{': shape = BracketShape.Curly; opening = true; return true;
            case '}': shape = BracketShape.Curly; opening = false; return true;
            default: shape = BracketShape.Round; opening = false; return false;
            }
        }

        /// <summary>
        /// Covers the ASCII breaks plus NEL and the Unicode line and paragraph separators.
        /// </summary>
        private static bool IsLineBreak(char c)
        {
            switch (c)
            {
            case '\n':
            case '\v':
            case '\f':
            case '\r':
            case '\u0085':
            case '\u2028':
            case '\u2029':
                return true;
            default:
                return false;
            }
        }

        private static bool ContainsLineBreak(string text)
        {
            for (int i = 0; i < text.Length; i++)
                if (IsLineBreak(text[i])) return true;
            return false;
        }

        /// <summary>
        /// Bounds-checked read that yields '\0' outside [0, limit), so lookahead can run past the
        /// end without a guard at each call.
        /// </summary>
        private static char At(string text, int index, int limit)
        {
            return index < 0 || index >= limit ? '\0' : text[index];
        }

        public int Count { get { return _fragments.Length; } }

        public Fragment this[int index] { get { return _fragments[index]; } }

        /// <summary>
        /// Head and Tail are the zero-length terminals at the two ends; their Start values bound
        /// the collection's text.
        /// </summary>
        public Fragment Head { get { return _fragments[0]; } }

        public Fragment Tail { get { return _fragments[_fragments.Length - 1]; } }

        public Fragment First { get { return Head.NextMeaningful; } }

        /// <summary>
        /// The fragments from first to last, endpoints included.
        /// </summary>
        public Fragments Segment(Fragment first, Fragment last)
        {
            // Both fragments must belong to this collection. The result runs from first.Start to
            // last.After, so its Coverage is exactly their text.
            Verify(first);
            Verify(last);
            if (last._index < first._index) throw new ArgumentException("The last fragment precedes the first.", "last");
            return Between(first._index, last._index + 1, first.Start, last.After);
        }

        /// <summary>
        /// Splits at each occurrence of the symbol. The symbols are discarded.
        /// </summary>
        public Fragments[] Split(char symbol)
        {
            // Cuts come from Find, so separators inside brackets are ignored, and one inside a
            // quoted literal is never a symbol at all. For a,b the slots are a at 1, the comma at
            // 2 and b at 3, giving [a] and [b]; adjacent separators or ones at either end give
            // empty parts.
            var cuts = Find(f => f is SymbolFragment s && s.Symbol == symbol);
            // With no separator the collection itself is returned, not a copy.
            if (cuts.Length == 0) return new[] { this };

            int headAt = Head.Start;
            // Slot 0 is Head, so the first part starts at slot 1.
            int from = 1;

            var result = new Fragments[cuts.Length + 1];
            for (int i = 0; i < cuts.Length; i++)
            {
                result[i] = Between(from, cuts[i]._index, headAt, cuts[i].Start);
                headAt = cuts[i].After;
                from = cuts[i]._index + 1;
            }
            // The last part stops before the Tail slot, since after is exclusive.
            result[result.Length - 1] = Between(from, _fragments.Length - 1, headAt, Tail.Start);

            return result;
        }

        /// <summary>
        /// The fragments preceding, not including this one.
        /// </summary>
        public Fragments Before(Fragment fragment)
        {
            Verify(fragment);
            // Takes slots 1 up to the fragment's own index, exclusive, and places the new Tail at
            // the fragment's start.
            return Between(1, fragment._index, Head.Start, fragment.Start);
        }

        /// <summary>
        /// The fragments following, not including this one.
        /// </summary>
        public Fragments After(Fragment fragment)
        {
            Verify(fragment);
            // Takes the slots after the fragment up to Tail, with the new Head at the fragment's
            // end.
            return Between(fragment._index + 1, _fragments.Length - 1, fragment.After, Tail.Start);
        }

        /// <summary>
        /// Ownership is compared by reference, so a clone of the same fragment in a derived
        /// collection such as Reduced is rejected here.
        /// </summary>
        private void Verify(Fragment fragment)
        {
            if (fragment == null) throw new ArgumentNullException("fragment");
            if (!ReferenceEquals(fragment._owner, this)) throw new ArgumentException("Fragment belongs to a different collection.", "fragment");
        }

        public Fragment[] Body
        {
            get
            {
                if (_body == null)
                {
                    // Length minus two is never negative, since both constructors always add Head
                    // and Tail.
                    var body = new Fragment[_fragments.Length - 2];
                    Array.Copy(_fragments, 1, body, 0, body.Length);
                    _body = body;
                }
                return _body;
            }
        }

        public IEnumerator<Fragment> GetEnumerator()
        {
            for (int i = 0; i < _fragments.Length; i++)
                yield return _fragments[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Joins fragment texts with a middle dot and leaves terminals out, which makes the
        /// fragment boundaries visible.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _fragments.Length; i++)
            {
                var f = _fragments[i];
                if (f.IsAny(FragmentKind.Terminal)) continue;

                if (sb.Length > 0) sb.Append('·');
                sb.Append(f.Text);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Zero-length marker at either end of a collection; its Kind is fixed at construction to Head
    /// or Tail.
    /// </summary>
    public sealed class TerminalFragment : Fragment
    {
        internal TerminalFragment(FragmentKind kind, int start) : base(start, 0) { Kind = kind; }

        public override FragmentKind Kind { get; }

        internal override Fragment Clone() { return new TerminalFragment(Kind, Start); }
    }

    public sealed class WhitespaceFragment : Fragment
    {
        internal WhitespaceFragment(int start, int length) : base(start, length) { }

        public override FragmentKind Kind { get { return FragmentKind.Whitespace; } }

        internal override Fragment Clone() { return new WhitespaceFragment(Start, Length); }
    }

    public sealed class LineBreakFragment : Fragment
    {
        internal LineBreakFragment(int start, int length) : base(start, length) { }

        public override FragmentKind Kind { get { return FragmentKind.LineBreak; } }

        internal override Fragment Clone() { return new LineBreakFragment(Start, Length); }
    }

    public sealed class CommentFragment : Fragment
    {
        internal CommentFragment(int start, int length, string content, bool isBlock, bool containsLineBreak) : base(start, length)
        {
            Content = content;
            IsBlock = isBlock;
            ContainsLineBreak = containsLineBreak;
        }

        public override FragmentKind Kind { get { return FragmentKind.Comment; } }

        public string Content { get; }

        public bool IsBlock { get; }

        public bool ContainsLineBreak { get; }

        internal override Fragment Clone() { return new CommentFragment(Start, Length, Content, IsBlock, ContainsLineBreak); }
    }

    public sealed class LiteralFragment : Fragment
    {
        internal LiteralFragment(int start, int length, char quote, string content) : base(start, length)
        {
            Quote = quote;
            Content = content;
        }

        public override FragmentKind Kind { get { return FragmentKind.Literal; } }

        public char Quote { get; }

        public string Content { get; }

        internal override Fragment Clone() { return new LiteralFragment(Start, Length, Quote, Content); }
    }

    public sealed class WordFragment : Fragment
    {
        internal WordFragment(int start, int length) : base(start, length) { }

        public override FragmentKind Kind { get { return FragmentKind.Word; } }

        public bool Is(string word, StringComparison comparison = StringComparison.InvariantCultureIgnoreCase)
        {
            return string.Equals(Text, word, comparison);
        }

        /// <summary>
        /// Case-insensitive match against any of the given words; a null array matches nothing.
        /// </summary>
        public bool Is(params string[] words)
        {
            if (words == null) return false;
            for (int i = 0; i < words.Length; i++)
                if (Is(words[i], StringComparison.InvariantCultureIgnoreCase)) return true;
            return false;
        }

        internal override Fragment Clone() { return new WordFragment(Start, Length); }
    }

    public sealed class SymbolFragment : Fragment
    {
        internal SymbolFragment(int start, char symbol) : base(start, 1) { Symbol = symbol; }

        public override FragmentKind Kind { get { return FragmentKind.Symbol; } }

        public char Symbol { get; }

        internal override Fragment Clone() { return new SymbolFragment(Start, Symbol); }
    }

    /// <summary>
    /// A single bracket character. Partner and Depth are set during pairing; Clone keeps Depth but
    /// not Partner, which the owning collection restores afterwards.
    /// </summary>
    public sealed class BracketFragment : Fragment
    {
        private Fragments _interior;

        internal BracketFragment(int start, BracketShape shape, bool isOpening) : base(start, 1)
        {
            Shape = shape;
            IsOpening = isOpening;
        }

        public override FragmentKind Kind { get { return IsOpening ? FragmentKind.BracketOpen : FragmentKind.BracketClose; } }

        public BracketShape Shape { get; }

        public bool IsOpening { get; }

        public BracketFragment Partner { get; private set; }

        public int Depth { get; private set; }

        /// <summary>
        /// Everything between this bracket and its partner, both brackets excluded.
        /// </summary>
        public Fragments Interior
        {
            // Works from either bracket of a pair and yields null while unpaired. Built once from
            // the owner's slice between the two brackets, so it holds clones, and its terminals
            // sit at the opener's end and the closer's start.
            get
            {
                if (_interior == null)
                {
                    if (Partner == null) return null;

                    var open = IsOpening ? this : Partner;
                    var close = IsOpening ? Partner : this;
                    _interior = _owner.Between(open._index + 1, close._index, open.After, close.Start);
                }
                return _interior;
            }
        }

        internal void Pair(BracketFragment partner, int depth)
        {
            Partner = partner;
            Depth = depth;
        }

        internal void SetDepth(int depth)
        {
            Depth = depth;
        }

        internal override Fragment Clone()
        {
            var clone = new BracketFragment(Start, Shape, IsOpening);
            clone.SetDepth(Depth);
            return clone;
        }
    }

    public sealed class NumberFragment : Fragment
    {
        /// <summary>
        /// -1 means the decimals have not been counted yet.
        /// </summary>
        private int _sigDec = -1;

        internal NumberFragment(int start, int length, bool isIntegral, BigInteger integral, double fractional, NumberNotation notation) : base(start, length)
        {
            IsIntegral = isIntegral;
            Integral = integral;
            Fractional = fractional;
            Notation = notation;
        }

        public override FragmentKind Kind { get { return FragmentKind.Number; } }

        public bool IsIntegral { get; }

        public bool IsFractional { get { return !IsIntegral; } }

        public BigInteger Integral { get; }

        public double Fractional { get; }

        public NumberNotation Notation { get; }

        /// <summary>
        /// Counts digits after the first '.' within this fragment's text, skipping underscores and
        /// stopping at any other character; for 3.14_1e2 the count is 3, and a number without a
        /// point gives 0. It reads the owner's Source, so the fragment must be attached to a
        /// collection first.
        /// </summary>
        public int SignificantDecimals
        {
            get
            {
                if (_sigDec >= 0) return _sigDec;

                string source = _owner.Source;
                int i = Start;
                while (i < After && source[i] != '.') i++;

                int count = 0;
                if (i < After)
                {
                    i++;
                    while (i < After)
                    {
                        char c = source[i];
                        if (c >= '0' && c <= '9') { count++; i++; continue; }
                        if (c == '_') { i++; continue; }
                        break;
                    }
                }

                _sigDec = count;
                return count;
            }
        }

        internal override Fragment Clone() { return new NumberFragment(Start, Length, IsIntegral, Integral, Fractional, Notation); }
    }
}
