using Rhino.Geometry;

namespace Grasshopper.Types.Assistant {

  /// <summary>
  /// Defines a one-sided curve extension.
  /// </summary>
  public readonly struct CurveExtension {

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public CurveExtension(double length, CurveExtensionStyle style) {
      // Stores the length for this one end only.
      Length = length;
      // The style decides the shape of the extension for this end.
      Style = style;
    }

    /// <summary>
    /// Gets a blank extension.
    /// </summary>
    public static CurveExtension Zero => new CurveExtension(0.0, CurveExtensionStyle.Line);

    /// <summary>
    /// The length of the extension.
    /// </summary>
    public double Length { get; }

    /// <summary>
    /// The type of extension.
    /// </summary>
    public CurveExtensionStyle Style { get; }
  }
}
