/*
 * Holds the shared layout constants for the editor UI and maps an icon size choice to its
 * dimensions.
 */
using Eto.Drawing;
namespace RhinoCodeEditor.UI
{
  public static class Ruler
  {
    static public readonly int Padding = 5;
    static public readonly int Spacing = 5;
    /// <summary>
    /// Static fields initialize in textual order, so these must stay below Padding and Spacing;
    /// with both at 5 they are 10, but moved above they would read 0.
    /// </summary>
    static public readonly int LargePadding = Padding * 2;
    static public readonly int LargeSpacing = Spacing * 2;
    /// <summary>
    /// ItemPadding takes Padding's value at type initialization; all fields are readonly, so
    /// neither changes afterwards.
    /// </summary>
    static public readonly int ItemPadding = Padding;

    static public readonly Size Splash = new Size(500, 250);
    
    static public readonly Size Icon = new Size(24, 24);
    static public readonly Size IconCompact = new Size(16, 16);
    static public readonly Size IconMenu = new Size(16, 16);
    static public readonly Size IconSlim = new Size(8, 16);

    static public readonly int HeaderHeight = 30;
    static public readonly int BoxHeight = 30;
    static public readonly int ButtonHeight = 25;
    static public readonly int ButtonWidth = 100;
    static public readonly int ButtonWidthSmall = 75;
    
    static public readonly int ItemHeight = 24;    
    static public readonly int TrayHeight = 24;    
    static public readonly int DashboardHeight = 38;    
    static public readonly int DashboardHeightCompact = 30;
    static public readonly int DashboardHeightHidden = 3;
    static public readonly int GrabBarWidth = 2;
    
    static public readonly int MinBrowserWidth = 250;
    static public readonly int MinCodesWidth = 200;
    static public readonly int MinCodesHeight = 50;
    static public readonly int MinConsoleHeight = 200;
    static public readonly int MinProjectLabelWidth = 85;

    /// <summary>
    /// Returns the icon size for the specified icon size.
    /// </summary>
    static public Size GetSizeOf(IconSize size)
    {
      // Compact and Menu both give 16 by 16; Default and any other value fall back to Icon at 24
      // by 24, and IconSlim is never returned here.
      return size switch
      {
        IconSize.Compact => IconCompact,
        IconSize.Menu => IconMenu,
        _ => Icon,
      };
    }
  }
}
