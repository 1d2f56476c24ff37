using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Extensions;

namespace Grasshopper.Display
{
  /// <summary>
  /// DisplayFrame represents the spatial context for drawing in a display proxy.
  /// The display proxy may choose to ignore the requested display size, and so
  /// informs the display engine of its desired dimensions using this frame during draw.
  /// </summary>
  public sealed class DisplayFrame
  {
    /// <summary>
    /// Creates a new display frame for a draw.
    /// </summary>
    public DisplayFrame(RectangleF outer)
    {
      Outer = outer;
      // Inner is inset by 5 units horizontally and 2 vertically, for example a 100 by 20 outer
      // frame gives a 90 by 16 inner one.
      Inner = outer.AdjustSides(-5.0f, -2.0f);
    }

    /// <summary>
    /// Gets the outer frame of the display proxy.
    /// This may exceed the requested Display size.
    /// </summary>
    public RectangleF Outer { get; }

    /// <summary>
    /// Gets the inner frame of the display proxy.
    /// This is the rectangle inset from the <see cref="Outer"/> frame accounting for padding.
    /// </summary>
    public RectangleF Inner { get; }

    /// <summary>
    /// Gets the <see cref="Inner"/> frame cut in half, representing the left side.
    /// </summary>
    public RectangleF LeftHalf => Inner.RectangleAt(0.0f, 0.5f, 0.0f, 1.0f);

    /// <summary>
    /// Gets the <see cref="Inner"/> frame cut in half, representing the right side.
    /// </summary>
    public RectangleF RightHalf => Inner.RectangleAt(0.5f, 1.0f, 0.0f, 1.0f);
     
    /// <summary>
    /// Gets the <see cref="Inner"/> frame cut in a third, representing the left side.
    /// </summary>
    public RectangleF LeftThird => Inner.RectangleAt(0.0f, 0.3333f, 0.0f, 1.0f);

    /// <summary>
    /// Gets the <see cref="Inner"/> frame cut in a third, representing the middle side.
    /// </summary>
    public RectangleF MiddleThird => Inner.RectangleAt(0.3333f, 0.6666f, 0.0f, 1.0f);

    /// <summary>
    /// Gets the <see cref="Inner"/> frame cut in a third, representing the right side.
    /// </summary>
    public RectangleF RightThird => Inner.RectangleAt(0.6666f, 1f, 0.0f, 1.0f);

    /// <summary>
    /// Helper method for the display proxy to split its frame in two based on a natural size.
    /// </summary>
    public void LayoutHorizontally(SizeF size0, SizeF size1, out RectangleF frame0, out RectangleF frame1)
    {
      // Both sizes are clipped to the inner frame first so neither frame can reach outside it.
      size0.Width = Math.Min(size0.Width, Inner.Width);
      size1.Width = Math.Min(size1.Width, Inner.Width);

      size0.Height = Math.Min(size0.Height, Inner.Height);
      size1.Height = Math.Min(size1.Height, Inner.Height);

      float left1 = Inner.X;
      float right0 = left1 + size0.Width;
      // The second frame keeps at least a 5 unit gap after the first; when both do not fit it
      // moves right and narrows. With an inner frame from 0 to 100 and widths 60 and 50, the
      // second frame starts at 65 and is 35 wide.
      float left0 = Math.Min(Math.Max(right0 + 5.0f, Inner.Right - size1.Width), Inner.Right);
      float right1 = Inner.Right;

      // Each frame is centred vertically on the inner frame on its own, so frames of different
      // heights share a middle line.
      float middle0 = Inner.MiddleY - 0.5f * size0.Height;
      float middle1 = Inner.MiddleY - 0.5f * size1.Height;

      frame0 = new RectangleF(left1, middle0, right0 - left1, size0.Height);
      frame1 = new RectangleF(left0, middle1, right1 - left0, size1.Height);
    }
  }
}
