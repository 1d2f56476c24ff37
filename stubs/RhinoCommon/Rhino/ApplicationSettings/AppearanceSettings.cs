// Stand-in for the host SDK: Rhino.ApplicationSettings.AppearanceSettings, the host's colours and
// language, with the host's default values, in memory.
using System.Collections.Generic;
using System.Drawing;

namespace Rhino.ApplicationSettings
{
  public static class AppearanceSettings
  {
    static readonly Dictionary<PaintColor, Color> g_paint_colors = new Dictionary<PaintColor, Color>
    {
      [PaintColor.NormalStart] = Color.FromArgb(245, 245, 245),
      [PaintColor.NormalBorder] = Color.FromArgb(160, 160, 160),
      [PaintColor.PressedStart] = Color.FromArgb(200, 220, 245),
      [PaintColor.PressedEnd] = Color.FromArgb(180, 205, 240),
      [PaintColor.PressedBorder] = Color.FromArgb(80, 130, 200),
      [PaintColor.TextEnabled] = Color.Black,
      [PaintColor.TextDisabled] = Color.FromArgb(140, 140, 140),
      [PaintColor.MouseOverControlStart] = Color.FromArgb(230, 240, 250),
      [PaintColor.MouseOverControlEnd] = Color.FromArgb(215, 230, 248),
      [PaintColor.MouseOverControlBorder] = Color.FromArgb(100, 150, 220),
      [PaintColor.PanelBackground] = Color.FromArgb(240, 240, 240),
      [PaintColor.EditBoxBackground] = Color.White,
    };

    public static int LanguageIdentifier { get; set; } = 1033;
    public static Color FeedbackColor { get; set; } = Color.Black;
    public static Color SelectedObjectColor { get; set; } = Color.Yellow;
    public static Color GridXAxisLineColor { get; set; } = Color.FromArgb(150, 75, 75);
    public static Color GridYAxisLineColor { get; set; } = Color.FromArgb(75, 150, 75);
    public static Color GridZAxisLineColor { get; set; } = Color.FromArgb(0, 0, 150);

    /// <summary>
    /// Colours missing from this table give Color.Empty in this stub, whereas the host has a colour
    /// for every PaintColor.
    /// </summary>
    public static Color GetPaintColor(PaintColor whichColor) => g_paint_colors.TryGetValue(whichColor, out var c) ? c : Color.Empty;

    /// <summary>The host example has no main window: no position is stored.</summary>
    public static bool InitialMainWindowPosition(out Rectangle bounds)
    {
      bounds = Rectangle.Empty;
      return false;
    }
  }
}
