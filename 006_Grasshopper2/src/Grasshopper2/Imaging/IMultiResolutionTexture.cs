namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Defines an object capable of computing a <see cref="Eto.Drawing.Bitmap"/> at different resolutions.
  /// </summary>
  public interface IMultiResolutionTexture
  {
    /// <summary>
    /// Gets the current texture.
    /// </summary>
    global::Eto.Drawing.Bitmap Texture { get; }

    /// <summary>
    /// Gets the quality of the current texture.
    /// </summary>
    MultiResolutionQuality Quality { get; }

    /// <summary>
    /// Gets the quick texture size.
    /// </summary>
    global::Eto.Drawing.Size QuickSize { get; }

    /// <summary>
    /// Gets the pretty texture size.
    /// </summary>
    global::Eto.Drawing.Size PrettySize { get; }

    /// <summary>
    /// Gets the padding of the <see cref="Texture"/>.
    /// Amount is in pixels.
    /// </summary>
    Int32 Padding { get; }
  }
}
