/*
 * Computes tooltip geometry for three stacked rows: an optional 48-pixel icon beside the caption
 * on top, then the message, then the details. Instances are immutable: each With method builds a
 * new Layout, and only Width is computed at construction. Row heights and every frame and box
 * rectangle are derived on demand from the stored sizes. A section counts as present only when its
 * height is positive.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Tooltip
{
  internal readonly struct Layout
  {
    /// <summary>
    /// Minimum width, in pixels.
    /// </summary>
    public const int MinimumWidth = 150;

    /// <summary>
    /// Maximum width, in pixels.
    /// </summary>
    public const int MaximumWidth = 600;

    /// <summary>
    /// Maximum height, in pixels.
    /// </summary>
    public const int MaximumHeight = 600;

    /// <summary>
    /// Internal padding, in pixels.
    /// </summary>
    public const int Padding = 4;

    /// <summary>
    /// Twice the internal padding, in pixels.
    /// </summary>
    public const int DoublePadding = 8;

    /// <summary>
    /// Icon size, in pixels.
    /// </summary>
    public const int IconSize = 48;

    #region properties

    /// <summary>
    /// No icon and all sizes zero, which gives Width 150 (the minimum) and Height 0.
    /// </summary>
    public static Layout Empty => new(false, Size.Empty, Size.Empty, Size.Empty);

    /// <summary>
    /// Width is the widest padded row, at least MinimumWidth. Example: caption 100 wide with an
    /// icon gives 100+8+56 = 164, message 80 gives 88, and empty details give 8, so Width =
    /// max(164, 88, 8, 150) = 164.
    /// </summary>
    private Layout(bool icon, Size caption, Size message, Size details)
    {
      HasIcon     = icon;
      CaptionSize = caption;
      MessageSize = message;
      DetailsSize = details;

      var Wa = CaptionSize.Width + DoublePadding;
      if (HasIcon) Wa += 48 + 8;

      var Wb = MessageSize.Width + DoublePadding;
      var Wc = DetailsSize.Width + DoublePadding;

      Width = Maths.Max(Wa, Wb, Wc, MinimumWidth);
    }

    public Layout WithIcon()                    { return new Layout(true, CaptionSize, MessageSize, DetailsSize); }
    public Layout WithCaptionSize(Size size)    { return new Layout(HasIcon, size, MessageSize, DetailsSize); }
    public Layout WithMessageSize(Size size)    { return new Layout(HasIcon, CaptionSize, size, DetailsSize); }
    public Layout WithDetailsSize(Size size)    { return new Layout(HasIcon, CaptionSize, MessageSize, size); }

    public bool HasIcon { get; }

    public bool HasCaption => CaptionSize.Height > 0;
    public bool HasMessage => MessageSize.Height > 0;
    public bool HasDetails => DetailsSize.Height > 0;

    public Size CaptionSize { get; }
    public Size MessageSize { get; }
    public Size DetailsSize { get; }

    private int Y0 => 0;

    /// <summary>
    /// Bottom of the top row. Example: an icon gives 56 and a caption 20 high gives 28, so Y1 = 56.
    /// </summary>
    private int Y1
    {
      get
      {
        var H0 = HasIcon ? 48 + DoublePadding : 0;
        // The caption's height counts only when a caption exists. Without a caption, the top row
        // is as tall as the icon or is 0.
        var H2 = HasCaption ? CaptionSize.Height + DoublePadding : 0;
        return Math.Max(H0, H2);
      }
    }

    /// <summary>
    /// Continuing the example, a message 30 high gives Y2 = 56 + 38 = 94. Without a message the row
    /// collapses to nothing.
    /// </summary>
    private int Y2 => HasMessage ? Y1 + MessageSize.Height + DoublePadding : Y1;

    public int Width { get; }
    /// <summary>
    /// Continuing the example, details 40 high give Height = 94 + 48 = 142.
    /// </summary>
    public int Height => HasDetails ? Y2 + DetailsSize.Height + DoublePadding : Y2;

    /// <summary>
    /// Without an icon the frame has zero width but still spans the top row's height.
    /// </summary>
    public Rectangle IconFrame => HasIcon
      ? new Rectangle(0, Y0, 48 + DoublePadding, Y1 - Y0)
      : new Rectangle(0, Y0, 0, Y1 - Y0);

    public Rectangle IconBox => HasIcon
      ? new Rectangle(Padding, Y0 + Padding, IconSize, IconSize)
      : new Rectangle(0, Y0, 0, 0);

    public Rectangle CaptionFrame
    {
      get
      {
        // The caption frame starts after the icon column and takes the rest of the width.
        var dx = HasIcon ? 48 + DoublePadding : 0;
        return new Rectangle(dx, Y0, Width - dx, Y1 - Y0);
      }
    }

    public Rectangle CaptionBox => CaptionFrame.AdjustSides(-Padding);

    public Rectangle MessageFrame => new(0, Y1, Width, Y2 - Y1);
    public Rectangle MessageBox => MessageFrame.AdjustSides(-Padding);

    public Rectangle DetailsFrame => HasDetails
      ? new Rectangle(0, Y2, Width, DetailsSize.Height + DoublePadding)
      : new Rectangle(0, Y2, Width, 0);

    /// <summary>
    /// Inset by Padding on the left, right and top, with exactly the details' height. Without
    /// details it is an empty rectangle at Y2.
    /// </summary>
    public Rectangle DetailsBox => HasDetails
      ? new Rectangle(Padding, Y2 + Padding, Width - DoublePadding, DetailsSize.Height)
      : new Rectangle(0, Y2, Width, 0);

    #endregion
  }
}
