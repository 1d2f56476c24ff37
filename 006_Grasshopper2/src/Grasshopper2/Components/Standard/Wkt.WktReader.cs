/*
 * Extracts points from Well-Known Text one line at a time. Only POINT and MULTIPOINT lines are
 * read, and every coordinate group between the outer parentheses becomes an ImportedPoint. Other
 * lines are ignored without error.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  internal static class WktReader
  {
    public static List<ImportedPoint> Read(string text)
    {
      var result = new List<ImportedPoint>();

      foreach (var raw in CoordinateText.SplitLines(text))
      {
        ReadLine(raw, result);
      }

      return result;
    }

    private static void ReadLine(string line, List<ImportedPoint> result)
    {
      if (string.IsNullOrWhiteSpace(line))
        return;

      string trimmed = line.TrimStart();
      string upper = trimmed.ToUpperInvariant();

      // Only handle POINT and MULTIPOINT (POINT Z, MULTIPOINT Z share same shapes)
      if (!upper.StartsWith("POINT") && !upper.StartsWith("MULTIPOINT"))
        return;

      // Taking the first '(' and the last ')' spans all groups on the line. Lines without both,
      // such as POINT EMPTY, are skipped.
      int start = line.IndexOf('(');
      int end = line.LastIndexOf(')');
      if (start < 0 || end <= start)
        return;

      var inside = line.Substring(start + 1, end - start - 1);

      // Remove any nested parentheses (MULTIPOINT style: ((1 2), (3 4)))
      var cleaned = inside.Replace("(", " ").Replace(")", " ");
      // Example: "MULTIPOINT ((1 2), (3 4 5))" cleans to " 1 2 ,  3 4 5 ", which splits into the
      // points (1, 2, 0) and (3, 4, 5).
      var parts = cleaned.Split(new[] { ',' });

      foreach (var p in parts)
      {
        var tokens = p.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length < 2)
          continue;

        double x = CoordinateText.ParseDouble(tokens[0]);
        double y = CoordinateText.ParseDouble(tokens[1]);
        // A missing Z defaults to 0, and tokens past the third, such as a measure value, are
        // ignored.
        double z = tokens.Length > 2 ? CoordinateText.ParseDouble(tokens[2]) : 0.0;

        result.Add(new ImportedPoint(new Point3d(x, y, z)));
      }
    }
  }
}
