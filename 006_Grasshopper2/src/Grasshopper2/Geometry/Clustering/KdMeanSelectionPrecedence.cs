namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Defines how to pick the appropriate splitting plane.
  /// </summary>
  public enum KdMeanSelectionPrecedence
  {
    /// <summary>
    /// Try all <see cref="KdMeanType"/> values in order of enum declaration.
    /// </summary>
    Recursive,

    /// <summary>
    /// Use lowest of results when <see cref="KdMeanType.Middle"/> and <see cref="KdMeanType.EstimatedMean"/> are compared.
    /// </summary>
    Small,

    /// <summary>
    /// Use highest of results when <see cref="KdMeanType.Middle"/> and <see cref="KdMeanType.EstimatedMean"/> are compared.
    /// </summary>
    Large,

    /// <summary>
    /// Use result that is closest to the origin.
    /// </summary>
    Empty,

    /// <summary>
    /// Use result that is farthest from the origin.
    /// </summary>
    Full
  }
}
