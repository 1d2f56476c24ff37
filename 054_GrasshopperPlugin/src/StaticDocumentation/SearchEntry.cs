using System.Collections.Generic;
using System.Text.Json;

namespace StaticDocumentation;

/// <summary>One row of the tree's search index.</summary>
internal sealed class SearchEntry
{
  /// <summary>
  /// The one-letter property names become the JSON keys, which keeps the index file small; renaming
  /// them changes the index format.
  /// </summary>
  public string t { get; }   // title
  public string k { get; }   // kind
  public string u { get; }   // url, relative to the site root
  public string x { get; }   // a plain-text excerpt

  public SearchEntry(string title, string kind, string url, string text)
  {
    t = title;
    k = kind;
    u = url;
    x = text;
  }

  public static string ToJson(IEnumerable<SearchEntry> entries) =>
    JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = false });
}
