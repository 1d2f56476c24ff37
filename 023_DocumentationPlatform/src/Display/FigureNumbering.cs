using System;
using System.Collections.Generic;
using System.Text;

namespace DocumentationPlatform.Display
{
    /// <summary>
    ///     Automatic figure and table numbering for the document renderers.
    ///     Every image with a declared caption - '![caption=...](url)' in
    ///     the documentation sources - is renamed to
    ///     '![Figure 1. ...](url)' on its way through, numbered on first
    ///     appearance and counted across the whole render in topic order.
    ///     Table images (url 'table=...') use letters instead - Table A,
    ///     B, C and on - so figures and tables never collide in the numbers a
    ///     reader uses to find them.  '\ref{...}' markers elsewhere in the
    ///     text are then replaced with the number or letter declared for
    ///     that image, and '??' where no such image was declared.
    /// </summary>
    
    public sealed class FigureNumbering
    {
        //
        // Attributes.
        //
        private enum FigureState
        {
            /// <summary>
            /// The states are passed in order from BeforeCaption to InTarget; the scan never moves
            /// back to an earlier state.
            /// </summary>
            BeforeCaption,
            InCaption,
            AfterCaption,
            InTarget
        }

        /// <summary>
        /// Matched case-insensitively at the start of the trimmed line.
        /// </summary>
        private const string CaptionPrefix = "![caption=";
        /// <summary>
        /// Names are stored upper-cased at the same index as their numbers, so a lookup by name
        /// gives the number.
        /// </summary>
        private readonly List<string> _figureNames;
        private readonly List<int> _figureNumbers;
        private readonly List<string> _tableNames;
        /// <summary>
        /// Table names and letters are kept in two parallel lists in the same way.
        /// </summary>
        private readonly List<string> _tableLetters;

        /// <summary>
        ///     Instance with no numberings recorded yet.
        /// </summary>

        public FigureNumbering()
        {
            //
            // Figure names and their numbers.
            //
            _figureNames = new List<string>();
            _figureNumbers = new List<int>();
            //
            // Then table names and their letters, in the same spirit.
            //
            _tableNames = new List<string>();
            _tableLetters = new List<string>();
        }

        /// <summary>
        ///     Gets the number that the next captioned figure will be given.
        ///     This is one more than the number of numberings already made.
        /// </summary>
        
        public int NextFigure
        {
            // Numbers continue across calls on the same instance, so the second document's first
            // figure follows on from the first document's last.
            get => _figureNames.Count + 1;
        }

        /// <summary>
        ///     Gets the letter the next captioned table image will be given.
        ///     Letters run in the same topic order as the numbers.
        /// </summary>
        
        public string NextTable
        {
            // The letters follow the number of tables so far: 0 gives A, 1 gives B, 25 gives Z
            // and 26 gives AA.
            get => ToLetters(_tableNames.Count);
        }

        private static string ToLetters(int index)
        {
            string letters = string.Empty;
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                letters = (char)('A' + (n - 1) % 26) + letters;
            return letters;
        }

        /// <summary>
        ///     Finds the captioned images in the given content and renames them
        ///     with their automatic 'Figure N' numbering.  Lines count as
        ///     captioned figures when they are markdown image references
        ///     carrying the caption extension.
        /// </summary>
        /// <param name="content">
        ///     Source text, one document at a time.
        /// </param>
        /// <param name="count">
        ///     On exit, the number of captioned figures found.  Zero means
        ///     no captioned figures were renamed.
        /// </param>
        /// <returns>
        ///     The content with each captioned figure renamed, or the content
        ///     with its line endings normalised if there were none.
        /// </returns>

