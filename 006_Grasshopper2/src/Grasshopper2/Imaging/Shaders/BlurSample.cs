namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a discrete sample in a blur profile.
  /// </summary>
  public struct BlurSample
  {
    /// <summary>
    /// Offset in pixel units.
    /// </summary>
    public int Offset { get; }

    /// <summary>
    /// Total weight of this sample.
    /// </summary>
    public float Weight { get; }

    /// <summary>
    /// Construct a new blur sample.
    /// </summary>
    public BlurSample(int offset, float weight)
    {
      // Offset is signed and counts pixels from the profile centre. Negative values lie before the
      // centre.
      Offset = offset;
      Weight = weight;
    }
  }
}
