namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Defines how sample values are picked from a map when sample coordinates fall outside of the valid sample domain.
  /// </summary>
  public enum SamplerTiling
  {
    /// <summary>
    /// Sample value that falls off map edge will be picked from border closes to sample position.
    /// </summary>
    Clip,

    /// <summary>
    /// Sample value that falls off map edge will be picked from the opposite side of the map.
    /// </summary>
    Tile,

    /// <summary>
    /// Sample value that falls off map edge will be picked starting from the edge, at the mirrored position.
    /// </summary>
    Flip,
  }
}
