namespace Grasshopper.Doc
{
    /// <summary>
    /// Contains a set of constant strings.
    /// The purpose of these strings is to provide a clear standard on how to request.
    /// </summary>
    public static class StandardKeys
    {
        /// <summary>
        /// Key used to access the Grasshopper Document absolute tolerance setting.
        /// The value associated with this key is a Double value that can be parsed
        /// directly by double.TryParse().
        /// </summary>
        public const string AbsoluteTolerance = "AbsTol";

        /// <summary>
        /// Key used to access the Grasshopper Document relative tolerance setting.
        /// The value associated with this key is a Double value that can be parsed
        /// directly by double.TryParse().
        /// </summary>
        public const string RelativeTolerance = "RelTol";

        /// <summary>
        /// Key used to access the Grasshopper Document angular tolerance setting.
        /// The value associated with this key is a Double value that can be parsed
        /// directly by double.TryParse().
        /// </summary>
        public const string AngularTolerance = "AngTol";

        /// <summary>
        /// Key used to access the Grasshopper user-language culture string.
        /// </summary>
        public const string LanguageCulture = "Language";

        /// <summary>
        /// Key used to access the user notes that are saved with the file.
        /// The value associated with this key is a List value that is indentical
        /// to the List value returned by the user notes panel.
        /// </summary>
        public const string UserNotes = "Notes";
    }
}
