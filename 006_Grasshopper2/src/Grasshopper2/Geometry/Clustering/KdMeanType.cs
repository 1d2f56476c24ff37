namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Defines how to select the splitting plane coordinate.
  /// </summary>
  public enum KdMeanType
  {
    /// <summary>
    /// Use the middle value of the area.
    /// </summary>
    Middle,

    /// <summary>
    /// Use the exact mean of the samples.
    /// </summary>
    ExactMean,

    /// <summary>
    /// Use an estimated mean of the samples.
    /// </summary>
    EstimatedMean
  }
}
