namespace DocumentationPlatform.Display
{
    /// <summary>
    ///     Colour definitions for CSS.
    /// </summary>
    /// <remarks>
    ///     Each colour is a CSS colour value.  Null colours disable the
    ///     property.
    /// </remarks>

    public sealed class CssColours
    {
        /// <summary>
        ///     Instance with sensible defaults.
        /// </summary>

        public CssColours()
        {
            // Derived colours below copy these values at construction; changing Background or
            // TextStrong afterwards does not change them.
            Background = "white";
            TextStrong = "black";
            TextHushed = "gray";
            TextCode = "teal";
            TextMath = "olive";
            // The advanced label defaults to the background colour, and the link hovers swap text
            // and background colours: the text becomes Background and the box becomes TextStrong.
            AdvancedLabel = Background;
            AdvancedEdging = TextStrong;
            AdvancedBackground = TextStrong;
            ExampleBackground = "Gainsboro";
            TermLink = TextStrong;
            // TermHover, SpecHover and TopicHover default to the background colour, so the hovered
            // text shows against the TextStrong box.
            TermHover = Background;
            TermHoverBox = TextStrong;
            SpecLink = TextStrong;
            SpecHover = Background;
            SpecHoverBox = TextStrong;
            TopicLink = TextStrong;
            TopicHover = Background;
            TopicHoverBox = TextStrong;
        }

        /// <summary>
        ///     Gets or sets the page background colour.
        /// </summary>

        public string Background
        {
            // A null value removes every declaration that uses this colour directly, since Add
            // skips blank values.
            get; set;
        }

        /// <summary>
        ///     Gets or sets the background for any program excerpts inside
        ///     of the document.
        /// </summary>
        
        public string ExampleBackground
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the strong text colour.  The text itself must
        ///     be presented in black or extremely high contrasting colours as
        ///     it is the main point of interest.
        /// </summary>

        public string TextStrong
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the hushed text colour.  This is for any text we
        ///     want to be visible, but does not need the same level of impact as
        ///     the main text.
        /// </summary>

        public string TextHushed
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the code text colour.
        /// </summary>

        public string TextCode
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the mathematical text colour.
        /// </summary>

        public string TextMath
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the term link colour.
        /// </summary>
        
        public string TermLink
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the term hover colour.
        /// </summary>
        
        public string TermHover
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the term hover box colour.
        /// </summary>
        
        public string TermHoverBox
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the specification link colour.
        /// </summary>

        public string SpecLink
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the specification hover colour.
        /// </summary>

        public string SpecHover
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the specification hover box colour.
        /// </summary>

        public string SpecHoverBox
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the topic link colour.
        /// </summary>

        public string TopicLink
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the topic hover colour.
        /// </summary>

        public string TopicHover
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the topic hover box colour.
        /// </summary>

        public string TopicHoverBox
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the advanced label colour.
        /// </summary>

        public string AdvancedLabel
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the advanced edging colour.
        /// </summary>

        public string AdvancedEdging
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the advanced background colour.
        /// </summary>

        public string AdvancedBackground
        {
            get; set;
        }
    }
}
