using System;
using System.Windows.Forms;
using Rhino.UI.Controls;

namespace Toolbars
{
  /// <summary>The tabs of a toolbar group (one a toolbar) above the active toolbar; its tab sizes are the host's too.</summary>
  class ToolBarGroupControl : Control
  {
    const int TabMargin = 3;

    /// <summary>Corner radius of a tab, and the part of its diagonal the rounding takes.</summary>
    public const int RoundCornerRadius = 4;
    public const int RoundCornerDiagonal = 2 * RoundCornerRadius;

    /// <summary>The group shown.</summary>
    public ToolBarGroup EmbeddedToolBarGroup { get; set; }

    /// <summary>The height of a tab in the style: its picture's, its text's, or the taller of both.</summary>
    public static int TabHeight(RuiSettings.ItemDisplayStyle style)
    {
      int picture = RuiSettings.TabBitmapSize(true).Height;
      int text = DefaultFont.Height;
      switch (style)
      {
        case RuiSettings.ItemDisplayStyle.BitmapButton:
          return picture + 2 * TabMargin;
        case RuiSettings.ItemDisplayStyle.CheckedButton:
          return text + 2 * TabMargin;
        default:
          return Math.Max(picture, text) + 2 * TabMargin;
      }
    }

    /// <summary>The width of a tab that shows only its picture.</summary>
    public static int TabWidthFromBitmapTabHeight() => TabHeight(RuiSettings.ItemDisplayStyle.BitmapButton);
  }
}
