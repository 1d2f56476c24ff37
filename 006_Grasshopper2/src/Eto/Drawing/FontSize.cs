namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Preimages of 'normal', 'small', and 'large' font styles in terms of system units of measure.
/// </summary>
public enum FontSize
{
  /// <summary>
  /// Fonts to draw for parameter categories and sub-categories.
  /// </summary>
  Small,

  /// <summary>
  /// Fonts to draw for most text elements, such as object text annotations, parameter names, etc.
  /// </summary>
  Normal,

  /// <summary>
  /// Fonts to draw for UI display elements: headers, panel floating content, etc.
  /// </summary>
  Large,
}
