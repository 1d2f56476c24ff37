using System;
using Eto.Drawing;
using JetBrains.Annotations;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Use to add a border to an <see cref="IFlexControl"/>.
  /// See <see cref="IFlexControl.Border"/>.
  /// </summary>
  [PublicAPI]
  public class ControlBorder
  {
    /// <summary>
    /// Create a new border.
    /// </summary>
    /// <param name="size">
    ///   The (device independent) pixel size of the border.
    ///   Use a size of zero if you don't want a border.
    ///   May not be negative.
    /// </param>
    /// <param name="colour">Border colour.</param>
    public ControlBorder(int size, Color colour)
    {
      // Zero is accepted and means no border, so only negative sizes are rejected; the check runs
      // before any property is assigned.
      if (size < 0)
        throw new ArgumentException("Size may not be negative.");
      // Size is in device independent pixels, so the drawn border thickness is scaled by the
      // display density.
      Size = size;
      Colour = colour;
    }

    /// <summary>
    /// (Device independent) pixel size of the border.
    /// </summary>
    public int Size { get; }

    /// <summary>
    /// Border colour.
    /// </summary>
    public Color Colour { get; }
  }
}
