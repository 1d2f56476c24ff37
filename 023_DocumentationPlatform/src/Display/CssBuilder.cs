using System;
using System.Text;

namespace DocumentationPlatform.Display
{
    /// <summary>
    ///     Generates the CSS stylesheet embedded into documentation headers.
    /// </summary>
    public sealed class CssBuilder
    {
        /// <summary>
        /// Holds all emitted CSS text; ToString returns it unchanged, and nothing is ever removed
        /// from it.
        /// </summary>
        private readonly StringBuilder _builder;

        /// <summary>
        ///     Creates a builder with an optional indentation level.  This is
        ///     useful when composing nested CSS rules.
        /// </summary>
        /// <param name="initialIndent">
        ///     The initial indentation level, measured in two space units.
        /// </param>

        public CssBuilder(int initialIndent = 0)
        {
            _builder = new StringBuilder();
            AtNewLine = true;
            // Negative levels are clamped to zero, so Prefix is never asked for a negative count
            // of spaces.
            Indent = Math.Max(0, initialIndent);
        }

        /// <inheritdoc cref="object"/>

        public override string ToString() => _builder.ToString();

        //
        // Internal utilities.
        //

        /// <summary>
        ///     Gets the current indentation level.  The default is
        ///     <c>0</c> i.e. top level.
        /// </summary>

        public int Indent
        {
            get;
            internal set;
        }

        /// <summary>
        ///     Gets the whitespace prefix reflecting the current indentation
        ///     level.
        /// </summary>
        
