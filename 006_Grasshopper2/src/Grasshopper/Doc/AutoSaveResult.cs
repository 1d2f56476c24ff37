namespace Grasshopper.Doc
{
    /// <summary>
    /// Only SaveAttempted means a save was requested; every other value explains why no request was
    /// made.
    /// </summary>
    public enum AutoSaveResult
    {
        Failure,
        /// <summary>
        /// There is no document.
        /// </summary>
        NoDocument,
        /// <summary>
        /// The document is a canvas document, and thus considered unsaved.
        /// </summary>
        IgnoredBecauseUnsaved,
        /// <summary>
        /// The object is disabled for auto-saving.
        /// </summary>
        IgnoredBecauseOfId,
        /// <summary>
        /// The auto-save reason was not recognised.
        /// </summary>
        IgnoredBecauseOfReason,
        /// <summary>
        /// A request was sent to the document to auto-save.
        /// </summary>
        SaveAttempted,
    }
}
