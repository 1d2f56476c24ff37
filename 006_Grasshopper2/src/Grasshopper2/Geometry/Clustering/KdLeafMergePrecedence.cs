namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Defines how to merge a leaf of a kd-Tree into a neighbouring leaf.
  /// </summary>
  public enum KdLeafMergePrecedence
  {
    /// <summary>
    /// Receiver must be the leaf (of both) with fewest coordinates.
    /// </summary>
    Small,

    /// <summary>
    /// Receiver must be the leaf (of both) with the most coordinates.
    /// </summary>
    Large,

    /// <summary>
    /// Receiver must be the leaf (of both) with the lowest volume.
    /// </summary>
    Empty,

    /// <summary>
    /// Receiver must be the leaf (of both) with the highest volume.
    /// </summary>
    Full,

    /// <summary>
    /// Leaves with unbalanced volume may not be merged.
    /// </summary>
    UnbalancedVolume,

    /// <summary>
    /// Leaves with unbalanced number of coordinates may not be merged.
    /// </summary>
    UnbalancedOccupancy
  }
}
