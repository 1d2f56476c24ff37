namespace Grasshopper2.Animation
{
  /// <summary>
  /// Indicates the disposal method of an individual frame.
  /// </summary>
  public enum FrameDisposal
  {
    /// <summary>
    /// Explicit values keep persisted frame settings stable.
    /// </summary>
    Keep = 0,
    Delete = 1,
    Skip = 2,
  }
}
