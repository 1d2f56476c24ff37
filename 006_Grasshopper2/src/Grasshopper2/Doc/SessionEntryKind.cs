namespace Grasshopper2.Doc
{
  /// <summary>
  /// The two kinds of <see cref="SessionEntry"/>. Stored as an integer, so the order is fixed.
  /// </summary>
  public enum SessionEntryKind
  {
    /// <summary>A document with a file path on disk.</summary>
    Named,

    /// <summary>A document that never had a file path; it is restored from its autosave.</summary>
    Unnamed,
  }
}
