using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Conversion;

namespace Grasshopper.Types.ConversionMethods
{
  public class UnitSystemConversions : ConversionRepository
  {
    #region Numbers

    /// <summary>
    ///   Converts an Integer value to its matching UnitSystem equivalent.
    /// </summary>
    /// <param name="from">Integer value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(int from, out UnitSystem to, out string message)
    {
      // Widening the int to double is exact, so both number overloads give the same UnitSystem.
      return Convert((double)from, out to, out message);
    }

    /// <summary>
    ///   Converts a Double floating point value to its matching UnitSystem equivalent.
    /// </summary>
    /// <param name="from">Double value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(double from, out UnitSystem to, out string message)
    {
      // This relies on an explicit conversion from double defined by UnitSystem, and any number is
      // accepted as Fair without a check.
      to = (UnitSystem)from;
      message = default;
      return Merit.Fair;
    }

    #endregion

    #region Strings

    /// <summary>
    ///   Converts a text string value to its matching UnitSystem equivalent.
    /// </summary>
    /// <param name="from">Text value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(string from, out UnitSystem to, out string message)
    {
      to = UnitSystem.TryParse(from);

      // TryParse returns null for text it does not recognise, and that is treated as failure.
      if (to != null)
      {
        message = default;
        return Merit.Fair;
      }

      to = default;
      message = $"The text '{from}' does not describe a valid unit system.";
      return Merit.Zilch;
    }

    #endregion
  }
}
