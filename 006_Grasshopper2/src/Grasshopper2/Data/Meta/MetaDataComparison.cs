namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Result of <see cref="IMetaDataComparer.Compare"/> and <see cref="IMetaData.MatchStatus"/>.
  /// </summary>
  public enum MetaDataComparison
  {
    /// <summary>
    /// The two compared meta values match.
    /// </summary>
    True,

    /// <summary>
    /// The values differ.
    /// </summary>
    False,

    /// <summary>
    /// Comparison has no defined outcome for these values.
    /// </summary>
    Undefined,

    /// <summary>
    /// A required entry was absent.
    /// </summary>
    Missing
  }
}
