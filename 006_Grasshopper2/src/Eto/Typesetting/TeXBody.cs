using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents a list of lexically-ordered TeX macros where
    /// TeX macros are boxes, penalties, and glue.
    /// </summary>
    /// <remarks>
    /// The object as a whole is mutable, but each element is 
    /// immutable. Elements may not be altered or removed once they are inserted,
    /// as this would corrupt the calculation state of all break candidates
    /// interacting with that element.
    /// </remarks>
    public sealed class TeXBody
    { 
        readonly List<ITeXElement> _list;


        public TeXBody()
        {
            // The initial capacity is only a size hint; Count still starts at zero.
            _list = new List<ITeXElement>(100); // Start with some capacity
        }


        public static TeXBody CreateFromElements(IEnumerable<ITeXElement> elements)
        {
            var tex = new TeXBody();
            // Unlike Add and AddRange, this path performs no paragraph-start check; the leading
            // glue is repaired below.
            tex._list.AddRange(elements);

            // A paragraph must not begin with glue, so if the elements
            // begin with glue an empty box is inserted in front of it.
            if (tex.Count > 0 && tex[0].Type == TeXType.Glue)
                tex._list.Insert(0, new TeXBox());

            return tex;
        }


        /// <summary>
        /// Gets the number of elements in the TeXBody.
        /// </summary>
        public int Count => _list.Count;


        /// <summary>
        /// Gets the element of a specified index. If the index is outside
        /// the bounds of the object, a zero width TeXBox is returned.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ITeXElement this[int index]
        {
            get
            {
                // Out-of-range indices yield a fresh zero-width box, so width sums over ranges
                // that run past the end add nothing and never throw.
                if (index < 0)
                    return new TeXBox(0,0);

                if (index >= Count)
                    return new TeXBox(0,0);

                return _list[index];
            }
        }


        public IEnumerable<ITeXElement> Elements => _list;



        /// <summary>
        /// Finds the index of the next element that's not glue, on or after
        /// the given index. If one cannot be found, -1 is returned.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal int FindNextNonGlue(int index)
        {
            for (int i = index; i < _list.Count; i++)
            {
                if (_list[i].Type != TeXType.Glue)
                    return i;
            }

            return -1;
        }


        internal bool IsMandatoryBreak(int index)
        {
            var penalty = _list[index] as TeXPenalty;
            if (penalty == null)
                return false;

            if (!penalty.MustBreak)
                return false;

            return true;
        }


        internal long PenaltyAt(int index)
        {
            var penalty = _list[index] as TeXPenalty;
            if (penalty == null)
                return 0;

            return penalty.Demerits;
        }


        /// <summary>
        /// Gets a value indicating whether the TeXBody will begin a new paragraph
        /// if new content is added.
        /// </summary>
        public bool WillBeginNewParagraph
        {
            get
            {
                // We begin a new paragraph if we are empty, or if the last line
                // ends with a mandatory break.

                if (_list.Count == 0)
                    return true;

                // A trailing mandatory break closes the paragraph, so the next content opens a new
                // one.
                if (_list.Last() is TeXPenalty penalty && penalty.MustBreak)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the TeXBody is still within the current sentence
        /// or clause structure, or whether <see cref="TeXSpacing.ClauseGlue"/> would
        /// be inserted after a space.
        /// </summary>
        public bool WillBeginNewClause
        {
            get
            {
                // We begin a new clause (and therefore a new TeXSpacing.ClauseGlue)
                // if the last box ends with a clause bounding character.

                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    // Scanning runs backwards past glue and penalties to the nearest box; the
                    // first box found decides the answer on its own.
                    var previous = _list[i];
                    if (previous is TeXBox box)
                    {
                        // A whitespace or empty box still stops the scan and counts as not ending
                        // a clause.
                        if (!string.IsNullOrWhiteSpace(box.Text))
                        {
                            var c = box.Text[box.Text.Length - 1];

                            if (c == '.' || c == ',')
                            {
                                // A full stop or a comma
                                return true;
                            }
                            else if (c == ':')
                            {
                                // A colon
                                return true;

                            }
                            else if (c == '?' || c == '!')
                            {
                                // A question or exclamation mark
                                return true;
                            }
                            else if (c == '…' || c == ')')
                            {
                                // One of the terminal clause elements
                                return true;
                            }
                        }

                        // Any other box is not clause-halting
                        return false;
                    }

                    // Otherwise the last element is some glue or break, ignore it,
                    // and try to consume the next up.

                }

                // We consumed the whole element stream without finding a box.
                return false;
            }
        }


        public void EnsureParagraphEnding()
        {
            if (_list.Count == 0)
            {
                return;
            }
            var last = _list.Last();

            if (last is TeXPenalty pen && pen.MustBreak)
            {
                // Technically we could interpret this as a paragraph break
                // in which case it must already have the infinite glue stretchability
                return;
            }

            if (last is TeXGlue glue)
            {
                // A negative InfiniteStretchClass is taken here to mean the trailing glue cannot
                // fill the line, so glue with double.MaxValue stretch is added.
                if (glue.InfiniteStretchClass < 0)
                {
                    _list.Add(new TeXGlue(0, 0, double.MaxValue));
                }
            }
            else
            {
                // Non-glue graphical content etc, just chuck some in
                _list.Add(new TeXGlue(0, 0, double.MaxValue));
            }
            // The -1000000 penalty reaches Aleph0 and is therefore infinite, forcing the break
            // that ends the paragraph.
            _list.Add(new TeXPenalty(-1000000, 0, false));
        }


        /// <summary>
        /// Adds a new element to the body.
        /// </summary>
        /// <param name="element"></param>
        public void Add(ITeXElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            // WillBeginNewParagraph is true on an empty body or after a mandatory break, so glue
            // is rejected in both places.
            if (WillBeginNewParagraph && element.Type == TeXType.Glue)
            {
                throw new System.ArgumentException("A TeX paragraph cannot start with glue.");
            }

            _list.Add(element);
        }


        /// <summary>
        /// Adds new elements to the body.
        /// </summary>
        /// <param name="elements"></param>
        public void AddRange(IEnumerable<ITeXElement> elements)
        {
            if (elements == null)
                return;

            // Count() and First() may enumerate a lazy sequence more than once before AddRange
            // enumerates it again.
            if (elements.Count() == 0)
                return;

            if (WillBeginNewParagraph && elements.First().Type == TeXType.Glue)
            {
                throw new System.ArgumentException("A TeX paragraph cannot start with glue.");
            }

            _list.AddRange(elements);
        }


        /// <summary>
        /// Adds some plain text into the body, with the given font. This method will
        /// add <see cref="TeXGlue"/> instances for whitespace, so that the text can be 
        /// broken across lines. No ``active characters'' are interpreted within the text string.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="spacing"></param>
        /// <param name="colour"></param>
        public void AddPlainContent(string text, Drawing.Font font, Drawing.Color colour, TeXSpacing spacing = null)
        {
            if (string.IsNullOrEmpty(text))
                return;

            if (font is null)
                throw new ArgumentNullException(nameof(font));


            if (spacing == null)
                spacing = TeXSpacing.CreateFromFont(font);

            // This only adds a leading box when the body is at a paragraph start, so later content
            // continues an open paragraph.
            BeginParagraph(spacing);

            // Newlines are normalised to a single \n first, so each line break in the text
            // produces one paragraph end.
            text = text.SimplifyNewLines("\n");
            var consumer = new StringConsumer(text, new HashSet<char>(" \t\n"));

            while (true)
            {
                var boxCharacter = consumer.ChompToBreak(out var boxText);

                if (!string.IsNullOrEmpty(boxText))
                {
                    BeginParagraph(spacing);
                    _list.Add(new TeXBox(boxText, font, colour));
                }

                var wasWhitespace = HandleWhitespace(boxCharacter, spacing);

                // The loop ends only on the zero break returned at the end of text; whitespace
                // breaks keep it going even when the bite is empty.
                if (!wasWhitespace && boxCharacter == '\0')
                    break;
            }

            // A trailing newline has already closed the paragraph, so this check avoids a second
            // glue and penalty pair.
            if (!WillBeginNewParagraph)
                EndParagraph(spacing);
        }


        /// <summary>
        /// Adds some TeX control code text into the body.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fonts"></param>
        public void AddTeXContent(string text, TeXFonts fonts, TeXSpacing spacing = null)
        {
            if (string.IsNullOrEmpty(text))
                return;

            if (fonts is null)
                throw new ArgumentNullException(nameof(fonts));

            if (spacing == null)
                spacing = TeXSpacing.CreateFromFont(fonts.BodyFont);

            BeginParagraph(spacing);

            text = text.SimplifyNewLines("\n");
            // Whitespace, the escape, the hyphen, the tilde and the braces split the text; '|' is
            // not in this set, so its case below is never reached.
            var consumer = new StringConsumer(text, new HashSet<char>(" \t\n\\-~{}"));
            var machine = new TeXStateMachine(fonts);

            var escaped = false;
            while (true)
            {
                // We use the break value as a ``before'' rather than a ``after'',
                // so that we don't have to unescape any escaped characters.

                var c = consumer.ChompFromBreak(out var bite);

                // Whitespace is handled before the escape logic, so an escape followed by a space
                // leaves the escape flag unchanged.
                var wasWhitespace = HandleWhitespace(c, spacing, machine);
                if (!wasWhitespace)
                {
                    if (c == '\\')
                    {
                        // Toggle the state of the escape flag.
                        escaped = HandleTeXEscape(escaped, ref bite, machine);
                    }
                    else
                    {
                        switch (c)
                        {
                            case '~':
                                if (escaped)
                                {
                                    // An escaped tilde is a literal tilde.
                                    bite = "~" + bite;
                                }
                                else
                                {
                                    // A non-breaking space placed inside the box text keeps the
                                    // neighbouring words in one box with no break candidate
                                    // between them.
                                    bite = "\u00A0" + bite; // upgrade to a non-breaking space.
                                }
                                break;
                            case '-':
                                if (!escaped)
                                {
                                    // This is used both as a regular hyphen, and as 
                                    // a regular-dash (not em-dash), as well as for 
                                    // the word connector for things 
                                    // like ``three-axis rotation''.
                                    AppendText("-", machine);

                                    // While breaks are suppressed, an unescaped hyphen is drawn
                                    // but adds no hyphenation penalty.
                                    if (machine.SuppressBreaks)
                                    {
                                        break;
                                    }
                                }

                                // Allow a break at this point.
                                _list.Add(spacing.HyphenationPenalty);
                                break;
                            case '{':
                                if (escaped)
                                {
                                    bite = "{" + bite;
                                }

                                break;
                            case '}':
                                if (escaped)
                                {
                                    bite = "}" + bite;
                                }
                                else
                                {
                                    // End a TeXMacro
                                    machine.EndMacro();
                                }

                                break;
                            case '|':
                                // ignore
                                break;
                        }

                        // Any non-escape break clears the flag, so an escape affects only the
                        // break character that directly follows it.
                        escaped = false;
                    }
                }

                // A null bite marks end of input; an empty bite is passed to AppendText, which
                // ignores it.
                if (bite == null)
                {
                    // End of string, exit the loop
                    break;
                }
                else
                {
                    // Otherwise append whatever bite we had
                    if (bite.Length > 0)
                        BeginParagraph(spacing);
                    AppendText(bite, machine);
                }
            }

            // We're done. Next content should start from a new box etc.
            if (!WillBeginNewParagraph)
                EndParagraph(spacing);
        }


        /// <summary>
        /// Handles a whitespace character, adding glue to the content if necessary.
        /// </summary>
        /// <param name="c"></param>
        /// <returns>Returns true if the character was whitspace, in which case it was consumed.</returns>
        bool HandleWhitespace(char c, TeXSpacing spacing, TeXStateMachine machine = null)
        {
            if (c == '\t' || c == '\n' || c == ' ')
                BeginParagraph(spacing);

            if (c == '\t')
            {
                _list.Add(spacing.TabGlue);
                return true;
            }

            if (c == '\n')
            {
                // A newline ends the paragraph directly, so two newlines in a row give two glue
                // and penalty pairs, the second after its own leading box.
                EndParagraph(spacing);
                return true;
            }

            if (c == ' ')
            {
                AppendSpace(spacing, machine);
                return true;
            }

            return false;
        }

        /// <summary>
        /// If the TeXBody is currently at the beginning of a paragraph
        /// ending in a ``mandatory break'', this will add a leading 
        /// <see cref="TeXSpacing.LeadingLineBox"/>.
        /// </summary>
        /// <param name="spacing"></param>
        void BeginParagraph(TeXSpacing spacing)
        {
            if (!WillBeginNewParagraph)
                return;

            if (spacing.LeadingLineBox != null)
            {
                _list.Add(spacing.LeadingLineBox);
            }
            else
            {
                // An empty box, so the paragraph never starts with glue.
                _list.Add(new TeXBox(0, 0));
            }
        }


        /// <summary>
        /// Called to end the current paragraph. This will ensure that either glue
        /// or something else with some infinite stretchability occurs at the end
        /// of the paragraph, so that the line-breaking algorithm can fill the final
        /// line.
        /// </summary>
        /// <param name="spacing"></param>
        void EndParagraph(TeXSpacing spacing)
        {
            _list.Add(spacing.LastLineGlue);
            _list.Add(spacing.ParagraphPenalty);
        }


        /// <summary>
        /// Called to add some proper normal inter-word spacing.
        /// </summary>
        /// <param name="spacing"></param>
        /// <param name="machine"></param>
        void AppendSpace(TeXSpacing spacing, TeXStateMachine machine = null)
        {
            if (machine is not null)
            {
                if (machine.SuppressBreaks)
                {
                    // The RunBreakPenalty of 100000 comes before the glue and discourages breaking
                    // there; it stays below Aleph0, so the break is still allowed.
                    _list.Add(new TeXPenalty(TeX.RunBreakPenalty, 0, false));
                }
            }
            // WillBeginNewClause looks at the most recent box, so a space after "end." gets the
            // wider clause glue.
            if (WillBeginNewClause)
            {
                _list.Add(spacing.ClauseGlue);
            }
            else
            {
                _list.Add(spacing.WordGlue);
            }
        }


        /// <summary>
        /// Called to add a word of content.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="machine"></param>
        void AppendText(string word, TeXStateMachine machine)
        {
            if (string.IsNullOrEmpty(word))
                return; // hide.

            var box = new TeXBox(word, machine.Font, machine.Colour, machine.Traits);

            // The vertical offset comes from the machine's current raise or lower state, so a
            // raised box takes its offset here before it enters the list.
            box = machine.ApplyVerticalOffset(box);

            _list.Add(box);
        }


        void AppendInvalid(string word, TeXStateMachine machine)
        {
            if (string.IsNullOrEmpty(word))
                return; // hide.

            // ExplicitColour is added so the invalid colour is marked as explicitly set on the
            // box.
            _list.Add(new TeXBox(word, machine.Font, TeXStateMachine.InvalidColour, machine.Traits | TeXBoxTraits.ExplicitColour));
        }


        bool HandleTeXEscape(bool escape, ref string bite, TeXStateMachine machine)
        {
            // We are an escaped character, just add the escape and be done
            if (escape)
            {
                // This is an escaped escape char, append it back on.
                bite = "\\" + bite;
                return false;
            }
            else
            {
                // A recognised macro name is consumed whole; an empty bite, such as a doubled
                // escape, falls through, and the true result makes the next escape literal.
                if (machine.BeginMacro(bite))
                {
                    // We're done dealing with the chars on this iteration.
                    bite = string.Empty;
                    return false;
                }
                else
                {
                    if (!string.IsNullOrEmpty(bite))
                    {
                        // Draw the entire unknown macro into the content
                        // in the invalid colour as an indication of failure.
                        AppendInvalid("\\" + bite, machine);
                        bite = string.Empty;
                        return false;
                    }

                    // The escape toggle will be switched-on, should there be an 
                    //escape at the beginning of the next chomp.
                    return true;
                }
            }
        }


        string DebugLineDisplay(int index0, int index1)
        {
            var str = new StringBuilder();
            index0 = Math.Max(index0, 0);
            // Both ends are clamped, so out-of-range indices only shorten the debug text.
            index1 = Math.Min(index1, _list.Count - 1);
            for (int i = index0; i <= index1; i++)
            {
                switch (_list[i].Type)
                {
                    case TeXType.Box:
                        var box = (TeXBox)_list[i];
                        if (string.IsNullOrEmpty(box.Text))
                        {
                            str.Append('☐');
                        }
                        else
                        {
                            str.Append(box.Text);
                        }
                        break;
                    case TeXType.Glue:
                        str.Append('⁘');
                        break;
                    case TeXType.Penalty:
                        str.Append('ʹ');
                        break;
                }

            }
            return str.ToString();
        }


        string DebugBreakDisplay(TeXBreak breaks)
        {
            var str = DebugLineDisplay(breaks.Index0, breaks.Index1);

            var previous = breaks.Root;
            if (previous == null)
            {
                return str;
            }

            // Recursion follows Root back to the first line, so the lines print from top to
            // bottom.
            return DebugBreakDisplay(previous) + Environment.NewLine + str;
        }


        public TeXBreak BestBreak(TeXLayout settings, TeXDemerits demerits, CancellationToken token)
        {
            return Break(settings, demerits, token).Best;
        }

        public TeXBreak[] AllBreaks(TeXLayout settings, TeXDemerits demerits, CancellationToken token)
        {
            return Break(settings, demerits, token).Breaks.ToArray();
        }


        IEnumerable<int> BreakIndices
        {
            get
            {
                if (_list.Count == 0)
                {
                    // Do nothing
                    yield break;
                }

                // So we never pass a zero index
                var previous = TeXType.Glue;

                for (int i = 0; i < _list.Count; i++)
                {
                    var current = _list[i];
                    switch (current.Type)
                    {
                        case TeXType.Penalty:
                            if (((TeXPenalty)current).CantBreak)
                            {
                                // Do nothing
                            }
                            else
                            {
                                yield return i;
                            }
                            break;
                        case TeXType.Glue:
                            // Glue that directly follows a box is a break option.
                            if (previous == TeXType.Box)
                            {
                                // Breaking at glue is recorded as the box just before it, so the
                                // glue lies outside the line and the next line skips it through
                                // FindNextNonGlue.
                                yield return i - 1;
                            }
                            break;
                        case TeXType.Box:
                        default:
                            //ignore
                            break;
                    }


                    previous = current.Type;
                }
            }
        }

        TeXBreaks Break(TeXLayout settings, TeXDemerits demerits, System.Threading.CancellationToken token)
        {
            var breaks = new TeXBreaks(Count);
            breaks.Add(new TeXBreak(this));

            TeXBreak overflow = null;

            // Note that we don't consider the row from index 0 here
            // as we know that the a break candidate that occurs on glue doesn't work in TeX anyway, and indeed,
            // a break candidate at zero would represent an empty row.
            var indices = BreakIndices;
            foreach (var index1 in indices)
            {
                // We will allow break candidates up as far as the current break index.
                token.ThrowIfCancellationRequested();
                // Cleaning each round keeps only active candidates in the loops below.
                breaks.Clean();

                if (IsMandatoryBreak(index1))
                {
                    // Break everything and start agin (also: infeasibility doesn't matter here)
                    var batcher = new List<TeXBreak>(breaks.Count);
                    foreach (var previous in breaks.Breaks)
                    {
                        // We don't record dropped break candidates here.
                        var index0 = FindNextNonGlue(previous.Index1 + 1);
                        // The forced break is given ratio 0, so its line carries no badness
                        // however short it is.
                        batcher.Add(new TeXBreak(previous, (index0, index1), settings.LineWidth, 0));
                    }

                    // Every earlier candidate is deactivated, so lines never span a mandatory
                    // break.
                    breaks.DeactivateAll();

                    // Reversing restores the order of the candidate list after Add.
                    batcher.Reverse();
                    foreach (var newbreak in batcher)
                    {
                        breaks.Add(newbreak);
                    }

                    // Also discard the potential infeasibility line
                    overflow = null;
                }
                else
                {
                    foreach (var previous in breaks.Breaks)
                    {
                        var index0 = FindNextNonGlue(previous.Index1 + 1);
                        ComputeWidth(index0, index1, out var width, out var shrinkability, out var stretchability);
                        var ratio = ComputeRatio(settings.LineWidth, width, shrinkability, stretchability);

                        // Overfull beyond maximum shrink: this candidate and those before it can
                        // only get worse at later break points, so they are dropped.
                        if (ratio < -1)
                        {
                            // We cannot break after here, the overflow is too much
                            // to shrink.
                            breaks.DeactivateUpTo(previous);

                            // If nothing survives, a last-resort break is put back so a layout
                            // still exists.
                            if (breaks.Count == 0)
                            {
                                //No remaining feasible breaks, but we need
                                // to leave at the very least the line that was
                                // too stretched on that end.
                                if (overflow != null)
                                {
                                    breaks.Add(overflow);
                                    overflow = null;
                                }
                                else
                                {
                                    // Forcibly infeasible
                                    breaks.Add(new TeXBreak(previous, (index0, index1), settings.LineWidth, ratio));
                                }
                            }

                            // Leaving the loop after deactivation avoids enumerating the changed
                            // collection.
                            break;
                        }

                        if (ratio <= settings.StretchLimit)
                        {
                            overflow = null;

                            var newbreak = new TeXBreak(previous, (index0, index1), settings.LineWidth, ratio);
                            breaks.Add(newbreak);
                        }
                        else
                        {
                            // If we've yet to pick a candidate, or our current candidate is more badly stretched
                            // than this new one....
                            if (overflow != null)
                            {
                                // Only the least-stretched infeasible line is kept, as a fallback
                                // for when no line fits within StretchLimit.
                                if (overflow.StretchRatio > ratio)
                                {
                                    // We'll replace the old overflow with a new one
                                    overflow = null;
                                }
                            }

                            if (overflow == null)
                            {
                                // This is the least-worse option we've come up with, kept in case
                                // we have to give up and take what we've got.
                                overflow = new TeXBreak(previous, (index0, index1), settings.LineWidth, ratio);
                            }
                        }
                    }
                }
            }

            if (overflow != null)
            {
                breaks.Add(overflow);
            }

            // Candidates that do not end at the final break are removed, so only complete layouts
            // remain.
            breaks.DeactivateIncomplete();
            return breaks;
        }


        /// <summary>
        /// Computes the width of the range of elemnts, starting at the given index0,
        /// and ending at the index1.
        /// </summary>
        /// <param name="index0"></param>
        /// <param name="index1"></param>
        void ComputeWidth(int index0, int index1, out double width, out double shrinkability, out double stretchability)
        {
            width = 0;
            shrinkability = 0;
            stretchability = 0;

            TeXBox box;
            TeXGlue glue;
            for (int i = index0; i <= index1; i++)
            {
                var current = this[i];
                switch (current.Type)
                {
                    case TeXType.Box:

                        box = (TeXBox)current;
                        width += box.Width;
                        break;
                    case TeXType.Glue:

                        glue = (TeXGlue)current;
                        width += glue.Width;
                        shrinkability += glue.Shrink;
                        stretchability += glue.Stretch;
                        break;
                    case TeXType.Penalty:
                    default:
                        // Ignore it, calculations made at the break perimiter.
                        break;
                }
            }

            // A penalty's width, such as a hyphen, counts only when the line ends on it; penalties
            // inside the line add nothing.
            if (_list[index1].Type == TeXType.Penalty)
            {
                width += ((TeXPenalty)_list[index1]).Width;
            }
        }


        /// <summary>
        /// Computes the final ratio of the target width to the ideal width, given cumulative glue and physical
        /// content width values.
        /// </summary>
        /// <param name="targetWidth"></param>
        /// <param name="idealWidth"></param>
        /// <param name="shrinkability"></param>
        /// <param name="stretchability"></param>
        /// <returns>The ratio of the target to ideal widths while taking stretch and shrink values into account.</returns>
        double ComputeRatio(double targetWidth, double idealWidth, double shrinkability, double stretchability)
        {
            // Widths that are practically equal need neither stretching nor shrinking.
            if (Math.Abs(idealWidth - targetWidth) < 0.001)
            {
                // Equal widths return zero before any division, so zero stretch or shrink is never
                // reached here.
                return 0;
            }

            if (idealWidth < targetWidth)
            {
                // Too short, stretch it by resizing glue
                return stretchability < 0.000001
                    ? double.PositiveInfinity
                    : Math.Round((targetWidth - idealWidth) / stretchability, 3);
            }

            // Too long, shrink it by performing the opposite operation. 
            return shrinkability < 0.001
                ? double.NegativeInfinity
                : Math.Round((targetWidth - idealWidth) / shrinkability, 3);
        }
    }
}
