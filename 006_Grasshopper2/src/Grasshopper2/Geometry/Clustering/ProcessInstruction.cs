namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Defines how a long-running process should continue.
  /// </summary>
  public enum ProcessInstruction
  {
    /// <summary>
    /// Continue processing normally.
    /// </summary>
    Continue,

    /// <summary>
    /// Attempt to abort all processing as soon as possible.
    /// When aborting is successful a <see langword="null"/> result will be returned to the caller.
    /// </summary>
    Abort
  }
}
