/*
 * Wraps a numeric number format for conversions; a null format falls back to Honest, and four
 * shared presets are built once at startup.
 */
namespace Grasshopper2.Types.Conversion {

  public class FormatProperties {

    public FormatProperties(Numeric.NumberFormat numbers = null) {
      NumberFormatting = numbers ?? Numeric.NumberFormat.Honest;
    }

    public Numeric.NumberFormat NumberFormatting { get; }

    public static readonly FormatProperties Minimal = new FormatProperties(Numeric.NumberFormat.Minimal);
    public static readonly FormatProperties Honest = new FormatProperties(Numeric.NumberFormat.Honest);
    public static readonly FormatProperties Intentional = new FormatProperties(Numeric.NumberFormat.Intent);
    /// <summary>
    /// Balanced currently uses the same Honest number format as the Honest preset, so the two
    /// format numbers identically.
    /// </summary>
    public static readonly FormatProperties Balanced = new FormatProperties(Numeric.NumberFormat.Honest);
  }
}
