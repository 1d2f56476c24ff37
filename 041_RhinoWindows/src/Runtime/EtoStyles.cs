/*
 * Carries the host theme into WPF: Apply writes theme brushes under six WPF system colour keys in
 * one shared dictionary, and SetDefaultFont makes WPF text default to the host's normal font
 * family.
 */
using System.Windows;
using Eto.Wpf;
using Rhino.UI;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// The theme's colours and font for WPF and the Eto WPF platform.
  /// </summary>
  static class EtoStyles
  {
    /// <summary>The theme's colours as WPF system colour resources.</summary>
    public static ResourceDictionary WpfColorDictionary { get; } = new ResourceDictionary();

    /// <summary>
    /// Each call overwrites the same six keys with new brushes, so calling it again picks up
    /// changed theme colours.
    /// </summary>
    public static void Apply(Eto.Platform platform)
    {
      WpfColorDictionary[SystemColors.WindowBrushKey] = ThemeSettings.Content.Entry.Enabled.Background.ToWpfBrush();
      WpfColorDictionary[SystemColors.WindowTextBrushKey] = ThemeSettings.Content.Text.Enabled.ToWpfBrush();
      WpfColorDictionary[SystemColors.ControlBrushKey] = ThemeSettings.Content.Background.ToWpfBrush();
      // Window and control text share the enabled text colour, while gray text uses the disabled
      // one.
      WpfColorDictionary[SystemColors.ControlTextBrushKey] = ThemeSettings.Content.Text.Enabled.ToWpfBrush();
      WpfColorDictionary[SystemColors.GrayTextBrushKey] = ThemeSettings.Content.Text.Disabled.ToWpfBrush();
      WpfColorDictionary[SystemColors.HighlightBrushKey] = ThemeSettings.Content.Highlight.ToWpfBrush();
    }

    /// <summary>WPF text takes the host's normal font.</summary>
    public static void SetDefaultFont()
    {
      var font = Fonts.NormalFont;
      var family = new System.Windows.Media.FontFamily(font.FontFamily.Name);
      // WPF rejects a second metadata override for the same type, so this can run only once per
      // process.
      System.Windows.Documents.TextElement.FontFamilyProperty.OverrideMetadata(typeof(System.Windows.Documents.TextElement), new FrameworkPropertyMetadata(family));
      System.Windows.Controls.TextBlock.FontFamilyProperty.OverrideMetadata(typeof(System.Windows.Controls.TextBlock), new FrameworkPropertyMetadata(family));
    }
  }
}
