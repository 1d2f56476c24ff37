namespace Grasshopper2.Imaging.Raycasting.Shaders
{
  /// <summary>
  /// Defines how to treat samples outside of the shader's dimensions.
  /// </summary>
  public enum Progression
  {
    /// <summary>
    /// Pixels are not gradiented.
    /// </summary>
    None,

    /// <summary>
    /// Pixels outside of the dimensions are not processed. Default colours will be used instead.
    /// </summary>
    Clip,

    /// <summary>
    /// Pixels will repeat over the edge.
    /// </summary>
    Repeat,

    /// <summary>
    /// Pixels are flipped on the edge.
    /// </summary>
    Flip
  }
}
