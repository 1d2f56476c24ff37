namespace DocumentationPlatform.Display
{
    /// <summary>
    ///     Display definitions for non-colour dependent properties in CSS, such
    ///     as font sizes and slab radii.
    /// </summary>
    /// <remarks>
    ///     Values must be valid CSS values.  The detailed settings for
    ///     each member can be left as <c>null</c> indicating they are not to
    ///     be applied.
    /// </remarks>
    
    public sealed class CssShapes
    {
        /// <summary>
        ///     Instance with sensible defaults.
        /// </summary>
        
        public CssShapes()
        {
            // Font family lists are complete CSS values, with quotes around multi-word names and a
            // generic family last as the fallback.
            TextFamily = "\"Segoe UI\", \"Tahoma\", sans-serif";
            CodeFamily = "\"Victor Mono\", \"Bahnschrift Regular\", " +
                "\"Consolas\", \"Lucida Sans\", monospace";
            // This copies the code family at construction; setting CodeFamily later leaves
            // IdFamily unchanged.
            IdFamily = CodeFamily;
            MathFamily = "\"Latin Modern Math\", \"STIX Two Math\", " +
                "\"Cambria Math\", serif";
            // The radii are ints and are written with "px" appended; the string sizes are written
            // exactly as given.
            SlabRadii = 3;
            SlabBottom = 5;
            PopupRadii = 8;
            // The percentages are relative to the inherited font size, e.g. a title at 200% of a
            // 16px body is 32px.
            TitleSize = "200%";
            IdSize = "60%";
            IpaSize = "80%";
            TextSize = "100%";
            WordSize = "100%";
            CodeSize = "90%";
            FirstLineIndent = "20px";
        }

        /// <summary>
        ///     Gets or sets the body text font family.  This is a CSS value
        ///     used for the main text.
        /// </summary>
        
        public string TextFamily
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the code text font family.  This is a CSS value
        ///     used for any text surrounded by code tags.
        /// </summary>
        
        public string CodeFamily
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the identifier text font family.  This is a CSS
        ///     value used for any text that needs an alternative font, such
        ///     as identifiers.
        /// </summary>
        
        public string IdFamily
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the mathematical formula font family.  This is
        ///     a CSS value used for mathematical formulae.
        /// </summary>
        
        public string MathFamily
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the document title size.  This is a CSS font-size
        ///     value applied to spec and topic titles, typically a percentage
        ///     of the default text size.
        /// </summary>
        
        public string TitleSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the standard text size.  This is a CSS font-size
        ///     value i.e. a percentage or length.
        /// </summary>
        
        public string TextSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the word text size.  This is a CSS font-size value
        ///     applied to an entry in a word database.
        /// </summary>
        
        public string WordSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the code text size.  This is a CSS font-size value
        ///     applied to code elements.
        /// </summary>
        
        public string CodeSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the IPA text size.  This is a CSS font-size
        ///     value applied to IPA pronunciation text.
        /// </summary>
        
        public string IpaSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the ID text size.  This is a CSS font-size value
        ///     applied to identifiers.
        /// </summary>
        
        public string IdSize
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the first line indent.  This is a CSS length used
        ///     to pad the first line of a paragraph.
        /// </summary>
        
        public string FirstLineIndent
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the slab radii.  This is a pixel value indicating
        ///     how rounded slabs are.
        /// </summary>

        public int SlabRadii
        {
            // This is written as a pixel count, so a value of 0 gives square corners rather than
            // omitting the property.
            get; set;
        }

        /// <summary>
        ///     Gets or sets the slab bottom.  This is a pixel value indicating
        ///     the bottom spacing for the slabs.
        /// </summary>
        
        public int SlabBottom
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the popup radii.  This is a pixel value indicating
        ///     how rounded popups are.
        /// </summary>
        
        public int PopupRadii
        {
            // This is written as a pixel count in the popup border-radius.
            get; set;
        }
    }
}
