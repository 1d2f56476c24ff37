namespace Grasshopper2.Animation
{
  /// <summary>
  /// Interface for anything that wants to provide support for animation.
  /// </summary>
  public interface IAnimatableObject
  {
    /// <summary>
    /// Indicates whether or not this instance is capable of being animated.
    /// </summary>
    bool CanAnimate { get; }

    /// <summary>
    /// Returns the suggested number of frames needed to interpolate between the object states defined by start and end.
    /// </summary>
    long SuggestedFrameCount(IObjectState start, IObjectState end);

    /// <summary>
    /// Returns the current state of an object, along with the lowest and highest states possible.
    /// </summary>
    /// <param name="lowest">The lowest possible state.</param>
    /// <param name="highest">The highest possible state.</param>
    /// <returns>The current state, or null if the state could not be queried.</returns>
    IObjectState GetCurrentState(out IObjectState lowest, out IObjectState highest);

    /// <summary>
    /// Returns the intermediate state between start and end for the given frame.
    /// </summary>
    /// <param name="start">The starting state of the animation.</param>
    /// <param name="end">The ending state of the animation.</param>
    /// <param name="currentFrame">The index of the current frame.</param>
    /// <param name="totalFrames">Total count of frames to be animated.</param>
    /// <returns>A new IObjectState that represents the interpolated version of start and end.</returns>
    IObjectState Animate(IObjectState start, IObjectState end, long currentFrame, long totalFrames);
  }
}
