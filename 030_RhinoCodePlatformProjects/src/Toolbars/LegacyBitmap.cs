using System;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH.Display;
namespace RhinoCodePlatform.Projects.Toolbars
{
  /// <summary>
  /// A container that encapsulates a raw series of bitmap bytes.
  /// </summary>
  public interface ILegacyBitmapSection : ISerializable
  {
    /// <summary>
    /// Gets the raw bytes.
    /// </summary>
    /// <returns>The bytes</returns>
    byte[] GetData();

    /// <summary>
    /// Re-writes the byte stream with a given image, if exists.
    /// </summary>
    /// <param name="bitmap">The contents of an image.</param>
    /// <param name="index">The index of the item.</param>
    void AddImage(Bitmap bitmap, int index);
  }

  /// <summary>
  /// A collection of bitmaps.
  /// </summary>
  public interface ILegacyBitmapGroup : ISerializable
  {
    /// <summary>
    /// Gets the section containing the 16x16 icons.
    /// </summary>
    ILegacyBitmapSection S { get; }

    /// <summary>
    /// Gets the section containing the 24x24 icons.
    /// </summary>
    ILegacyBitmapSection N { get; }

    /// <summary>
    /// Gets the section containing the 32x32 icons.
    /// </summary>
    ILegacyBitmapSection L { get; }

    /// <summary>
    /// Tries to add a new legacy bitmap.
    /// </summary>
    /// <param name="id">The id of the command.</param>
    /// <param name="image_S">The image to add to 16x16.</param>
    /// <param name="image_N">The image to add to 24x24.</param>
    /// <param name="image_L">The image to add to 32x32.</param>
    /// <returns><see langword="true"/> if the image was added to at least one section, otherwise <see langword="false"/>.</returns>
    bool TryAddImage(Guid id, RenderedSet image_S, RenderedSet image_N, RenderedSet image_L);

    /// <summary>
    /// Attempts to get the index for a command id.
    /// </summary>
    /// <param name="id">The command id to search for.</param>
    /// <param name="index">The index of the command's icons.</param>
    /// <returns><see langword="true"/> if there is an index for the command, otherwise <see langword="false"/>.</returns>
    bool TryGetIndex(Guid id, out int index);
  }

  /// <summary>
  /// Represents a collection of bitmap groups for light and dark themes.
  /// </summary>
  public interface ILegacyBitmapSet : ISerializable
  {
    /// <summary>
    /// Gets a value indicating whether the package has images.
    /// </summary>
    bool HasImage { get; }

    /// <summary>
    /// Gets the bitmap group with light theme icons.
    /// </summary>
    ILegacyBitmapGroup Light { get; }

    /// <summary>
    /// Gets the bitmap group with dark theme icons.
    /// </summary>
    ILegacyBitmapGroup Dark { get; }
  }
}
