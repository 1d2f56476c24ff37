namespace Grasshopper2.Doc
{
  /// <summary>
  /// Level of runtime message in a <see cref="Solution"/>.
  /// </summary>
  public enum MessageLevel
  {
    /// <summary>
    /// Ordered by severity, so comparisons between levels stay meaningful.
    /// </summary>
    None,

    Remark,

    Warning,

    Error
  }
}
