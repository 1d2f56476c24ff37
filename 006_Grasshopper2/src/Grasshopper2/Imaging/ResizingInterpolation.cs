namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Chooses how an image is resampled when it is enlarged or reduced.
  /// </summary>
  public enum ResizingInterpolation
  {
    /// <summary>
    /// No interpolation, pixelated prolongation, averaging compression. Snappy on all resolutions.
    /// </summary>
    Block,

    /// <summary>
    /// Linear interpolation both ways. Ok to use in compression, but will lead to artefacts in prolongation.
    /// </summary>
    Linear,

    /// <summary>
    /// High quality interpolation both ways, but very slow, especially on higher resolutions.
    /// </summary>
    Cubic
  }
}
