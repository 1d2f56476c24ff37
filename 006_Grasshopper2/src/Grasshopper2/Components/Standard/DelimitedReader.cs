using System;
using System.Collections.Generic;
using System.Globalization;

using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Reads delimited point text into points. Blank and commented lines are dropped, the delimiter
  /// and header are guessed when not given, and rows whose X or Y will not parse are skipped.
  /// </summary>
  internal static class DelimitedReader
  {
    private struct ColumnMap
    {
      public int X, Y, Z, Name, Description;

      public static ColumnMap Empty()
      {
        return new ColumnMap {X = -1, Y = -1, Z = -1, Name = -1, Description = -1};
      }
    }

    public static List<ImportedPoint> Read(string text, string delimiter, string comment,
                                           CoordinateLayout layout, int xIndex, int yIndex, int zIndex, CultureInfo culture)
    {
      // A null culture falls back to invariant, so '.' is the decimal mark.
      culture ??= CultureInfo.InvariantCulture;

      var points = new List<ImportedPoint>();

      if (string.IsNullOrEmpty(text))
      {
        return points;
      }

      bool hasComment = !string.IsNullOrEmpty(comment);

      // Take the lines we can work with. Blank lines, and lines the study has commented out,
      // are dropped first so that neither column guessing nor the header sniff sees them.
      var lines = new List<string>();
      foreach (string raw in CoordinateText.SplitLines(text))
      {
        if (!string.IsNullOrWhiteSpace(raw) &&
            !(hasComment && raw.TrimStart().StartsWith(comment, StringComparison.Ordinal)))
        {
          lines.Add(raw);
        }
      }

      if (lines.Count == 0)
      {
        return points;
      }

      // With no delimiter supplied we infer one from the data. Decimal coordinates use a comma
      // as the decimal mark under several locales, so the comma is only offered as a candidate
      // separator when it is not the local decimal mark.
      bool useWhitespace = false;
      string separator = delimiter;
      if (string.IsNullOrEmpty(separator))
      {
        separator = SniffDelimiter(lines, culture, out useWhitespace);
      }
      else if (separator == " " || separator == "\t")
      {
        useWhitespace = true;
      }

      var fields = new List<string[]>(lines.Count);
      foreach (string line in lines)
      {
        fields.Add(Tokenise(line, separator, useWhitespace));
      }

      // Work out whether the file opens with a header row. A header carries names - text where
      // a coordinate should be - so a first line that parses as numbers less well than the
      // following lines is promoted to become the column headings.
      var header = (string[]) null;
      int headerRow = -1;
      // The header test compares only the first two rows. A first row such as "X,Y,Z" gives 0
      // numbers against 3 and becomes the header. A file whose first row has fewer numbers than
      // the second also loses that row as data.
      if (fields.Count >= 2 && CountNumeric(fields[0], culture) < CountNumeric(fields[1], culture))
      {
        header = fields[0];
        headerRow = 0;
      }
      else if (fields.Count == 1 && CountNumeric(fields[0], culture) == 0)
      {
        // A single line with no numbers at all is a sentence, not data.
        return points;
      }

      // The map is resolved before the loop. Every row shares one column layout, worked out from
      // the header or from a sample row.
      var map = ResolveMap(layout, header, fields, headerRow, xIndex, yIndex, zIndex, culture);

      for (int r = 0; r < fields.Count; r++)
      {
        if (r == headerRow)
        {
          continue;
        }

        string[] cols = fields[r];
        if (cols.Length == 0)
        {
          continue;
        }

        double x, y;
        // X and Y are required. A row where either is missing or not a number is dropped without
        // notice.
        if (!TryCoordinate(cols, map.X, culture, out x) ||
            !TryCoordinate(cols, map.Y, culture, out y))
        {
          continue;
        }

        // Z is optional. When it is missing or unparsable, TryCoordinate leaves it at 0.0, so 2D
        // rows come out on the zero plane.
        double z;
        TryCoordinate(cols, map.Z, culture, out z);

        var point = new ImportedPoint(new Point3d(x, y, z));

        for (int c = 0; c < cols.Length; c++)
        {
          // Coordinate columns are never copied into the attributes, even when they also match
          // Name or Description.
          if (c == map.X || c == map.Y || c == map.Z)
          {
            continue;
          }

          if (c == map.Name)
          {
            point.Name = cols[c];
            continue;
          }

          if (c == map.Description)
          {
            point.Description = cols[c];
            continue;
          }

          if (string.IsNullOrWhiteSpace(cols[c]))
          {
            continue;
          }

          // A column with no heading gets a 1-based key, so column index 4 becomes "Column 5".
          string key = header != null && c < header.Length && !string.IsNullOrWhiteSpace(header[c])
            ? header[c].Trim()
            : $"Column {c + 1}";

          point.AddAttribute(key, cols[c]);
        }

        points.Add(point);
      }

      return points;
    }

    private static bool TryCoordinate(string[] fields, int index, CultureInfo culture, out double value)
    {
      value = 0.0;

      if (index < 0 || index >= fields.Length)
      {
        return false;
      }

      return CoordinateText.TryParseDouble(fields[index], culture, out value);
    }

    // ----- Tokenising ---------------------------------------------------------------------

    private static string[] Tokenise(string line, string separator, bool useWhitespace)
    {
      // A null separator array splits on any whitespace. Removing empty entries merges runs of
      // spaces, so aligned columns tokenise the same way as single-spaced ones.
      string[] tokens = useWhitespace
        ? line.Split((char[]) null!, StringSplitOptions.RemoveEmptyEntries)
        : line.Split(new[] {separator}, StringSplitOptions.None);

      for (int i = 0; i < tokens.Length; i++)
      {
        tokens[i] = tokens[i].Trim();
      }

      return tokens;
    }

    private static int CountNumeric(string[] fields, CultureInfo culture)
    {
      int count = 0;

      foreach (string field in fields)
      {
        if (CoordinateText.TryParseDouble(field, culture, out double _))
        {
          count++;
        }
      }

      return count;
    }

    // ----- Detection ----------------------------------------------------------------------

    private static string SniffDelimiter(List<string> lines, CultureInfo culture, out bool useWhitespace)
    {
      useWhitespace = false;

      var candidates = new List<char> {',', '\t', ';'};

      // The comma is the decimal mark in most of Europe; using it to split columns there would
      // shatter every coordinate into two fields.
      string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
      // A multi-character decimal separator cannot clash with a single-character candidate, so
      // nothing is removed.
      if (decimalSeparator.Length == 1)
      {
        candidates.Remove(decimalSeparator[0]);
      }

      int sample = Math.Min(lines.Count, 10);

      foreach (char candidate in candidates)
      {
        bool present = true;

        for (int i = 0; i < sample; i++)
        {
          if (lines[i].IndexOf(candidate) < 0)
          {
            present = false;
            break;
          }
        }

        if (present)
        {
          return candidate.ToString();
        }
      }

      // No candidate separator is present on every line, so the data is whitespace-aligned.
      useWhitespace = true;
      return " ";
    }

    // ----- Column resolution --------------------------------------------------------------

    private static ColumnMap ResolveMap(CoordinateLayout layout, string[] header, List<string[]> rows,
                                        int headerRow, int xIndex, int yIndex, int zIndex, CultureInfo culture)
    {
      var map = ColumnMap.Empty();

      switch (layout)
      {
        case CoordinateLayout.Xyz:
          map.X = 0; map.Y = 1; map.Z = 2;
          break;

        case CoordinateLayout.Xy:
          map.X = 0; map.Y = 1;
          break;

        case CoordinateLayout.Pnezd:
          // Point, Northing, Easting, Depth, Description.
          map.Name = 0; map.Y = 1; map.X = 2; map.Z = 3; map.Description = 4;
          break;

        case CoordinateLayout.Penzd:
          // Point, Easting, Northing, Depth, Description.
          map.Name = 0; map.X = 1; map.Y = 2; map.Z = 3; map.Description = 4;
          break;

        case CoordinateLayout.LatLonElev:
          // Latitude comes first but is northing, so it maps to Y. Longitude maps to X.
          map.Y = 0; map.X = 1; map.Z = 2;
          break;

        case CoordinateLayout.Custom:
          // Custom indices are used as given. An index outside a row just makes that coordinate
          // fail for that row.
          map.X = xIndex; map.Y = yIndex; map.Z = zIndex;
          break;

        default:
          return ResolveAuto(header, rows, headerRow, culture);
      }

      return map;
    }

    /// <summary>
    /// Matches header names first. If that yields no X and Y pair, the first numeric columns of a
    /// sample row are taken as X, Y and Z in order.
    /// </summary>
    private static ColumnMap ResolveAuto(string[] header, List<string[]> rows, int headerRow, CultureInfo culture)
    {
      var map = ColumnMap.Empty();

      if (header is not null)
      {
        for (int c = 0; c < header.Length; c++)
        {
          string name = header[c].Trim().ToLowerInvariant();
          if (map.X < 0)
          {
            // The first matching column wins, and 'continue' stops one heading from claiming both
            // X and Y. A heading containing "lon" is claimed as X before the Y test is run.
            if (name == "x" || name.Contains("lon") || name.Contains("east")) { map.X = c; continue; }
          }
          if (map.Y < 0)
          {
            if (name == "y" || name.Contains("lat") || name.Contains("north")) { map.Y = c; continue; }
          }
          if (map.Z < 0)
          {
            // "ele" already covers "elev". Both are kept as written.
            if (name == "z" || name.Contains("elev") || name.Contains("ele") || name.Contains("alt") || name.Contains("height"))
            {
              map.Z = c;
            }
          }
        }

        // A second pass, so Name and Description only look at columns not already taken by a
        // coordinate.
        for (int c = 0; c < header.Length; c++)
        {
          if (c == map.X || c == map.Y || c == map.Z)
          {
            continue;
          }

          string name = header[c].Trim().ToLowerInvariant();
          if (map.Name < 0)
          {
            if (name.Contains("name") || name.Contains("label") || name.Contains("feature") ||
                name.Contains("title") || name.Contains("site") || name.Contains("city"))
            {
              map.Name = c;
              continue;
            }
          }
          if (map.Description < 0 && name.Contains("desc"))
          {
            map.Description = c;
          }
        }

        if (map.X >= 0 && map.Y >= 0)
        {
          return map;
        }
      }

      // No usable names: fall back to the first numeric run on a representative data row.
      var sample = RepresentativeRow(rows, headerRow, culture);

      if (sample is not null)
      {
        var numeric = new List<int>();

        for (int i = 0; i < sample.Length; i++)
        {
          if (CoordinateText.TryParseDouble(sample[i], culture, out _))
          {
            numeric.Add(i);
          }
        }

        // Without enough numeric fields the map falls back to columns 0 and 1 for X and Y, and to
        // no Z.
        map.X = numeric.Count > 0 ? numeric[0] : 0;
        map.Y = numeric.Count > 1 ? numeric[1] : 1;
        map.Z = numeric.Count > 2 ? numeric[2] : -1;
      }
      else
      {
        map.X = 0; map.Y = 1; map.Z = 2;
      }

      return map;
    }

    /// <summary>
    /// Returns the first non-header row with at least two numbers, or else the first non-header
    /// row, or null when every row is the header.
    /// </summary>
    private static string[] RepresentativeRow(List<string[]> rows, int headerRow, CultureInfo culture)
    {
      string[] fallback = null;

      for (int r = 0; r < rows.Count; r++)
      {
        if (r == headerRow)
        {
          continue;
        }

        if (fallback is null)
        {
          fallback = rows[r];
        }

        // Prefer a row with at least two numbers in it so that an auto-labelled column ('Point ID')
        // is not mistaken for a coordinate.
        if (CountNumeric(rows[r], culture) >= 2)
        {
          return rows[r];
        }
      }

      return fallback;
    }
  }
}
