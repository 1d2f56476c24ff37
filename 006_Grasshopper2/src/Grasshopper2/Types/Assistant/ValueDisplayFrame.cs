using System;
using System.Collections.Generic;

using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// When a <see cref="IValueDisplay"/> is being drawn, it is inscribed to a <see cref="ValueDisplayFrame"/>.
  /// The outer part of the frame is where the display should draw its borders, the inner part is where the
  /// display should draw its contents.
  /// </summary>
  public sealed class ValueDisplayFrame
  {
    List<(RectangleF area, string detail)> _details;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueDisplayFrame"/> class.
    /// </summary>
    public ValueDisplayFrame(RectangleF outer)
    {
      Outer = outer;
      // The inner frame is inset 5 units horizontally and 2 vertically from the outer frame,
      // leaving room for borders.
      Inner = outer.AdjustSides(-5f, -2f);
    }


    /// <summary>
    /// Gets the outer frame.
    /// </summary>
    public RectangleF Outer { get; }

    /// <summary>
    /// Gets the inner frame.
    /// </summary>
    public RectangleF Inner { get; }

    public RectangleF LeftHalf => Inner.RectangleAt(0.0f, 0.5f, 0.00f, 1f);
    public RectangleF RightHalf => Inner.RectangleAt(0.5f, 1.0f, 0.00f, 1f);

    /// <summary>
    /// Thirds use rounded fractions, so the split points are approximate rather than exact thirds.
    /// </summary>
    public RectangleF LeftThird => Inner.RectangleAt(0.000f, 0.3333f, 0f, 1f);
    public RectangleF MiddleThird => Inner.RectangleAt(0.3333f, 0.6666f, 0f, 1f);
    public RectangleF RightThird => Inner.RectangleAt(0.6666f, 1.0000f, 0f, 1f);

    public void LayoutHorizontally(SizeF size0, SizeF size1, out RectangleF frame0, out RectangleF frame1)
    {
      // Both sizes are clamped to the inner frame so neither part can be larger than the available
      // area on its own.
      size0.Width = Math.Min(size0.Width, Inner.Width);
      size1.Width = Math.Min(size1.Width, Inner.Width);
      size0.Height = Math.Min(size0.Height, Inner.Height);
      size1.Height = Math.Min(size1.Height, Inner.Height);

      float left0 = Inner.X;
      float right0 = left0 + size0.Width;

      float right1 = Inner.Right;
      // Frame1 is right-aligned but never starts closer than 5 units after frame0; if both do not
      // fit, frame1 narrows and may become empty, but never starts past the inner right edge.
      float left1 = Math.Min(Math.Max(right0 + 5, right1 - size1.Width), right1);

      // Each frame is vertically centred independently on the inner frame's middle.
      float top0 = Inner.MiddleY - 0.5f * size0.Height;
      float top1 = Inner.MiddleY - 0.5f * size1.Height;

      frame0 = new RectangleF(left0, top0, right0 - left0, size0.Height);
      frame1 = new RectangleF(left1, top1, right1 - left1, size1.Height);
    }

    public void AddDetail(RectangleF region, string text)
    {
      // Empty or degenerate regions, such as clipped highlights that fall outside the text, are
      // ignored.
      if (region.Width <= 0 || region.Height <= 0) return;
      if (string.IsNullOrWhiteSpace(text)) return;
      if (_details is null) _details = new List<(RectangleF area, string detail)>(1);
      _details.Add((region, text));
    }

    /// <summary>
    /// Null until the first detail is added.
    /// </summary>
    internal List<(RectangleF area, string detail)> Details => _details;
  }
}
