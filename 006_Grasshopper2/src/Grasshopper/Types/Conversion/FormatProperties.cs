using Grasshopper.Types.Numeric;

namespace Grasshopper.Types.Conversion
{
  /// <summary>
  /// Defines standard ways of formatting things.
  /// </summary>
  public class FormatProperties
  {
    /// <summary>
    /// Creates a new instance of a formatting specification.
    /// </summary>
    /// <param name="numbers">How should numbers be formatted? Leave blank to use 'Honest'.</param>
    public FormatProperties(NumberFormat numbers = null)
    {
      // A null argument falls back to the Honest number format, so NumberFormatting is never null.
      NumberFormatting = numbers ?? Types.Numeric.NumberFormat.Honest;
    }

    /// <summary>
    /// Gets the number formatting specification.
    /// </summary>
    public NumberFormat NumberFormatting { get; }

    /// <summary>
    /// Get the formatting specification for a minimal number of digits.
    /// </summary>
    public static readonly FormatProperties Minimal = new FormatProperties(NumberFormat.Minimal);

    /// <summary>
    /// Default format, for internal caching.
    /// </summary>
    public static readonly FormatProperties Honest = new FormatProperties(NumberFormat.Honest);

    /// <summary>
    /// Default format, for internal caching.
    /// </summary>
    public static readonly FormatProperties Intentional = new FormatProperties(NumberFormat.Intent);

    /// <summary>
    /// Default format, for internal caching.
    /// </summary>
    public static readonly FormatProperties Balanced = new FormatProperties(NumberFormat.Honest);
  }
}
