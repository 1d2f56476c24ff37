/*
 * Writes each point as its own "POINT (x y z)" line, always including Z, in the form WktReader
 * reads; an empty list gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace Grasshopper2.Components.Standard
{
  internal static class WktWriter
  {
    public static string Write(IReadOnlyList<ImportedPoint> points)
    {
      var sb = new StringBuilder();
      foreach (var p in points)
      {
        sb.AppendLine(
          $"POINT ({CoordinateText.FormatDouble(p.Location.X)} " +
          $"{CoordinateText.FormatDouble(p.Location.Y)} " +
          $"{CoordinateText.FormatDouble(p.Location.Z)})");
      }

      return sb.ToString();
    }
  }
}
