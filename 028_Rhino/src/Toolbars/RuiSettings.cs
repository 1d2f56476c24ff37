using System.Drawing;
using Toolbars;

namespace Rhino.UI.Controls
{
  /// <summary>The user's settings of toolbar files: picture sizes, the side bar's group, the language of their texts.</summary>
  static class RuiSettings
  {
    /// <summary>How a toolbar button (Bitmap, Text, BitmapAndText) or a group's tab (the button styles) shows.</summary>
    public enum ItemDisplayStyle
    {
      Bitmap,
      Text,
      BitmapAndText,
      CheckedButton,
      BitmapButton,
      CheckedButtonAndBitmapButton
    }

    /// <summary>The size of toolbar button pictures.</summary>
    public static BitmapCollections.CollectionImageSize ToolBar { get; set; } = BitmapCollections.CollectionImageSize.Medium;

    /// <summary>
    /// True when the host shows its newer tab panels instead of toolbar files: then toolbar files are
    /// not loaded and the host is handed no toolbar hooks.
    /// </summary>
    public static bool UseNewTabPanels { get; set; }

    /// <summary>The toolbar group shown in the side bar.</summary>
    public static SidebarSaveSettings SideBar1 { get; set; }

    /// <summary>The language toolbar texts show in: the host's.</summary>
    public static int LanguageIdentifier => ApplicationSettings.AppearanceSettings.LanguageIdentifier;

    public static Size ToolBarBitmapSize(bool applyDpiScale) => Scaled(BitmapCollections.BitmapSize(ToolBar), applyDpiScale);

    /// <summary>Group tabs show small pictures.</summary>
    public static Size TabBitmapSize(bool applyDpiScale) => Scaled(BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Small), applyDpiScale);

    static Size Scaled(Size size, bool applyDpiScale) => applyDpiScale ? RhInteropServices.ScaleSizeForDpi(size) : size;
  }
}
