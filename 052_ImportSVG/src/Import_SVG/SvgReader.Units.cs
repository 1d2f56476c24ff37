// The part of SvgReader (a partial class) that the first commit lacks, written from its callers in
// SvgReader.cs: reading an SVG length, a number with an optional unit.
using System;
using System.Globalization;
using Rhino;

namespace Import_SVG
{
  partial class SvgReader
  {
    /// <summary>
    /// Reads an SVG length such as "12", "12px", "2.5mm" or "1e2in". An absolute unit (mm, cm, in,
    /// pt, pc) is given back in units; px and no unit leave units as they are. A percentage is read
    /// only with bAllowPercent, as a fraction (50% gives 0.5). Other units (em, ex) do not read.
    /// </summary>
    private bool ConvertStringToNumber(string str, out double d, ref UnitSystem units, bool bAllowPercent)
    {
      d = 0;
      if (string.IsNullOrEmpty(str))
        return (false);

      str = str.Trim();
      int end = str.Length;
      while (0 < end && (char.IsLetter(str[end - 1]) || '%' == str[end - 1]))
        end--;

      if (!double.TryParse(str.Substring(0, end).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return (false);

      switch (str.Substring(end).ToLowerInvariant())
        {
        case "":
        case "px": return (true);
        case "mm": units = UnitSystem.Millimeters; return (true);
        case "cm": units = UnitSystem.Centimeters; return (true);
        case "in": units = UnitSystem.Inches; return (true);
        case "pt": units = UnitSystem.PrinterPoints; return (true);
        case "pc": units = UnitSystem.PrinterPicas; return (true);
        case "%":
          d /= 100.0;
          return (bAllowPercent);
        default: return (false);
        }
    }
  }
}
