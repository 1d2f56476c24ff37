namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// Defines how colour means are mapped to colours.
  /// </summary>
  public enum ColourMeanMapping
  {
    /// <summary>
    /// No gamma taken into account; RGB at 1.00 corresponds to sRGB 255, 255, 255.
    /// </summary>
    None,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.00, 2.00, 2.00.
    /// </summary>
    Gamma20,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.20, 2.20, 2.20.
    /// </summary>
    Gamma22,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.40, 2.40, 2.40.
    /// </summary>
    Gamma24
  }
}
