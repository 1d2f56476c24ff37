namespace Grasshopper2.Animation
{
  /// <summary>
  /// Indicates the outcome of an animation.
  /// </summary>
  public enum AnimationOutcome
  {
    /// <summary>
    /// Values are explicit so stored or interop values stay stable.
    /// </summary>
    Completed = 0,
    Cancelled = 1,
    Failed = 2,
  }
}
