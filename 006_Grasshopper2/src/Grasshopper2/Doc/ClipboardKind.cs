namespace Grasshopper2.Doc
{
  /// <summary>
  /// Enumeration of supported clipboards that can be accessed through <see cref="Grasshopper2.UI.LocalClipboard"/>.
  /// </summary>
  public enum ClipboardKind
  {
    /// <summary>
    /// Unique clipboard shared between all loaded GH documents.
    /// </summary>
    Global,

    /// <summary>
    /// Unique clipboard for each individual GH document.
    /// </summary>
    Local,

    /// <summary>
    /// Unique clipboard for each originating thread (for each document, too).
    /// </summary>
    Instance
  }
}
