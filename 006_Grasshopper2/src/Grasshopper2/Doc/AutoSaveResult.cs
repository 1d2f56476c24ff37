namespace Grasshopper2.Doc
{
  /// <summary>
  /// Describes the outcome of an autosave attempt.
  /// </summary>
  public enum AutoSaveResult
  {
    /// <summary>
    /// Zero is Failure, so an uninitialised result reads as a failure.
    /// </summary>
    Failure = 0,
    NoDocument = 1,
    IgnoredBecauseUnsaved = 2,
    IgnoredBecauseOfId = 3,
    IgnoredBecauseOfReason = 4,
    SaveAttempted = 5
  }
}
