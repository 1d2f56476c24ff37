using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The figure's script, on <see cref="SketchFigures.Marker"/> lines. The
/// sketch stays untouched, so the editor needs no mode and undo needs no
/// change of representation.
/// </summary>
internal static class SketchFigures
{
  public const string Marker = "#figure";

  public static string ScriptOf(string text)
  {
    var lines = new List<string>();

    foreach (var raw in Lines(text))
    {
      var line = raw.TrimStart();
      // Ordinal so that the marker matches exactly, whatever the culture.
      if (!line.StartsWith(Marker, StringComparison.Ordinal)) continue;

      // A marker followed directly by more letters is some other directive,
      // not a figure line.
      var rest = line.Substring(Marker.Length);
      // A bare marker is kept as a blank script line, so blank lines survive a round trip through
      // Combine.
      if (rest.Length == 0) lines.Add(string.Empty);
      else if (char.IsWhiteSpace(rest[0])) lines.Add(rest.Substring(1));
    }

    return string.Join("\n", TrimTrailingBlanks(lines));
  }

  public static string Combine(string script, string sketch)
  {
    // Trailing blanks are removed here as in ScriptOf, so an all-blank script leaves the sketch
    // untouched.
    var lines = TrimTrailingBlanks(Lines(script ?? string.Empty).ToList());
    if (lines.Count == 0) return sketch ?? string.Empty;

    var text = new System.Text.StringBuilder();
    foreach (var line in lines)
      text.Append(line.Length == 0 ? Marker : $"{Marker} {line}").Append('\n');

    // A figure belongs under its consol header.
    var source = sketch ?? string.Empty;
    // The figure lines go after the first line when the text begins with the consol header,
    // keeping that header first.
    if (source.StartsWith("consol", StringComparison.Ordinal))
    {
      int newline = source.IndexOf('\n');
      if (newline < 0) return source + "\n" + text;

      return source.Substring(0, newline + 1) + text + source.Substring(newline + 1);
    }

    return text + source;
  }

  public static Size DefaultSize => new(600, 400);

  public static Size SizeOf(string script) => SketchFigureScript.Parse(script).Size;

  /// <summary>
  /// The figure area is laid down by the page: <paramref name="size"/> is its
  /// frame, and scaling and centring are chosen to fit everything within.
  /// </summary>
  public static SketchMapping Fit(
    Size size, float padding, (double MinX, double MinY, double MaxX, double MaxY) bounds, Func<SketchMapping, RectangleF> content)
  {
    var frame = new RectangleF(0f, 0, size.Width, size.Height);
    var area = RectangleF.FromSides(padding, padding, size.Width - padding, size.Height - padding);
    // When the padding is larger than the frame, the whole frame is used rather than a negative
    // area.
    if (area.Width < 1f || area.Height < 1f) area = frame;

    double width = Math.Max(bounds.MaxX - bounds.MinX, 0.001), height = Math.Max(bounds.MaxY - bounds.MinY, 0.001);
    // Scale is limited to 0.5..5000 pixels per unit; the 0.001 floor keeps a zero-size figure from
    // dividing by zero.
    float unit = (float) Math.Max(0.5, Math.Min(5000, Math.Min(area.Width / width, area.Height / height)));

    var mapping = Centred(frame, area.Center, unit, ((bounds.MinX + bounds.MaxX) / 2, (bounds.MinY + bounds.MaxY) / 2));

    // Constraint marks reach beyond the entities' own bounds, so one fit is
    // rarely enough; each pass recentres on what was painted and only ever
    // shrinks the scale.
    for (int pass = 0; pass < 6; pass++)
    {
      var painted = content(mapping);
      if (painted.IsEmpty) break;

      float fit = Math.Min(area.Width / painted.Width, area.Height / painted.Height);
      var location = mapping.Pull(painted.Center);
      // Only a needed shrink changes the scale; when the content already fits, a pass just
      // recentres, and the loop stops once it is centred within half a pixel.
      bool grew = fit >= 1;

      mapping = Centred(frame, area.Center, grew ? mapping.Unit : mapping.Unit * fit, location);
      if (grew && Math.Abs(painted.Center.X - area.Center.X) < 0.5f && Math.Abs(painted.Center.Y - area.Center.Y) < 0.5f) break;
    }

    return mapping;
  }

  static SketchMapping Centred(RectangleF frame, PointF pixel, float unit, (double X, double Y) location) =>
    new(new PointF((float) (pixel.X - location.X * unit), (float) (pixel.Y + location.Y * unit)), unit, frame);

  static IEnumerable<string> Lines(string text) =>
    string.IsNullOrEmpty(text) ? Array.Empty<string>() : text.Split('\n').Select(line => line.TrimEnd('\r'));

  static List<string> TrimTrailingBlanks(List<string> lines)
  {
    while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[lines.Count - 1])) lines.RemoveAt(lines.Count - 1);
    return lines;
  }
}
