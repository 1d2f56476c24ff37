using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// A single fragment of a search query.
  /// </summary>
  public sealed class Query
  {
    /// <summary>
    /// Parses a fragment into a query, or returns null for a blank fragment.
    /// </summary>
    public static Query Create(string fragment)
    {
      if (string.IsNullOrWhiteSpace(fragment))
        return null;

      fragment = fragment.Trim();
      // A leading '-' or '!' is stripped and marks a negative term; a lone "-" leaves empty text.
      if (fragment[0] == '-' || fragment[0] == '!')
        return new Query(fragment.Substring(1), QueryType.Negative);

      // Prefix matching is culture-sensitive and case-sensitive, so "NOT:" stays a positive term.
      foreach (var prefix in new[] { "not:", "ex:" })
        if (fragment.StartsWith(prefix))
          return new Query(fragment.Substring(prefix.Length), QueryType.Exclude);

      return new Query(fragment, QueryType.Positive);
    }
    public Query(string text, QueryType type)
    {
      Text = text;
      Type = type;
      // The guid stays empty unless a loaded plugin's name matches the text.
      Guid = System.Guid.Empty;

      /// Plugin queries refer to a loaded plugin by its name.
      if (type == QueryType.Include || type == QueryType.Exclude)
      {
        foreach (var plugin in PluginServer.State.LoadedPlugins)
        {
          // Names are compared ordinally and case-sensitively, and the first loaded plugin to
          // match wins.
          if (string.Equals(plugin.Name, text))
          {
            Guid = plugin.Id;
            return;
          }
        }
      }
    }
    /// <summary>
    /// A blank string converts to null, not to an empty query.
    /// </summary>
    public static implicit operator Query(string fragment)
    {
      return Create(fragment);
    }
    public string Text { get; }
    public Guid Guid { get; }
    public QueryType Type { get; }
  }
}
