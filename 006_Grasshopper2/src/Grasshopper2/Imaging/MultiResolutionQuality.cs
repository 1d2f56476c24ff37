namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Defines how a multi-resolution texture will behave.
  /// </summary>
  public enum MultiResolutionQuality
  {
    /// <summary>
    /// The texture is currently empty.
    /// </summary>
    None,

    /// <summary>
    /// The texture is using the quick resolution.
    /// </summary>
    Quick,

    /// <summary>
    /// The texture is using the pretty resolution.
    /// </summary>
    Pretty
  }
}
