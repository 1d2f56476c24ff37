/*
 * Turns points into delimited text: an optional header row, then one row per point with X, Y and
 * Z, then Name and Description columns (each only when at least one point has a non-blank value
 * for it), then one column per attribute key in first-seen order. Fields missing on a point are
 * written empty, so every row has as many columns as the header. Every heading and value goes
 * through Escape, so text containing the delimiter, a quote or a line break is quoted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Rhino.Geometry;

using Grasshopper2.Types.Linguistic;

namespace Grasshopper2.Components.Standard
{
  internal static class DelimitedWriter
  {
    public static string Write(IReadOnlyList<ImportedPoint> points, string delimiter,
                               bool includeHeader, CultureInfo culture)
    {
      culture ??= CultureInfo.InvariantCulture;

      if (string.IsNullOrEmpty(delimiter))
      {
        delimiter = ",";
      }

      // The column decision is made across all points, so a single named point adds a Name column,
      // and every unnamed point then writes an empty field there.
      bool hasName = points.Any(p => !string.IsNullOrWhiteSpace(p.Name));
      bool hasDescription = points.Any(p => !string.IsNullOrWhiteSpace(p.Description));

      // The list keeps first-seen order and the set drops repeats: a point with keys a,b followed
      // by one with b,c gives columns a, b, c.
      var attributeKeys = new List<string>();
      var seen = new HashSet<string>();

      foreach (var point in points)
      {
        if (point.Attributes is null)
        {
          continue;
        }

        foreach (var kv in point.Attributes)
        {
          if (seen.Add(kv.Key))
          {
            attributeKeys.Add(kv.Key);
          }
        }
      }

      var builder = new StringBuilder();

      if (includeHeader)
      {
        var headings = new List<string> {"X", "Y", "Z"};

        if (hasName)
        {
          headings.Add("Name");
        }

        if (hasDescription)
        {
          headings.Add("Description");
        }

        headings.AddRange(attributeKeys);

        builder.AppendLine(string.Join(delimiter, headings.Select(h => Escape(h, delimiter))));
      }

      foreach (var point in points)
      {
        var fields = new List<string>
        {
          CoordinateText.FormatDouble(point.Location.X, culture),
          CoordinateText.FormatDouble(point.Location.Y, culture),
          CoordinateText.FormatDouble(point.Location.Z, culture)
        };

        if (hasName)
        {
          fields.Add(point.Name ?? string.Empty);
        }

        if (hasDescription)
        {
          fields.Add(point.Description ?? string.Empty);
        }

        foreach (string key in attributeKeys)
        {
          // Each attribute is found by a linear scan of the point's pairs, taking the first one
          // whose key matches exactly, with an empty field when none does.
          fields.Add(FindAttribute(point, key));
        }

        builder.AppendLine(string.Join(delimiter, fields.Select(f => Escape(f, delimiter))));
      }

      return builder.ToString();
    }

    private static string FindAttribute(ImportedPoint point, string key)
    {
      if (point.Attributes is not null)
      {
        foreach (var kv in point.Attributes)
        {
          if (kv.Key == key)
          {
            return kv.Value ?? string.Empty;
          }
        }
      }

      return string.Empty;
    }

    private static string Escape(string value, string delimiter)
    {
      if (string.IsNullOrEmpty(value))
      {
        // A null value becomes an empty string, so joining never sees null.
        return value ?? string.Empty;
      }

      if (!(value.Contains(delimiter) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r")))
      {
        return value;
      }

      // Embedded quotes are doubled inside the surrounding quotes, so He said "hi" is written as
      // "He said ""hi""".
      return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
  }
}
