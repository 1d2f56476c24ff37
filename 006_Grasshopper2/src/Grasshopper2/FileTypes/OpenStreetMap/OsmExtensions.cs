using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Extensions;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Exposes a couple of useful methods.
  /// </summary>
  public static class OsmExtensions
  {
    /// <summary>
    /// Converts a sequence of OSM tags to a nicely formatted string.
    /// </summary>
    /// <param name="tags"></param>
    /// <returns></returns>
    public static string Format(this IEnumerable<OsmTag> tags)
    {
      // Uses "=" between name and value and ", " between tags, so highway=residential and
      // name=Main give "highway=residential, name=Main".
      return Format(tags, "=", ", ");
    }

    /// <summary>
    /// Converts a sequence of OSM tags to a nicely formatted string.
    /// </summary>
    /// <param name="tags"></param>
    /// <param name="operator">Operator to use between name and value. If null, "=" will be used.</param>
    /// <param name="separator">Separator to use between OSM tags. If null, "," will be used.</param>
    /// <returns></returns>
    public static string Format(this IEnumerable<OsmTag> tags, string @operator, string separator)
    {
      // A null sequence formats as an empty string rather than throwing.
      if (tags == null) return String.Empty;
      return Format(tags.ToArray(), @operator, separator);
    }

    /// <summary>
    /// Converts a sequence of OSM tags to a nicely formatted string.
    /// </summary>
    /// <param name="tags"></param>
    /// <returns></returns>
    public static string Format(this OsmTag[] tags)
    {
      // Same defaults as the sequence overload: "=" and ", ".
      return Format(tags, "=", ", ");
    }

    /// <summary>
    /// Converts a sequence of OSM tags to a nicely formatted string.
    /// </summary>
    /// <param name="tags"></param>
    /// <param name="operator">Operator to use between name and value. If null, "=" will be used.</param>
    /// <param name="separator">Separator to use between OSM tags. If null, "," will be used.</param>
    /// <returns></returns>
    public static string Format(this OsmTag[] tags, string @operator, string separator)
    {
      // Null or empty input gives an empty string before the defaults are applied.
      if (tags == null || tags.Length == 0) return String.Empty;

      if (@operator == null) @operator = "=";
      // This default has no trailing space, so it differs from the ", " used by the parameterless
      // overloads.
      if (separator == null) separator = ",";

      var builder = new StringBuilder();
      foreach (var tag in tags)
      {
        // A separator goes only between tags; the non-empty operator means the builder is never
        // empty after the first tag.
        if (builder.Length > 0)
          builder.Append(separator);

        builder.Append(tag.Name + @operator + tag.Value);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Returns true if any tag name matches the wildcard pattern. Null tags in the sequence are
    /// skipped.
    /// </summary>
    public static bool HasTagName(this IEnumerable<OsmTag> tags, string name)
    {
      // Input validation
      if (tags == null) throw new ArgumentNullException(nameof(tags));
      // An empty pattern is rejected with the same exception type as a null one.
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

      foreach (var tag in tags)
      {
        if (tag == null) continue;
        if (tag.Name.WildcardMatch(name))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Name and value must both match their patterns on the same tag. Matching them on two
    /// different tags is not enough.
    /// </summary>
    public static bool HasTagName(this IEnumerable<OsmTag> tags, string name, string value)
    {
      // Input validation
      if (tags == null) throw new ArgumentNullException(nameof(tags));
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
      if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value));

      foreach (var tag in tags)
      {
        if (tag == null) continue;
        if (tag.Name.WildcardMatch(name) && tag.Value.WildcardMatch(value))
          return true;
      }
      return false;
    }
  }
}
