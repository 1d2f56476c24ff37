using Grasshopper2.Extensions;
using Grasshopper2.Properties;

namespace Grasshopper2.FileTypes.OpenStreetMap;

/// <summary>
///   Contains OSM 'key' and 'value' information.
/// </summary>
public static class OsmTags
{
  private static readonly object _lock = new();
  /// <summary>
  /// Nothing shown ever fills the meta and exotic sets, so their queries return false and their
  /// lists are empty.
  /// </summary>
  private static readonly HashSet<string> _metaNames = new(StringComparer.OrdinalIgnoreCase);
  private static readonly HashSet<string> _exoticNames = new(StringComparer.OrdinalIgnoreCase);
  private static readonly HashSet<string> _commonNames = new(StringComparer.OrdinalIgnoreCase);
  private static readonly Dictionary<string, string[]> _commonValues = new(StringComparer.OrdinalIgnoreCase);

  private static bool _done;

  private static void BuildTagSet()
  {
    // Double-checked lock: this first check lets calls skip the lock once the set is built.
    if (_done)
      return;

    lock (_lock)
    {
      if (_done)
        return;

      var tagKeys = Resources.OsmTags;
      if (string.IsNullOrEmpty(tagKeys))
      {
        // An empty resource still marks the set as built, so every lookup then answers false or
        // empty.
        _done = true;
        return;
      }

      // Splitting on both newline characters with empty entries removed handles either line
      // ending.
      var lines = tagKeys.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      if (lines.Length == 0)
      {
        _done = true;
        return;
      }

      foreach (var line in lines)
      {
        if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//") || line.StartsWith("#"))
          continue;

        // Only lines of the form key={v1,v2,...} are read. Lines starting with // or # are
        // comments.
        if (!line.WildcardMatch("*=*{*}"))
          continue;

        var indexEq = line.IndexOf('=');
        var indexOpen = line.IndexOf('{');
        var indexClose = line.IndexOf('}');
        // A line is rejected unless '=' comes before '{' and '{' comes before '}', all at their
        // first occurrence.
        if (!(indexEq <= indexOpen && indexOpen <= indexClose))
          continue;

        var name = line.Substring(0, indexEq).Trim();
        // When a key appears twice, the first line wins and later duplicates are ignored.
        if (_commonNames.Contains(name))
          continue;

        // Values are split on commas and trimmed. A line like key={ a , b } gives "a" and "b".
        var values = line.Substring(indexOpen + 1, indexClose - indexOpen - 1).Split(',');
        for (var i = 0; i < values.Length; i++)
          values[i] = values[i].Trim();
        _commonNames.Add(name);
        _commonValues.Add(name, values);
      }
    }
    // This runs outside the lock, after the sets are filled; the early returns inside the lock set
    // it themselves.
    _done = true;
  }

  /// <summary>
  /// Returns <code>True</code> if the tag-key string is considered a <c>common</c> OSM 'key'.
  /// </summary>
  /// <param name="name"> The tag-key to check for. </param>
  /// <returns>
  /// <code>True</code> if the <paramref name="name"/> (tag-key) is considered a <c>common</c> OSM 'key'; otherwise <code>False</code>.
  /// </returns>
  public static bool IsCommonTag(string name)
  {
    BuildTagSet();
    return _commonNames.Contains(name);
  }

  /// <summary>
  /// Returns <code>True</code> if the tag-key string is considered a <c>common</c> OSM 'key'. The 
  /// tag-value string has to match one the recognized values (which is case-insensitive).
  /// </summary>
  /// <param name="name"> The tag-key to check for. </param>
  /// <param name="value"> The tag-value to check for. </param>
  /// <returns>
  /// <code>True</code> if the <paramref name="name"/> (tag-key) is considered a <c>common</c> OSM 'key';
  /// and one of its tag-values case-insensatively match the <paramref name="value"/> string; 
  /// otherwise <code>False</code>. 
  /// </returns>
  public static bool IsCommonTag(string name, string value)
  {
    BuildTagSet();

    if (!_commonValues.TryGetValue(name, out var values))
      return false;

    foreach (var val in values)
      if (val.Equals(value, StringComparison.OrdinalIgnoreCase))
        return true;

    return false;
  }

