namespace Grasshopper2.Animation
{
  /// <summary>
  /// Describes the post-processing that takes place after an animation has been rendered.
  /// </summary>
  public enum PostProcess
  {
    /// <summary>
    /// None leaves the rendered frames without further encoding.
    /// </summary>
    None = 0,
    Mp4 = 1,
    Gif = 2,
    Apng = 3,
    Webm = 4
  }
}
