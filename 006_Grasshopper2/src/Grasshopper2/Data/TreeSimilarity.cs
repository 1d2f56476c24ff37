namespace Grasshopper2.Data
{
  /// <summary>
  /// Orders levels of allowed sharing, from fully distinct trees to trees that match only when
  /// paths, twig order, items and metadata are all relaxed.
  /// </summary>
  public enum TreeSimilarity
  {
    /// <summary>
    /// All paths, twigs and items are unique.
    /// </summary>
    Distinct,

    /// <summary>
    /// No paths are repeated, but twigs may share items.
    /// </summary>
    Paths,

    /// <summary>
    /// No paths or twigs are repeated, different twigs may share items.
    /// </summary>
    PathsTwigs,

    /// <summary>
    /// No paths or twigs are repeated, but twigs may be in different order and different twigs may share items.
    /// </summary>
    PathsTwigsItems,

    /// <summary>
    /// No paths or twigs are repeated, but twigs may be in different order, items might be identical except for their metadata, and different twigs may share items whilst having different metadata.
    /// </summary>
    PathsTwigsItemsMeta
  }
}