  /// <summary>
  /// Returns <code>True</code> if the tag-key string is considered an <c>exotic</c> OSM 'key'.
  /// </summary>
  /// <param name="name"> The tag-key to check for. </param>
  /// <returns>
  /// <code>True</code> if the <paramref name="name"/> (tag-key) is considered an <c>exotic</c> OSM 'key'; otherwise <code>False</code>.
  /// </returns>
  public static bool IsExoticTag(string name)
  {
    BuildTagSet();
    return _exoticNames.Contains(name);
  }

  /// <summary>
  /// Returns <code>True</code> if the tag-key string is considered a <c>meta</c> OSM 'key'.
  /// </summary>
  /// <param name="name"> The tag-key to check for. </param>
  /// <returns>
  /// <code>True</code> if the <paramref name="name"/> (tag-key) is considered a <c>meta</c> OSM 'key'; otherwise <code>False</code>.
  /// </returns>
  public static bool IsMetaTag(string name)
  {
    BuildTagSet();
    return _metaNames.Contains(name);
  }

  /// <summary>
  /// Returns the collection of <c>common</c> OSM tag-keys.
  /// </summary>
  /// <returns>
  /// A collection of <c>common</c> OSM tag-keys.
  /// </returns>
  public static IEnumerable<string> CommonTagNames
  {
    get {
      BuildTagSet();
      foreach (var name in _commonNames)
        yield return name;
    }
  }

  /// <summary>
  /// Returns the collection of <c>meta</c> OSM tag-keys.
  /// </summary>
  /// <returns>
  /// A collection of <c>meta</c> OSM tag-keys.
  /// </returns>
  public static IEnumerable<string> MetaTagNames {
    get
    {
      BuildTagSet();
      foreach (var name in _metaNames)
        yield return name;
    }
  }

  /// <summary>
  /// Returns the collection of <c>exotic</c> OSM tag-keys.
  /// </summary>
  /// <returns>
  /// A collection of <c>exotic</c> OSM tag-keys.
  /// </returns>
  public static IEnumerable<string> ExoticTagNames
  {
    get {
      BuildTagSet();

      foreach (var name in _exoticNames)
        yield return name;
    }
  }

  /// <summary>
  /// Returns the collection of <c>common</c> OSM tag-keys, in 'key=*' form.
  /// </summary>
  /// <returns>
  /// A collection of <c>common</c> OSM tag-keys in 'key=*' form.
  /// </returns>
  public static IEnumerable<OsmTag> CommonWildcardTags
  {
    get {
      BuildTagSet();

      foreach (var name in _commonNames)
        yield return new OsmTag(name, "*");
    }
  }

  /// <summary>
  /// Returns the collection of <c>common</c> OSM tag-keys and their tag-values.
  /// </summary>
  /// <returns>
  /// A collection of <c>common</c> OSM tag-keys and tag-values.
  /// </returns>
  public static IEnumerable<OsmTag> CommonFullTags
  {
    get {
      BuildTagSet();

      foreach (var pair in _commonValues)
        foreach (var value in pair.Value)
          yield return new OsmTag(pair.Key, value);
    }
  }

  /// <summary>
  /// Returns the collection of <c>common</c> OSM tag-values for the given tag-key name.
  /// </summary>
  /// <returns>
  /// The collection of <c>common</c> OSM tag-values for the given tag-key name.
  /// </returns>
  public static IEnumerable<string> CommonTagValues(string name)
  {
    BuildTagSet();

    if (_commonValues.TryGetValue(name, out var values))
      foreach (var value in values)
        yield return value;
  }
}