        public string Prefix {
            get {
                // Zero or below gives no prefix, so top-level rules start in the first column.
                if (Indent <= 0)
                    return string.Empty;
                // Each level is two spaces; the Standard builder's level 3 gives a six-space
                // prefix.
                return new string(' ', Indent * 2);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the builder is at the start of
        ///     a new line.
        /// </summary>

        public bool AtNewLine
        {
            get;
            private set;
        }

        /// <summary>
        ///     Emits a line ending if the builder is not already at a new
        ///     line.
        /// </summary>

        internal void EnsureLine()
        {
            // Keeps a rule from running onto the end of text left by Write, without adding a blank
            // line when already at a line start.
            if (!AtNewLine)
                WriteLine();
        }

        /// <summary>
        ///     Writes a blank line to the CSS text.
        /// </summary>

        internal void WriteLine()
        {
            // An empty line still gets the current prefix when it starts a line, so a blank line
            // at level 3 holds six spaces.
            WriteLine(string.Empty);
        }

        /// <summary>
        ///     Writes a line of CSS text.  Line endings will be correctly added
        ///     so that multiple calls will work as expected.
        /// </summary>
        /// <param name="line">
        ///     The line to write (can be empty).
        /// </param>

        internal void WriteLine(string line)
        {
            // The prefix is added only at the start of a line, so text following a Write continues
            // that line with no second indent.
            if (AtNewLine)
                _builder.Append(Prefix);
            _builder.AppendLine(line);
            // The next call will start on a fresh line and so take the prefix.
            AtNewLine = true;
        }

        /// <summary>
        ///     Writes data to the CSS generation buffer.
        /// </summary>
        /// <param name="section">
        ///     The text section to write.
        /// </param>

        internal void Write(string section)
        {
            // The same line-start rule as WriteLine, so several Writes in a row share one prefix.
            if (AtNewLine)
                _builder.Append(Prefix);
            _builder.Append(section);
            // The line is left open; a later WriteLine or EnsureLine ends it.
            AtNewLine = false;
        }

        /// <summary>
        ///     A helper class to add the CSS instructions for a given overall
        ///     selector.
        /// </summary>

        public sealed class CssSection : IDisposable
        {
            //
            // Attributes.
            //
            private readonly CssBuilder _builder;
            /// <summary>
            /// Written verbatim in front of the braces; it is not checked, so a selector list such
            /// as "th, td" passes through as given.
            /// </summary>
            private readonly string _selector;
            /// <summary>
            /// Pairs are kept in the order added and only written on disposal, so a section can be
            /// filled piece by piece inside its using block.
            /// </summary>
            private readonly System.Collections.Generic.List<(string, string)>
                _styles;

            //
            // Internal addition interface.
            //

            internal CssSection(CssBuilder builder, string selector)
            {
                _builder = builder;
                _selector = selector;
                _styles = new System.Collections.Generic.List<(string, string)>();
            }

            /// <summary>
            ///     Adds a CSS instruction as a property/value pair.  Pairs with
            ///     a <c>null</c> or blank value are ignored.
            /// </summary>
            /// <param name="property">
            ///     The property to set, must not be <c>null</c>.
            /// </param>
            /// <param name="value">
            ///     The value to set the property to, if this is <c>null</c> or
            ///     blank, the property is ignored.
            /// </param>

            public void Add(string property, string value)
            {
                // This is how a null colour or shape disables a property: the pair is dropped, and
                // a section left with no pairs writes nothing at all.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                // Duplicate properties are not merged; both pairs are written, and in CSS the
                // later one wins.
                _styles.Add((property, value));
            }

            /// <summary>
            ///     Gets the property instruction at a given index.
            /// </summary>

            public string this[int index] => _styles[index].Item1 + ": " +
                _styles[index].Item2 + ";";

            //
            // Disposal.
            //

            /// <inheritdoc cref="IDisposable"/>

            void IDisposable.Dispose()
            {
                //
                // Emit the section if any content was recorded.
                //
                if (_styles.Count == 0)
                    return;
                // Starts each rule on its own line even if an earlier Write left the line open.
                _builder.EnsureLine();
                // Up to five declarations fit on one line, e.g. "code { color: teal; font-size:
                // 90%; font-family: ...; }".
                if (_styles.Count == 1)
                    _builder.WriteLine($"{_selector} {{ {this[0]} }}");
                else if (_styles.Count == 2)
                    _builder.WriteLine($"{_selector} {{ {this[0]} {this[1]} }}");
                else if (_styles.Count == 3)
                    _builder.WriteLine($"{_selector} {{ {this[0]} {this[1]} " +
                        $"{this[2]} }}");
                else if (_styles.Count == 4)
                    _builder.WriteLine($"{_selector} {{ {this[0]} {this[1]} " +
                        $"{this[2]} {this[3]} }}");
                else if (_styles.Count == 5)
                    _builder.WriteLine($"{_selector} {{ {this[0]} {this[1]} " +
                        $"{this[2]} {this[3]} {this[4]} }}");
                else
                {
                    // Six or more declarations are written as a block with one declaration per
                    // line, indented one level deeper than the selector.
                    _builder.WriteLine($"{_selector} {{");
                    // Indent is changed on the parent builder, so it has to be restored below or
                    // every later rule would be indented one level too far.
                    ++_builder.Indent;
                    for (int i = 0; i < _styles.Count; ++i)
                        _builder.WriteLine(this[i]);
                    --_builder.Indent;
                    // The closing brace is written after the indent is restored, so it lines up
                    // with the selector.
                    _builder.WriteLine("}");
                }
            }
        }

        /// <summary>
        ///     Creates a new section within the CSS.
        /// </summary>
        /// <param name="selector">
        ///     The CSS selector, must not be <c>null</c>.
        /// </param>
        /// <returns>
        ///     A new section that will be written when disposed.
        /// </returns>

        public CssSection NewSection(string selector)
        {
            // Nothing is written until the returned section is disposed, so it must be used in a
            // using block; a section that is never disposed emits nothing.
            return new CssSection(this, selector);
        }

        /// <summary>
        ///     Creates a ready initialised CSS block.
        /// </summary>
        /// <param name="colours">
        ///     The colours to use.
        /// </param>
        /// <param name="shapes">
        ///     The shapes to use.
        /// </param>
        /// <returns>
        ///     A new instance, suitably populated.
        /// </returns>

        public static CssBuilder Standard(CssColours colours, CssShapes shapes)
        {
            //
            // The default builder starts three indentation levels in.
            //
            var css = new CssBuilder(3);
            // Rules are emitted in the order of these blocks. Where two rules have equal
            // specificity and set the same property, the later one wins, so moving a block can
            // change the rendering.
            using (CssSection body = css.NewSection("body"))
            {
                //
                // The text is at the document level.
                //
                body.Add("color", colours.TextStrong);
                // Background, text size and family come from the settings; a null value leaves the
                // browser default in place.
                body.Add("background-color", colours.Background);
                body.Add("font-size", shapes.TextSize);
                body.Add("font-family", shapes.TextFamily);
                // Body text is justified everywhere; the popup, search result and title rules
                // below override this with their own alignment.
                body.Add("text-align", "justify");
                body.Add("text-justify", "inter-word");
            }
            // Code colour, size and family are separate settings from the body text ones; a null
            // value falls back to the inherited body value.
            using (CssSection code = css.NewSection("code"))
            {
                //
                // Code text has its own colour, size and font.
                //
                code.Add("color", colours.TextCode);
                code.Add("font-size", shapes.CodeSize);
                code.Add("font-family", shapes.CodeFamily);
            }
            // A line height of 0 keeps the smaller raised or lowered text from making its line
            // taller.
            using (CssSection sub = css.NewSection("sub"))
            {
                // Lowered by 0.2em, where sup below is raised by 0.3em.
                sub.Add("line-height", "0");
                sub.Add("font-size", "0.7em");
                sub.Add("vertical-align", "-0.2em");
            }
            using (CssSection sup = css.NewSection("sup"))
            {
                sup.Add("line-height", "0");
                sup.Add("font-size", "0.7em");
                sup.Add("vertical-align", "0.3em");
            }

            // Top padding steps down by 5px per heading level, from 20px for h1 to 5px for h4.
            using (CssSection h1Title = css.NewSection("h1"))
                h1Title.Add("padding-top", "20px");
            using (CssSection h2Title = css.NewSection("h2"))
                h2Title.Add("padding-top", "15px");
            using (CssSection h3Title = css.NewSection("h3"))
                h3Title.Add("padding-top", "10px");
            using (CssSection h4Title = css.NewSection("h4"))
                h4Title.Add("padding-top", "5px");

            // The selector is the element name "error", not a class, so it applies only to
            // elements with that tag.
            using (CssSection error = css.NewSection("error"))
            {
                //
                // Decorations for problems indicated.
                //
                error.Add("text-decoration-line", "underline");
                error.Add("text-decoration-style", "wavy");
                // The red underline is fixed and does not follow the colour settings.
                error.Add("text-decoration-color", "red");          
            }

            // Maths text has its own colour and font family; both can be nulled to inherit the
            // body values.
            using (CssSection math = css.NewSection("math"))
            {
                //
                // Math uses a slightly different choice of coloured text.
                //
                math.Add("color", colours.TextMath);
                math.Add("font-family", shapes.MathFamily);
            }

            using (CssSection mathOver = css.NewSection("math .formula-over"))
            {
                // currentColor makes the rule line follow the maths text colour, so it changes
                // with TextMath.
                mathOver.Add("border-top", "0.055em solid currentColor");
                mathOver.Add("padding-top", "0.14em");
            }

            using (CssSection mathUnder =
                css.NewSection("math .formula-under"))
            {
                mathUnder.Add("border-bottom", "0.055em solid currentColor");
                mathUnder.Add("padding-bottom", "0.14em");
            }

            // A fixed pink, with the code family, so formula errors stand out from both the maths
            // and the code colours.
            using (CssSection formulaError =
                css.NewSection(".formula-error"))
            {
                formulaError.Add("color", "#FF1493");
                formulaError.Add("font-family", shapes.CodeFamily);
            }
            
            // These defaults apply to every image. The "p img, li img" rule below overrides
            // display and height for images inside text.
            using (CssSection img = css.NewSection(@"img"))
            {
                //
                // Add the default image styling centring images for display.
                // Also, set the padding to zero to prevent any additional
                // space around them.  The rules are the same for both display
                // and previews.
                //
                img.Add("display", "block");
                img.Add("padding", "0px");
                img.Add("margin-left", "auto");
                img.Add("margin-right", "auto");
                img.Add("width", "auto");
                img.Add("height", "auto");
                img.Add("max-width", "100%");
                // A tall image is limited to 70% of the viewport height and a wide one to the
                // width of its container.
                img.Add("max-height", "70vh");
            }

            // Comes after the img rule and has higher specificity, so images in paragraphs and
            // list items are shown inline, 1em high.
            using (CssSection inline = css.NewSection(@"p img, li img"))
            {
                //
                // Inline images are the ones that have not been centred and
                // are to be displayed within the text.  These should never be
                // bigger than the height of the text, so ensure that setting
                // through this new rule.  Height will set the size such that
                // the lines around have not shifted and so avoids vertical
                // displace.  We also vertically align to sub as firefox renders
                // images slightly above the baseline - this corrects the
                // positioning, making style updates in the future not trivial
                // though.
                //
                inline.Add("display", "inline-block");
                inline.Add("height", "1em");
                inline.Add("vertical-align", "sub");
            }
            
            // Matches only images whose src contains one of these substrings; any other image gets
            // no border from this rule.
            using (CssSection border = css.NewSection(@"img[src*=""mtBrOWy5""], " +
                @"img[src*=""=yk2N2.""]"))
            {
                //
                // The image drawing routine does not include border styling,
                // so add that here.
                //
                border.Add("border", $"0.7px solid black");
                // A 2px corner radius on a 0.7px black border.
                border.Add("border-radius", $"2px");
            }

            // Captions are centred blocks, so they sit on their own line under a centred image.
            using (CssSection imageCaption = css.NewSection(".image-caption"))
            {
                //
                // Styles applied to the captions of figures in any image.
                //
                imageCaption.Add("text-align", "center");
                imageCaption.Add("font-style", "italic");
                imageCaption.Add("display", "block");
                imageCaption.Add("padding", "5px");
                imageCaption.Add("font-size", "0.9em");
            }

            // Horizontal margins of auto centre the preview block.
            using (CssSection preview = css.NewSection(".shrink-preview"))
            {
                //
                // The styles for the actual preview govern the overall
                // display of the image.
                //
                preview.Add("height", "auto");
                preview.Add("margin", "0 auto");
            }
            
            // The open hand is shown over previews at rest; the :active rule below swaps it for
            // the closed hand while the button is held.
            using (CssSection cursor = css.NewSection(@".shrink-preview img, " +
                ".preview-wrap"))
            {
                //
                // The mouse cursor switches to the open-hand to indicate that
                // holding the mouse button will allow the image to be
                // dragged.
                //
                cursor.Add("cursor", "grab");
            }
            
            // This comes after the rule above, and :active adds specificity, so the closed hand
            // wins while the button is pressed.
            using (CssSection cursor =
                css.NewSection(@".shrink-preview img:active, .preview-wrap:active"))
            {
                //
                // The mouse cursor switches to the closed-hand while the mouse
                // button is being held.
                //
                cursor.Add("cursor", "grabbing");
            }

            // Collapsed borders keep adjacent cells from doubling their edges.
            using (CssSection table = css.NewSection(@"table"))
            {
                //
                // Table overall layout.
                //
                table.Add("width", "100%");
                table.Add("border-collapse", "collapse");
                table.Add("margin-bottom", "10px");
            }

            // Header cells have no bold weight, and their text is mixed 50% with transparent so it
            // shows at half strength against the background.
            using (CssSection th = css.NewSection(@"th"))
            {
                //
                // Headings are italicised and muted to set them apart.
                //
                th.Add("font-style", "italic");
                th.Add("font-weight", "normal");
                // color-mix is CSS Color Level 5 syntax; browsers without it ignore this
                // declaration and keep the inherited colour.
                th.Add("color", "color-mix(in srgb, currentColor 50%, " +
                    "transparent)");
                // Headers use the same background as the even rows below, so a header reads like a
                // shaded row.
                th.Add("background-color", colours.AdvancedBackground);
            }

            // Padding is horizontal only; the row height comes from the content.
            using (CssSection thTd = css.NewSection(@"th, td"))
            {
                //
                // The table cells are horizontally padded to prevent them
                // bumping into each other.
                //
                thTd.Add("padding-left", "10px");
                thTd.Add("padding-right", "10px");
            }

            // Only even rows get the background, so odd rows keep the page background.
            using (CssSection tr = css.NewSection(@"tr:nth-child(even)"))
            {
                //
                // Alternate-row highlighting.  This makes it easier to spot
                // the end of lines.
                //
                tr.Add("background-color", colours.AdvancedBackground);
            }

            // Strips the list bullets and indentation so each card lines up with the surrounding
            // text.
            using (CssSection searchResults = css.NewSection(@".search-results"))
            {
                //
                // Result lists from a search - drop the default list bullet
                // styling.
                //
                searchResults.Add("list-style", "none");
                searchResults.Add("margin", "0px");
                searchResults.Add("padding", "0px");
            }

            // The position must be relative because the ::after overlay of the link below is
            // absolutely positioned against the card.
            using (CssSection searchResult = css.NewSection(@".search-result"))
            {
                //
                // Each result is presented as a bordered card, with the icon
                // in the first grid column and the text in the second.
                //
                searchResult.Add("position", "relative");
                searchResult.Add("display", "grid");
                // The second column is minmax(0, 1fr) rather than 1fr so it can shrink below its
                // content width; without this the single-line ellipsis on the heading could not
                // take effect.
                searchResult.Add("grid-template-columns", "2em minmax(0, 1fr)");
                searchResult.Add("column-gap", "0.6em");
                searchResult.Add("margin", "0px 0px 0.25em 0px");
                searchResult.Add("padding", "0.5em 0.7em");
                // If TextHushed is null the border becomes "1px solid " with no colour, which is
                // still non-blank and is written.
                searchResult.Add("border", $"1px solid {colours.TextHushed}");
                searchResult.Add("border-radius", "6px");
                searchResult.Add("text-align", "left");
            }

            // Has higher specificity than .search-result, so the hover background shows over the
            // card.
            using (CssSection searchResult = css.NewSection(@".search-result:hover"))
            {
                //
                // Highlight the card on hover to indicate it is clickable as
                // a whole.
                //
                searchResult.Add("background-color", colours.AdvancedBackground);
            }

            // Turns off the link underline and shows the link in the main text colour, so the card
            // title reads as a heading.
            using (CssSection searchResultLink = css.NewSection(@".search-result-link"))
            {
                //
                // The title text in each card is the card's link target.
                //
                searchResultLink.Add("color", colours.TextStrong);
                searchResultLink.Add("font-weight", "bold");
                searchResultLink.Add("text-decoration", "none");
            }

            // The empty content string is required; without it the pseudo element is not
            // generated, and only the link text would be clickable.
            using (CssSection searchResultLinkAfter =
                css.NewSection(@".search-result-link::after"))
            {
                //
                // The invisible pseudo element of each result link stretches
                // over the whole card so that the whole card is clickable.
                //
                searchResultLinkAfter.Add("content", "\"\"");
                // The zero offsets stretch the overlay over the nearest positioned ancestor, which
                // is the .search-result card.
                searchResultLinkAfter.Add("position", "absolute");
                searchResultLinkAfter.Add("top", "0px");
                searchResultLinkAfter.Add("right", "0px");
                searchResultLinkAfter.Add("bottom", "0px");
                searchResultLinkAfter.Add("left", "0px");
            }

            // Spanning two rows keeps the icon beside both the heading line and the snippet line.
            using (CssSection searchResultIcon =
                css.NewSection(@".search-result-icon"))
            {
                //
                // The icon column spans the two lines of the card.
                //
                searchResultIcon.Add("grid-row", "span 2");
            }

            // The icon is 2em high to match its 2em grid column. The margin, border and radius are
            // reset to zero explicitly so that other image rules, such as the bordered-image rule
            // above, cannot add them back.
            using (CssSection searchResultIconImg =
                css.NewSection(@".search-result-icon img"))
            {
                //
                // The icon itself is pinned to a sensible size, with no
                // margin, border or rounding.
                //
                searchResultIconImg.Add("height", "2em");
                searchResultIconImg.Add("max-width", "2em");
                searchResultIconImg.Add("margin", "0px");
                searchResultIconImg.Add("border", "0px");
                searchResultIconImg.Add("border-radius", "0px");
            }

            // All three declarations are needed together: the ellipsis only appears when wrapping
            // is off and the overflow is hidden.
            using (CssSection searchResultHeading =
                css.NewSection(@".search-result-heading"))
            {
                //
                // Long titles are ellipsised on a single line.
                //
                searchResultHeading.Add("overflow", "hidden");
                searchResultHeading.Add("text-overflow", "ellipsis");
                searchResultHeading.Add("white-space", "nowrap");
            }

            using (CssSection searchResultAbout =
                css.NewSection(@".search-result-about"))
            {
                //
                // The indication of what name the search result links to, to
                // the right of the title and de-emphasised.
                //
                searchResultAbout.Add("margin-left", "0.4em");
                searchResultAbout.Add("font-size", "0.85em");
                searchResultAbout.Add("color", colours.TextHushed);
            }

            // Line clamping works only when the display is -webkit-box, the box orient is vertical
            // and the overflow is hidden; removing any one of them leaves the text unclamped.
            using (CssSection searchResultSnippet =
                css.NewSection(@".search-result-snippet"))
            {
                //
                // The excerpt shows up to two lines of text around the matched
                // range.
                //
                searchResultSnippet.Add("font-size", "0.9em");
                searchResultSnippet.Add("display", "-webkit-box");
                searchResultSnippet.Add("-webkit-line-clamp", "2");
                searchResultSnippet.Add("-webkit-box-orient", "vertical");
                searchResultSnippet.Add("overflow", "hidden");
            }

            // The rule is drawn by the top border alone; the other borders and the height are
            // zeroed so no box shows.
            using (CssSection hr = css.NewSection(@"hr"))
            {
                //
                // A special case for the horizontal line - rather than a box
                // the top border line is the visible element.  It spans a
                // little over half of the page, starting slightly to the left.
                //
                hr.Add("border-top", $"1px solid {colours.TextStrong}");
                hr.Add("border-bottom", "0px");
                hr.Add("border-left", "0px");
                hr.Add("border-right", "0px");
                hr.Add("height", "0px");
                // With a left margin of -1cm and a width of 50% plus 1cm, the line starts 1cm
                // before the text and ends at the middle of the container.
                hr.Add("width", "calc(50% + 1cm)");
                hr.Add("margin-left", "-1cm");
                hr.Add("margin-right", "auto");
            }

            // Document links keep the text colour and have no underline; the 1px padding and 3px
            // radius give the hover boxes below a little room around the text.
            using (CssSection docLinks = css.NewSection(@".doc-link"))
            {
                //
                // Links within the text should not be highlighted by
                // underlining or colouring.  They are distinguished by
                // their subtle appearance instead.
                //
                docLinks.Add("color", colours.TextStrong);
                docLinks.Add("text-decoration", "none");
                docLinks.Add("padding", "0 1px");
                docLinks.Add("border-radius", "3px");
            }

            using (CssSection docLinksHover = css.NewSection(@".doc-link:hover"))
            {
                //
                // No underline appears on hover either.
                //
                docLinksHover.Add("text-decoration", "none");
            }
            
            // Hover colour falls back from SpecHover to SpecLink to TextStrong. The first non-null
            // value is used, so an empty string set at one level is not skipped and then drops the
            // property.
            using (CssSection specHover = css.NewSection(@".spec-link:hover"))
            {
                //
                // The colours to use when hovering over a specification.
                // Note that this link type uses the hover box as its main
                // colour.
                //
                specHover.Add("color",
                    colours.SpecHover ?? colours.SpecLink ?? colours.TextStrong);
                // A null SpecHoverBox drops the background, leaving only the colour change on
                // hover.
                specHover.Add("background-color", colours.SpecHoverBox);
            }

            // Uses the same fallback order as spec links: TermHover, then TermLink, then
            // TextStrong.
            using (CssSection termHover = css.NewSection(@".term-link:hover"))
            {
                //
                // The colours to use when hovering over a term.  Note that
                // this link type uses the hover box as its main colour.
                //
                termHover.Add("color",
                    colours.TermHover ?? colours.TermLink ?? colours.TextStrong);
                termHover.Add("background-color", colours.TermHoverBox);
            }

            // Uses the same fallback order as spec links: TopicHover, then TopicLink, then
            // TextStrong.
            using (CssSection topicHover = css.NewSection(@".topic-link:hover"))
            {
                //
                // The colours to use when hovering over a topic.
                // Note that this link type uses the hover box as its main
                // colour.
                //
                topicHover.Add("color",
                    colours.TopicHover ?? colours.TopicLink ?? colours.TextStrong);
                topicHover.Add("background-color", colours.TopicHoverBox);
            }

            using (CssSection slab = css.NewSection(@".slab"))
            {
                //
                // Document slabs are boxed with a thin solid border,
                // slightly rounded (with the radius defined).  The background
                // colour is set to help identify the area.  No height is set,
                // so the browser decides the height.
                //
                slab.Add("border", $"1px solid {colours.TextStrong}");
                // SlabRadii is an int in pixels; the default of 3 gives "3px". It is always
                // written, even when it is 0.
                slab.Add("border-radius", $"{shapes.SlabRadii}px");
                slab.Add("background-color", colours.ExampleBackground);
            }

            // The spacer has no border or background of its own, so only its fixed 10px height is
            // visible as space.
            using (CssSection spacer = css.NewSection(@".spacer"))
            {
                //
                // The spacer is a special slab that is not drawn - it
                // simply provides vertical distance between lines to
                // help separate them.
                //
                spacer.Add("width", "100%");
                spacer.Add("height", $"10px");
            }

            // The container must be positioned relative for the absolutely positioned
            // .hotspot-item and .hot-link children to be placed against the image rather than the
            // page.
            using (CssSection container =
                css.NewSection(@".hotspot-container"))
            {
                //
                // The hotspot container is the actual displayed image itself.
                // To allow the overlaying of elements it is positioned (which
                // is not the default) and also defined as an inline element.
                //
                container.Add("position", "relative");
                container.Add("display", "inline-block");
            }

            using (CssSection hotspot = css.NewSection(@".hotspot-item"))
            {
                //
                // The hotspots are rounded boxes, indicating where the user
                // is to hover the mouse over to preview the link.  Note that
                // the positioning is absolute.  The display as flex is to
                // allow centering of the preview text by aligning items
                // within the element.  The font size is fixed in pixels
                // rather than relative to the text size.
                //
                hotspot.Add("cursor", "grab");
                hotspot.Add("position", "absolute");
                hotspot.Add("display", "flex");
                hotspot.Add("border", "0px");
                hotspot.Add("border-radius", $"5px");
                hotspot.Add("font", $"20px sans-serif");
                hotspot.Add("font-weight", "bold");
                hotspot.Add("justify-content", "center");
                hotspot.Add("align-items", "center");
                // Unlike the link hover rules there is no fallback here; a null SpecHover simply
                // leaves the colour unset.
                hotspot.Add("color", colours.SpecHover);
                hotspot.Add("background-color", colours.SpecHoverBox);
                // Hotspots start fully transparent and only fade in on hover; the transition below
                // makes the change take 0.3s both ways.
                hotspot.Add("opacity", "0.0");
                hotspot.Add("transition", "opacity 0.3s ease");
            }

            // Opacity 0 elements still receive pointer events, so hovering an invisible hotspot
            // triggers this rule.
            using (CssSection hover = css.NewSection(@".hotspot-item:hover"))
            {
                //
                // The whole point of the hotspot preview is to present the
                // preview title over a display page, so on hover it transitions
                // to an opacity of 1.0.  Interestingly the hover effect is
                // still triggered even if the link element is invisible.
                //
                hover.Add("opacity", "1.0");
            }

            // Covers both hotspots and example images, so pressing anywhere on the picture shows
            // the same closed hand.
            using (CssSection pageCursor = css.NewSection(@".hotspot-item:active, .example-image:active"))
            {
                //
                // Ensure the whole of the image presents the same cursor in
                // any state - this is for grabbing within an image node.
                //
                pageCursor.Add("cursor", "grabbing");
            }

            // Offsets 0 with 100% size make the link cover its positioned parent entirely; a
            // z-index of 1 puts it above siblings that have no z-index.
            using (CssSection link = css.NewSection(@".hot-link"))
            {
                //
                // The link element in the preview is defined to bring it to
                // the top corner in the image and fill the image.  The z-index
                // is slightly greater than the surrounding element to ensure
                // it is placed above anything else.
                //
                link.Add("top", "0");
                link.Add("left", "0");
                link.Add("z-index", "1");
                link.Add("width", "100%");
                link.Add("height", "100%");
                link.Add("position", "absolute");
            }

            // The width is fit-content so the container matches the image width, which keeps the
            // percentage positions of the spots inside it aligned with the image.
            using (CssSection previewWrap = css.NewSection(@".preview-wrap"))
            {
                //
                // Container around an image with declared parameter spots.  It
                // is positioned to act as an anchor for the absolutely
                // positioned parameter links inside of it, with the width
                // fit-content to shrinkwrap the container onto the image.
                //
                previewWrap.Add("position", "relative");
                previewWrap.Add("display", "block");
                // Auto horizontal margins then centre the shrunk container, in the same way as the
                // block img rule above.
                previewWrap.Add("width", "fit-content");
                previewWrap.Add("margin", "0 auto");
            }

            // Only shared styling is set here; the offsets and size of each spot must come from
            // the element itself, or every spot would sit at the container corner.
            using (CssSection paramSpot = css.NewSection(@".param-spot"))
            {
                //
                // A declared parameter spot: an absolutely positioned,
                // transparent link anchored inside the image.  Only the
                // shared decoration lives here.
                //
                paramSpot.Add("position", "absolute");
                paramSpot.Add("display", "block");
                paramSpot.Add("color", "inherit");
                paramSpot.Add("text-decoration", "none");
            }

            // focus-visible shares the hover rule, so a keyboard user who tabs to a spot sees the
            // same highlight as a mouse user.
            using (CssSection paramSpotHover = css.NewSection(
                @".param-spot:hover, .param-spot:focus-visible"))
            {
                //
                // The same box tint as the hotspot preview title
                // (SpecHoverBox), translucent so the image stays readable,
                // with a solid accent outline (SpecHover).  Focus-visible
                // mirrors the hover so keyboard users get the same
                // treatment as the mouse.
                //
                paramSpotHover.Add("background-color", "color-mix(in srgb, " +
                    $"{colours.SpecHoverBox} 45%, transparent)");
                paramSpotHover.Add("outline", $"1px solid {colours.SpecHover}");
                paramSpotHover.Add("text-decoration", "none");
            }

            // The tip element is always hidden by this stylesheet; nothing in it shows it again.
            using (CssSection paramTip = css.NewSection(@".param-tip"))
            {
                //
                // The tip element is not shown.
                //
                paramTip.Add("display", "none");
            }

            using (CssSection paramCardTitle = css.NewSection(@".param-card b"))
            {
                //
                // The declared name inside the card is bold.
                //
                paramCardTitle.Add("font-weight", "bold");
            }

            // The normal font style overrides the default italic of the i element.
            using (CssSection paramCardDesc = css.NewSection(@".param-card i"))
            {
                //
                // The declared description, set off from the name: muted
                // colour and upright so the role reads quieter than
                // the name.
                //
                paramCardDesc.Add("color", colours.TextHushed);
                paramCardDesc.Add("font-style", "normal");
                paramCardDesc.Add("margin-left", "6px");
            }

            using (CssSection paramFacts = css.NewSection(@".param-facts"))
            {
                //
                // The fact lines in the card, in the muted colour; block so
                // each fact sits on its own line.
                //
                paramFacts.Add("display", "block");
                paramFacts.Add("color", colours.TextHushed);
            }

            using (CssSection paramInfo = css.NewSection(@".param-info"))
            {
                //
                // An informational line, set off by a small top margin from
                // the facts above it.
                //
                paramInfo.Add("display", "block");
                paramInfo.Add("margin-top", "3px");
            }

            // Each paragraph is shown inline with a 10px right gap, so the paragraphs run along
            // one line.
            using (CssSection messageLink =
                css.NewSection(@".internals > p"))
            {
                //
                // Textual elements shown inline and in small capitals.
                //
                messageLink.Add("display", "inline");
                messageLink.Add("margin-right", "10px");
                messageLink.Add("font-variant", "small-caps");
            }

            using (CssSection internalLink =
                css.NewSection(@".internals > p a:link"))
            {
                //
                // Internal links are in the hushed colour, not underlined.
                //
                internalLink.Add("color", colours.TextHushed);
                internalLink.Add("text-decoration", "none");
            }
            
            // Same layout as the .internals paragraphs.
            using (CssSection messageLink =
                css.NewSection(@".externals > p"))
            {
                //
                // Textual elements shown inline and in small capitals.
                //
                messageLink.Add("display", "inline");
                messageLink.Add("margin-right", "10px");
                messageLink.Add("font-variant", "small-caps");
            }

            using (CssSection internalLink =
                css.NewSection(@".externals > p a:link"))
            {
                //
                // External links are in the hushed colour, not underlined.
                //
                internalLink.Add("color", colours.TextHushed);
                internalLink.Add("text-decoration", "none");
            }
            
            // The closed-hand cursor for :active on this class is set by the hotspot :active rule
            // above.
            using (CssSection image = css.NewSection(@".example-image"))
            {
                //
                // In-line images take up the whole width of containing
                // slabs.  They are nodes for grabbing so mouse cursors
                // switch to indicate that.
                //
                image.Add("width", "100%");
                image.Add("display", "block");
                image.Add("cursor", "grab");
            }
            
            // Hidden overflow is what makes the rounded corners clip the image; without it the
            // image corners would show square over the border.
            using (CssSection container =
                css.NewSection(@".image-container"))
            {
                //
                // A wrapper around a drawn image, giving it a border and
                // rounded corners and hiding anything that overflows.
                //
                container.Add("position", "relative");
                container.Add("border", $"1px solid {colours.AdvancedEdging}");
                container.Add("border-radius", "3px");
                container.Add("overflow", "hidden");
                container.Add("text-align", "center");
                container.Add("padding", "0");
            }

            using (CssSection containerImage =
                css.NewSection(@".image-container img"))
            {
                //
                // The image fills the wrapper exactly, and the wrapper's
                // hidden overflow crops any rounding error at the border.
                //
                containerImage.Add("display", "block");
                containerImage.Add("width", "100%");

                //
                // Dragging a preview would otherwise sweep a stray selection
                // across the page.
                //
                containerImage.Add("-webkit-user-select", "none");
                containerImage.Add("user-select", "none");
            }

            using (CssSection advanced = css.NewSection(@".advanced-frame"))
            {
                //
                // List of changed elements.
                //
                advanced.Add("width", "100%");
                advanced.Add("overflow", "hidden");
            }

            // The checkbox is never shown; it is toggled through its label, and its :checked state
            // drives the sibling rule below.
            using (CssSection toggle = css.NewSection(@".advanced-check"))
            {
                //
                // The input element being checked to open the list of
                // changed elements is hidden and need not occupy any space
                // by default.
                //
                toggle.Add("display", "none");
            }

            // The ~ combinator only reaches siblings that come after the checkbox in the markup.
            // This selector is more specific than .advanced-content, so display block wins even
            // though the display none rule comes later.
            using (CssSection toggleOn =
                css.NewSection(@".advanced-check:checked ~ .advanced-content"))
            {
                //
                // Check the input to open the changed elements list.  Matching
                // the sibling selector on the hidden element can provide its
                // state to other siblings - flip the display then.
                //
                toggleOn.Add("display", "block");
            }

            using (CssSection changed = css.NewSection(@".advanced-header"))
            {
                //
                // This indicates that the following block contains changed
                // elements.  It is a simple clickable label that is
                // horizontally centred.
                //
                changed.Add("background-color", colours.AdvancedLabel);
                changed.Add("padding", "2px");
                changed.Add("cursor", "pointer");
                changed.Add("display", "block");
                // The value is written exactly as given, followed by the "; " that the section
                // adds after every value.
                changed.Add("font-size", "0.9em;");
                changed.Add("text-align", "center");
                changed.Add("vertical-align", "middle");
            }

            // Hidden by default; it is shown only by the :checked sibling rule above.
            using (CssSection advancedContent =
                css.NewSection(@".advanced-content"))
            {
                //
                // The changed elements list needs to be spaced nicely
                // around inside the frame box.
                //
                advancedContent.Add("display", "none");
                advancedContent.Add("padding", "4px");
                advancedContent.Add("text-align", "justify");
                advancedContent.Add("color", colours.TextStrong);
                advancedContent.Add("background-color",
                    colours.AdvancedBackground);
            }

            using (CssSection wordBody = css.NewSection(@".word"))
            {
                //
                // A word entry is the item in bold weight which exists
                // in the dictionary.
                //
                wordBody.Add("display", "inline");
                wordBody.Add("font-weight", "bold");
            }

            using (CssSection wordBody = css.NewSection(@".word-classes"))
            {
                //
                // The bit after the main body of the word is the class
                // of the word in the dictionary.  This is italicised to
                // help pick it out, it is shown in line.
                //
                wordBody.Add("display", "inline");
                wordBody.Add("color", colours.TextHushed);
                wordBody.Add("font-weight", "normal");
                wordBody.Add("font-style", "italic");
                wordBody.Add("margin-left", "8px");
            }

            // The slashes are generated by CSS, so the pronunciation text in the markup should not
            // contain them.
            using (CssSection ipaStart = css.NewSection(@".word-pronunciation:before"))
            {
                //
                // The pronunciation is in IPA and so surrounded by
                // forward slashes, this is the opening.
                //
                ipaStart.Add("content", "\"/\"");
            }

            using (CssSection ipaEnd = css.NewSection(@".word-pronunciation:after"))
            {
                //
                // The pronunciation is in IPA and so surrounded by
                // forward slashes, this is the ending.
                //
                ipaEnd.Add("content", "\"/\"");
            }

            // Floated right, so the pronunciation sits at the right-hand edge of the entry line.
            using (CssSection pronunciation =
                css.NewSection(@".word-pronunciation"))
            {
                //
                // The IPA representation of the pronunciation is gray
                // coloured and floated inline to the right of the item.
                //
                pronunciation.Add("color", colours.TextHushed);
                pronunciation.Add("float", "right");
                pronunciation.Add("display", "inline");
                pronunciation.Add("margin-left", "10px");
            }

            using (CssSection meaning = css.NewSection(@".word-meaning"))
            {
                //
                // The list of all possible meanings is topped with a
                // blank line.
                //
                meaning.Add("padding-top", "1em");
            }

            using (CssSection meaning = css.NewSection(@".word-meaning > p"))
            {
                //
                // Each individual meaning is on its own paragraph and
                // with an indent.
                //
                meaning.Add("display", "block");
                meaning.Add("text-indent", "1em");
            }

            // A fixed position places the popup relative to the viewport, not the page, so it
            // stays put while the page scrolls. A z-index of 10 lifts it above the hot links at
            // z-index 1.
            using (CssSection popup = css.NewSection(@".term-popup"))
            {
                //
                // A glossary popup: a fixed panel in the page's own colours
                // (Background, the term hover box border, TextStrong), lifted
                // forward by graduated drop shadows, its corners rounded by
                // the popup radius.  Text is left aligned and slightly
                // smaller than the body.
                //
                popup.Add("position", "fixed");
                popup.Add("z-index", "10");
                popup.Add("width", "max-content");
                // The popup is never wider than 28em and always leaves 16px of the viewport free,
                // e.g. on a 300px-wide screen it is at most 284px.
                popup.Add("max-width", "min(28em, calc(100vw - 16px))");
                popup.Add("padding", "0.7em 0.9em");
                popup.Add("border", $"1px solid {colours.TermHoverBox}");
                // PopupRadii is an int in pixels; the default of 8 gives "8px".
                popup.Add("border-radius", $"{shapes.PopupRadii}px");
                popup.Add("background-color", colours.Background);
                popup.Add("color", colours.TextStrong);
                popup.Add("box-shadow", "0 2px 4px rgba(0, 0, 0, 0.20), " +
                    "0 8px 16px rgba(0, 0, 0, 0.28), 0 24px 64px " +
                    "rgba(0, 0, 0, 0.55)");
                popup.Add("text-align", "left");
                popup.Add("font-size", "90%");
                popup.Add("line-height", "1.35");
            }

            using (CssSection popup = css.NewSection(@".term-popup > p"))
            {
                //
                // Paragraphs of the glossary entry: each on its own block,
                // spaced slightly apart and without indent.
                //
                popup.Add("margin", "0 0 0.4em 0");
                popup.Add("text-indent", "0");
            }

            // Comes after the general paragraph rule, so the zero margin overrides the 0.4em
            // bottom margin on the last paragraph.
            using (CssSection popup = css.NewSection(@".term-popup > p:last-child"))
            {
                //
                // The last paragraph gets no bottom margin so the panel does
                // not end with extra space.
                //
                popup.Add("margin-bottom", "0");
            }

            using (CssSection title = css.NewSection(@".spec-title"))
            {
                //
                // Document specification titlespots are displayed in
                // large italic and centre justified.
                //
                title.Add("font-style", "italic");
                title.Add("font-weight", "bold");
                // Spec and topic titles share TitleSize; a null value leaves the inherited size.
                title.Add("font-size", shapes.TitleSize);
                title.Add("text-align", "center");
            }

            using (CssSection location = css.NewSection(@".spec-location"))
            {
                //
                // Document specification titlespots below the title
                // showing where the document refers to are italicised and
                // centre justified.
                //
                location.Add("font-style", "italic");
                location.Add("color", colours.TextHushed);
                location.Add("text-align", "center");
            }

            using (CssSection id = css.NewSection(@".spec-id"))
            {
                //
                // Any unique identifier shown is gray, centre justified,
                // small and in the identifier font.
                //
                id.Add("color", colours.TextHushed);
                id.Add("font-size", shapes.IdSize);
                id.Add("font-family", shapes.IdFamily);
                id.Add("text-align", "center");
            }

            using (CssSection topicTitle = css.NewSection(@".topic-title"))
            {
                //
                // Document topic titlespots are displayed in large italic and
                // centre justified.
                //
                topicTitle.Add("font-style", "italic");
                topicTitle.Add("font-weight", "bold");
                topicTitle.Add("font-size", shapes.TitleSize);
                topicTitle.Add("text-align", "center");
            }
            
            // The stylesheet is complete at this point; the caller reads it with ToString.
            return css;
        }
    }
}
