/*
 * Maps button and tab roles to Rhino appearance paint colors; each getter queries
 * AppearanceSettings on every read instead of caching, so this class holds no state.
 */
using System.Drawing;
using Rhino.ApplicationSettings;

namespace RhinoWindows.Forms
{
  /// <summary>
  /// Provides color values for user interface elements based on the Rhino application's appearance settings.
  /// </summary>
  static class RhUiColors
  {
    // public:
    #region public

    public static Color ControlCollectionStartGradient => AppearanceSettings.GetPaintColor(PaintColor.NormalStart);

    public static Color TabText => AppearanceSettings.GetPaintColor(PaintColor.TextEnabled);

    /// <summary>
    /// The normal button's start and end gradient colors both resolve to the NormalStart color, so
    /// a button that is neither hovered nor pressed fills with one solid color.
    /// </summary>
    public static Color ButtonStartGradient => ControlCollectionStartGradient;

    public static Color ButtonEndGradient => ControlCollectionStartGradient;

    public static Color ButtonHotStartGradient => AppearanceSettings.GetPaintColor(PaintColor.MouseOverControlStart);

    public static Color ButtonHotEndGradient => AppearanceSettings.GetPaintColor(PaintColor.MouseOverControlEnd);

    public static Color ButtonHotEdge => AppearanceSettings.GetPaintColor(PaintColor.MouseOverControlBorder);

    /// <summary>
    /// The pressed colors follow the same start, end and border pattern as the hover colors above.
    /// </summary>
    public static Color ButtonPressedStartGradient => AppearanceSettings.GetPaintColor(PaintColor.PressedStart);

    public static Color ButtonPressedEndGradient => AppearanceSettings.GetPaintColor(PaintColor.PressedEnd);

    public static Color ButtonPressedEdge => AppearanceSettings.GetPaintColor(PaintColor.PressedBorder);

    public static bool IsDarkMode() => Rhino.Runtime.HostUtils.RunningInDarkMode;

    #endregion
  }
}
