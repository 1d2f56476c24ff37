/*
 * An immutable tooltip layout: a caption row with an optional icon column at its left, a message
 * row below it and a details row at the bottom. Width is computed once in the constructor from the
 * widest part, while the row offsets, Height and the rectangles are derived on demand. Each With
 * method returns a new copy, so Width is always recomputed.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Tooltip
{
  internal struct Layout
  {
    public const int MinimumWidth = 150;
    public const int MaximumWidth = 600;
    public const int MaximumHeight = 600;
    public const int Padding = 4;
    public const int DoublePadding = 2 * Padding;
    public const int IconSize = 48;

    /// <summary>
    /// All sizes are empty, so Width comes out at the 150 minimum and Height at 0.
    /// </summary>
    public static Layout Empty => new Layout(false, Size.Empty, Size.Empty, Size.Empty);

    Layout(bool icon, Size caption, Size message, Size details)
    {
      HasIcon = icon;
      CaptionSize = caption;
      MessageSize = message;
      DetailsSize = details;

      // Example: a caption 200 wide with an icon gives 208 + 56 = 264. With a message 100 wide
      // (108), the width becomes max(264, 108, 8, 150) = 264.
      int widthCaption = CaptionSize.Width + 8;
      if (HasIcon)
        widthCaption += (IconSize + DoublePadding);

      int widthMessage = MessageSize.Width + 8;
      int widthDetails = DetailsSize.Width + 8;

      // MaximumWidth and MaximumHeight are not applied in this struct.
      Width = Maths.Max(widthCaption, widthMessage, widthDetails, MinimumWidth);
    }

    public Layout WithIcon() => new Layout(true, CaptionSize, MessageSize, DetailsSize);
    public Layout WithCaptionSize(Size size) => new Layout(HasIcon, size, MessageSize, DetailsSize);
    public Layout WithMessageSize(Size size) => new Layout(HasIcon, CaptionSize, size, DetailsSize);
    public Layout WithDetailsSize(Size size) => new Layout(HasIcon, CaptionSize, MessageSize, size);

    public bool HasIcon { get; }
    public bool HasCaption => CaptionSize.Height > 0;
    public bool HasMessage => MessageSize.Height > 0;
    public bool HasDetails => DetailsSize.Height > 0;

    public Size CaptionSize { get; }
    public Size MessageSize { get; }
    public Size DetailsSize { get; }

    int Y0 => 0;
    /// <summary>
    /// The top row is as tall as the taller of the padded icon (56) and the padded caption, or 0
    /// when both are absent.
    /// </summary>
    int Y1 => Maths.Max(HasIcon ? (IconSize + DoublePadding) : 0,
      HasCaption ? CaptionSize.Height + DoublePadding : 0);
    /// <summary>
    /// Example: Y1 of 56 and a message 40 high give Y2 = 104. Details 20 high then make Height 132.
    /// </summary>
    int Y2 => HasMessage
      ? Y1 + MessageSize.Height + DoublePadding
      : Y1;

    public int Width { get; }
    public int Height => HasDetails
      ? Y2 + DetailsSize.Height + DoublePadding
      : Y2;

    public Rectangle IconFrame => HasIcon
      ? new Rectangle(x: 0, Y0, IconSize + DoublePadding, Y1 - Y0)
      : new Rectangle(x: 0, Y0, width: 0, Y1 - Y0);
    public Rectangle IconBox => HasIcon
      ? new Rectangle(Padding, Y0 + Padding, IconSize, IconSize)
      : new Rectangle(x: 0, Y0, width: 0, height: 0);
    public Rectangle CaptionFrame
    {
      get
      {
        int offset = HasIcon ? IconSize + DoublePadding : 0;
        return new Rectangle(offset, Y0, Width - offset, Y1 - Y0);
      }
    }
    public Rectangle CaptionBox => CaptionFrame.AdjustSides(-Padding);
    public Rectangle MessageFrame => new Rectangle(x: 0, Y1, Width, Y2 - Y1);
    public Rectangle MessageBox => MessageFrame.AdjustSides(-Padding);
    public Rectangle DetailsFrame => HasDetails
      ? new Rectangle(x: 0, Y2, Width, DetailsSize.Height + DoublePadding)
      : new Rectangle(x: 0, Y2, Width, height: 0);
    /// <summary>
    /// The details box is inset by Padding on every side of its frame.
    /// </summary>
    public Rectangle DetailsBox => HasDetails
      ? new Rectangle(Padding, Y2 + Padding, Width - DoublePadding, DetailsSize.Height)
      : new Rectangle(x: 0, Y2, Width, height: 0);
  }
}