        public string ProcessFigureCaptions(string content, out int count)
        {
            //
            // Capture the output predicated by the input.
            //
            count = 0;

            //
            // Special case of empty documentation (such as a placeholder
            // topic section) - nothing to capture at all.  Worth checking
            // explicitly as whitespace only can pass here and would
            // otherwise falsely trigger a newline removal.
            //
            if (string.IsNullOrWhiteSpace(content))
                return content;

            //
            // The system text separation is in use so ensure we are consistent
            // - if one appears then it is all split there, otherwise it must be
            // the other.
            //
            if (content.Contains("\n"))
                content = content.Replace("\r", string.Empty);
            else if (content.Contains("\r"))
                content = content.Replace("\r", "\n");
            
            //
            // Work through each line of the output inspecting it for the
            // special case of a captioned image.
            //
            string[] lines = content.Split('\n');
            // Each line is tested on its own, so a captioned image must sit on a single line.
            for (int line = 0; line < lines.Length; ++line)
            {
                //
                // Check if it is a caption or a regular item.
                //
                string caption, url;
                // The replaced line is rebuilt without the original leading whitespace, because
                // the trimmed text is what gets parsed.
                if (IsCaptionedFigure(lines[line].Trim(),
                    out caption, out url))
                {
                    //
                    // This means that the equation/image has a caption and is
                    // therefore eligible for inclusion within figure
                    // auto-numbering.  Increment the count.
                    //
                    ++count;

                    //
                    // This line is a captioned figure, prefix it with a figure
                    // indicator that is automatically numbered.
                    //
                    // Note that the URL is upper cased as per the linking
                    // specifications to make it case insensitive.
                    //
                    if (url.StartsWith("table=",
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        //
                        // Tables are counted with letters rather then numbers
                        // as this helps reduce confusion between the figure
                        // images and the tables in which they often are
                        // embedded.
                        //
                        string letter = NextTable;
                        // The letter and the name are added together so their indexes stay
                        // matched.
                        _tableLetters.Add(letter);
                        // Names are upper-cased so that references which differ only in case still
                        // resolve.
                        _tableNames.Add(url.ToUpperInvariant());
                        // The output no longer starts with "![caption=", so running it through
                        // again does not number the figure a second time.
                        lines[line] = $"![Table {letter}. {caption}]" +
                            $"({url})";
                    }
                    else
                    {
                        // The number is read before the name is added, since adding the name moves
                        // NextFigure on.
                        int next = NextFigure;
                        _figureNumbers.Add(next);
                        _figureNames.Add(url.ToUpperInvariant());
                        lines[line] = $"![Figure {next}. {caption}]" +
                            $"({url})";
                    }
                }
            }
            
            //
            // Rebuild the content and return it.
            //
            if (count == 0)
                return content;
            // Lines are rejoined with Environment.NewLine ("\r\n" on Windows), so a document that
            // had figures comes back with different line endings from one that had none.
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        ///     Checks whether a single line of content is a captioned figure -
        ///     a markdown image reference carrying our caption extension in
        ///     the square-bracketed alt text position.
        /// </summary>
        /// <param name="line">
        ///     The line, trimmed of any leading spaces by the caller.
        /// </param>
        /// <param name="caption">
        ///     On exit, the caption text when the line qualifies.
        /// </param>
        /// <param name="target">
        ///     On exit, the image URL when the line qualifies.
        /// </param>
        /// <returns>
        ///     Whether the line qualified, caption and target supplied.
        /// </returns>

        private static bool IsCaptionedFigure(
            string line,
            out string caption,
            out string target)
        {
            //
            // Check for leading spaces and remove them (less noise to process
            // later).
            //
            line = line.TrimStart(' ');
            
            //
            // The caption prefix must open the line.  Note that the case does
            // not matter.
            //
            if (!line.StartsWith(CaptionPrefix,
                StringComparison.OrdinalIgnoreCase))
            {
                // Both outputs must be assigned before return; null marks a line that does not
                // qualify.
                caption = target = null;
                return false;
            }

            //
            // We are checking for this format:
            //     ![caption= <caption-text> ](<target>)
            // The blocks are defined in the state machine below.  The
            // transitions pin down a specific, unique pattern so it works as
            // a simple tokenizer.
            //
            FigureState state = FigureState.BeforeCaption;
            // Scanning starts just after the prefix, so any spaces directly after "=" are skipped
            // in BeforeCaption.
            int captStart = 0, captEnd = 0, pathStart = 0, pathEnd = 0;
            for (int ceil = CaptionPrefix.Length; ceil < line.Length; ++ceil)
            {
                //
                // Extract the current character.
                //
                char current = line[ceil];
                
                //
                // Determine what to do based upon the state.
                //
                switch (state)
                {
                    //
                    // We have not yet found valid content for the caption.
                    // Keep moving until the content starts.
                    //
                    case FigureState.BeforeCaption:
                        // The caption starts at the first non-whitespace character after the
                        // prefix.
                        if (!char.IsWhiteSpace(current))
                        {
                            captStart = ceil;
                            state = FigureState.InCaption;
                        }
                        break;

                    //
                    // The content is the caption for the figure - once the
                    // closing bracket appears move to the next state.
                    //
                    case FigureState.InCaption:
                        // The caption ends at the first ']', so a caption cannot contain ']'.
                        // Spaces before the ']' are kept, e.g. "![caption= Flow ](a.png)" gives
                        // the caption "Flow ".
                        if (current == ']')
                        {
                            captEnd = ceil;
                            state = FigureState.AfterCaption;
                        }
                        break;

                    //
                    // The opening parenthesis moves the tokenizer to the
                    // next 'inside' state.
                    //
                    case FigureState.AfterCaption:
                        // Any characters between ']' and '(' are skipped without being checked.
                        if (current == '(')
                        {
                            pathStart = ceil + 1;
                            state = FigureState.InTarget;
                        }
                        break;

                    //
                    // The target is found inside the parentheses - gather up
                    // until we find a terminating one then we are done
                    // successfully.
                    //
                    case FigureState.InTarget:
                        // The target ends at the first ')', so a URL containing ')' is cut short,
                        // and anything after it on the line is ignored.
                        if (current == ')')
                        {
                            pathEnd = ceil;
                            caption = line.Substring(captStart,
                                captEnd - captStart);
                            target = line.Substring(pathStart,
                                pathEnd - pathStart);
                            return true;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(string.Format(
                            "Unrecognised figure state: {0}", state));
                }
            }
            
            //
            // Unrecognised - could also be shorter than expected and so
            // ignored as well.
            //
            caption = target = null;
            // The line ran out before a closing ')' was found, so it does not count as a captioned
            // figure.
            return false;
        }

        /// <summary>
        ///     Finds references to figures within the given content and
        ///     replaces them with their figure number.
        /// </summary>
        /// <param name="content">
        ///     The content to update.
        /// </param>
        /// <param name="count">
        ///     On exit, the number of references replaced.  Zero
        ///     means the original content was returned without modification.
        /// </param>
        /// <returns>
        ///     The content, with the updated references.
        /// </returns>

        public string RepairReferences(string content, out int count)
        {
            StringBuilder builder;
            int figure;
            string fignum;
            (int, int)[] references = FindAllReferences(content);
            // A null result means there was no "\ref{" that could be read, so the content is
            // returned unchanged.
            if (references == null || references.Length == 0)
            {
                //
                // Easy special case - no references.
                //
                count = 0;
                return content;
            }
            else
            {
                //
                // Track all of the references, substituting them as we go
                // then return the object with the substitutions applied.
                //
                count = references.Length;
                // Every reference is counted, including those that resolve to "??".
                builder = new StringBuilder(content.Length);
                int transfer = 0;
                foreach ((int begin, int end) in references)
                {
                    //
                    // Copy in any content between the last reference block we
                    // found substituted and this one.
                    //
                    if (begin > transfer)
                        builder.Append(content.Substring(transfer,
                            begin - transfer));

                    //
                    // Extract the figure name - skip the amble first.
                    // Formatted to upper case as the figure names are
                    // themselves upper cased.
                    //
                    int nameStart = begin + 5;
                    // "\ref{" is 5 characters and end is the index of '}', so "\ref{a.png}" gives
                    // the name "a.png".
                    string name = content.Substring(nameStart, end - nameStart);
                    name = name.ToUpperInvariant();

                    //
                    // The figure name must be present in our table of the
                    // ones we processed - get the index of it so we can
                    // identify the figure number and replace it.
                    //
                    if (name.StartsWith("table=",
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        //
                        // Table reference - substitute the letter the
                        // captioned image was given, '??' for an undefined
                        // source.
                        //
                        int tix = _tableNames.IndexOf(name);
                        // An unknown name becomes "??" rather than an error, so a missing figure
                        // shows up in the text.
                        if (tix >= 0)
                            builder.Append(_tableLetters[tix]);
                        else
                            builder.Append("??");
                    }
                    else
                    {
                        //
                        // Figure reference - substitute the number it was
                        // given, '??' for an undefined source.
                        //
                        int index = _figureNames.IndexOf(name);
                        if (index >= 0)
                        {
                            figure = _figureNumbers[index];
                            fignum = figure.ToString();
                            builder.Append(fignum);
                        }
                        else
                            builder.Append("??");
                    }

                    //
                    // Set the input again but skip past the closing of the
                    // replaced block.
                    //
                    transfer = end + 1;
                }

                //
                // Append any remaining inputs to the built output and
                // return it.
                //
                if (transfer < content.Length)
                    builder.Append(content.Substring(transfer));
                // A reference must come after its figure has been numbered, either in this content
                // or in content processed earlier, or it resolves to "??".
                return builder.ToString();
            }
        }

        /// <summary>
        ///     Finds all of the referenced figure indices within some content
        ///     and returns them out.
        /// </summary>
        /// <param name="content">
        ///     The content to consider.
        /// </param>
        /// <returns>
        ///     Array of numbers (could be empty) of the identified reference
        ///     indices in the given content, or <c>null</c> if there are
        ///     none found.
        /// </returns>

        private static (int, int)[] FindAllReferences(string content)
        {
            //
            // Deal with nullity or emptiness.
            //
            if (string.IsNullOrWhiteSpace(content))
                return null;

            //
            // Find the first opening of a potential reference block.
            //
            int allOpen = content.IndexOf("\\ref{");
            // With no opening marker there is nothing to scan; this also covers content with only
            // closing braces.
            if (allOpen < 0)
                return null;

            //
            // Start scanning - while we still have potential stuff then
            // store the opening and closing indexes.
            //
            List<(int, int)> store = new List<(int, int)>();
            while (allOpen >= 0)
            {
                //
                // Find the block termination.
                //
                int allEnd = content.IndexOf('}', allOpen + 4);
                // An opening marker with no '}' after it ends the scan; it and any later text are
                // left untouched.
                if (allEnd < 0)
                    break;
                // Pairs are stored in the order found, and they do not overlap, because each new
                // search starts at the previous '}'.
                store.Add((allOpen, allEnd));
                
                //
                // Repeat until no more are detected.
                //
                allOpen = content.IndexOf("\\ref{", allEnd);
            }

            //
            // Copy only up to the number of entries defined.
            //
            return store.ToArray();
        }
    }
}
